/*
 * Extension methods on AutoCAD databases, layouts and viewports. They list the paper-space layouts
 * of a drawing and look them up or create them by name without regard to case. They also copy a
 * layout under a new name, switch a layout to another plot device with the closest matching paper,
 * freeze a layer in every viewport of a layout and compute a viewport's corner points. The name
 * lookups and dtLayoutCopy all build on dtGetLayouts, which reads the layout dictionary through
 * the caller's transaction, so each call needs an open transaction on the same database.
 */
using TENUMUnits = Autodesk.AutoCAD.DatabaseServices.PlotPaperUnit;
using TEXTENTS2D = Autodesk.AutoCAD.DatabaseServices.Extents2d;

using csExtensions;

using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;

namespace AcObjectExtensions {
    internal static class _Layout {
        //http://through-the-interface.typepad.com/through_the_interface/2007/08/points_to_consi.html
        /// <summary>
        /// Liste der ungültigen Zeichen, die als Namen für Layouts verwendet werden dürfen.
        /// </summary>
        internal static List<string> _InvalidLayoutNameCharActers = new List<string> { "<", ">", @"\", "\"", ":", ";", "?", "*", "|", ",", "=", "'" };

        /// <summary>
        /// Returns only the ObjectIds gathered by the dictionary overload, so the Model layout and
        /// erased entries are left out here as well.
        /// </summary>
        internal static List<ObjectId> dtGetLayouts(this Database _db, Transaction _tr, bool _ObjectIdsOnly) {
            List<ObjectId> cLayoutlist = new List<ObjectId>();
            foreach (KeyValuePair<string, ObjectId> kvp in dtGetLayouts(_db, _tr)) {
                cLayoutlist.Add(kvp.Value);
            }
            return cLayoutlist;
        }

        /// <summary>
        /// Maps each layout's name to its ObjectId by walking the database's layout dictionary,
        /// skipping the model-space entry and erased ids. Keys come from Layout.LayoutName, and
        /// Dictionary.Add throws if two layouts report the same name.
        /// </summary>
        internal static Dictionary<string, ObjectId> dtGetLayouts(this Database _db, Transaction _tr) {

            Dictionary<string, ObjectId> cLayoutDictionary = new Dictionary<string, ObjectId>();

            ObjectId LayoutDict = _db.LayoutDictionaryId;
            DBDictionary LayoutDictObj = (DBDictionary)_tr.GetObject(LayoutDict, OpenMode.ForRead);
            foreach (DBDictionaryEntry kvp in LayoutDictObj) {
                // The test runs on the upper-cased dictionary key, so "Model", "MODEL" and "model"
                // are all excluded.
                if (kvp.Key.ToString().ToUpper() != "MODEL") {
                    ObjectId LayId = kvp.Value;
                    if (!LayId.IsErased) {
                        Layout cLayout = (Layout)LayId.Open(OpenMode.ForRead);
                        cLayoutDictionary.Add(cLayout.LayoutName, LayId);
                        cLayout.Close();
                    }
                }
            }
            LayoutDictObj.Close();
            LayoutDictObj.Dispose();
            return cLayoutDictionary;
        }

