/*
 * Extension methods on AutoCAD BlockReference objects. They explode references into loose
 * entities, read a reference's clip boundary and split exploded geometry by it, sync and create
 * attribute references from their definitions, and read or write dynamic block properties. Every
 * method that reads the database takes the caller's Transaction, and objects created here are
 * appended or registered through it, so the caller must commit for changes to persist. Bursting
 * feeds clipping: dtGetClippedObjects bursts the reference into its owner, then sorts the new
 * entities against the frame from dtGetClippFramePoints. Attribute syncing calls
 * dtAddBlockAttributes for missing tags, and that method uses dtGetName to find the definition of
 * dynamic blocks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Internal;

using Exception = System.Exception;

namespace AcObjectExtensions
{
    /// <summary>
    /// Holds no state, so each method works only through its arguments and the transaction passed
    /// in.
    /// </summary>
    internal static class _BlockReference
    {

        #region Burst

        /// <summary>
        /// Explodes a block reference into separate entities and returns them. With
        /// _CreateNewObjects the pieces are appended to the block table record that owns the
        /// reference, and the list holds their ObjectIds. Otherwise, or when the reference has no
        /// owner, the list holds in-memory Entity objects that the caller must add to the database
        /// or dispose. With _EraseBlockReference the reference itself is erased after its pieces
        /// have been built.
        /// </summary>
        internal static List<object> dtBurst(this BlockReference _br, Transaction _tr, bool _EraseBlockReference, bool _CreateNewObjects)
        {
            // Read up front so that pieces on layer "0" can take over the reference's layer in
            // either branch.
            string AktLayer = _br.Layer;
            List<object> _Return = new List<object>();
            List<Entity> MyEntitys = new List<Entity>();

            Scale3d skalierung = _br.ScaleFactors;
            // A non-uniform scale takes the Explode route below, and a uniform scale takes the
            // clone-and-transform route. The message prints the three factors with at most three
            // decimals, so scales 1, 2.5 and 1 print as "1 2.5 1".
            if (!skalierung.IsProportional())
            {
                AcMain.ErrorHandler.PrintError(new Exception(_br.Name + " ungleichmäßig (" + skalierung.X.ToString("#0.###") + " " + skalierung.Y.ToString("#0.###") + " " + skalierung.Z.ToString("#0.###") + ") skaliert. Auflösen nicht vollständig möglich!"));
                try
                {
                    DBObjectCollection dboc = new DBObjectCollection();
                    // Explode fills dboc with new unsaved entities. The layer-0 remapping, the
                    // skipping of invisible entities and the attribute-to-text step of the other
                    // branch are not applied here.
                    _br.Explode(dboc);
                    foreach (DBObject dbObj in dboc)
                    {
                        Entity myEnt = (Entity)dbObj;
                        // With no owner, or when no database objects are wanted, the unsaved
                        // entities themselves are returned.
                        if (_br.OwnerId == ObjectId.Null || !_CreateNewObjects)
                        {
                            try
                            {
                                _Return.Add(myEnt);
                            }
                            catch { }
                        }
                        else
                        {
                            try
                            {
                                // The owner is opened once per piece. A failure on one piece is
                                // swallowed, and that piece is simply missing from the result.
                                BlockTableRecord btr = (BlockTableRecord)_tr.GetObject(_br.OwnerId, OpenMode.ForWrite);
                                btr.dtAppendEntity(_tr, myEnt);
                                btr.Close();
                                // The entity gets a usable ObjectId only once it has been appended
                                // to the owner.
                                _Return.Add(myEnt.ObjectId);
                            }
                            catch { }
                        }
                    }
                    // The reference is erased even when some pieces failed to be appended.
                    if (_EraseBlockReference)
                    {
                        try
                        {
                            _br.Erase(true);
                        }
                        catch { }
                    }
                }
                catch { }
            }
            else
            {

                // Uniform path: reads the block definition and clones each of its entities into
                // the reference's placement.
                ObjectId btrId = _br.BlockTableRecord;
                BlockTableRecord btr = (BlockTableRecord)_tr.GetObject(btrId, OpenMode.ForWrite);
                
                foreach (ObjectId brbtrOId in btr)
                {
                    // Erased entries of the definition are skipped.
                    if (!brbtrOId.IsErased)
                    {
                        DBObject dbObj = _tr.GetObject(brbtrOId, OpenMode.ForRead);
                        // Exact type comparison. Attribute definitions are left out because the
                        // reference's actual attribute values are added further down as text.
                        if (dbObj.GetType() != typeof(AttributeDefinition))
                        {
                            dbObj.UpgradeOpen();
                            // Clone gives an unsaved copy, so the entity inside the definition is
                            // not changed.
                            Entity myEnt = (Entity)dbObj.Clone();

                            // Invisible definition entities are dropped and never reach the
                            // result.
                            if (myEnt.Visible)
                            {
                                try
                                {
                                    if (myEnt.Layer == "0") myEnt.Layer = AktLayer;
                                    // BlockTransform maps definition coordinates to the
                                    // reference's insertion point, scale and rotation. For
                                    // example, a line from (0,0) to (1,0) in a reference inserted
                                    // at (10,5) with scale 2 and no rotation becomes (10,5) to
                                    // (12,5).
                                    myEnt.TransformBy(_br.BlockTransform);
                                    MyEntitys.Add(myEnt);
                                }
                                catch (Exception ex) { AcMain.ErrorHandler.PrintError(ex); }
                            }
                        }
                        dbObj.Close();
                    }
                }
                btr.Close();

                ObjectId OwnerId = _br.OwnerId;
                // Attributes are converted and results are returned only when the owner id is not
                // erased or is null. Otherwise the clones are built but the returned list stays
                // empty.
                if (OwnerId.IsErased == false || OwnerId == ObjectId.Null)
                {
                    // Attribute references are turned into DBText by dtConvertToText, which also
                    // receives the erase flag. Those texts get the same layer-0 remapping as the
                    // geometry.
                    List<DBText> Attributes = _br.AttributeCollection.dtConvertToText(_tr, _EraseBlockReference);
                    foreach (DBText Att in Attributes)
                    {
                        if (Att.Layer == "0") Att.Layer = AktLayer;
                        MyEntitys.Add(Att);
                    }

                    if (_CreateNewObjects)
                    {
                        // All pieces, texts included, are appended to the owner in a single
                        // dtAppendEntity call, and the ids it returns form the result.
                        BlockTableRecord btrOwner = (BlockTableRecord)_tr.GetObject(OwnerId, OpenMode.ForWrite);
                        List<ObjectId> Tobeadded = btrOwner.dtAppendEntity(_tr, MyEntitys);
                        btrOwner.Close();

                        foreach (ObjectId objId in Tobeadded)
                        {
                            _Return.Add(objId);
                        }
                    }
                    else
                    {
                        // Without _CreateNewObjects the unsaved clones and texts are returned as
                        // they are.
                        foreach (Entity ent in MyEntitys)
                        {
                            _Return.Add(ent);
                        }
                    }
                }

                // The erase comes last, after the attributes have been read from the reference.
                if (_EraseBlockReference)
                {
                    try
                    {
                        _br.Erase(true);
                    }
                    catch { }

                }
            }

            // The items are ObjectIds or Entity objects depending on the branch and flags, so
            // callers cast them according to _CreateNewObjects.
            return _Return;
        }




        /// <summary>
        /// Bursts a reference, then bursts every nested block reference among the results, and
        /// collects only the non-block pieces in _return. The return value is just the first level
        /// of pieces, which can include nested references. With _CreateNewObjects each item is cast
        /// to ObjectId, so dtBurst must have returned ids, which is the case when the reference has
        /// an owner.
        /// </summary>
        internal static List<object> dtBurstRecursiv(this BlockReference _br, Transaction _tr, bool _EraseBlockReference, bool _CreateNewObjects, ref List<object> _return)
        {
            List<object> MyEntitys = _br.dtBurst(_tr, _EraseBlockReference, _CreateNewObjects);

            if (_CreateNewObjects)
            {
                foreach (object objId in MyEntitys)
                {
                    DBObject dbObj = _tr.GetObject((ObjectId)objId, OpenMode.ForWrite);
                    // Exact type check. Subclasses of BlockReference, such as tables, are
                    // collected as leaves rather than burst.
                    if (dbObj.GetType() == typeof(BlockReference))
                    {
                        ((BlockReference)dbObj).dtBurstRecursiv(_tr, _EraseBlockReference, _CreateNewObjects, ref _return);
                    }
                    else
                    {
                        _return.Add(objId);
                    }
                    dbObj.Close();
                }
            }
            else
            {
                foreach (object obj in MyEntitys)
                {
                    // Without new objects the nested references are unsaved clones, and they are
                    // burst the same way from their own definitions.
                    Entity myEnt = (Entity)obj;
                    if (myEnt.GetType() == typeof(BlockReference))
                    {
                        ((BlockReference)myEnt).dtBurstRecursiv(_tr, _EraseBlockReference, _CreateNewObjects, ref _return);
                    }
                    else
                    {
                        _return.Add(obj);
                    }
                }
            }
            return MyEntitys;
        }

        #endregion


        #region Clip Objects

        /// <summary>
        /// Reports whether the reference carries a spatial clip filter and returns that filter's
        /// ObjectId. The filter is looked up in the extension dictionary under "AcAD_FILTER" and
        /// then "SPATIAL". The result is true only when both entries exist and the final id is not
        /// null.
        /// </summary>
        internal static bool dtIsClippedBlockreference(this BlockReference _br, Transaction _tr, out ObjectId _SpatialFilterId)
        {
            _SpatialFilterId = ObjectId.Null;
            bool _return = false;
            ObjectId extid = _br.ExtensionDictionary;
            // A reference without an extension dictionary is reported as not clipped.
            if (extid != ObjectId.Null)
            {
                DBDictionary db = (DBDictionary)_tr.GetObject(extid, OpenMode.ForRead);

                foreach (DBDictionaryEntry dbde in db)
                {

                }

                // On every branch each dictionary is closed and disposed right after the needed id
                // has been read or the lookup has failed.
                if (db.Contains("AcAD_FILTER"))
                {
                    ObjectId fid = db.GetAt("AcAD_FILTER");
                    db.Close();
                    db.Dispose();
                    if (fid != ObjectId.Null)
                    {
                        DBDictionary fdb = (DBDictionary)_tr.GetObject(fid, OpenMode.ForRead);
                        if (fdb.Contains("SPATIAL"))
                        {
                            ObjectId sid = fdb.GetAt("SPATIAL");
                            fdb.Close();
                            fdb.Dispose();
                            if (sid != ObjectId.Null)
                            {
                                _SpatialFilterId = sid;
                                _return = true;
                            }
                        }
                        else
                        {
                            fdb.Close();
                            fdb.Dispose();
                        }
                    }
                }
                else
                {
                    db.Close();
                    db.Dispose();
                }
            }
            return _return;
        }

        /// <summary>
        /// Returns the clip boundary as world points, or an empty collection when the reference is
        /// not clipped or reading the filter fails. The out id comes from
        /// dtIsClippedBlockreference.
        /// </summary>
        internal static Point3dCollection dtGetClippFramePoints(this BlockReference _br, Transaction _tr, out ObjectId _SpatialFilterId)
        {
            _SpatialFilterId = ObjectId.Null;
            Point3dCollection _Return = new Point3dCollection();
            if (_br.dtIsClippedBlockreference(_tr, out _SpatialFilterId))
            {
                try
                {
                    SpatialFilter sf = (SpatialFilter)_tr.GetObject(_SpatialFilterId, OpenMode.ForRead);
                    Matrix3d ClipSapceToWorldTransform = new Matrix3d();
                    try
                    {
                        // Both matrices are read by reflection, by property name. If a lookup
                        // fails, an error is printed, the matrix keeps its initial value, and the
                        // points are still computed with it.
                        PropertyInfo clipspaceprop = sf.GetType().GetProperty("ClipSpaceToWorldCoordinateSystemTransform");
                        ClipSapceToWorldTransform = (Matrix3d)clipspaceprop.GetValue(sf, null);
                    }
                    catch { AcMain.ErrorHandler.PrintError(new Exception("Fehler bei der Ermittlung von ClipSpaceToWorldCoordinateSystemTransform!")); }
                    Matrix3d OriginalInverseTransform = new Matrix3d();
                    try
                    {
                        PropertyInfo inverseprop = sf.GetType().GetProperty("OriginalInverseBlockTransform");
                        OriginalInverseTransform = (Matrix3d)inverseprop.GetValue(sf, null);
                    }
                    catch { AcMain.ErrorHandler.PrintError(new Exception("Fehler bei der Ermittlung von OriginalInverseBlockTransform!")); }

                    SpatialFilterDefinition spfdef = sf.Definition;
                    Point2dCollection pt2col = spfdef.GetPoints();

                    Point3dCollection clipptscol = new Point3dCollection();
                    DoubleCollection clipbulges = new DoubleCollection();

                    Matrix3d brTrans = _br.BlockTransform;
                    // PostMultiplyBy puts each matrix on the right, so a point is mapped first by
                    // ClipSpaceToWorld, then by OriginalInverseBlockTransform, then by the current
                    // BlockTransform. That way the frame follows the reference if it was moved or
                    // rotated after clipping.
                    brTrans = brTrans.PostMultiplyBy(OriginalInverseTransform);
                    brTrans = brTrans.PostMultiplyBy(ClipSapceToWorldTransform);
                    // A rectangular clip stores only two opposite corners, and they are expanded
                    // to four in counter-clockwise order. For example, (0,0) and (10,5) become
                    // (0,0), (10,0), (10,5), (0,5). With fewer than two points the indexer throws
                    // and the catch below reports the error.
                    if (pt2col.Count < 3)
                    {
                        Point2d LLCorner = pt2col[0];
                        Point2d URCorner = pt2col[1];
                        Point2d LRCorner = new Point2d(URCorner.X, LLCorner.Y);
                        Point2d ULCorner = new Point2d(LLCorner.X, URCorner.Y);
                        pt2col = new Point2dCollection();
                        pt2col.Add(LLCorner);
                        pt2col.Add(LRCorner);
                        pt2col.Add(URCorner);
                        pt2col.Add(ULCorner);
                    }

                    foreach (Point2d pt2 in pt2col)
                    {
                        // The 2D clip points are placed at Z 0 in clip space before the combined
                        // transform.
                        Point3d pt3 = new Point3d(pt2.X, pt2.Y, 0.0);
                        pt3 = pt3.TransformBy(brTrans);
                        _Return.Add(pt3);
                        clipptscol.Add(pt3);
                        clipbulges.Add(0.0);
                    }
                }
                catch
                {
                    AcMain.ErrorHandler.PrintError(new Exception("Es konnte kein Cliprahmen ermittelt werden!"));
                }
            }
            return _Return;
        }

        /// <summary>
        /// Bursts the reference into its owner, erasing it, and sorts the resulting entities into
        /// those inside and those outside its clip frame. Without a clip, every surviving piece
        /// counts as inside. With _recursiv, each nested block reference is handled first by a
        /// recursive call against its own clip frame. Its results are added to the lists as they
        /// are and are not split again against this reference's frame. Without _recursiv, nested
        /// references are split as whole entities.
        /// </summary>
        internal static void dtGetClippedObjects(this BlockReference _br, Transaction _tr, out List<Entity> _EntitiesInnen, out List<Entity> _EntitiesAussen, bool _recursiv)
        {
            _EntitiesInnen = new List<Entity>();
            _EntitiesAussen = new List<Entity>();

            ObjectId fid = ObjectId.Null;
            Point3dCollection polyPts = _br.dtGetClippFramePoints(_tr, out fid);
            
            List<object> objColA = new List<object>();

            if (_recursiv)
            {
                // Both branches burst with erase and create-new switched on, so every item is an
                // ObjectId and the original reference is gone afterwards.
                objColA = _br.dtBurst(_tr, true, true);
                foreach (object obj in objColA)
                {
                    Entity ent = (Entity)_tr.GetObject((ObjectId)obj, OpenMode.ForWrite);
                    if (ent.GetType() == (typeof(BlockReference)))
                    {
                        List<Entity> innen, aussen;
                        ((BlockReference)ent).dtGetClippedObjects(_tr, out innen, out aussen, _recursiv);
                        _EntitiesInnen.AddRange(innen);
                        _EntitiesAussen.AddRange(aussen);
                    }
                }
            }
            else
            {
                objColA = _br.dtBurst(_tr, true, true);
            }

            // No spatial filter was found, so nothing is split and every piece that has not been
            // erased goes to the inside list.
            if (fid == ObjectId.Null)
            {
                foreach (object obj in objColA)
                {
                    if (((ObjectId)obj).IsErased) continue;                 // verschachtelter Block, schon aufgelöst
                    Entity ent = (Entity)_tr.GetObject((ObjectId)obj, OpenMode.ForWrite);
                    _EntitiesInnen.Add(ent);
                }
            }
            else
            {
                // The meter is sized to all burst items, but skipped erased items do not advance
                // it.
                ProgressMeter pm = new ProgressMeter();
                pm.SetLimit(objColA.Count);
                pm.Start("Clip Objects (" + objColA.Count.ToString() + ")");
                
                
                foreach (object obj in objColA)
                {
                    if (((ObjectId)obj).IsErased) continue;                 // verschachtelter Block, schon aufgelöst
                    Entity ent = (Entity)_tr.GetObject((ObjectId)obj, OpenMode.ForWrite);
                    List<Entity> insideEntities = new List<Entity>();
                    List<Entity> outsideEntities = new List<Entity>();
                    // One entity can come back as several pieces on either side of the frame, and
                    // all of them are collected.
                    ent.dtSplitInsideOutSide(_tr, polyPts, out insideEntities, out outsideEntities);
                    foreach(Entity ent1 in insideEntities)
                    {
                        _EntitiesInnen.Add(ent1);
                    }
                    foreach (Entity ent2 in outsideEntities)
                    {
                        _EntitiesAussen.Add(ent2);
                    }
                    pm.MeterProgress();
                }
                pm.Stop();
            }
        }

        #endregion


        #region Get Attributes

        internal static Dictionary<string, string> dtGetAttributes(this BlockReference _br, Transaction _tr)
        {
            // Returns attribute tags mapped to their text values, built by the attribute
            // collection helper.
            return _br.AttributeCollection.dtGetAttributes(_tr);
        }

        internal static Dictionary<string, object> dtGetAttributes(this BlockReference _br, Transaction _tr, bool _AsObjectId)
        {
            // Returns tags mapped to attribute ObjectIds boxed as object. The _AsObjectId argument
            // does not change the result.
            return _br.AttributeCollection.dtGetAttributes(_tr, true);
        }

        internal static AttributeReference dtGetAttributeObject(this BlockReference _br, Transaction _tr, string _AttributeName)
        {
            // Opens the attribute for write by default.
            return _br.dtGetAttributeObject(_tr, _AttributeName, false);
        }

        internal static AttributeReference dtGetAttributeObject(this BlockReference _br, Transaction _tr, string _AttributeName, bool _OpenForRead)
        {
            // Returns null when no attribute carries the tag. ContainsKey uses the comparer of the
            // dictionary built by dtGetAttributes, so case matching follows that helper.
            Dictionary<string, object> atts = _br.AttributeCollection.dtGetAttributes(_tr, true);
            if (atts.ContainsKey(_AttributeName))
            {
                ObjectId attId = (ObjectId)atts[_AttributeName];
                return (AttributeReference)_tr.GetObject(attId, _OpenForRead ? OpenMode.ForRead : OpenMode.ForWrite);
            }
            return null;
        }

        #endregion


        #region Attsync

        internal static void dtAttsync(this BlockReference _br, Transaction _tr)
        {
            // Syncs without erasing attributes that have no definition.
            _br.dtAttsync(_tr, false);
        }

        /// <summary>
        /// Brings the reference's attributes in line with its block definition. Missing tags are
        /// added, every matching attribute is rebuilt from its definition while its text is kept,
        /// and attributes with no definition are erased when _delete is set. For dynamic blocks the
        /// definitions are read from the dynamic block record.
        /// </summary>
        internal static void dtAttsync(this BlockReference _br, Transaction _tr, bool _delete)
        {
            Dictionary<ObjectId, string> binAtts = new Dictionary<ObjectId, string>();
            using (BlockTableRecord b_br = _tr.GetObject(_br.IsDynamicBlock ? _br.DynamicBlockTableRecord : _br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord)
            {
                // Maps each attribute definition's ObjectId to its tag.
                binAtts = b_br.dtGetAttributeDefinitions(_tr);
            }

            Dictionary<string, ObjectId> brAtts = new Dictionary<string, ObjectId>();
            foreach (KeyValuePair<string, object> kvp in _br.dtGetAttributes(_tr, true))
            {
                brAtts.Add(kvp.Key, ((ObjectId)kvp.Value));
            }
            List<string> toBeAdded = new List<string>();
            foreach (KeyValuePair<ObjectId, string> kvp in binAtts)
            {
                // Tag comparisons here use the default case-sensitive string equality.
                if (!brAtts.ContainsKey(kvp.Value))
                {
                    toBeAdded.Add(kvp.Value);
                }
            }
            List<string> toBeRemoved = new List<string>();
            foreach (KeyValuePair<string, ObjectId> kvp in brAtts)
            {
                if (!binAtts.ContainsValue(kvp.Key))
                {
                    toBeRemoved.Add(kvp.Key);
                }
            }

            if (toBeAdded.Count > 0)
            {
                // The missing tags are joined into one pattern by dtToWcmatchString, so that
                // dtAddBlockAttributes creates references only for those definitions.
                string add = toBeAdded.dtToWcmatchString();
                _br.dtAddBlockAttributes(_tr, add);
            }

            // Runs after the additions, so newly created attributes are rebuilt from their
            // definitions as well.
            foreach (ObjectId brAttId in _br.AttributeCollection)
            {
                if (brAttId.IsErased == false)
                {
                    using (AttributeReference brAtt = (AttributeReference)_tr.GetObject(brAttId, OpenMode.ForWrite))
                    {
                        // The text is saved first because SetAttributeFromBlock also copies the
                        // definition's default text. It is written back at the end.
                        string txt = brAtt.TextString;
                        if (binAtts.ContainsValue(brAtt.Tag))
                        {
                            foreach (KeyValuePair<ObjectId, string> kvp in binAtts)
                            {
                                if (kvp.Value == brAtt.Tag)
                                {
                                    using (AttributeDefinition binAtt = (AttributeDefinition)_tr.GetObject(kvp.Key, OpenMode.ForRead))
                                    {
                                        // Copies the definition's properties, placed by the
                                        // reference's current BlockTransform. Only the first
                                        // definition with a matching tag is used.
                                        brAtt.SetAttributeFromBlock(binAtt, _br.BlockTransform);
                                    }
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (_delete)
                            {
                                brAtt.Erase(true);
                            }
                        }

                        brAtt.TextString = txt;
                    }
                }
            }
        }

        internal static void dtAttsync(this BlockReference _br, Transaction _tr, List<string> _ToSyncAttributeTags)
        {
            // Uppercased once, so each attribute tag can be compared through ToUpper.
            _ToSyncAttributeTags = _ToSyncAttributeTags.dtToUpper();

            // Rebuilds only the listed attributes from their definitions, keeping their text.
            // Unlike the other overloads, this one adds and erases nothing and reads definitions
            // from BlockTableRecord, not from the dynamic block record.
            BlockTableRecord b_br = (BlockTableRecord)_tr.GetObject(_br.BlockTableRecord, OpenMode.ForRead);
            Dictionary<ObjectId, string> atts = b_br.dtGetAttributeDefinitions(_tr);
            b_br.Close();

            foreach (ObjectId attId in _br.AttributeCollection)
            {
                AttributeReference att = (AttributeReference)_tr.GetObject(attId, OpenMode.ForWrite);
                if (_ToSyncAttributeTags.Contains(att.Tag.ToUpper()))
                {
                    string txt = att.TextString;
                    // This check is case-sensitive, so an attribute is rebuilt only when its tag
                    // matches the definition's tag exactly.
                    if (atts.ContainsValue(att.Tag))
                    {
                        foreach (KeyValuePair<ObjectId, string> kvp in atts)
                        {
                            if (kvp.Value == att.Tag)
                            {
                                AttributeDefinition attDef = (AttributeDefinition)_tr.GetObject(kvp.Key, OpenMode.ForRead);
                                att.SetAttributeFromBlock(attDef, _br.BlockTransform);
                                attDef.Close();
                                break;
                            }
                        }
                    }
                    att.TextString = txt;
                }
                att.Close();
            }
        }

        #endregion


        #region Name

        internal static string dtGetName(this BlockReference _br, Transaction _tr)
        {
            // For a dynamic block, Name gives the anonymous record's name, so the definition's own
            // name is read from DynamicBlockTableRecord instead.
            string _Return = _br.Name;
            if (_br.IsDynamicBlock)
            {
                using (BlockTableRecord b_br = (BlockTableRecord)_tr.GetObject(_br.DynamicBlockTableRecord, OpenMode.ForRead))
                {
                    _Return = b_br.Name;
                }
            }
            return _Return;
        }

        #endregion


        #region DymanicProperty

        /// <summary>
        /// Sets the first dynamic property whose name matches, ignoring case. Returns true once the
        /// value has been assigned. Returns false when the block is not dynamic, when no name
        /// matches, or when the assignment throws.
        /// </summary>
        internal static bool dtSetDynamicProperty(this BlockReference _br, string _propName, object _propValue)
        {
            bool _Success = false;
            if (_br.IsDynamicBlock)
            {
                foreach (DynamicBlockReferenceProperty prop in _br.DynamicBlockReferencePropertyCollection)
                {
                    if (prop.PropertyName.ToUpper() == _propName.ToUpper())
                    {
                        try
                        {
                            Type propType = prop.Value.GetType();
                            if (propType == typeof(double))
                            {
                                // A double property receives the value through its string form, so
                                // strings and numbers both work. double.TryParse writes 0 on
                                // failure, so text that does not parse sets the property to 0. For
                                // example, "2.5" gives 2.5 under a culture that uses a dot as
                                // decimal separator.
                                double dblVal = Convert.ToDouble(prop.Value);
                                double.TryParse(_propValue.ToString(), out dblVal);
                                prop.Value = dblVal;
                            }
                            else
                            {
                                // Other property types are assigned as given, and a value the
                                // property rejects ends in the catch.
                                prop.Value = _propValue;
                            }
                            _Success = true;
                            break;
                        }
                        catch
                        {
                            _Success = false;
                            break;
                        }

                    }
                }
            }
            return _Success;
        }


        internal static Dictionary<string, object> dtGetDynamicProperty(this BlockReference _br)
        {
            Dictionary<string, object> _Return = new Dictionary<string, object>();
            if (_br.IsDynamicBlock)
            {
                foreach (DynamicBlockReferenceProperty prop in _br.DynamicBlockReferencePropertyCollection)
                {
                    // Keys are case-sensitive. When two properties share a name, the first one's
                    // value is kept.
                    if (!_Return.ContainsKey(prop.PropertyName)) _Return.Add(prop.PropertyName, prop.Value);
                }
            }
            return _Return;
        }

        internal static object dtGetDynamicProperty(this BlockReference _br, DynamicProperty _DynamProp)
        {
            // Looks the property up by the DynamicProperty's Name.
            return _br.dtGetDynamicProperty(_DynamProp.Name);
        }

        internal static object dtGetDynamicProperty(this BlockReference _br, string _PropertyName)
        {
            object _Return = null;
            if (_br.IsDynamicBlock)
            {
                foreach (DynamicBlockReferenceProperty prop in _br.DynamicBlockReferencePropertyCollection)
                {
                    // Matches names ignoring case and returns the first match's value, or null
                    // when the block is not dynamic or nothing matches.
                    if (prop.PropertyName.ToUpper() == _PropertyName.ToUpper())
                    {
                        _Return = prop.Value;
                        break;
                    }
                }
            }
            return _Return;
        }


        internal static List<DynamicProperty> dtGetDynamicProperties(this BlockReference _br)
        {
            // Includes hidden properties and properties outside the current visibility state.
            return _br.dtGetDynamicProperties(false);
        }

        internal static List<DynamicProperty> dtGetDynamicProperties(this BlockReference _br, bool _PublicOnly)
        {
            List<DynamicProperty> _Return = new List<DynamicProperty>();
            if (_br.IsDynamicBlock)
            {
                foreach (DynamicBlockReferenceProperty prop in _br.DynamicBlockReferencePropertyCollection)
                {
                    // With _PublicOnly, only properties flagged Show and visible in the current
                    // visibility state are kept.
                    if (!_PublicOnly || (_PublicOnly && prop.Show && prop.VisibleInCurrentVisibilityState))
                    {
                        DynamicProperty dynaProp = new DynamicProperty(prop.PropertyName, prop.PropertyTypeCode);
                        // Duplicates are dropped according to DynamicProperty's own equality.
                        if (!_Return.Contains(dynaProp)) _Return.Add(dynaProp);
                    }
                }
            }
            return _Return;
        }

        #endregion


        #region Add Attributes

        internal static void dtAddBlockAttributes(this BlockReference _br, Transaction _tr)
        {
            // The "*" pattern matches every tag, so every non-constant attribute definition is
            // turned into a reference.
            _br.dtAddBlockAttributes(_tr, "*");
        }

        /// <summary>
        /// Adds an attribute reference for each non-constant attribute definition whose tag matches
        /// the pattern. Attributes already on the reference are not checked, so a tag that is
        /// already present gets a second reference. The definition is found by dtGetName, so
        /// dynamic blocks use their dynamic definition.
        /// </summary>
        internal static void dtAddBlockAttributes(this BlockReference _br, Transaction _tr, string _AttNamePattern)
        {
            Database db = _br.Database;
            using (BlockTableRecord b_br = db.dtGetBlockTableRecord(_tr, _br.dtGetName(_tr)) as BlockTableRecord)
            {
                Matrix3d matrix = _br.BlockTransform;
                var arecord = b_br.GetEnumerator();
                arecord.Reset();
                while (arecord.MoveNext())
                {
                    ObjectId objectid;
                    objectid = arecord.Current;
                    // Opened directly with Open rather than through the transaction. The using
                    // block closes it.
                    using (DBObject dbObj = objectid.Open(OpenMode.ForRead, false))
                    {
                        if (typeof(AttributeDefinition) == dbObj.GetType())
                        {
                            AttributeDefinition attDef = (AttributeDefinition)dbObj;
                            if (!attDef.Constant)
                            {
                                if (Utils.WcMatch(attDef.Tag, _AttNamePattern)) //nicht constant und entspricht Filter
                                {
                                    AttributeReference ar = new AttributeReference();
                                    ar.SetAttributeFromBlock(attDef, _br.BlockTransform);

                                    if (ar.HasFields)
                                    {
                                        string text = ar.getTextWithFieldCodes();
                                        // The placeholder "?BlockRefId" in a field code is
                                        // replaced by an ObjectId field pointing at this
                                        // reference. ObjectId.ToString gives the number in
                                        // parentheses, and they are stripped, so "(2130247584)"
                                        // becomes "%<\_ObjId 2130247584>%".
                                        if (text.Contains("?BlockRefId"))
                                        {
                                            string objid = _br.ObjectId.ToString().Replace("(", "").Replace(")", "");
                                            text = text.Replace("?BlockRefId", "%<\\_ObjId " + objid.ToString() + ">%");
                                            Field field = new Field(text);
                                            ar.SetField(field);
                                            // Evaluated at once so the attribute shows the field's
                                            // value right away.
                                            field.Evaluate();
                                        }
                                    }
                                    AttributeReference attRef = ar;
                                    {
                                        Point3d position = attDef.Position;
                                        // The position is recomputed from the definition's
                                        // position through the current BlockTransform.
                                        attRef.Position = position.TransformBy(matrix);
                                        try
                                        {
                                            // The alignment point is copied only when the
                                            // definition's point is not the origin. Any error it
                                            // raises is ignored.
                                            if (attDef.AlignmentPoint != new Point3d())
                                            {
                                                attRef.AlignmentPoint = attDef.AlignmentPoint.TransformBy(matrix);
                                            }
                                        }
                                        catch { }

                                        try
                                        {
                                            // The attribute is appended and then registered with
                                            // the transaction. A failure is swallowed, so one bad
                                            // attribute does not stop the others.
                                            _br.AttributeCollection.AppendAttribute(attRef);
                                            _tr.AddNewlyCreatedDBObject(attRef, true);
                                        }
                                        catch { }

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion


        #region BoundingBox

        /// <summary>
        /// Returns true and the best-fit extents corners on success. On failure it returns false
        /// and leaves both points at the origin.
        /// </summary>
        internal static bool dtGetBoundingBoxFromBlockReference(this BlockReference _br, out Point3d _minPoint, out Point3d _maxPoint)
        {
            bool _ErrorStatus = false;
            _minPoint = new Point3d();
            _maxPoint = new Point3d();
            try
            {
                Extents3d ext = _br.GeometryExtentsBestFit();
                _minPoint = ext.MinPoint;
                _maxPoint = ext.MaxPoint;
                _ErrorStatus = true;
            }
            catch { }
            return _ErrorStatus;
        }




        #endregion

    }
}
