/*
 * PXBauteilDaten holds component records loaded from a text file, one line per record; a record is
 * kept only if it reports IsValid. The underscore-separated parts of the file name give MKL and,
 * in one constructor, the component kind. InsertJig stores the caller's filter values and checks
 * that a matching record exists. It then creates four layers and an unnamed block, and drags a
 * block reference with a jig that receives this object. The SetBlockEntsByDN1 overloads read _db,
 * _btrId, _FilterProperties and _OverWriteByJigProperty, which InsertJig sets, and fill that block
 * from the matching record, copying the record's vectors and points here. After placement,
 * InsertJig names the block after the component, or reuses an existing definition, and fills the
 * attributes.
 */
using AcObjectExtensions;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using meldaNix.Daten.Jigs;
using meldaNix.ToolMain;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;

namespace meldaNix.Daten
{
    /// <summary>
    /// List order is file order, and it decides which record wins when several match in Exist and
    /// GetByDN1.
    /// </summary>
    internal class PXBauteilDaten : List<PXBauteilDatenSatz>
    {
        #region Attributes


        //pxlayers
        private pxLayer.clBasicLayer _ISOLinien;
        /// <summary>
        /// Layers are handed to each loaded record in the layered constructor. InsertJig replaces
        /// them with layers fetched by name.
        /// </summary>
        private pxLayer.clBasicLayer _Hilfspunkte;
        private pxLayer.clBasicLayer _3DGeometrie;
        private pxLayer.clBasicLayer _ISOKreise;

        //circledependence
        private PXBauteilDatenSatz _CreatedBauteil = null;

        //opendbobject
        private Transaction _CurrentTransaction = null;

        /// <summary>
        /// Id of the unnamed block made in InsertJig; both SetBlockEntsByDN1 overloads erase and
        /// refill its contents.
        /// </summary>
        private ObjectId _btrId;
        private Database _db;
        /// <summary>
        /// The filter property whose FilterAttribute allows overwriting by the jig. When several
        /// allow it, the last one found in InsertJig wins. The attribute-based SetBlockEntsByDN1
        /// searches by this property instead of its filter value.
        /// </summary>
        private System.Reflection.PropertyInfo _OverWriteByJigProperty;

        /// <summary>
        /// First underscore-separated part of the loaded file's name.
        /// </summary>
        private String _MKL;
        private String _FileName;
        private String _AttributsatzDWG;
        /// <summary>
        /// Name of the attribute-set drawing without path and extension, for example "Satz.dwg"
        /// gives "Satz"; it is used as the block name to look up.
        /// </summary>
        private String _AttributsatzBlock
        {
            get
            {
                System.IO.FileInfo _PFI = new System.IO.FileInfo(_AttributsatzDWG);
                return _PFI.Name.Substring(0, _PFI.Name.Length - _PFI.Extension.Length);
            }
        }

        /// <summary>
        /// These vectors and the two points below stay at their defaults until a SetBlockEntsByDN1
        /// call copies them from the chosen record.
        /// </summary>
        private Vector3d _lineLine_X;
        private Vector3d _lineLine_Y;
        private Vector3d _lineLine_Z;
        
        private Vector3d _line_X;
        private Vector3d _line_Y;
        private Vector3d _line_Z;

        private Vector3d _block_X;
        private Vector3d _block_Y;
        private Vector3d _block_Z;

        private Point3d _LineLinePosition;
        private Point3d _BasePoint;

        /// <summary>
        /// Maps each filter property to its required value. InsertJig stores the caller's
        /// dictionary object itself, so later changes made by the caller are seen here.
        /// </summary>
        private Dictionary<System.Reflection.PropertyInfo,object> _FilterProperties= new Dictionary<PropertyInfo, object>() ;
       #endregion

        #region Properties
        public pxLayer.clBasicLayer ISOLinien
        {
            get { return _ISOLinien; }
            set { _ISOLinien = value; }
        }
        public pxLayer.clBasicLayer Hilfspunkte
        {
            get { return _Hilfspunkte; }
            set { _Hilfspunkte = value; }
        }
        public pxLayer.clBasicLayer Geometrie3D
        {
            get { return _3DGeometrie; }
            set { _3DGeometrie = value; }
        }
        public pxLayer.clBasicLayer ISOKreise
        {
            get { return _ISOKreise; }
            set { _ISOKreise = value; }
        }