        /// <summary>
        /// Duplicates a layout inside its own database under _NewName by a round trip through an
        /// empty in-memory database. The layout is cloned out, renamed there and cloned back into
        /// the source layout dictionary. Renaming before the return clone gives the copy a name of
        /// its own, so under DuplicateRecordCloning.Ignore it is not dropped as a duplicate of the
        /// original.
        /// </summary>
        internal static void dtLayoutCopy(this Layout _cLayout, Transaction _tr, string _NewName) {
            ObjectIdCollection cOids = new ObjectIdCollection();
            cOids.Add(_cLayout.ObjectId);

            Database cTempDb = new Database(true, true);
            IdMapping cIdMapping = new IdMapping();
            cIdMapping.DestinationDatabase = cTempDb;

            try {
                // Clone errors are swallowed; if nothing arrived, the name lookup in the temporary
                // transaction throws KeyNotFoundException.
                _cLayout.Database.WblockCloneObjects(cOids, cTempDb.LayoutDictionaryId, cIdMapping, DuplicateRecordCloning.Ignore, false);
            }
            catch {
            }
            // Reset so the collection holds only the renamed layout's id in the temporary
            // database.
            cOids = new ObjectIdCollection();

            using (Transaction cTra = cTempDb.TransactionManager.StartTransaction()) {
                Dictionary<string, ObjectId> LayoutDict = cTempDb.dtGetLayouts(cTra);
                cOids.Add(LayoutDict[_cLayout.LayoutName]);

                Layout cLay = (Layout)cTra.GetObject(LayoutDict[_cLayout.LayoutName], OpenMode.ForWrite);
                cLay.LayoutName = _NewName;
                cLay.Close();
                cTra.Commit();
                cTra.Dispose();
            }
            cIdMapping = new IdMapping();
            Database cDb = _cLayout.Database;
            cIdMapping.DestinationDatabase = cDb;
            try {
                cTempDb.WblockCloneObjects(cOids, cDb.LayoutDictionaryId, cIdMapping, DuplicateRecordCloning.Ignore, false);
            }
            catch {
            }
            // The temporary database is disposed only after the layout has been cloned back.
            cTempDb.Dispose();
        }

        /// <summary>
        /// Switches the layout to the plot device _StandardPC3 and picks the media on that device
        /// whose printable area best matches the layout's current one. Returns false only when the
        /// layout limits cannot be turned into extents. Returns true both after a switch and when
        /// the device is not in the device list, in which case the layout is left unchanged.
        /// </summary>
        internal static bool dtReplacePC3(this Layout _layout, string _StandardPC3) {
            Dictionary<string, Dictionary<string, Point2d>> cPc3_MediaNames = new Dictionary<string, Dictionary<string, Point2d>>();

            string sLayout = _layout.LayoutName.ToString();
            string sPC3 = _layout.PlotConfigurationName.ToString();

            Extents3d cPlotArea = new Extents3d();
            TEXTENTS2D cExtentds = _layout.Limits;

            try {
                cPlotArea = new Extents3d(_Point.dtToPoint3d(cExtentds.MinPoint), _Point.dtToPoint3d(cExtentds.MaxPoint));
            }
            catch {
                return false;
            }

            double PaperWidth = cPlotArea.MaxPoint.X - cPlotArea.MinPoint.X;
            double PaperHeight = cPlotArea.MaxPoint.Y - cPlotArea.MinPoint.Y;

            sPC3 = _StandardPC3;

            var device = PlotSettingsValidator.Current;
            var devices = device.GetPlotDeviceList();
            if (devices.Contains(sPC3)) {

                #region Größe des Zeichenbereich im Layout
                // Printable size on the old device (paper size minus margins), taken before the
                // device is changed.
                Point2d _originalSrcSize = GetPrintAreaSize(_layout.PlotPaperSize, _layout.PlotPaperMargins);
                double srcWidth = _originalSrcSize.X;
                double srcHeight = _originalSrcSize.Y;
                #endregion

                PlotSettings ps = _layout;
                // PlotSettingsValidator changes the layout object itself, so it must be open for
                // write before the device is set.
                _layout.UpgradeOpen();
                device.SetPlotConfigurationName(ps, sPC3, null);
                var mediaNames = device.GetCanonicalMediaNameList(ps);

                // Starting baseline: the distance between the new device's current paper size and
                // the old printable size, with the device's current media as the fallback choice.
                double _geringsterUnterschied = ps.PlotPaperSize.GetDistanceTo(_originalSrcSize);
                string _canonicalMediaName = ps.CanonicalMediaName;

                if (cPc3_MediaNames.ContainsKey(sPC3)) {
                    Dictionary<string, Point2d> kvp_canMedSizePair = cPc3_MediaNames[sPC3];
                    foreach (string sMedia in kvp_canMedSizePair.Keys) {
                        Point2d _Size = kvp_canMedSizePair[sMedia];

                        if (_Size.GetDistanceTo(_originalSrcSize) < _geringsterUnterschied) {
                            if ((_Double.dtEqual(_Size.X, _originalSrcSize.X, 50) && _Double.dtEqual(_Size.Y, _originalSrcSize.Y, 50)) ||
                                (_Double.dtEqual(_Size.Y, _originalSrcSize.X, 50) && _Double.dtEqual(_Size.X, _originalSrcSize.Y, 50))) {
                                _geringsterUnterschied = _Size.GetDistanceTo(_originalSrcSize);
                                _canonicalMediaName = sMedia;
                            }
                        }
                    }
                }
                else {
                    // Each media is set on the layout in turn so its printable size can be read. A
                    // media replaces the current choice only if it is closer than the best so far
                    // and both sides agree with the old size through _Double.dtEqual with 50. The
                    // sides may agree either as they are or with width and height swapped, so a
                    // portrait sheet can match a landscape one.
                    Dictionary<string, Point2d> cMedia_Pointpair = new Dictionary<string, Point2d>();
                    foreach (string item in mediaNames) {
                        device.SetCanonicalMediaName(ps, item);
                        if (!cMedia_Pointpair.ContainsKey(item)) {
                            Point2d _Size = GetPrintAreaSize(ps.PlotPaperSize, ps.PlotPaperMargins);
                            cMedia_Pointpair.Add(item, _Size);

                            if (_Size.GetDistanceTo(_originalSrcSize) < _geringsterUnterschied) {
                                if ((_Double.dtEqual(_Size.X, _originalSrcSize.X, 50) && _Double.dtEqual(_Size.Y, _originalSrcSize.Y, 50)) ||
                                    (_Double.dtEqual(_Size.Y, _originalSrcSize.X, 50) && _Double.dtEqual(_Size.X, _originalSrcSize.Y, 50))) {
                                    _geringsterUnterschied = _Size.GetDistanceTo(_originalSrcSize);
                                    _canonicalMediaName = item;
                                }
                            }
                        }
                    }
                    cPc3_MediaNames.Add(sPC3, cMedia_Pointpair);
                }

                // Applies the chosen media, since the loop leaves the last tried media set.
                device.SetCanonicalMediaName(ps, _canonicalMediaName);

                device.RefreshLists(ps);
            }
            return true;
        }

