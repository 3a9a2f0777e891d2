// Stand-in for AutoCAD's new drawing (not Autodesk's code): layer "0", model space, one paper-space layout, text style Standard.
using System;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum DwgVersion { Current = 31, AC1015 = 23, AC1021 = 27, AC1024 = 29, AC1027 = 31, Newest = 31 }

    internal static class DrawingDefaults
    {
        internal static void Build(Database db)
        {
            var lt = (LayerTable)db.LayerTableId.Target;
            var layer0 = new LayerTableRecord { Name = "0" };
            db.Clayer = lt.Add(layer0);
            var ltt = (LinetypeTable)db.LinetypeTableId.Target;
            ltt.Add(new LinetypeTableRecord { Name = "ByBlock" });
            ltt.Add(new LinetypeTableRecord { Name = "ByLayer" });
            ltt.Add(new LinetypeTableRecord { Name = "Continuous", AsciiDescription = "Solid line" });
            var tst = (TextStyleTable)db.TextStyleTableId.Target;
            db.Textstyle = tst.Add(new TextStyleTableRecord { Name = "Standard" });
            var bt = (BlockTable)db.BlockTableId.Target;
            bt.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            var ps = new BlockTableRecord { Name = BlockTableRecord.PaperSpace };
            bt.Add(ps);
            var nod = (DBDictionary)db.NamedObjectsDictionaryId.Target;
            var layouts = new DBDictionary();
            db.LayoutDictionaryId = nod.SetAt("ACAD_LAYOUT", layouts);
            var model = new Layout { LayoutName = "Model", TabOrder = 0 };
            layouts.SetAt("Model", model);
            model.BlockTableRecordId = bt[BlockTableRecord.ModelSpace];
            ((BlockTableRecord)bt[BlockTableRecord.ModelSpace].Target).LayoutId = model.ObjectId;
            var layout1 = new Layout { LayoutName = "Layout1", TabOrder = 1 };
            layouts.SetAt("Layout1", layout1);
            layout1.BlockTableRecordId = ps.ObjectId;
            ps.LayoutId = layout1.ObjectId;
            db.CurrentSpaceId = bt[BlockTableRecord.ModelSpace];
        }
    }

    public partial class PlotSettings : DBObject
    {
        public string PlotSettingsName { get; set; } = "";
        public bool ModelType => false;
    }

    public partial class Layout : PlotSettings
    {
        public string LayoutName { get; set; }
        public int TabOrder { get; set; }
        public ObjectId BlockTableRecordId { get; set; }
        public bool TabSelected { get; set; }
        public new bool ModelType => LayoutName == "Model";
        public ObjectIdCollection GetViewports()
        {
            var ids = new ObjectIdCollection();
            foreach (ObjectId id in (BlockTableRecord)BlockTableRecordId.Target)
                if (id.Target is Viewport) ids.Add(id);
            return ids;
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
        public double CustomScale { get => ViewHeight == 0 ? 1 : Height / ViewHeight; set => ViewHeight = Height / value; }
        public double TwistAngle { get; set; }
        public int Number { get; internal set; } = 2;
        public bool On { get; set; } = true;
        public bool Locked { get; set; }
        internal System.Collections.Generic.List<ObjectId> _frozen = new System.Collections.Generic.List<ObjectId>();
        public void FreezeLayersInViewport(System.Collections.IEnumerator layerIds) { while (layerIds.MoveNext()) { var id = (ObjectId)layerIds.Current; if (!_frozen.Contains(id)) _frozen.Add(id); } }
        public void ThawLayersInViewport(System.Collections.IEnumerator layerIds) { while (layerIds.MoveNext()) _frozen.Remove((ObjectId)layerIds.Current); }
        public bool IsLayerFrozenInViewport(ObjectId layerId) => _frozen.Contains(layerId);
        internal override System.Collections.Generic.IEnumerable<Point3d> ExtentPoints()
        {
            yield return CenterPoint - new Vector3d(Width / 2, Height / 2, 0);
            yield return CenterPoint + new Vector3d(Width / 2, Height / 2, 0);
        }
        internal override void Transform(Matrix3d m) => CenterPoint = CenterPoint.TransformBy(m);
    }

}
