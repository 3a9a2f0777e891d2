/*
 * Copies the selected model-space entities into a new block on a new layer with a unique `BG_nnnn`
 * name, and inserts that block shifted away from the originals by an offset vector kept in a
 * dictionary. It then builds nine paper-space viewports on a 3×3 grid inside a rectangle the user
 * picks: five orthographic views form a cross and four isometric views fill the corners. Within
 * one transaction it also freezes the new layer in every viewport that already exists. After the
 * commit it queues command-line input so each new viewport shows only the new layer, in a 2D
 * visual style. `ReadFromDictionary` and `SaveToDictionary` share the dictionary key, so the
 * offset is computed once from the drawing extents and reused on later runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

using mInitialize = meldaNix.ToolMain.mInitialize;
using AcObjectExtensions;
using pxCommands.ViewPortBaugruppe;
using acMain;

namespace pxCommands
{
    /// <summary>
    /// Holds the `pxBgToLout` command; the shared state is the two static fields below.
    /// </summary>
    class SplitForBGLayout : acMain.acMain 
    {

        /// <summary>
        /// Key under which `dtGetOrCreateDictionary` finds or makes the dictionary that holds the
        /// base offset vector.
        /// </summary>
        private static string _DictKeyForPXBGBASEVECTOR = "PXBGBASEVECTOR";
        /// <summary>
        /// Offset from the selection's center to the block reference's insertion point; it is
        /// reassigned from the dictionary on every run.
        /// </summary>
        private static Autodesk.AutoCAD.Geometry.Vector3d _AddVec;

        /// <summary>
        /// `NoTileMode` lets the command start only in a layout (`TILEMODE` 0); `SplitIt` switches
        /// to model space for selection and then back.
        /// </summary>
        [CommandMethod("pxBgToLout", CommandFlags.NoTileMode)]
        public void cmspxBGtoLayout()
        {
            SplitIt();
        }

        public static void SplitIt()
        {

            // Called before any use of `mInitialize._ed`, `_db` or `_doc` below.
            acMain.acMain._myInit();

            var promptOptFirstPoint = new Autodesk.AutoCAD.EditorInput.PromptPointOptions("\nAnsichten Positionierung - Erster Punkt: ");
            var promptResFirstPoint = mInitialize._ed.GetPoint(promptOptFirstPoint);
            if (promptResFirstPoint.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
            {
                return;
            }
            var FirstPoint = promptResFirstPoint.Value;

            // A corner prompt draws a dashed rubber-band rectangle from the first point, which
            // outlines the area for the viewport grid.
            var promptOptSecondPoint = new Autodesk.AutoCAD.EditorInput.PromptCornerOptions("\nAnsichten Positionierung - Zweiter Punkt: ", FirstPoint);
            promptOptSecondPoint.UseDashedLine = true;

            var promptResSecondPoint = mInitialize._ed.GetCorner(promptOptSecondPoint);
            if (promptResSecondPoint.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
            {
                return;
            }
            var SecondPoint = promptResSecondPoint.Value;

            // The rectangle's center becomes the center of the middle grid cell, where the front
            // view goes.
            var MidPoint = FirstPoint.dtGetMidPointTo(SecondPoint);

            double DeltaY = Math.Abs(SecondPoint.Y - FirstPoint.Y);
            double DeltaX = Math.Abs(SecondPoint.X - FirstPoint.X);

            // Splits the rectangle into a 3×3 grid. For a 300 × 210 pick, `DX`=100 and `DY`=70, so
            // each cell is 100 × 70.
            double DY = DeltaY / 3;
            double DX = DeltaX / 3;

            Autodesk.AutoCAD.Geometry.Vector3d VecTowardRight = new Autodesk.AutoCAD.Geometry.Vector3d(DX, 0, 0);
            Autodesk.AutoCAD.Geometry.Vector3d VecTowardTop = new Autodesk.AutoCAD.Geometry.Vector3d(0, DY, 0);
            // Half a cell; a cell center plus this vector and minus it gives the two opposite
            // viewport corners, e.g. ±(50,35) in the example above.
            Autodesk.AutoCAD.Geometry.Vector3d VecCenterOffset = new Autodesk.AutoCAD.Geometry.Vector3d(DX / 2, DY / 2, 0);
            Autodesk.AutoCAD.Geometry.Vector3d VecCenterOffsetDown = new Autodesk.AutoCAD.Geometry.Vector3d((DX / 2) * -1, (DY / 2) * -1, 0);

            string _CtabName = (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CTAB");
            // Repeats until `CTAB` reads Model, setting `TILEMODE` to 1 so the selection below is
            // made in model space.
            while (_CtabName.ToUpper() != "MODEL")
            {
                using (var t = mInitialize._db.TransactionManager.StartTransaction())
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("CTAB", "Model");
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("TILEMODE", 1);
                    t.Commit();
                }
                _CtabName = (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CTAB");
            }

            // Selection is taken in model space; cancelling here leaves the drawing in model space
            // with nothing created.
            var promptSelectionResult = mInitialize._ed.dtSelectObjects("*", "\nBaugruppenelemente wählen: ", true);
            if (promptSelectionResult.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
            {
                return;
            }

            Autodesk.AutoCAD.Geometry.Point3d _CurPnt;
            _CurPnt = new Autodesk.AutoCAD.Geometry.Point3d();

            List<int> nViewPortNrToBeActivated = new List<int>();
            List<double> ScaleList = new List<double>();
            string NewLayerName = "";
            using (Transaction t = mInitialize._db.TransactionManager.StartTransaction())
            {
                var AcadLayers = mInitialize._db.dtGetLayers(t);
                var AcadBlocks = mInitialize._db.dtGetBlockNames(t, false);

                // The same name is used for both the layer and the block, so it must be free in
                // both tables. If `BG_0001` exists as either, it tries `BG_0002`, and so on.
                string LayerPrefix = "BG_";
                int s = 1;
                NewLayerName = LayerPrefix + s.ToString().PadLeft(4, '0');
                while (AcadLayers.ContainsKey(NewLayerName) == true || AcadBlocks.Contains(NewLayerName) == true)
                {
                    s++;
                    NewLayerName = LayerPrefix + s.ToString().PadLeft(4, '0');
                }



                // Its id is handed to each viewport's `SetLayer` call below.
                ObjectId HatchFreezeLayerId = mInitialize._db.dtGetLayerTableRecord(t, "Mansfen", true);

                ObjectId RenderLayerId = mInitialize._db.dtAddLayer(t, NewLayerName);
                var _LayerTableRecord = (LayerTableRecord)t.GetObject(RenderLayerId, OpenMode.ForWrite);
                // Color index 111 is set on the new layer.
                _LayerTableRecord.Color = ((short)111).dtConvertToAcColor();
                _LayerTableRecord.Close();

                List<Entity> _NewBlockEntities = new List<Entity>();
                ObjectIdCollection AcadEntities = promptSelectionResult.dtToObjectIdCollection();
                // Bounds start at opposite extremes so the first entity's extents replace them;
                // afterwards they hold the union box of all selected entities.
                double minX = Double.MaxValue;
                double maxX = Double.MinValue;
                double minY = Double.MaxValue;
                double maxY = Double.MinValue;
                double minZ = Double.MaxValue;
                double maxZ = Double.MinValue;
                foreach (ObjectId itm in AcadEntities)
                {
                    var _AcadEntity = (Entity)t.GetObject(itm, OpenMode.ForWrite);
                    var _GeoExtents = _AcadEntity.GeometricExtents;

                    if (_GeoExtents.MinPoint.X < minX)
                    {
                        minX = _GeoExtents.MinPoint.X;
                    }
                    if (_GeoExtents.MinPoint.Y < minY)
                    {
                        minY = _GeoExtents.MinPoint.Y;
                    }
                    if (_GeoExtents.MinPoint.Z < minZ)
                    {
                        minZ = _GeoExtents.MinPoint.Z;
                    }

                    if (_GeoExtents.MaxPoint.X > maxX)
                    {
                        maxX = _GeoExtents.MaxPoint.X;
                    }
                    if (_GeoExtents.MaxPoint.Y > maxY)
                    {
                        maxY = _GeoExtents.MaxPoint.Y;
                    }
                    if (_GeoExtents.MaxPoint.Z > maxZ)
                    {
                        maxZ = _GeoExtents.MaxPoint.Z;
                    }

                    // The clone is an in-memory copy not yet in the database; it is moved to the
                    // new layer and later passed to `dtAddBlock` as block content.
                    var CloneEntity = (Entity)_AcadEntity.Clone();
                    CloneEntity.Layer = NewLayerName;
                    _NewBlockEntities.Add(CloneEntity);
                    _AcadEntity.Close();
                }

                // Center of the union box, used as the block's base point and later shifted. For X
                // extents from 0 to 40, X is 20.
                _CurPnt = new Autodesk.AutoCAD.Geometry.Point3d((minX + maxX) / 2, (minY + maxY) / 2, (minZ + maxZ) / 2);

                var NewBlockTableRecordId = mInitialize._db.dtAddBlock(t, NewLayerName, _NewBlockEntities, _CurPnt);


                // A zero-length result means no vector is stored yet, because `ReadFromDictionary`
                // then returns the default zero vector.
                _AddVec = ReadFromDictionary(t);

                if (_AddVec.Length == 0.0)
                {
                    // Uses the diagonal of the drawing extents, e.g. (0,0,0)–(500,300,0) gives
                    // (500,300,0). It is saved so later runs reuse the same shift.
                    _AddVec = mInitialize._db.Extmin.GetVectorTo(mInitialize._db.Extmax).MultiplyBy(1);
                    SaveToDictionary(t, _AddVec);
                }

                // Because the block's base point is the selection's center, the inserted copy is
                // centered on this point; every viewport targets it.
                _CurPnt = _CurPnt.Add(_AddVec);



                var BlockRef = new BlockReference(_CurPnt, NewBlockTableRecordId);
                BlockRef.Layer = NewLayerName;
                var AcadModelSpace = mInitialize._db.dtGetModelSpace(t);
                AcadModelSpace.dtAppendEntity(t, BlockRef);
                BlockRef.Close();
                AcadModelSpace.Close();





                // Inner transaction that switches back to paper space (`TILEMODE` 0) before the
                // viewports are created.
                using (var _T = mInitialize._db.TransactionManager.StartTransaction())
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("TILEMODE", 0);
                    _T.Commit();
                }




                // Runs before the new viewports exist, so only earlier viewports in every layout
                // get the new layer frozen and stop showing the copy.
                var _LayoutIds = mInitialize._db.dtGetLayouts(t);
                foreach (KeyValuePair<string, ObjectId> itm in _LayoutIds)
                {
                    var _Layout = (Layout)t.GetObject(itm.Value, OpenMode.ForWrite);
                    ObjectIdCollection ViewPortIds = _Layout.GetViewports();
                    foreach (ObjectId itmVP in ViewPortIds)
                    {
                        var _VP = (Viewport)t.GetObject(itmVP, OpenMode.ForWrite);

                        var FrozenLayers = _VP.GetFrozenLayers();
                        FrozenLayers.Add(RenderLayerId);
                        _VP.FreezeLayersInViewport(FrozenLayers.GetEnumerator());

                        _VP.Close();
                    }
                    _Layout.Close();
                }






                // Middle cell of the grid; the other cells are reached by adding or subtracting
                // one `VecTowardRight` and/or `VecTowardTop`.
                var CenterPnt = MidPoint;

                // Each view gets the target point and the lower-left and upper-right corners of
                // its cell. The first `SetScale` fits it to the selection's X, Y and Z sizes.
                var FrontView = new BGViewPort_FrontView(_CurPnt, CenterPnt.Add(VecCenterOffsetDown), CenterPnt.Add(VecCenterOffset));
                FrontView.SetScale(maxX - minX, maxY - minY, maxZ - minZ);
                FrontView.SetLayer(HatchFreezeLayerId);
                ScaleList.Add(FrontView.Scale);
                nViewPortNrToBeActivated.Add(FrontView.Number);

                // The left view goes in the cell right of center, and the right view in the cell
                // left of center.
                var LeftView = new BGViewPort_LeftView(_CurPnt, CenterPnt.Add(VecTowardRight).Add(VecCenterOffsetDown), CenterPnt.Add(VecTowardRight).Add(VecCenterOffset));
                LeftView.SetScale(maxX - minX, maxY - minY, maxZ - minZ);
                LeftView.SetLayer(HatchFreezeLayerId);
                ScaleList.Add(LeftView.Scale);
                nViewPortNrToBeActivated.Add(LeftView.Number);


                var RightView = new BGViewPort_RightView(_CurPnt, CenterPnt.Add(VecTowardRight.Negate()).Add(VecCenterOffsetDown), CenterPnt.Add(VecTowardRight.Negate()).Add(VecCenterOffset));
                RightView.SetScale(maxX - minX, maxY - minY, maxZ - minZ);
                RightView.SetLayer(HatchFreezeLayerId);
                ScaleList.Add(RightView.Scale);
                nViewPortNrToBeActivated.Add(RightView.Number);

                // The top view goes in the cell below center, and the bottom view in the cell
                // above.
                var TopView = new BGViewPort_TopView(_CurPnt, CenterPnt.Add(VecTowardTop.Negate()).Add(VecCenterOffsetDown), CenterPnt.Add(VecTowardTop.Negate()).Add(VecCenterOffset));
                TopView.SetScale(maxX - minX, maxY - minY, maxZ - minZ);
                TopView.SetLayer(HatchFreezeLayerId);
                ScaleList.Add(TopView.Scale);
                nViewPortNrToBeActivated.Add(TopView.Number);

                var BottomView = new BGViewPort_BottomView(_CurPnt, CenterPnt.Add(VecTowardTop).Add(VecCenterOffsetDown), CenterPnt.Add(VecTowardTop).Add(VecCenterOffset));
                BottomView.SetScale(maxX - minX, maxY - minY, maxZ - minZ);
                BottomView.SetLayer(HatchFreezeLayerId);
                ScaleList.Add(BottomView.Scale);
                nViewPortNrToBeActivated.Add(BottomView.Number);


                // These are paired by index with `ViewPosition`: (1,1,1) gets the lower-right
                // cell, (-1,1,1) upper-right, (1,-1,1) lower-left and (-1,-1,1) upper-left.
                var IsoViewDirections = new List<Autodesk.AutoCAD.Geometry.Vector3d>() { new Autodesk.AutoCAD.Geometry.Vector3d(1, 1, 1), new Autodesk.AutoCAD.Geometry.Vector3d(-1, 1, 1), new Autodesk.AutoCAD.Geometry.Vector3d(1, -1, 1), new Autodesk.AutoCAD.Geometry.Vector3d(-1, -1, 1) };

                // After an ascending sort the first entry is the smallest fitted scale, e.g. 0.5
                // from {0.8, 0.5, 0.6}. Applying it to all five orthographic views gives them one
                // common scale.
                ScaleList.Sort();
                var ScaleCommon = ScaleList[0];

                FrontView.SetScale(ScaleCommon);
                LeftView.SetScale(ScaleCommon);
                RightView.SetScale(ScaleCommon);
                TopView.SetScale(ScaleCommon);
                BottomView.SetScale(ScaleCommon);

                FrontView.Close();
                LeftView.Close();
                RightView.Close();
                TopView.Close();
                BottomView.Close();

                // Index into `ViewPosition`; both lists have four entries, so each isometric
                // direction gets its own corner.
                int i = 0;
                List<Autodesk.AutoCAD.Geometry.Point3d> ViewPosition = new List<Autodesk.AutoCAD.Geometry.Point3d>()
                {
                    CenterPnt.Add(VecTowardTop.Negate()).Add(VecTowardRight),
                    CenterPnt.Add(VecTowardTop).Add(VecTowardRight),
                    CenterPnt.Add(VecTowardTop.Negate()).Add(VecTowardRight.Negate()),
                    CenterPnt.Add(VecTowardTop).Add(VecTowardRight.Negate())
                };

                foreach (Autodesk.AutoCAD.Geometry.Vector3d itm2 in IsoViewDirections)
                {
                    var Position = ViewPosition[i];
                    i++;

                    var IsView = new BGViewPort_NonOrthoView(_CurPnt, itm2, Position.Add(VecCenterOffsetDown), Position.Add(VecCenterOffset));

                    // Isometric views keep their own fitted scale and are not included in
                    // `ScaleList`.
                    IsView.SetScale(maxX - minX, maxY - minY, maxZ - minZ);
                    IsView.SetLayer(HatchFreezeLayerId);
                    nViewPortNrToBeActivated.Add(IsView.Number);
                    IsView.Close();
                }



                // Commits the block, the insertion, the layer freezes and the viewports before the
                // queued command strings below run.
                t.Commit();




            }






            // `SendStringToExecute` queues input that runs after this command ends. For each
            // viewport number it enters model space and sets `CVPORT` to that viewport. `VPLAYER`
            // then freezes all layers and thaws the new one in the current viewport, the visual
            // style is set to 2D, and it returns to paper space.
            foreach (var itm in nViewPortNrToBeActivated)
            {
                mInitialize._doc.SendStringToExecute("_mspace ", true, false, true);

                mInitialize._doc.SendStringToExecute("CVPORT ", true, false, true);
                mInitialize._doc.SendStringToExecute(itm.ToString() + " ", true, false, true);
                mInitialize._doc.SendStringToExecute("_vplayer ", true, false, true);
                mInitialize._doc.SendStringToExecute("_f ", true, false, true);
                mInitialize._doc.SendStringToExecute("*\n", true, false, true);
                mInitialize._doc.SendStringToExecute("_c ", true, false, true);
                mInitialize._doc.SendStringToExecute("_t ", true, false, true);
                mInitialize._doc.SendStringToExecute(NewLayerName + "\n", true, false, true);
                mInitialize._doc.SendStringToExecute("_c ", true, false, true);
                mInitialize._doc.SendStringToExecute(" ", true, false, true);
                mInitialize._doc.SendStringToExecute("_-visualstyles ", true, false, true);
                mInitialize._doc.SendStringToExecute("_c ", true, false, true);
                mInitialize._doc.SendStringToExecute("_2d ", true, false, true);
                mInitialize._doc.SendStringToExecute("_pspace ", true, false, true);
            }
        }



        /// <summary>
        /// Writes the vector's X, Y and Z as an Xrecord under the entry `VECTOR`, replacing any
        /// earlier entry. If no dictionary id comes back, nothing is written.
        /// </summary>
        static void SaveToDictionary(Transaction _t, Autodesk.AutoCAD.Geometry.Vector3d _Vector)
        {
            ObjectId _DictionaryId = mInitialize._db.dtGetOrCreateDictionary(_t, _DictKeyForPXBGBASEVECTOR);

            if (_DictionaryId != ObjectId.Null)
            {

                var _Dict = (DBDictionary)_t.GetObject(_DictionaryId, OpenMode.ForWrite);

                var _Xrecord = Helper.MakeXRecord(new Object[] { _Vector.X, _Vector.Y, _Vector.Z });
                _Dict.SetAt("VECTOR", _Xrecord);
                _Xrecord.Close();

                _Dict.Close();
            }
        }
        /// <summary>
        /// Returns the zero vector when the dictionary id is null or the dictionary has no entries.
        /// Otherwise each entry's Xrecord is read and the last one read sets the result.
        /// </summary>
        static Autodesk.AutoCAD.Geometry.Vector3d ReadFromDictionary(Transaction _t)
        {
            Autodesk.AutoCAD.Geometry.Vector3d _Vector = new Autodesk.AutoCAD.Geometry.Vector3d();
            ObjectId _DictionaryId = mInitialize._db.dtGetOrCreateDictionary(_t, _DictKeyForPXBGBASEVECTOR);

            if (_DictionaryId != ObjectId.Null)
            {

                var _Dict = (DBDictionary)_t.GetObject(_DictionaryId, OpenMode.ForRead);

                foreach (var itm in _Dict)
                {
                    var Value = itm.Value;

                    var _Xrecord = (Xrecord)_t.GetObject(Value, OpenMode.ForRead);
                    List<double> _DList = new List<double>();
                    foreach (var itm1 in _Xrecord.Data)
                    {
                        if (itm1.TypeCode == (int)DxfCode.Text)
                        {
                            string strValue = (string)itm1.Value;
                        }
                        // Only values with the `ExtendedDataReal` code are collected as vector
                        // components, in stored order.
                        if (itm1.TypeCode == (int)DxfCode.ExtendedDataReal)
                        {
                            _DList.Add(Convert.ToDouble(itm1.Value));
                        }
                    }
                    // Takes the first three collected reals. An Xrecord with fewer than three
                    // throws `ArgumentOutOfRangeException` from list indexing.
                    _Vector = new Autodesk.AutoCAD.Geometry.Vector3d(_DList[0], _DList[1], _DList[2]);
                }
                _Dict.Close();
            }
            return _Vector;
        }

    }
}