        /// <summary>
        /// Paper size minus the margins on both sides, with the margins' min and max each holding
        /// per-side amounts. Example: size (297, 210) with margins min (5, 7) and max (10, 12)
        /// gives (297 - 15, 210 - 19) = (282, 191).
        /// </summary>
        private static Point2d GetPrintAreaSize(Point2d _pSize, Extents2d _pMargins) {
            Point2d _pMin = _pMargins.MinPoint;
            Point2d _pMax = _pMargins.MaxPoint;
            double x = (_pMin.X + _pMax.X);
            double y = (_pMin.Y + _pMax.Y);

            return new Point2d(_pSize.X - x,
                               _pSize.Y - y);
        }

        /// <summary>
        /// https://www.cadtutor.net/forum/showthread.php?60189-Freezing-layer-in-ALL-viewports-and-then-making-new-viewports-have-that-same-property&highlight=Freezing+layer+ALL+viewports+newly+created
        /// </summary>
        internal static void dtFreezeLayerInAllViewPorts(this Layout _layout, Transaction _tr, ObjectId _LayerToFreezeId) {
            // Reads each viewport's frozen-layer list, adds the layer and writes the whole list
            // back, so layers already frozen there stay frozen.
            ObjectIdCollection viewportIds = _layout.GetViewports();
            foreach (ObjectId id in viewportIds) {
                Viewport viewport = (Viewport)_tr.GetObject(id, OpenMode.ForWrite);
                ObjectIdCollection frozenLayerIds = viewport.GetFrozenLayers();
                frozenLayerIds.Add(_LayerToFreezeId);
                viewport.FreezeLayersInViewport(frozenLayerIds.GetEnumerator());
                viewport.Close();
            }
        }

