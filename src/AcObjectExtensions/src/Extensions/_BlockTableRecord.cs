/*
 * Provides extension helpers for AutoCAD block table records, the editor and the database. They
 * append entities to an owning record, insert block references by jig or at a given point with
 * optional layer, rotation and scale, and manage attribute definitions, including copying them
 * onto existing references. Other helpers change draw order, clone a record, read the visibility
 * states of dynamic blocks, and collect or count references, including those reached through
 * anonymous records and nesting. Most methods work inside a Transaction the caller supplies. The
 * point-based dtInsert overloads that take an owner record start and commit their own transaction
 * instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using AcObjectExtensions;

namespace AcObjectExtensions
{
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Internal.DatabaseServices;
    using Autodesk.AutoCAD.Runtime;

    internal static class _BlockTableRecord
    {
        /// <summary>
        /// Appends and registers the entity only while its ObjectId is still Null, so a second call
        /// with the same entity adds nothing and returns the existing id. Passing true to
        /// AddNewlyCreatedDBObject ties the new object to the transaction, so it is committed or
        /// rolled back with it.
        /// </summary>
        internal static ObjectId dtAppendEntity(this BlockTableRecord _Owner, Transaction _tr, Entity _ent)
        {
            if (_ent.ObjectId == ObjectId.Null)
            {
                _Owner.AppendEntity(_ent);
                _tr.AddNewlyCreatedDBObject(_ent, true);
            }
            return _ent.ObjectId;
        }
        /// <summary>
        /// Returns one id per input entity, in input order; an empty list gives an empty list.
        /// </summary>
        internal static List<ObjectId> dtAppendEntity(this BlockTableRecord _OwnerBtr, Transaction _tr, List<Entity> _ents)
        {
            List<ObjectId> _ret = new List<ObjectId>();
            foreach (Entity _ent in _ents) _ret.Add(dtAppendEntity(_OwnerBtr, _tr, _ent));
            return _ret;
        }
        /// <summary>
        /// Inserts by jig without presetting any attribute values.
        /// </summary>
        internal static ObjectId dtInsert(this Editor _ed, Transaction _tr, ObjectId _BlockTableRecordId, bool _AskForRotate)
        {
            return dtInsert(_ed, _tr, _BlockTableRecordId, null, _AskForRotate);
        }
        /// <summary>
        /// Inserts by jig with no attribute values and always prompts for a rotation.
        /// </summary>
        internal static ObjectId dtInsert(this Editor _ed, Transaction _tr, ObjectId _BlockTableRecordId)
        {
            return dtInsert(_ed, _tr, _BlockTableRecordId, null, true);
        }
        /// <summary>
        /// Interactive insert: a reference is built at the origin and placed with BlockRefJig, then
        /// optionally rotated with a second jig. Only then is it appended to the current space,
        /// given unit scale, and given its attributes. The method returns Null when the placement
        /// is not confirmed. Any exception is printed through the error handler and not rethrown,
        /// so callers also get Null in that case.
        /// </summary>
        internal static ObjectId dtInsert(this Editor _ed, Transaction _tr, ObjectId _BlockTableRecordId, Dictionary<string, string> _NewAttValues, bool _AskForRotate)
        {
            ObjectId _Return = ObjectId.Null;
            // The current space is resolved from the database of the block record id, not from the
            // editor's document; the finally block closes it on every path.
            BlockTableRecord _ms = _Database.dtGetCurrentSpace(_BlockTableRecordId.Database, _tr);
            try
            {
                Point3d _pt = new Point3d(0, 0, 0);
                BlockReference _br = new BlockReference(_pt, _BlockTableRecordId);
                BlockRefJig _doBrJig = new BlockRefJig(_br);
                PromptResult _doBrJigPr = _ed.Drag(_doBrJig);
                // A Cancel on the first drag leads to exactly one more drag; if that one is
                // cancelled too, the reference is disposed without being added.
                if (_doBrJigPr.Status == PromptStatus.Cancel) _doBrJigPr = _ed.Drag(_doBrJig);

                if (_doBrJigPr.Status == PromptStatus.OK)
                {
                    double _Rotation = 0;
                    if (_AskForRotate)
                    {
                        BlockJigRotate _brJigRot = new BlockJigRotate(_br, "\nDrehwinkel: ");
                        PromptResult _brJigRotPr = _ed.Drag(_brJigRot);
                        // Any status other than OK keeps the rotation at 0, so the block is still
                        // inserted, just unrotated.
                        if (_brJigRotPr.Status == PromptStatus.OK) _Rotation = _brJigRot.mActualRotation;
                    }
                    _ms.dtAppendEntity(_tr, _br);
                    // The using block disposes the managed wrapper at its end; the id is read into
                    // _Return before that.
                    using (BlockReference _blkRef = _br)
                    {
                        _blkRef.Rotation = _Rotation;
                        Scale3d _scale = new Scale3d(1.0, 1.0, 1.0);
                        _blkRef.ScaleFactors = _scale;

                        _blkRef.dtAddBlockAttributes(_tr);
                        // Values are set only for a non-null, non-empty dictionary, and only after
                        // dtAddBlockAttributes has run on the reference.
                        if (_NewAttValues != null && _NewAttValues.Count > 0) _blkRef.AttributeCollection.dtSetAttributes(_tr, _NewAttValues);

                        _Return = _blkRef.Id;
                    }
                }
                else _br.Dispose();
            }
            catch (System.Exception ex) { AcMain.ErrorHandler.PrintError(ex); }
            finally { if (_ms != null) _ms.Close(); }
            return _Return;
        }
        /// <summary>
        /// Inserts at the given point into model space, not the current space, using the caller's
        /// transaction. It returns the reference object rather than its id, with default rotation
        /// and scale. Model space is closed right after the append, before attributes are added.
        /// </summary>
        internal static BlockReference dtInsert(this BlockTableRecord _btr, Transaction _tr, Point3d _ipt)
        {
            BlockReference _brf = new BlockReference(_ipt, _btr.ObjectId);
            BlockTableRecord _msbtr = _Database.dtGetModelSpace(_btr.Database, _tr);
            _msbtr.dtAppendEntity(_tr, _brf);
            _msbtr.Close();

            _brf.dtAddBlockAttributes(_tr);
            return _brf;
        }
        /// <summary>
        /// An empty layer name selects the database's current layer (Clayer) in the overload it
        /// delegates to.
        /// </summary>
        internal static ObjectId dtInsert(this BlockTableRecord _btr, Point3d _ipt, BlockTableRecord _Owner)
        {
            return dtInsert(_btr, _ipt, "", _Owner);
        }
        /// <summary>
        /// Runs in its own transaction on the owner's database and commits it. The layer is chosen
        /// in this order: an empty name uses Clayer; otherwise the named layer is looked up and
        /// created if absent. For example, an absent "Walls" is created and the reference is placed
        /// on it. If creation also returns Null, an error is printed and Clayer is used, so the
        /// insert still proceeds.
        /// </summary>
        internal static ObjectId dtInsert(this BlockTableRecord _btr, Point3d _ipt, string _LayerName, BlockTableRecord _Owner)
        {
            ObjectId _return = ObjectId.Null;
            BlockReference _blkRef = new BlockReference(_ipt, _btr.ObjectId);
            Database _db = _Owner.Database;
            // The reference is built before this transaction starts; if anything throws before
            // Commit, disposing the transaction aborts it and nothing is appended.
            using (Transaction _tr = _db.TransactionManager.StartTransaction())
            {
                ObjectId _doLayerOid = ObjectId.Null;
                if (_LayerName == "") _doLayerOid = _db.Clayer;
                else
                {
                    _doLayerOid = _Database.dtGetLayerTableRecordId(_db, _tr, _LayerName);
                    if (_doLayerOid == ObjectId.Null)
                    {
                        _doLayerOid = _Database.dtAddLayer(_db, _tr, _LayerName);
                        if (_doLayerOid == ObjectId.Null)
                        {
                            AcMain.ErrorHandler.PrintError(new System.Exception("Layer konnte nicht erzeugt werden"));
                            _doLayerOid = _db.Clayer;
                        }
                    }
                }
                _blkRef.LayerId = _doLayerOid;
                _return = _Owner.dtAppendEntity(_tr, _blkRef);
                _blkRef.dtAddBlockAttributes(_tr);

                _tr.Commit();
            }
            return _return;
        }
        /// <summary>
        /// Same layer resolution as the overload above. The single-argument Scale3d constructor
        /// applies the factor to all three axes, so 2.5 gives (2.5, 2.5, 2.5).
        /// </summary>
        internal static ObjectId dtInsert(this BlockTableRecord _btr, Point3d _ipt, string _LayerName, double _ScaleFActor, BlockTableRecord _Owner)
        {
            ObjectId _return = ObjectId.Null;
            BlockReference _blkRef = new BlockReference(_ipt, _btr.ObjectId);
            
            Database _db = _Owner.Database;
            using (Transaction _tr = _db.TransactionManager.StartTransaction())
            {
                ObjectId _doLayerOid = ObjectId.Null;
                if (_LayerName == "") _doLayerOid = _db.Clayer;
                else
                {
                    _doLayerOid = _Database.dtGetLayerTableRecordId(_db, _tr, _LayerName);
                    if (_doLayerOid == ObjectId.Null)
                    {
                        _doLayerOid = _Database.dtAddLayer(_db, _tr, _LayerName);
                        if (_doLayerOid == ObjectId.Null)
                        {
                            AcMain.ErrorHandler.PrintError(new System.Exception("Layer konnte nicht erzeugt werden"));
                            _doLayerOid = _db.Clayer;
                        }
                    }
                }
                _blkRef.LayerId = _doLayerOid;
                _blkRef.ScaleFactors = new Scale3d(_ScaleFActor);
                _return=_Owner.dtAppendEntity(_tr, _blkRef);
                _blkRef.dtAddBlockAttributes(_tr);

                _tr.Commit();
            }
            return _return;
        }
        /// <summary>
        /// Sets the rotation in radians, as AutoCAD's Rotation property expects. No layer is
        /// assigned here, and the reference is committed in its own transaction.
        /// </summary>
        internal static ObjectId dtInsert(this BlockTableRecord _btr, Point3d _ipt, double _rotation, BlockTableRecord _Owner)
        {
            ObjectId _return = ObjectId.Null;
            BlockReference _blkRef = new BlockReference(_ipt, _btr.ObjectId);
            _blkRef.Rotation = _rotation;
            Database _db = _Owner.Database;
            using (Transaction _tr = _db.TransactionManager.StartTransaction())
            {
                _return = _Owner.dtAppendEntity(_tr, _blkRef);
                _blkRef.dtAddBlockAttributes(_tr);

                _tr.Commit();
            }
            return _return;
        }
        /// <summary>
        /// Rotation and uniform scale are set on the reference before the transaction opens; only
        /// the append and the attributes run inside it.
        /// </summary>
        internal static ObjectId dtInsert(this BlockTableRecord _btr, Point3d _ipt, double _rotation, double _ScaleFActor, BlockTableRecord _Owner)
        {
            ObjectId _return = ObjectId.Null;
            BlockReference _blkRef = new BlockReference(_ipt, _btr.ObjectId);
            Scale3d _scale = new Scale3d(_ScaleFActor, _ScaleFActor, _ScaleFActor);

            _blkRef.Rotation = _rotation;
            _blkRef.ScaleFactors = _scale;
            Database _db = _Owner.Database;
            using (Transaction _tr = _db.TransactionManager.StartTransaction())
            {
                _return = _Owner.dtAppendEntity(_tr, _blkRef);
                _blkRef.dtAddBlockAttributes(_tr);

                _tr.Commit();
            }
            return _return;
        }
        /// <summary>
        /// Opens the source record for read, delegates to the record overload, and closes it
        /// afterwards.
        /// </summary>
        internal static void dtCopyAttributeDefinitionsBy(this BlockTableRecord _btr, Transaction _tr, ObjectId _copyByBtrId)
        {
            BlockTableRecord _copyByBtr = (BlockTableRecord)_tr.GetObject(_copyByBtrId, OpenMode.ForRead);
            _btr.dtCopyAttributeDefinitionsBy(_tr, _copyByBtr);
            _copyByBtr.Close();
        }
        /// <summary>
        /// Clones onto this record every attribute definition of the source whose tag is not
        /// already present. Tags are compared case-insensitively through ToUpper: if the target has
        /// "name" and the source has "NAME" and "DATE", only DATE is cloned. The tag list is not
        /// updated while copying, so two source definitions sharing a tag are both cloned. Existing
        /// references of this record get no attribute references from this method.
        /// </summary>
        internal static void dtCopyAttributeDefinitionsBy(this BlockTableRecord _btr, Transaction _tr, BlockTableRecord _copyByBtr)
        {
            List<string> _tagsInBtr = new List<string>();

            foreach (ObjectId _oid in _btr)
            {
                Entity _ent = (Entity)_tr.GetObject(_oid, OpenMode.ForRead);
                // The exact type comparison counts only AttributeDefinition itself, not derived
                // types.
                if (_ent.GetType() == typeof(AttributeDefinition))
                    _tagsInBtr.Add(((AttributeDefinition)_ent).Tag.ToUpper());
                _ent.Close();
            }
            foreach (ObjectId _oid in _copyByBtr)
            {
                Entity _ent = (Entity)_tr.GetObject(_oid, OpenMode.ForRead);
                if (_ent.GetType() == typeof(AttributeDefinition))
                {
                    if (!_tagsInBtr.Contains(((AttributeDefinition)_ent).Tag.ToUpper()))
                    {
                        // The clone has no ObjectId yet, so dtAppendEntity appends and registers
                        // it.
                        AttributeDefinition _attDef = (AttributeDefinition)_ent.Clone();
                        _btr.dtAppendEntity(_tr, _attDef);
                        _attDef.Close();
                    }
                }
                _ent.Close();
            }
        }
        /// <summary>
        /// Includes constant attribute definitions.
        /// </summary>
        internal static Dictionary<ObjectId, string> dtGetAttributeDefinitions(this BlockTableRecord _btr, Transaction _tr)
        {
            return dtGetAttributeDefinitions(_btr, _tr, true);
        }
        /// <summary>
        /// Maps each attribute definition's id to its tag with the tag's case unchanged. Constant
        /// definitions are left out when the flag is false. Keys are ObjectIds, so repeated tags do
        /// not collide.
        /// </summary>
        internal static Dictionary<ObjectId, string> dtGetAttributeDefinitions(this BlockTableRecord _btr, Transaction _tr, bool _IncludeConstantAttributes)
        {
            Dictionary<ObjectId, string> _attdefTags = new Dictionary<ObjectId, string>();
            foreach (ObjectId _oid in _btr)
            {
                using (Entity _ent = (Entity)_tr.GetObject(_oid, OpenMode.ForRead))
                {
                    if (_ent.GetType() == typeof(AttributeDefinition))
                    {
                        if (((AttributeDefinition)_ent).Constant)
                        {
                            if (_IncludeConstantAttributes)
                                _attdefTags.Add(_oid, ((AttributeDefinition)_ent).Tag);
                        }
                        else
                        {
                            _attdefTags.Add(_oid, ((AttributeDefinition)_ent).Tag);
                        }
                    }
                }
            }
            return _attdefTags;
        }
        /// <summary>
        /// Adds each given definition whose tag is not yet in the record and attaches a matching
        /// AttributeReference to the record's references. Tags are upper-cased as keys. Two input
        /// definitions with the same tag, ignoring case, make Hashtable.Add throw an
        /// ArgumentException.
        /// </summary>
        internal static void dtAddAttributes(this BlockTableRecord _btr, Transaction _tr, List<AttributeDefinition> _AttdefObjects)
        {
            Hashtable _newAtts = new Hashtable();
            foreach (AttributeDefinition _doAttDef in _AttdefObjects) _newAtts.Add(_doAttDef.Tag.ToUpper(), _doAttDef);

            // atts is a separate copy, so removing already-present tags from it leaves _newAtts
            // intact for the lookups below.
            Hashtable atts = new Hashtable();
            foreach (string _st in _newAtts.Keys) atts.Add(_st, _newAtts[_st]);

            // Proxies, erased records, external or overlay references and layouts are left
            // untouched, and the method then does nothing.
            if (!_btr.IsAProxy && !_btr.IsErased && !_btr.IsFromExternalReference && !_btr.IsFromOverlayReference && !_btr.IsLayout)
            {
                foreach (ObjectId _oid1 in _btr)
                {
                    Entity _ent = (Entity)_tr.GetObject(_oid1, OpenMode.ForRead);
                    string _tag = "";
                    if (_ent.GetType() == typeof(AttributeDefinition)) _tag = ((AttributeDefinition)_ent).Tag;
                    _ent.Close();
                    // Entities that are not definitions yield an empty tag, which matches no key.
                    // For example, a record holding "Nr" with input "NR" and "TYP" drops NR, and
                    // only TYP is added.
                    if (_newAtts.Contains(_tag.ToUpper())) atts.Remove(_tag.ToUpper());
                }

                if (atts.Count > 0)
                {
                    foreach (string _st in atts.Keys)
                    {
                        AttributeDefinition _attrDef = (AttributeDefinition)((Entity)atts[_st]).Clone();
                        // Appended and registered directly here rather than through
                        // dtAppendEntity.
                        _btr.AppendEntity(_attrDef);
                        _tr.AddNewlyCreatedDBObject(_attrDef, true);
                        // directOnly is false here, unlike dtGetBlockreferencies, so references
                        // reached through nesting are included; the list is queried again for
                        // every new definition.
                        ObjectIdCollection _BlockReferencies = _btr.GetBlockReferenceIds(false, true);
                        foreach (ObjectId _brOid in _BlockReferencies)
                        {
                            // An exception for one reference is swallowed, so the remaining
                            // references still get their attribute.
                            try
                            {
                                BlockReference _br = (BlockReference)_tr.GetObject(_brOid, OpenMode.ForWrite);
                                AttributeReference _attr = new AttributeReference();
                                // SetAttributeFromBlock takes the definition's properties under
                                // the block transform; Position is then set explicitly from the
                                // transformed definition position.
                                _attr.SetAttributeFromBlock(_attrDef, _br.BlockTransform);
                                _attr.Position = _attrDef.Position.TransformBy(_br.BlockTransform);
                                _br.AttributeCollection.AppendAttribute(_attr);
                                _tr.AddNewlyCreatedDBObject(_attr, true);
                                _br.Close();
                            }
                            catch {}
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Moves the given entities to the top of this record's draw order table, opened for write
        /// in the caller's transaction.
        /// </summary>
        internal static void dtDraworder_ToTop(this BlockTableRecord _btr, Transaction _tr, ObjectIdCollection _doOids)
        {
            DrawOrderTable _doDrawOrderTable = (DrawOrderTable)_tr.GetObject(_btr.DrawOrderTableId, OpenMode.ForWrite);
            _doDrawOrderTable.MoveToTop(_doOids);
            _doDrawOrderTable.Close();
        }
        /// <summary>
        /// Moves the given entities to the bottom of this record's draw order table.
        /// </summary>
        internal static void dtDraworder_ToBottom(this BlockTableRecord _btr, Transaction _tr, ObjectIdCollection _doOids)
        {
            DrawOrderTable _doDrawOrderTable = (DrawOrderTable)_tr.GetObject(_btr.DrawOrderTableId, OpenMode.ForWrite);
            _doDrawOrderTable.MoveToBottom(_doOids);
            _doDrawOrderTable.Close();
        }
        /// <summary>
        /// Wblock copies the record into a temporary database, which Insert brings back into the
        /// same database under the new name. The id of the new block record is returned, and the
        /// temporary database is disposed when the using block ends.
        /// </summary>
        internal static ObjectId dtCloneBlockTableRecord(this BlockTableRecord _btr, Transaction _tr, string _Name)
        {
            using (Database _db = _btr.Database.Wblock(_btr.ObjectId))
                return _btr.Database.Insert(_Name, _db, false);
        }
        /// <summary>
        /// Returns the visibility state names of a dynamic block, or an empty list for other
        /// blocks. It finds the ACAD_ENHANCEDBLOCK entry (matched case-insensitively) in the
        /// extension dictionary and walks the EvalGraph nodes. From the first node whose RX class
        /// is AcDbBlockVisibilityParameter, it collects every string in its descriptors' value
        /// sets.
        /// </summary>
        internal static List<string> dtGetViewStates(this BlockTableRecord _btr, Transaction _tr)
        {
            List<string> _viewStates = new List<string>();
            if (_btr.IsDynamicBlock)
            {
                ObjectId _oidExtDict = _btr.ExtensionDictionary;
                DBObject _blkDict = _tr.GetObject(_oidExtDict, OpenMode.ForRead);
                DBDictionary _doDbDictionary = (DBDictionary)_blkDict;
                List<string> _doDBDictionaryKeys = _DbDictionary.dtGetKeys(_doDbDictionary);
                bool _AddBrefs = false;
                foreach (string _doDBDictionaryKey in _doDBDictionaryKeys)
                {
                    if (_doDBDictionaryKey.ToUpper() == "ACAD_ENHANCEDBLOCK")
                    {
                        DBObject _doDBObj = _tr.GetObject(_doDbDictionary.GetAt(_doDBDictionaryKey), OpenMode.ForRead);
                        if (_doDBObj.GetType() == typeof(EvalGraph))
                        {
                            EvalGraph _doEvalGraph = (EvalGraph)_doDBObj;
                            foreach (int _doENode1 in _doEvalGraph.GetAllNodes())
                            {
                                // GetAllNodes yields ints, while GetNode takes a uint id, hence
                                // the cast.
                                uint _doNodeId1 = (uint)_doENode1;
                                DBObject _doNode = _doEvalGraph.GetNode(_doNodeId1, OpenMode.ForRead, _tr);
                                if ("AcDbBlockVisibilityParameter".ToUpper() == _doNode.GetRXClass().Name.ToUpper())
                                {
                                    Block1PointParameter _doBParam = (Block1PointParameter)_doNode;
                                    BlockParameterPropertyDescriptorCollection _doPropDesc = (BlockParameterPropertyDescriptorCollection)_doBParam.PropertyDescription.SyncRoot;
                                    foreach (BlockParameterPropertyDescriptor _doVisibilityState in _doBParam.PropertyDescription)
                                    {
                                        for (int _i = 0; _i < _doVisibilityState.ValueSetValues.Length; _i++)
                                        {
                                            string _acVisState = (string)_doVisibilityState.ValueSetValues.GetValue(_i);
                                            _viewStates.Add(_acVisState);
                                        }
                                    }

                                    //AddBlockReferenceIds
                                    ObjectIdCollection _doRefs = _btr.GetBlockReferenceIds(true, true);
                                    foreach (ObjectId _oids in _btr.GetAnonymousBlockIds())
                                    {
                                        BlockTableRecord _doBtr = (BlockTableRecord)_tr.GetObject(_oids, OpenMode.ForRead);
                                        foreach (ObjectId _dooid in _doBtr.GetBlockReferenceIds(true, true)) _doRefs.Add(_dooid);
                                        _doBtr.Close();
                                    }
                                    _AddBrefs = true;
                                }
                                _doNode.Close();
                                // Once a visibility parameter has been handled, both loops stop,
                                // so only the first one's states are returned.
                                if (_AddBrefs) break;
                            }
                        }
                        _doDBObj.Close();
                    }
                    if (_AddBrefs) break;
                }
                _blkDict.Close();
            }


            return _viewStates;
        }
        /// <summary>
        /// Collects the direct references of this record. When the flag is set, it also adds the
        /// references of its anonymous records. For example, 3 direct references plus two anonymous
        /// variants with one reference each gives 5.
        /// </summary>
        internal static ObjectIdCollection dtGetBlockreferencies(this BlockTableRecord _btr, Transaction _tr, bool _IncludeDynamicReferencies)
        {
            ObjectIdCollection _blkrefs = _btr.GetBlockReferenceIds(true, true);
            if (_IncludeDynamicReferencies)
            {
                ObjectIdCollection _anonymousBtrIds = _btr.GetAnonymousBlockIds();
                foreach (ObjectId _anonymousBtrId in _anonymousBtrIds)
                {
                    BlockTableRecord _anonymousBtr = (BlockTableRecord)_tr.GetObject(_anonymousBtrId, OpenMode.ForRead);
                    foreach (ObjectId _blkrefId in _anonymousBtr.GetBlockReferenceIds(true, true)) _blkrefs.Add(_blkrefId);
                    _anonymousBtr.Close();
                }
            }
            return _blkrefs;
        }
        /// <summary>
        /// Keeps the dynamic references whose property with type code 5 holds the given state,
        /// compared case-insensitively. A reference is added once per matching property.
        /// </summary>
        internal static ObjectIdCollection dtGetBlockReferencesByViewState(this BlockTableRecord _btr, Transaction _tr, string _ViewState)
        {
            ObjectIdCollection _blkrefs = new ObjectIdCollection();
            ObjectIdCollection _dynblkrefs = _btr.dtGetBlockreferencies(_tr, true);
            foreach (ObjectId _dynblkrefId in _dynblkrefs)
            {
                DBObject _dynblkrefDoObj = _tr.GetObject(_dynblkrefId, OpenMode.ForRead);
                // Only objects whose exact type is BlockReference and that report IsDynamicBlock
                // are examined.
                if (_dynblkrefDoObj.GetType() == typeof(BlockReference) && ((BlockReference)_dynblkrefDoObj).IsDynamicBlock)
                {
                    BlockReference _doBlkRef = (BlockReference)_dynblkrefDoObj;
                    DynamicBlockReferencePropertyCollection _doDynBlkRefPropColl = _doBlkRef.DynamicBlockReferencePropertyCollection;
                    for (int i = 0; i < _doDynBlkRefPropColl.Count; i++)
                    {
                        DynamicBlockReferenceProperty _doDynBlkRefProp = _doDynBlkRefPropColl[i];
                        if (_doDynBlkRefProp.PropertyTypeCode == 5)
                        {
                            string _checkViewState = (string)_doDynBlkRefProp.Value;
                            if (_ViewState.ToUpper() == _checkViewState.ToUpper())
                            {
                                _blkrefs.Add(_dynblkrefId);
                            }
                        }
                    }
                }
            }
            return _blkrefs;
        }
        /// <summary>
        /// For each reference, it counts the reference itself plus every reference reached by
        /// walking owner records up to a layout or model space. For example, one reference of A
        /// inside block B, with B inserted twice in model space, counts as 1 + 2 = 3.
        /// </summary>
        internal static int dtGetBlockReferencesCountIncludeNested(this BlockTableRecord _btr, Transaction _tr, Database _db, bool _IncludeLayouts, bool _IncludeDynamicReferencies)
        {
            int _ret = 0;
            List<ObjectId> _Layouts = _Layout.dtGetLayouts(_db, _tr, true);
            ObjectId _msId = SymbolUtilityServices.GetBlockModelSpaceId(_db);
            // Model space is added if absent, so the owner walk always stops there.
            if (!_Layouts.Contains(_msId)) _Layouts.Add(_msId);

            foreach (ObjectId _BlockReferenceId in _btr.dtGetBlockreferencies(_tr, _IncludeDynamicReferencies))
            {
                ObjectIdCollection _allOwners = new ObjectIdCollection();
                using (BlockReference _br = (BlockReference)_tr.GetObject(_BlockReferenceId, OpenMode.ForRead))
                {
                    _allOwners.Add(_BlockReferenceId);
                    GetOwners(_tr, _br, _Layouts, ref _allOwners);
                }
                _ret += _allOwners.Count;
            }

            return _ret;
        }
        /// <summary>
        /// If the owner of the reference is not a layout, every reference to that owning record,
        /// dynamic ones included, is added once and walked in turn. The Contains check stops
        /// revisits, so shared paths are counted only once per starting reference.
        /// </summary>
        private static void GetOwners(Transaction _tr, BlockReference _br, List<ObjectId> _Layouts, ref ObjectIdCollection _oids)
        {
            if (!_Layouts.Contains(_br.OwnerId))
            {
                ObjectIdCollection _blkrefs = new ObjectIdCollection();
                using (BlockTableRecord _btr = (BlockTableRecord)_tr.GetObject(_br.OwnerId, OpenMode.ForRead))
                {
                    _blkrefs = _btr.dtGetBlockreferencies(_tr, true);
                }
                foreach (ObjectId _blkrefId in _blkrefs)
                {
                    if (!_oids.Contains(_blkrefId))
                    {
                        _oids.Add(_blkrefId);
                        using (BlockReference _br1 = (BlockReference)_tr.GetObject(_blkrefId, OpenMode.ForRead))
                        {
                            GetOwners(_tr, _br1, _Layouts, ref _oids);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds one OwnerByBlockreference for each direct reference of every record returned by
        /// dtGetBlockTableRecords. Anonymous references are not pulled in through the false flag.
        /// </summary>
        internal static OwnersByBlockreference dtGetBlockReferencesCountAll(this Database _db, Transaction _tr)
        {
            OwnersByBlockreference _owners = new OwnersByBlockreference();
            foreach (ObjectId _btrOid in _db.dtGetBlockTableRecords(_tr, true))
            {
                using(BlockTableRecord _btr=(BlockTableRecord)_tr.GetObject(_btrOid,OpenMode.ForRead))
                {
                    foreach (ObjectId _brOid in _btr.dtGetBlockreferencies(_tr, false))
                    {
                        using (BlockReference _br = (BlockReference)_tr.GetObject(_brOid, OpenMode.ForRead))
                        {
                            _owners.Add( new OwnerByBlockreference(_br));
                        }
                    }
                }
           }
           return _owners;
        }
    }
}