        public String MKL
        {
            get { return _MKL; }
            set { _MKL = value; }
        }
        public String FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        //lineline

        [Vector(Vector.VectorFor.LineLine_X)]
        public Vector3d LineLine_X
        {
            get { return _lineLine_X; }
            set { _lineLine_X = value; }
        }
        [Vector(Vector.VectorFor.LineLine_Y)]
        public Vector3d LineLine_Y
        {
            get { return _lineLine_Y; }
            set { _lineLine_Y = value; }
        }
        [Vector(Vector.VectorFor.LineLine_Z)]
        public Vector3d LineLine_Z
        {
            get { return _lineLine_Z; }
            set { _lineLine_Z = value; }
        }

        //line
        [Vector(Vector.VectorFor.Line_X)]
        public Vector3d Line_X
        {
            get { return _line_X; }
            set { _line_X = value; }
        }
        [Vector(Vector.VectorFor.Line_Y)]
        public Vector3d Line_Y
        {
            get { return _line_Y; }
            set { _line_Y = value; }
        }
        [Vector(Vector.VectorFor.Line_Z)]
        public Vector3d Line_Z
        {
            get { return _line_Z; }
            set { _line_Z = value; }
        }

        //block
        [Vector(Vector.VectorFor.Block_X)]
        public Vector3d Block_X
        {
            get { return _block_X; }
            set { _block_X = value; }
        }
        [Vector(Vector.VectorFor.Block_Y)]
        public Vector3d Block_Y
        {
            get { return _block_Y; }
            set { _block_Y = value; }
        }
        [Vector(Vector.VectorFor.Block_Z)]
        public Vector3d Block_Z
        {
            get { return _block_Z; }
            set { _block_Z = value; }
        }

        [Position(Position.PositionFor.LineLine)]
        public Point3d LineLinePosition
        {
            get
            {
                return _LineLinePosition;
            }

            set
            {
                _LineLinePosition = value;
            }
        }
        [Position(Position.PositionFor.Block)]
        public Point3d BasePoint
        {
            get { return _BasePoint; }
            set
            {
                _BasePoint = value;
            }
        }
        /// <summary>
        /// Vector from LineLinePosition to BasePoint, for example (0,0,0) to (10,5,0) gives
        /// (10,5,0).
        /// </summary>
        public Vector3d MoveToLineLineVector
        {
            get { return _LineLinePosition.GetVectorTo(_BasePoint); }
        }

        #endregion

        /// <summary>
        /// Returns the first record whose DN1 equals the value exactly, or null when none does.
        /// </summary>
        public PXBauteilDatenSatz GetByDN1(Double _SearchValue)
        {
            foreach (PXBauteilDatenSatz _bds in this)
            {
                if (_bds.DN1 == _SearchValue)
                {
                    return _bds;
                }
            }
            return null;
        }

        /// <summary>
        /// The file name must contain an underscore: for "K1_BM.txt", part 0 "K1" becomes MKL and
        /// part 1 "BM" becomes the component kind passed to each record.
        /// </summary>
        public PXBauteilDaten(Type _DatenType, String _DateiToLoadName, String _AttsatzDwg
           , ref Database _CurrentDb )
        {

            _AttributsatzDWG = _AttsatzDwg;
            _FileName = _DateiToLoadName;
            System.IO.FileInfo _PFI = new System.IO.FileInfo(_FileName);
            String[] _splittedFName = _PFI.Name.Substring(0, _PFI.Name.Length - _PFI.Extension.Length).Split(new string[] { "_" }, StringSplitOptions.None);
            _MKL = _splittedFName[0];
            string _BauteilArt;
            _BauteilArt = _splittedFName[1];
            _FilterProperties = new Dictionary<PropertyInfo, object>();
            _db = _CurrentDb;



            // Reads with Encoding.Default, the system ANSI code page, unlike the other
            // constructor.
            using (System.IO.StreamReader _Reader = new System.IO.StreamReader(_FileName, Encoding.Default))
            {
                while (!_Reader.EndOfStream)
                {
                    String _Line = _Reader.ReadLine();
                    PXBauteilDatenSatz _BTS = null;
                    if (_DatenType == typeof(Bauteil.PxMuffenbogen))
                    {
                        Bauteil.PxMuffenbogen _MB = new Bauteil.PxMuffenbogen(_BauteilArt, _MKL, _Line);
                        _BTS = _MB;
                    }
                    // Only valid records are kept; no layers are assigned to them in this
                    // constructor.
                    if (_BTS.IsValid)
                    {
                        Add(_BTS);
                    }
                }
                _Reader.Close();
                _Reader.Dispose();
            }

        }

