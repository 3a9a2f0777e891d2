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
            // The dimension style table stays empty here, unlike a new AutoCAD drawing, which has
            // a Standard dimension style.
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
            // Layout1 as AutoCAD shows it: the paper-space viewport (number 1) over the sheet and one floating viewport at 1:1.
            ps.AppendEntity(new Viewport { CenterPoint = new Point3d(148.5, 105, 0), Width = 297, Height = 210, ViewCenter = new Point2d(148.5, 105), ViewHeight = 210 });
            ps.AppendEntity(new Viewport { CenterPoint = new Point3d(148.5, 105, 0), Width = 277, Height = 190, ViewHeight = 190 });
            db._paperLayout = layout1.ObjectId;
            db.CurrentSpaceId = bt[BlockTableRecord.ModelSpace];
        }
    }
}