        /// <summary>
        /// Legt ein neues Layout mit dem Namen an, wenn kein Layout mit _LayoutName 
        /// vorhanden ist.
        /// _LayoutName findet Case-Insensitiv.
        /// </summary>
        /// <param name="_db">Datenbank</param>
        /// <param name="_tr">Transaktion</param>
        /// <param name="_LayoutName">Name des Layouts</param>
        /// <returns>Objekt-ID des neues Layouts</returns>
        internal static ObjectId dtAddLayout(this Database _db, Transaction _tr, string _LayoutName) {
            ObjectId cOid = ObjectId.Null;
            {
                // An existing layout whose upper-cased name matches is returned as is, so no
                // duplicate is created and the returned layout may be spelled differently.
                Dictionary<string, ObjectId> cloKVPs = _db.dtGetLayouts(_tr);
                cloKVPs = cloKVPs.dtKeyToUpper();
                if (cloKVPs.ContainsKey(_LayoutName.ToUpper())) {
                    return cloKVPs[_LayoutName.ToUpper()];
                }

                // Each new layout gets its own paper-space block table record, added to the block
                // table in this transaction before the layout is tied to it.
                BlockTableRecord cblk = new BlockTableRecord { Name = "*Paper_Space" };
                BlockTable _blkTab = (BlockTable)_tr.GetObject(_db.BlockTableId, OpenMode.ForWrite);
                _blkTab.Add(cblk);
                _tr.AddNewlyCreatedDBObject(cblk, true);

                ObjectId loid = cblk.ObjectId;
                cblk.Close();

                Layout cLay = new Layout {
                    LayoutName = _LayoutName
                };

                // The layout is entered into the layout dictionary bound to the new block record
                // and only then registered with the transaction.
                cLay.AddToLayoutDictionary(_db, loid);
                _tr.AddNewlyCreatedDBObject(cLay, true);
                cOid = cLay.Id;
                cLay.Close();
            }
            return cOid;
        }

        /// <summary>
        /// Case-insensitive lookup that returns ObjectId.Null when no paper-space layout has that
        /// name, which includes "Model" because dtGetLayouts leaves it out.
        /// </summary>
        internal static ObjectId dtGetLayout(this Database _db, Transaction _tr, string _LayoutName) {
            ObjectId cOid = ObjectId.Null;
            {
                Dictionary<string, ObjectId> cloKVPs = _db.dtGetLayouts(_tr);
                cloKVPs = cloKVPs.dtKeyToUpper();
                if (cloKVPs.ContainsKey(_LayoutName.ToUpper())) {
                    return cloKVPs[_LayoutName.ToUpper()];
                }
            }
            return cOid;
        }

        /// <summary>
        /// Same case-insensitive test as dtGetLayout, reported as a bool.
        /// </summary>
        internal static bool dtExist(this Database _db, Transaction _tr, string _LayoutName) {
            {
                Dictionary<string, ObjectId> cloKVPs = _db.dtGetLayouts(_tr);
                cloKVPs = cloKVPs.dtKeyToUpper();
                return cloKVPs.ContainsKey(_LayoutName.ToUpper());
            }
        }

        /// <summary>
        /// Returns the four corners of the area a paper-space viewport shows, counter-clockwise
        /// from lower left around ViewCenter, with no transform applied. View width is ViewHeight
        /// scaled by the viewport's width-to-height ratio. Example: ViewHeight 100, Height 50 and
        /// Width 80 give a width of 160, so the corners lie 80 left and right of the centre and 50
        /// above and below it.
        /// </summary>
        internal static Point3dCollection dtDumpViewPortToModelspace(this Viewport _vp) {
            Point3d vpctr = _Point.dtToPoint3d(_vp.ViewCenter);
            double vpHeight = _vp.ViewHeight;
            double vpWidth = (vpHeight / _vp.Height) * _vp.Width;
            double vpHW = vpWidth / 2;
            double vpHH = vpHeight / 2;

            Point3dCollection pts = new Point3dCollection();
            pts.Add(vpctr.Add(new Vector3d(-vpHW, -vpHH, 0)));
            pts.Add(vpctr.Add(new Vector3d(vpHW, -vpHH, 0)));
            pts.Add(vpctr.Add(new Vector3d(vpHW, vpHH, 0)));
            pts.Add(vpctr.Add(new Vector3d(-vpHW, vpHH, 0)));
            return pts;
        }
    }
}