        /// <summary>
        /// The type code selects the record class: "BM" and "BMK" give PxMuffenbogen, and "BS"
        /// gives PxSegmentbogen. Only part 0 of the file name is used, so "K1.txt" gives MKL "K1".
        /// </summary>
        public PXBauteilDaten(String _DatenTypeKZ, String _DateiToLoadName, String _AttsatzDwg
            , ref Database _CurrentDb, pxLayer.clBasicLayer _layISOLinien, pxLayer.clBasicLayer _layHilfspunkte,
            pxLayer.clBasicLayer _lay3DGeometrie, pxLayer.clBasicLayer _layISOKreise)
        {
            _ISOLinien = _layISOLinien;
            _Hilfspunkte = _layHilfspunkte;
            _3DGeometrie = _lay3DGeometrie;
            _ISOKreise = _layISOKreise;


            _AttributsatzDWG = _AttsatzDwg;
            _FileName = _DateiToLoadName;
            System.IO.FileInfo _PFI = new System.IO.FileInfo(_FileName);
            String[] _splittedFName = _PFI.Name.Substring(0, _PFI.Name.Length - _PFI.Extension.Length).Split(new string[] { "_" }, StringSplitOptions.None);
            _MKL = _splittedFName[0];
            _FilterProperties = new Dictionary<PropertyInfo, object>();
            _db = _CurrentDb;

            // Uses StreamReader's default encoding, UTF-8 with byte-order-mark detection.
            using (System.IO.StreamReader _Reader = new System.IO.StreamReader(_FileName))
            {
                while (!_Reader.EndOfStream)
                {
                    String _Line = _Reader.ReadLine();
                    PXBauteilDatenSatz _BTS = null;
                    if (_DatenTypeKZ == "BM")
                    {
                        Bauteil.PxMuffenbogen _MB = new Bauteil.PxMuffenbogen("BM", _MKL, _Line);
                        _BTS = _MB;
                    }
                    if (_DatenTypeKZ == "BMK")
                    {
                        Bauteil.PxMuffenbogen _MB = new Bauteil.PxMuffenbogen("BMK", _MKL, _Line);
                        _BTS = _MB;
                    }
                    if (_DatenTypeKZ == "BS")
                    {
                        Bauteil.PxSegmentbogen _SB = new Bauteil.PxSegmentbogen("BS", _MKL, _Line);
                        _BTS = _SB;
                    }
                    // Each valid record receives the four layers before it is added.
                    if (_BTS.IsValid)
                    {
                        _BTS.ISOKreise = _ISOKreise;
                        _BTS.ISOLinien = _ISOLinien;
                        _BTS.Hilfspunkte = _Hilfspunkte;
                        _BTS.Geometrie3D = _lay3DGeometrie;
                        Add(_BTS);
                    }
                }
                _Reader.Close();
                _Reader.Dispose();
            }
        }

