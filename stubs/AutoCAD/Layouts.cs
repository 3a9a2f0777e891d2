// Stand-in for AutoCAD's layouts, viewports and plot settings (not Autodesk's code): what is set is stored and given back;
// the current layout and space follow the system variables CTAB, TILEMODE and CVPORT.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Host;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum PlotPaperUnit { Inches = 0, Millimeters = 1, Pixels = 2 }
    public enum OrthographicView { NonOrthoView = 0, TopView = 1, BottomView = 2, FrontView = 3, BackView = 4, LeftView = 5, RightView = 6 }
    public enum ShadePlotType { AsDisplayed = 0, Wireframe = 1, Hidden = 2, Rendered = 3 }

    public partial struct Extents2d
    {
        public Extents2d(Point2d min, Point2d max) { MinPoint = min; MaxPoint = max; }
        public Point2d MinPoint { get; }
        public Point2d MaxPoint { get; }
    }

    public partial class PlotSettings : DBObject
    {
        public string PlotSettingsName { get; set; } = "";
        /// <summary>
        /// Always false in this stub; AutoCAD gives true for settings that belong to model space.
        /// </summary>
        public bool ModelType => false;
        public string PlotConfigurationName { get; internal set; } = "None";
        public string CanonicalMediaName { get; internal set; } = "ISO_A4_(297.00_x_210.00_MM)";
        public Point2d PlotPaperSize { get; internal set; } = new Point2d(297, 210);
        public Extents2d PlotPaperMargins { get; internal set; }
    }

    public partial class Layout : PlotSettings
    {
        string _name;
        /// <summary>Renaming a layout in a database renames its entry in the layout dictionary.</summary>
        public string LayoutName
        {
            get => _name;
            set
            {
                Changing();
                if (OwnerId.Target is DBDictionary d)
                {
                    d.Changing();
                    int i = d._entries.FindIndex(e => ReferenceEquals(e.Value, this));
                    if (i >= 0) d._entries[i] = new KeyValuePair<string, DBObject>(value, this);
                }
                _name = value;
            }
        }
        public int TabOrder { get; set; }
        public ObjectId BlockTableRecordId { get; set; }
        public bool TabSelected { get; set; }
        public new bool ModelType => LayoutName == "Model";
        /// <summary>The paper limits in layout units: the layout's origin is the lower left corner of the printable area.</summary>
        public Extents2d Limits => new Extents2d(new Point2d(-PlotPaperMargins.MinPoint.X, -PlotPaperMargins.MinPoint.Y),
            new Point2d(PlotPaperSize.X - PlotPaperMargins.MinPoint.X, PlotPaperSize.Y - PlotPaperMargins.MinPoint.Y));

        public ObjectIdCollection GetViewports()
        {
            var ids = new ObjectIdCollection();
            foreach (ObjectId id in (BlockTableRecord)BlockTableRecordId.Target)
                if (id.Target is Viewport) ids.Add(id);
            return ids;
        }

        public void AddToLayoutDictionary(Database database, ObjectId blockTableRecordId)
        {
            var dict = (DBDictionary)database.LayoutDictionaryId.Target;
            TabOrder = dict.Count;
            BlockTableRecordId = blockTableRecordId;
            ((BlockTableRecord)blockTableRecordId.Target).LayoutId = dict.SetAt(_name, this);
        }
    }

    public partial class Viewport : Entity
    {
        public Point3d CenterPoint { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        public Point2d ViewCenter { get; set; }
        public Point3d ViewTarget { get; set; }
        public double ViewHeight { get; set; } = 1;
        /// <summary>Paper units per model unit: the viewport's paper height over the model height it shows.</summary>
        public double CustomScale { get => ViewHeight == 0 ? 1 : Height / ViewHeight; set => ViewHeight = Height / value; }
        public double TwistAngle { get; set; }
        public int Number { get; internal set; } = -1;
        public bool On { get; set; } = true;
        public bool Locked { get; set; }
        public ShadePlotType ShadePlot { get; set; }
        internal List<ObjectId> _frozen = new List<ObjectId>();

        public void SetViewDirection(OrthographicView view)
        {
            // As in AutoCAD: a viewport of the drawing changes only while it is open (here: while a transaction runs), not after its transaction ended.
            if (_db != null && _db.TransactionManager.TopTransaction == null) throw new Runtime.Exception(Runtime.ErrorStatus.NotOpenForWrite);
            var dirs = new[] { ViewDirection, Vector3d.ZAxis, -Vector3d.ZAxis, -Vector3d.YAxis, Vector3d.YAxis, -Vector3d.XAxis, Vector3d.XAxis };
            ViewDirection = dirs[(int)view];
        }
        /// <summary>
        /// Does nothing in this stub; in AutoCAD it brings the viewport's display up to date after
        /// changes.
        /// </summary>
        public void UpdateDisplay() { }
        public ObjectIdCollection GetFrozenLayers() => new ObjectIdCollection(_frozen.ToArray());
        public void FreezeLayersInViewport(System.Collections.IEnumerator layerIds)
        {
            Changing();
            while (layerIds.MoveNext()) { var id = (ObjectId)layerIds.Current; if (!_frozen.Contains(id)) _frozen.Add(id); }
        }
        public void ThawLayersInViewport(System.Collections.IEnumerator layerIds) { Changing(); while (layerIds.MoveNext()) _frozen.Remove((ObjectId)layerIds.Current); }
        public bool IsLayerFrozenInViewport(ObjectId layerId) => _frozen.Contains(layerId);

        /// <summary>Numbers the viewport in its layout: the first one (the paper-space viewport) is 1, the next ones count on.</summary>
        internal override void OnAddedToDatabase()
        {
            if (OwnerId.Target is BlockTableRecord btr)
                Number = 1 + btr._entities.OfType<Viewport>().Where(v => v != this && !v.IsErased).Select(v => v.Number).DefaultIfEmpty(0).Max();
        }
        internal override IEnumerable<Point3d> ExtentPoints()
        {
            yield return CenterPoint - new Vector3d(Width / 2, Height / 2, 0);
            yield return CenterPoint + new Vector3d(Width / 2, Height / 2, 0);
        }
        internal override void Transform(Matrix3d m) => CenterPoint = CenterPoint.TransformBy(m);
        internal override string DumpGeometry() => "number=" + Number + " centre=" + Dump.P(CenterPoint) + " size=" + Dump.N(Width) + "x" + Dump.N(Height)
            + " direction=" + Dump.V(ViewDirection) + " viewcentre=(" + Dump.N(ViewCenter.X) + "," + Dump.N(ViewCenter.Y) + ") scale=" + Dump.N(CustomScale)
            + (On ? "" : " off") + (Locked ? " locked" : "")
            + (_frozen.Count == 0 ? "" : " frozen=" + string.Join(",", _frozen.Where(i => i.Target is LayerTableRecord).Select(i => ((LayerTableRecord)i.Target).Name)));
    }

    public static partial class SymbolUtilityServices
    {
        /// <summary>The block of the current paper-space layout.</summary>
        public static ObjectId GetBlockPaperSpaceId(Database database) => ((Layout)database.PaperLayoutId.Target).BlockTableRecordId;
    }

    /// <summary>The current layout and space of a drawing, switched through CTAB, TILEMODE and CVPORT.</summary>
    public partial class Database
    {
        internal ObjectId _paperLayout;
        internal ObjectId _activeViewport;

        IEnumerable<Layout> Layouts => ((DBDictionary)LayoutDictionaryId.Target).Live.Select(e => e.Value).OfType<Layout>();

        /// <summary>The paper-space layout last made current, else the first by tab order.</summary>
        internal ObjectId PaperLayoutId
        {
            get
            {
                if (_paperLayout.IsValid && !_paperLayout.IsErased) return _paperLayout;
                return Layouts.Where(l => !l.ModelType).OrderBy(l => l.TabOrder).FirstOrDefault()?.ObjectId ?? throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound);
            }
        }

        internal string CurrentLayoutName => TileMode ? "Model" : ((Layout)PaperLayoutId.Target).LayoutName;

        internal void SetCurrentLayout(string name)
        {
            var layout = Layouts.FirstOrDefault(l => string.Equals(l.LayoutName, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "No layout " + name);
            if (layout.ModelType) { SetTileMode(true); return; }
            _paperLayout = layout.ObjectId;
            SetTileMode(false);
        }

        /// <summary>Model tab (true) or the current paper-space layout in paper space (false).</summary>
        internal void SetTileMode(bool model)
        {
            TileMode = model;
            _activeViewport = ObjectId.Null;
            CurrentSpaceId = model ? ((BlockTable)BlockTableId.Target)[BlockTableRecord.ModelSpace] : ((Layout)PaperLayoutId.Target).BlockTableRecordId;
        }

        /// <summary>CVPORT: 2 for the model tab, 1 for paper space, else the number of the floating viewport whose model space is current.</summary>
        internal short CurrentViewportNumber
        {
            get => TileMode ? (short)2 : _activeViewport.IsValid ? (short)((Viewport)_activeViewport.Target).Number : (short)1;
            set
            {
                if (TileMode) { if (value != 2) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "CVPORT"); return; }
                if (value == 1) { SetTileMode(false); return; }
                var vp = ((Layout)PaperLayoutId.Target).GetViewports().Cast<ObjectId>().Select(i => (Viewport)i.Target)
                    .FirstOrDefault(v => v.Number == value && v.On) ?? throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "CVPORT");
                _activeViewport = vp.ObjectId;
                CurrentSpaceId = ((BlockTable)BlockTableId.Target)[BlockTableRecord.ModelSpace];
            }
        }
    }

    /// <summary>
    /// Checks and applies plot devices and media. The stand-in has no printers: it knows the fixed devices and paper sizes below;
    /// a medium's size comes from its name.
    /// </summary>
    public partial class PlotSettingsValidator
    {
        static readonly string[] Devices = { "None", "DWG To PDF.pc3" };
        static readonly string[] Media = { "ISO_A4_(210.00_x_297.00_MM)", "ISO_A4_(297.00_x_210.00_MM)", "ISO_A3_(297.00_x_420.00_MM)", "ISO_A3_(420.00_x_297.00_MM)",
            "ISO_A2_(594.00_x_420.00_MM)", "ISO_A1_(841.00_x_594.00_MM)", "ISO_A0_(1189.00_x_841.00_MM)" };
        static readonly string[] StyleSheets = { "acad.ctb", "monochrome.ctb" };

        public static PlotSettingsValidator Current { get; } = new PlotSettingsValidator();

        static StringCollection List(string[] items) { var sc = new StringCollection(); sc.AddRange(items); return sc; }
        public StringCollection GetPlotDeviceList() => List(Devices);
        public StringCollection GetPlotStyleSheetList() => List(StyleSheets);
        /// <summary>
        /// The argument is ignored: every device, None included, offers the same media here,
        /// whereas AutoCAD lists what the settings' device supports.
        /// </summary>
        public StringCollection GetCanonicalMediaNameList(PlotSettings plotSet) => List(Media);
        /// <summary>
        /// Does nothing in this stub; AutoCAD rereads its device and media lists here.
        /// </summary>
        public void RefreshLists(PlotSettings plotSet) { }

        public void SetPlotConfigurationName(PlotSettings plotSet, string plotDeviceName, string mediaName)
        {
            if (!Devices.Contains(plotDeviceName, StringComparer.OrdinalIgnoreCase)) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, plotDeviceName);
            plotSet.Changing();
            plotSet.PlotConfigurationName = plotDeviceName;
            if (mediaName != null) SetCanonicalMediaName(plotSet, mediaName);
        }

        public void SetCanonicalMediaName(PlotSettings plotSet, string mediaName)
        {
            var m = Regex.Match(mediaName ?? "", @"\(([\d.]+)_x_([\d.]+)_MM\)");
            if (!Media.Contains(mediaName) || !m.Success) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, mediaName);
            plotSet.Changing();
            plotSet.CanonicalMediaName = mediaName;
            plotSet.PlotPaperSize = new Point2d(double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), double.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}

namespace Autodesk.AutoCAD.PlottingServices
{
    /// <summary>Whether a plot is running; the stand-in never plots.</summary>
    public enum ProcessPlotState { NotPlotting = 0, ForegroundPlotting = 1, BackgroundPlotting = 2 }
}

namespace Autodesk.AutoCAD.Publishing
{
    /// <summary>Kinds of sheets a publish job writes; the stand-in publishes nothing.</summary>
    public enum SheetType { SingleDwf = 0, MultiDwf = 1, OriginalDevice = 2, SingleDwfx = 3, MultiDwfx = 4, SinglePdf = 5, MultiPdf = 6 }
}
