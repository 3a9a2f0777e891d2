// Stand-in for AutoCAD's Autodesk.AutoCAD.GraphicsInterface and custom object snap (not Autodesk's code):
// no renderer; what is drawn through WorldGeometry is printed by the host, one line a primitive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public abstract partial class Drawable : RXObject
    {
        public virtual ObjectId Id => ObjectId.Null;
        public virtual bool IsPersistent => !Id.IsNull;
    }

    public partial class SubEntityTraits
    {
        public short Color { get; set; } = 7;
        public Colors.EntityColor TrueColor { get; set; }
        public ObjectId LayerId { get; set; }
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
        public FillType FillType { get; set; }
        public Transparency Transparency { get; set; }
    }

    public partial struct Transparency { public Transparency(byte alpha) { Alpha = alpha; } public byte Alpha { get; } }
    public enum FillType { FillAlways = 1, FillNever = 2 }

    public partial class Geometry
    {
        internal readonly List<string> Lines = new List<string>();
        internal SubEntityTraits Traits;
        static string F(double d) => Host.Dump.N(d);
        static string P(Point3d p) => Host.Dump.P(p);
        void Add(string s) => Lines.Add(s + " colour " + (Traits?.Color ?? 7));
        public bool Circle(Point3d center, double radius, Vector3d normal) { Add("circle " + P(center) + " r=" + F(radius)); return true; }
        public bool Polyline(Point3dCollection points, Vector3d normal, IntPtr subEntityMarker) { Add("polyline " + string.Join(" ", points.Cast<Point3d>().Select(P))); return true; }
        public bool Polygon(Point3dCollection points) { Add("polygon " + string.Join(" ", points.Cast<Point3d>().Select(P))); return true; }
        public bool WorldLine(Point3d startPoint, Point3d endPoint) { Add("line " + P(startPoint) + " " + P(endPoint)); return true; }
        public bool Text(Point3d position, Vector3d normal, Vector3d direction, double height, double width, double oblique, string message)
        { Add("text \"" + message + "\" at " + P(position) + " h=" + F(height)); return true; }
        public bool Text(Point3d position, Vector3d normal, Vector3d direction, string message, bool raw, TextStyle textStyle)
        { Add("text \"" + message + "\" at " + P(position) + " h=" + F(textStyle?.TextSize ?? 0)); return true; }
        public bool Draw(Drawable value) { Add("drawable " + value.GetType().Name); return true; }
        /// <summary>
        /// Model transforms are dropped here, so geometry drawn after a push prints untransformed;
        /// AutoCAD applies the pushed matrix to everything drawn until the matching pop.
        /// </summary>
        public void PushModelTransform(Matrix3d matrix) { }
        public void PopModelTransform() { }
        // The stand-in draws in world coordinates (its eye is the world): these pushes leave positions and directions as they are.
        public bool PushOrientationTransform(OrientationBehavior behavior) => true;
        public bool PushPositionTransform(PositionBehavior behavior, Point3d offset) => true;
    }

    public enum OrientationBehavior { DoNotOrient = 0, Screen = 1, Eye = 2, World = 3 }
    public enum PositionBehavior { Screen = 0, Eye = 1, World = 2 }

    public partial class WorldGeometry : Geometry { }
    public partial class ViewportGeometry : Geometry { }

    public partial class TextStyle
    {
        public double TextSize { get; set; } = 1;
        public double XScale { get; set; } = 1;
        public string FileName { get; set; } = "txt";
        public FontDescriptor Font { get; set; }
    }

    public partial struct FontDescriptor
    {
        public FontDescriptor(string typeFace, bool bold, bool italic, int characterSet, int pitchAndFamily)
        { TypeFace = typeFace; Bold = bold; Italic = italic; CharacterSet = characterSet; PitchAndFamily = pitchAndFamily; }
        public string TypeFace { get; } public bool Bold { get; } public bool Italic { get; } public int CharacterSet { get; } public int PitchAndFamily { get; }
    }

    public partial class Context { public Database Database => HostApplicationServices.WorkingDatabase; public bool IsPlotGeneration => false; }

    public partial class WorldDraw
    {
        internal WorldDraw() { Geometry = new WorldGeometry(); Geometry.Traits = SubEntityTraits; }
        public WorldGeometry Geometry { get; }
        public WorldGeometry RawGeometry => Geometry;
        public SubEntityTraits SubEntityTraits { get; } = new SubEntityTraits();
        public Context Context { get; } = new Context();
        public RegenType RegenType => RegenType.StandardDisplay;
        /// <summary>
        /// Always false here; in AutoCAD it becomes true when the user interrupts a regeneration.
        /// </summary>
        public bool RegenAbort => false;
        internal IEnumerable<string> Output => Geometry.Lines;
    }

    public enum RegenType { StandardDisplay = 2, HideOrShadeCommand = 3, RenderCommand = 4, ForExplode = 5 }

    public partial class Viewport
    {
        public Vector3d ViewDirection => Vector3d.ZAxis;
        public Matrix3d EyeToWorldTransform => Matrix3d.Identity;
        public Matrix3d WorldToEyeTransform => Matrix3d.Identity;
        public Point2d GetNumPixelsInUnitSquare(Point3d point) => new Point2d(1, 1);
        public Point3d CameraLocation => new Point3d(0, 0, 1);
        public Point3d CameraTarget => Point3d.Origin;
    }

    public partial class ViewportDraw
    {
        internal ViewportDraw() { Geometry = new ViewportGeometry(); Geometry.Traits = SubEntityTraits; }
        public Viewport Viewport { get; } = new Viewport();
        public ViewportGeometry Geometry { get; }
        public SubEntityTraits SubEntityTraits { get; } = new SubEntityTraits();
        public Context Context { get; } = new Context();
        internal IEnumerable<string> Output => Geometry.Lines;
    }

    public abstract partial class Glyph : Drawable
    {
        public abstract void SetLocation(Point3d point);
        protected abstract void SubViewportDraw(ViewportDraw vd);
        /// <summary>Draws the glyph; the host prints what it draws.</summary>
        public IEnumerable<string> ViewportDraw()
        {
            var vd = new ViewportDraw();
            SubViewportDraw(vd);
            return vd.Output;
        }
    }

    public abstract partial class Overrule : RXObject
    {
        internal static readonly List<KeyValuePair<RXClass, Overrule>> Registered = new List<KeyValuePair<RXClass, Overrule>>();
        public static bool Overruling { get; set; }
        /// <summary>
        /// addAtLast is ignored here, so the overrule is always appended, whereas AutoCAD puts it
        /// at the front of the chain when addAtLast is false.
        /// </summary>
        public static void AddOverrule(RXClass targetClass, Overrule overrule, bool addAtLast)
        {
            Registered.Add(new KeyValuePair<RXClass, Overrule>(targetClass, overrule));
        }
        public static void RemoveOverrule(RXClass targetClass, Overrule overrule)
        {
            Registered.RemoveAll(p => p.Key == targetClass && ReferenceEquals(p.Value, overrule));
        }
        /// <summary>
        /// The subject is ignored here: this is true when any overrule of that class is registered,
        /// whereas AutoCAD asks whether one applies to the given subject.
        /// </summary>
        public static bool HasOverrule(RXObject subject, RXClass overruleClass) => Registered.Any(p => p.Value.GetRXClass() == overruleClass);
        public void SetIdFilter(ObjectId[] ids) { _ids = ids; }
        public void SetXDataFilter(string appName) { _xdata = appName; }
        public void SetCustomFilter() { _custom = true; }
        internal ObjectId[] _ids; internal string _xdata; internal bool _custom;
        public virtual bool IsApplicable(RXObject overruledSubject) => true;
        internal bool Applies(DBObject o)
        {
            if (_ids != null && !_ids.Contains(o.ObjectId)) return false;
            if (_xdata != null && o.GetXDataForApplication(_xdata) == null) return false;
            if (_custom && !IsApplicable(o)) return false;
            return true;
        }
    }

    public abstract partial class DrawableOverrule : Overrule
    {
        /// <summary>Draws the drawable itself, as AutoCAD does when an overrule hands it on (printed as one "drawable" line).</summary>
        public virtual bool WorldDraw(Drawable drawable, WorldDraw wd) => wd.Geometry.Draw(drawable);
        public virtual void ViewportDraw(Drawable drawable, ViewportDraw vd) { }
        public virtual int SetAttributes(Drawable drawable, DrawableTraits traits) => 0;
    }

    public partial class DrawableTraits { }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    using Autodesk.AutoCAD.GraphicsInterface;

    public partial class ObjectSnapContext
    {
        internal ObjectSnapContext(Entity picked, Point3d pickPoint, Point3d lastPoint) { PickedObject = picked; PickPoint = pickPoint; LastPoint = lastPoint; }
        public Entity PickedObject { get; }
        public Point3d PickPoint { get; }
        public Point3d LastPoint { get; }
        public Matrix3d XTransform => Matrix3d.Identity;
        public bool Bounded => true;
    }

    public partial class ObjectSnapInfo
    {
        public Point3dCollection SnapPoints { get; } = new Point3dCollection();
        public Vector3dCollection SnapVectors { get; } = new Vector3dCollection();
    }

    public delegate void AddObjectSnapInfo(ObjectSnapContext context, ObjectSnapInfo result);

    public partial class CustomObjectSnapMode : IDisposable
    {
        internal static readonly List<CustomObjectSnapMode> All = new List<CustomObjectSnapMode>();
        internal readonly List<KeyValuePair<Type, AddObjectSnapInfo>> Callbacks = new List<KeyValuePair<Type, AddObjectSnapInfo>>();

        public CustomObjectSnapMode(string globalModeString, string localModeString, string toolTipString, Glyph glyph)
        {
            GlobalModeString = globalModeString; LocalModeString = localModeString; ToolTipString = toolTipString; Glyph = glyph;
            All.RemoveAll(m => m.GlobalModeString == globalModeString);
            All.Add(this);
        }
        public string GlobalModeString { get; }
        public string LocalModeString { get; }
        public string ToolTipString { get; }
        public Glyph Glyph { get; }
        public static int GlyphSize => 5;
        public void ApplyToEntityType(RXClass entityType, AddObjectSnapInfo function) => Callbacks.Add(new KeyValuePair<Type, AddObjectSnapInfo>(entityType.Type, function));
        public void RemovedFromEntityType(RXClass entityType) => Callbacks.RemoveAll(c => c.Key == entityType.Type);

        public static void Activate(string globalModeString) { var m = All.FirstOrDefault(x => x.GlobalModeString == globalModeString); if (m != null) m.Active = true; }
        public static void Deactivate(string globalModeString) { var m = All.FirstOrDefault(x => x.GlobalModeString == globalModeString); if (m != null) m.Active = false; }
        public static bool IsActive(string globalModeString) => All.Any(x => x.GlobalModeString == globalModeString && x.Active);
        internal bool Active;
        public static IEnumerable<string> Registered => All.Select(m => m.GlobalModeString);
        public void Dispose() { }
    }
}

namespace Autodesk.AutoCAD.AcInfoCenterConn
{
    public partial class InfoCenterManager
    {
        public PaletteManager PaletteManager { get; } = new PaletteManager();
    }

    public partial class PaletteManager
    {
        public void ShowBalloon(Autodesk.Internal.InfoCenter.ResultItem item) => Console.WriteLine("[InfoCenter] " + item.Category + ": " + item.Title + " (" + item.TooltipText + ")");
    }
}

namespace Autodesk.Internal.InfoCenter
{
    public partial class ResultClickEventArgs : EventArgs { }

    public partial class ResultItem
    {
        public string Category { get; set; }
        public string Title { get; set; }
        public Uri Uri { get; set; }
        public string TooltipText { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsNew { get; set; }
        public event EventHandler<ResultClickEventArgs> ResultClicked;
        internal void Click() => ResultClicked?.Invoke(this, new ResultClickEventArgs());
    }
}