        /// <summary>
        /// True when some record matches every filter whose value is a Double, using exact
        /// equality; filters of other types are ignored. With no filters, any non-empty list gives
        /// true, and an empty list gives false. For example, filter DN1=150 against records with
        /// DN1 100 and 150 matches the second record.
        /// </summary>
        public bool Exist()
        {
            bool _exist = false;
            foreach (PXBauteilDatenSatz _bds in this)
            {
                Boolean _allOk = true;
                foreach (PropertyInfo _pi in _FilterProperties.Keys)
                {
                    if (_FilterProperties[_pi].GetType() == typeof(Double))
                    {
                        if ((Double)_pi.GetValue(_bds, null) != (Double)_FilterProperties[_pi])
                        {
                            _allOk = false;
                            break;
                        }
                    }
                }
                if (_allOk)
                {
                    _exist = true;
                    break;
                }
            }
            return _exist;
        }

        /// <summary>
        /// Same test as Exist(), but also returns the first matching record, or null when there is
        /// none.
        /// </summary>
        public bool Exist(out PXBauteilDatenSatz _FoundBts)
        {
            _FoundBts = null;
            bool _exist = false;
            foreach (PXBauteilDatenSatz _bds in this)
            {
                Boolean _allOk = true;
                foreach (PropertyInfo _pi in _FilterProperties.Keys)
                {
                    if (_FilterProperties[_pi].GetType() == typeof(Double))
                    {
                        if ((Double)_pi.GetValue(_bds, null) != (Double)_FilterProperties[_pi])
                        {
                            _allOk = false;
                            break;
                        }
                    }
                }
                if (_allOk)
                {
                    _exist = true;
                    _FoundBts = _bds;
                    break;
                }
            }
            return _exist;
        }


