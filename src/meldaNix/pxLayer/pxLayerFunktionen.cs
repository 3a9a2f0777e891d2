/*
 * Builds a legend of the drawing's line layers in one transaction with the document locked. It
 * imports the legend item block, finds existing legend blocks that already contain references to
 * it, and asks whether they should be updated. It then fills a new unnamed block with one item per
 * existing line layer, stacked upward. The new block is either handed to dtInsert as a fresh
 * legend or swapped in for every reference to the old legend blocks.
 */
using acMain; 
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using AcObjectExtensions;
using System; 
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

using System.Windows.Forms;
using meldaNix.ToolMain;
using meldaNix.pxRegistry;

using meldaNix.pxHelper;


namespace meldaNix.pxLayer {
	class LayerTool : acMain.acMain {

		public static void InsertLegende(PX_RegistryRead _reg)
		{
			_myInit();

			using (mInitialize._doc.LockDocument()) {
				clLeitungLayersCollection loLeitungsLayer = new clLeitungLayersCollection(true);

				using (Transaction _tr = mInitialize._db.TransactionManager.StartTransaction()) {
					ObjectId _BlockId = ObjectId.Null;



					// _BlockId is used both to find earlier legends and as the block for every new
					// legend row.
					mInitialize._db.dtImportBlockDWG(_tr, _reg.LAYERLEGENDEITEMFILE, out _BlockId);

					
					ObjectIdCollection _existOwnerIds = new ObjectIdCollection();

					// Einmal schauen ob schon legende eingefügt wurde!
					using (BlockTableRecord _btr = (BlockTableRecord)_tr.GetObject(_BlockId, OpenMode.ForWrite)) {
						// Only direct references are returned, so each one's owner is the block
						// that directly holds it.
						ObjectIdCollection _blockrefIds = _btr.GetBlockReferenceIds(true, false);
						//Schaue nach Refenzen des imporitierten Blocks....
						if (_blockrefIds.Count > 0) {
							foreach (ObjectId _id in _blockrefIds) {
								BlockReference _el = (BlockReference)_tr.GetObject(_id, OpenMode.ForRead);
								try {
									// Wenn es nicht schon in Liste der Ownerids erfasst wurde... bzw. dort nicht existiert.......
									if (!_existOwnerIds.Contains(_el.OwnerId)) {
										BlockTableRecord _owner = (BlockTableRecord)_tr.GetObject(_el.OwnerId, OpenMode.ForRead);
										try {
											// Only owners whose name starts with *L count as
											// legends; a reference placed straight in model space
											// is ignored.
											if (_owner.Name.StartsWith("*L")) {
												_existOwnerIds.Add(_el.OwnerId);
											}
										} finally {
											if (_owner != null) {
												_owner.Dispose();
											}
										}
									}
								} finally {
									if (_el != null) {
										_el.Dispose();
									}
								}
							}
						}
					}

					// hier sind alle ownderids zusammgesucht.... jetzt fragen wir mal ob shclon eins vorhanden war....
					bool _bAktualisieren = false;
					// With no earlier legend, or a cancelled prompt, _bAktualisieren stays false
					// and a new legend is inserted.
					if (_existOwnerIds.Count > 0) {
						PromptResult prQuestion = mInitialize._ed.dtGetYesNo("\nSollen bestehende Legenden aktualisiert werden?", true);

						if (prQuestion.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK) {
							// Only the exact answer "Ja" selects updating.
							_bAktualisieren = prQuestion.StringResult == "Ja";
						}
					}

					// bloecke zusammenowneszuiren: und neu zuweise....
					ObjectId _idUnamedBlock = mInitialize._db.dtAddUnnamedBlock(_tr, "L");
					Point3d _ptInsert = Point3d.Origin;
					using (BlockTableRecord _btr = (BlockTableRecord)_tr.GetObject(_idUnamedBlock, OpenMode.ForWrite)) {



						//Erst die TABELLE schreiben ist besser. Fügt jetzt die Blockreferenfe ein.....
						foreach (int _leitungsnummer in loLeitungsLayer.ConvertAll<int>(p => p.PXLeitungNummer).ToList().OrderByDescending(p => p ).ToList()) {
							var _leitung = loLeitungsLayer.Where(p => p.PXLeitungNummer == _leitungsnummer).First();
							// Missing layers leave no gap, because _ptInsert only moves after a
							// row is added.
							if (mInitialize._db.dtLayerExists(_tr, _leitung.LayerName, true)) {
								using (var _bref = new BlockReference(_ptInsert, _BlockId)) {
									_bref.Layer = _leitung.LayerName;
									// ByLayer colour makes each row show its layer's colour.
									_bref.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByLayer, 256);
									_btr.dtAppendEntity(_tr, _bref);
									// jetzt layerAttribute abfüllen
									_bref.dtAddBlockAttributes(_tr);
									// Objektname setzen......
									var _AttsDict = new Dictionary<string, string>();
									_AttsDict.Add("LAYERNAME", _leitung.LayerName);
									_AttsDict.Add("LAYERBESCHREIBUNG", _leitung.LayerDescription);

									_bref.AttributeCollection.dtSetAttributes(_tr, _AttsDict);
									// DIESE MANIPULATION wichtig. 
									_ptInsert = _ptInsert.Add(new Vector3d(0.0, (_bref.GeometryExtentsBestFit().MaxPoint.Y - _ptInsert.Y), 0.0));
								}
							}
						}
						if (!_bAktualisieren) {
							//Legende einmalig im ModelSpace eingefügt wird.....
							AcObjectExtensions._BlockTableRecord.dtInsert(mInitialize._ed, _tr, _idUnamedBlock, false);
						}
					}

					// Updating keeps the old legends where they are and only swaps the block they
					// show.
					if (_bAktualisieren) {
						// jetzt für die bestehenden Blockrefernzen die _btr omdellrecord-Iod umhängen, 
						//also dereferenzieren und referenzieren.....

						foreach (ObjectId _oidtemp in _existOwnerIds) {
							using (BlockTableRecord _btrd = (BlockTableRecord)_tr.GetObject(_oidtemp, OpenMode.ForRead)) {
								foreach (ObjectId _oid in _btrd.GetBlockReferenceIds(true, false)) {
									// The last argument opens references even on locked layers, so
									// those legends are updated too.
									BlockReference brTemp = (BlockReference)_tr.GetObject(_oid, OpenMode.ForWrite,false,true);
									try {
										// Referenz UmhängenS
										// Referenz wieder eintragen
										brTemp.BlockTableRecord = _idUnamedBlock;
										// Without this flag the redirected reference may keep
										// drawing the old contents.
										brTemp.RecordGraphicsModified(true);
									} finally {
										if (brTemp != null) {
											brTemp.Dispose();
										}
									}
								}
							}
						}
					}


					// If anything above throws, the transaction is disposed without commit and its
					// changes are rolled back.
					_tr.Commit();
				}
			}




		}
	}
}