        /// <summary>
        /// Chooses the first record matching the current filters through Exist(out). It draws that
        /// record, copies its vectors and points into this object, and replaces the contents of
        /// block _btrId with the drawn entities, all in one transaction.
        /// </summary>
        public void SetBlockEntsByDN1(double _SearchValue)
        {
            try
            {
                using (Transaction _tr = _db.TransactionManager.StartTransaction())
                {
                    PXBauteilDatenSatz _searchedBTS = null;

                    if (Exist(out _searchedBTS))
                    {
                        // Set before drawing; InsertJig checks it is non-null after the position
                        // jig ends.
                        _CreatedBauteil = _searchedBTS;
                        _CreatedBauteil.ISOKreise = this.ISOKreise;
                        _CreatedBauteil.ISOLinien = this.ISOLinien;
                        _CreatedBauteil.Hilfspunkte = this.Hilfspunkte;

                        List<Entity> _ents = new List<Entity>();
                        try
                        {
                            // If Draw throws, _ents stays empty and the vectors keep their earlier
                            // values, so the block ends up only cleared.
                            _ents = _searchedBTS.Draw();
                            _block_X = _searchedBTS.Block_X;
                            _block_Y = _searchedBTS.Block_Y;
                            _block_Z = _searchedBTS.Block_Z;

                            _line_X = _searchedBTS.Line_X;
                            _line_Y = _searchedBTS.Line_Y;
                            _line_Z = _searchedBTS.Line_Z;

                            _lineLine_X = _searchedBTS.LineLine_X;
                            _lineLine_Y = _searchedBTS.LineLine_Y;
                            _lineLine_Z = _searchedBTS.LineLine_Z;

                            _LineLinePosition = _searchedBTS.LineLinePosition;
                            _BasePoint = _searchedBTS.BasePoint;
                        }
                        catch (Exception) { }

                        try
                        {
                            // Needs _btrId from InsertJig.
                            BlockTableRecord _BTR = _tr.GetObject(_btrId, OpenMode.ForWrite) as BlockTableRecord;

                            // Every earlier entity is erased so the block holds only the new
                            // drawing; each erase has its own try, so one failure does not stop
                            // the rest.
                            foreach (ObjectId _objId in _BTR)
                            {
                                try
                                {
                                    Entity _prevEnt = _tr.GetObject(_objId, OpenMode.ForWrite) as Entity;
                                    _prevEnt.Erase(true);
                                    _prevEnt.Dispose();
                                }
                                catch (Exception) { }
                            }

                            foreach (Entity _ent in _ents)
                            {

                                // AddNewlyCreatedDBObject hands the new entity to the transaction,
                                // so a commit keeps it and an abort discards it.
                                _BTR.AppendEntity(_ent);
                                _tr.AddNewlyCreatedDBObject(_ent, true);

                                _ent.Close();
                            }


                            _BTR.Close();
                        }
                        catch (Exception)
                        {
                        }

                    }

                    // Commits even when no record matched, in which case nothing was changed.
                    _tr.Commit();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets its search value from the block reference's "DN1" attribute, falling back to the
        /// first record's DN1. It then takes the first record whose _OverWriteByJigProperty value
        /// equals that search value and whose other Double filters match. For example, a DN1
        /// attribute of "200" with filters DN1=150 and Winkel=45, where DN1 may be overwritten,
        /// picks the first record with DN1 200 and Winkel 45.
        /// </summary>
        public void SetBlockEntsByDN1(AttributeCollection _attsByBaseBlockReference)
        {

            foreach (PropertyInfo _pi in _FilterProperties.Keys)
            {
            }

            // A null or empty attribute collection leaves the block unchanged.
            if (_attsByBaseBlockReference != null && _attsByBaseBlockReference.Count > 0)
            {
                //Where DN1

                try
                {
                    using (Transaction _tr = _db.TransactionManager.StartTransaction())
                    {
                        // base[0] requires at least one record.
                        Double _searchValue = base[0].DN1;
                        foreach (ObjectId _oid in _attsByBaseBlockReference)
                        {
                            AttributeReference _attref = _tr.GetObject(_oid, OpenMode.ForRead) as AttributeReference;
                            // The tag must be exactly "DN1", and its text is parsed with the
                            // current culture.
                            if (_attref.Tag == "DN1")
                            {
                                _searchValue = Convert.ToDouble(_attref.TextString);
                                _attref.Close();
                                break;
                            }
                            _attref.Close();
                        }


                        foreach (PXBauteilDatenSatz _bds in this)
                        {
                            if ((Double)_OverWriteByJigProperty.GetValue(_bds, null) == _searchValue)
                            {
                                bool _allOk = true;
                                foreach (PropertyInfo _pi in _FilterProperties.Keys)
                                {
                                    // The overwritten property is skipped, because its filter
                                    // value would contradict the attribute value.
                                    if (_pi != _OverWriteByJigProperty && _FilterProperties[_pi].GetType() == typeof(Double))
                                    {
                                        if ((Double)_pi.GetValue(_bds, null) != (Double)_FilterProperties[_pi])
                                        {
                                            _allOk = false;
                                            break;
                                        }
                                    }
                                }
                                if (_allOk)
                                {
                                    _CreatedBauteil = _bds;


                                    List<Entity> _ents = new List<Entity>();
                                    try
                                    {
                                        _ents = _bds.Draw();

                                        _block_X = _bds.Block_X;
                                        _block_Y = _bds.Block_Y;
                                        _block_Z = _bds.Block_Z;

                                        _line_X = _bds.Line_X;
                                        _line_Y = _bds.Line_Y;
                                        _line_Z = _bds.Line_Z;

                                        _lineLine_X = _bds.LineLine_X;
                                        _lineLine_Y = _bds.LineLine_Y;
                                        _lineLine_Z = _bds.LineLine_Z;

                                        _LineLinePosition = _bds.LineLinePosition;
                                        _BasePoint = _bds.BasePoint;

                                    }
                                    catch (Exception) { }
                                    try
                                    {
                                        BlockTableRecord _BTR = _tr.GetObject(_btrId, OpenMode.ForWrite) as BlockTableRecord;
                                        foreach (ObjectId _objId in _BTR)
                                        {
                                            try
                                            {
                                                Entity _prevEnt = _tr.GetObject(_objId, OpenMode.ForWrite) as Entity;
                                                _prevEnt.Erase(true);
                                                _prevEnt.Dispose();
                                            }
                                            catch (Exception) { }
                                        }

                                        foreach (Entity _ent in _ents)
                                        {


                                            _BTR.AppendEntity(_ent);
                                            _tr.AddNewlyCreatedDBObject(_ent, true);

                                            _ent.Close();
                                        }

                                        _BTR.Close();

                                        // Only the first matching record is used, whether
                                        // redrawing succeeded or failed.
                                        break;
                                    }
                                    catch (Exception)
                                    {
                                        break;
                                    }

                                }
                            }

                        }
                        _tr.Commit();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Runs on each cursor move while InsertJig is active and stores the computed point in the
        /// public static field, which is shared by all instances.
        /// </summary>
        private void Editor_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            _ByMouseComputedPoint = e.Context.ComputedPoint;
        }
        public static Point3d _ByMouseComputedPoint;
        //Insert live on Drawing
        public void InsertJig(Document _doc, Dictionary<PropertyInfo, object> _ToUseFilters)
        {

            // InsertJig takes over the caller's filters first; Exist and both SetBlockEntsByDN1
            // overloads read them.
            _FilterProperties = _ToUseFilters;

            // With no matching record, nothing in the drawing is touched.
            if (!Exist())
            {
                MessageBox.Show("Bauteil nicht gefunden!");
                return;
            }

            // Clears snap state left from an earlier placement.
            pxBlockRefOsnapInfo.ResetOsnapInfo();
            pxBlockRefOsnapInfo.CurrentSnap = null;


            // If no filter allows overwriting, the field keeps whatever value it already had.
            foreach (PropertyInfo _pi in _FilterProperties.Keys)
            {
                foreach (Object _attribute in _pi.GetCustomAttributes(true))
                {
                    if (_attribute.GetType() == typeof(pxRegistry.FilterAttribute))
                    {
                        if (((pxRegistry.FilterAttribute)_attribute).CanOverwriteByJig)
                        {
                            _OverWriteByJigProperty = _pi;
                        }
                    }
                }
            }

            //https://adndevblog.typepad.com/autocad/2012/05/custom-object-snap-modes-for-autocad-2013-using-net.html
            CustomObjectSnapMode.Activate("pxOsnap");

            // Removed in the finally block, which also runs on the early returns inside the using
            // block.
            _doc.Editor.PointMonitor += Editor_PointMonitor;

            // This is the active document's editor, which need not be _doc's editor.
            Editor _editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            try
            {
                // A single transaction covers layers, the unnamed block and the placement. A
                // return before Commit disposes it without committing, which rolls all of that
                // back.
                using (Transaction _tr = _db.TransactionManager.StartTransaction())
                {
                    #region ISOLinien
                    // Each layer is fetched by name and created in the database, replacing the
                    // layers given to the constructor.
                    _ISOLinien = pxLayer.clLayerManagement.cmdGetBasicLayer("ISO-Linien", "");

                    // Create a Layer in the db
                    _ISOLinien.CreateLayer(_db, false);
                    #endregion
                    #region Hilfspunkte
                    _Hilfspunkte = pxLayer.clLayerManagement.cmdGetBasicLayer("Hilfspunkte", "");
                    // Create a Layer in the db
                    _Hilfspunkte.CreateLayer(_db, false);
                    #endregion
                    #region 3D-Geometrie
                    _3DGeometrie = pxLayer.clLayerManagement.cmdGetBasicLayer("3D-Geometrie", "");
                    // Create a Layer in the db
                    _3DGeometrie.CreateLayer(_db, false);
                    #endregion
                    #region ISO-Kreise
                    _ISOKreise = pxLayer.clLayerManagement.cmdGetBasicLayer("ISO-Kreise", "");
                    // Create a Layer in the db
                    _ISOKreise.CreateLayer(_db, false);
                    #endregion

                    pxBlockRefOsnapInfo.CurrentSnap = null;

                    _CurrentTransaction = _tr;

                    // The returned id becomes _btrId, the block the SetBlockEntsByDN1 overloads
                    // fill while the jig runs.
                    _btrId = _db.dtAddUnnamedBlock(_tr, "X");

                    BlockReference _blkRef = new BlockReference(new Point3d(0, 0, 0), _btrId);

                    var _BRAPJig = new Jigs.BlockRefAlignedPositionJig(_blkRef, this);
                    // The jig receives this object. Cancelling, or ending without any record
                    // having been drawn, leaves without committing.
                    if (_editor.Drag(_BRAPJig).Status == PromptStatus.Cancel || _CreatedBauteil == null) return;

                    // The rotation jig runs when there was no snap, or when the snap result was a
                    // line or component result; any other snap result type skips rotation.
                    if (pxBlockRefOsnapInfo.CurrentSnap == null || pxBlockRefOsnapInfo.CurrentSnap.GetType() == typeof(SnapPXLineResult)
                        || pxBlockRefOsnapInfo.CurrentSnap.GetType() == typeof(SnapPXBauteilResult))
                    {
                        BlockRefAlignedRotateJig _BRARJig = new BlockRefAlignedRotateJig(_blkRef);

                        if (_editor.Drag(_BRARJig).Status == PromptStatus.Cancel) return;
                    }

                    BlockTableRecord _btrModel = _db.dtGetModelSpace(_tr);

                    String _blockName1 = _CreatedBauteil.GetBlockName();
                    ObjectId _otherredefinedbtrId = _db.dtGetBlockTableRecordId(_tr, _blockName1);
                    // When a block with the component's name already exists, the reference is
                    // pointed at it instead, and the unnamed block is neither renamed nor given
                    // attributes.
                    if (_otherredefinedbtrId == ObjectId.Null)
                    {
                        // The attribute-set block is looked up by file name and imported from
                        // _AttributsatzDWG if missing.
                        ObjectId _AttributsatzBlockId = _db.dtGetBlockTableRecordId(_tr, _AttributsatzBlock);
                        if (_AttributsatzBlockId == ObjectId.Null)
                        {
                            _db.dtImportBlockDWG(_tr, _AttributsatzDWG, out _AttributsatzBlockId);
                        }

                        List<AttributeDefinition> _atts = new List<AttributeDefinition>();
                        // If it still cannot be found, the new block receives no attribute
                        // definitions.
                        if (_AttributsatzBlockId != ObjectId.Null)
                        {
                            BlockTableRecord _AttributsatzBTR = (BlockTableRecord)_tr.GetObject(_AttributsatzBlockId, OpenMode.ForRead);

                            foreach (ObjectId _objid in _AttributsatzBTR)
                            {
                                Entity _ent = _tr.GetObject(_objid, OpenMode.ForRead) as Entity;

                                // Only exact AttributeDefinition objects are taken, and they are
                                // cloned so the attribute-set block keeps its originals.
                                if (_ent.GetType() == typeof(AttributeDefinition))
                                {
                                    _atts.Add((AttributeDefinition)_ent.Clone());
                                }

                                _ent.Close();
                            }

                            _AttributsatzBTR.Close();
                        }

                        BlockTableRecord _btr = (BlockTableRecord)_tr.GetObject(_btrId, OpenMode.ForWrite);
                        _btr.Name = _blockName1;

                        foreach (AttributeDefinition _att in _atts)
                        {
                            _btr.dtAppendEntity(_tr, _att);
                        }
                        _btr.Close();
                    }
                    else
                    {
                        _blkRef.BlockTableRecord = _otherredefinedbtrId;
                    }

                    // The reference must be in model space before its attributes can be added and
                    // then filled from the record's tag-to-value dictionary.
                    _btrModel.dtAppendEntity(_tr, _blkRef);
                    _blkRef.dtAddBlockAttributes(_tr);

                    Dictionary<String, String> _attributDict = _CreatedBauteil.GetAttributValues();
                    _blkRef.AttributeCollection.dtSetAttributes(_tr, _attributDict);
                    _btrModel.Close();


                    _tr.Commit();
                }
            }
            finally
            {
                // Runs on every exit, so the monitor and the custom snap never outlive the
                // command.
                _doc.Editor.PointMonitor -= Editor_PointMonitor;


                //https://adndevblog.typepad.com/autocad/2012/05/custom-object-snap-modes-for-autocad-2013-using-net.html
                CustomObjectSnapMode.Deactivate("pxOsnap");
            }
        }
    }

}
