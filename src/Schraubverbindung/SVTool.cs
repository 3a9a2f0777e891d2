/*
 * Stores named groups of drawing objects in a drawing dictionary under the key "pxSV" and reads
 * them back with a computed position. The groups feed a parts list and paper-space leader labels.
 * AddToDictionary writes one Xrecord per group holding the name followed by the object ids.
 * ReadFromDictionary turns every Xrecord back into an acSvData with its name, ids and a position
 * from the combined extents of its block references; CreateStückliste and Beschriftung both start
 * from that list. Each public method calls _myInit first and works on ToolMain.mInitialize._db.
 */
using System;

using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace meldaNix.Schraubverbindung
{
    using SVdata;

class SVTool : acMain.acMain
{
    private const string    _pxSvDictionaryKey  = "pxSV";
    /// <summary>
    /// Every call adds a new entry, even when the name is already stored; nothing is merged or
    /// replaced.
    /// </summary>
    public  static void AddToDictionary(string _SVName, ObjectIdCollection _oids)
    {
        _myInit();

        using (Transaction _t = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
        {
            ObjectId    _DictID = AcObjectExtensions._DbDictionary.dtGetOrCreateDictionary(ToolMain.mInitialize._db, _t, _pxSvDictionaryKey);

            using (DBDictionary _BaseDictionary = (DBDictionary)_t.GetObject(_DictID, OpenMode.ForWrite))
            {
                // Keys are the current tick count as text, bumped by one until unused; two entries
                // in the same tick get keys such as ...5000 and ...5001.
                string _k = System.DateTime.Now.Ticks.ToString();
                while (_BaseDictionary.Contains(_k)) { _k = (System.Convert.ToInt64(_k) + 1).ToString(); }
                // Slot 0 holds the name and slots 1 to Count hold the ids in collection order.
                // ReadFromDictionary reads Text values back as the name and ExtendedDataHandle
                // values as handles.
                object[] _SvRecordData = new object[_oids.Count + 1];
                _SvRecordData[0] = _SVName;
                int _i = 0;
                foreach (ObjectId _b in _oids)
                { _i += 1; _SvRecordData[_i] = _b; }

                using (Xrecord _xRec = AcObjectExtensions.Helper.MakeXRecord(_SvRecordData))
                {
                    _BaseDictionary.SetAt(_k, _xRec);
                }
            }

            // Without this commit the dictionary and Xrecord are discarded when the transaction is
            // disposed.
            _t.Commit();
        }
    }

    public static acSvDatas ReadFromDictionary()
    {
        _myInit();

        acSvDatas _rSv = new acSvDatas();

        using (Transaction _t = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
        {
            // Uses get-or-create, but this transaction is never committed, so anything created
            // here is rolled back when it is disposed.
            ObjectId _dictObjectID = AcObjectExtensions._DbDictionary.dtGetOrCreateDictionary(ToolMain.mInitialize._db, _t, _pxSvDictionaryKey);

            if (_dictObjectID != ObjectId.Null)
            {
                using (DBDictionary _BaseDictionary = (DBDictionary)_t.GetObject(_dictObjectID, OpenMode.ForRead))
                {
                    foreach (DBDictionaryEntry _dictEntry in _BaseDictionary)
                    {
                        string _svName = "";
                        ObjectIdCollection _svOids = new ObjectIdCollection();

                        ObjectId _dictValueID = _dictEntry.Value;
                        using (Xrecord _xRec = (Xrecord)_t.GetObject(_dictValueID, OpenMode.ForRead))
                        {
                            foreach (TypedValue _valData in _xRec.Data)
                            {
                                // When an Xrecord holds several Text values the last one becomes
                                // the name; each handle is resolved to an ObjectId in the current
                                // database.
                                if (_valData.TypeCode == (int)DxfCode.Text)
                                { _svName =   (string)_valData.Value; }

                                   if (_valData.TypeCode == (int)DxfCode.ExtendedDataHandle)
                                   { _svOids.Add(AcObjectExtensions._Database.dtHandleToObjectId(ToolMain.mInitialize._db, (string)_valData.Value)); }
                            }
                            
                            //find posiztion of sv
                            Point3d  _svP = Point3d.Origin;
                            // Bounds start at the opposite extremes so the first extents replace
                            // them. If no valid, unerased BlockReference contributes, the corners
                            // keep these start values.
                            double _MinX = double.MaxValue, _MinY = double.MaxValue, _MinZ = double.MaxValue;
                            double _MaxX = double.MinValue, _MaxY = double.MinValue, _MaxZ = double.MinValue;
                            foreach (ObjectId _oid in _svOids)
                            {
                                if( _oid.IsValid  && !_oid.IsErased)
                                {
                                    using (DBObject _dbo = _t.GetObject(_oid, OpenMode.ForRead))
                                    {
                                        // Exact type comparison, so only plain BlockReference
                                        // objects count and derived types are skipped.
                                        if (_dbo.GetType() == typeof(BlockReference))
                                        {
                                            Extents3d   _oBE = ((BlockReference)_dbo).GeometryExtentsBestFit();

                                            if (_oBE.MinPoint.X < _MinX) { _MinX = _oBE.MinPoint.X; }
                                            if (_oBE.MinPoint.Y < _MinY) { _MinY = _oBE.MinPoint.Y; }
                                            if (_oBE.MinPoint.Z < _MinZ) { _MinZ = _oBE.MinPoint.Z; }

                                            if (_oBE.MaxPoint.X > _MaxX) { _MaxX = _oBE.MaxPoint.X; }
                                            if (_oBE.MaxPoint.Y > _MaxY) { _MaxY = _oBE.MaxPoint.Y; }
                                            if (_oBE.MaxPoint.Z > _MaxZ) { _MaxZ = _oBE.MaxPoint.Z; }
                                        }
                                    }
                                }
                            }

                            // Extents (0,0,0)-(10,10,0) and (20,5,0)-(30,15,2) give corners
                            // (0,0,0) and (30,15,2), which dtGetMidPointTo turns into the stored
                            // position.
                            Point3d _P1 = new Point3d(_MinX, _MinY, _MinZ);
                            Point3d _P2 = new Point3d(_MaxX, _MaxY, _MaxZ);
                            _svP = AcObjectExtensions._Point.dtGetMidPointTo(_P1, _P2);

                            _rSv.Add(new acSvData(_svName, _svOids, _svP));
                        }
                    }
                }
            }
        }
        return _rSv;
    }

    /// <summary>
    /// Each stored entry passes its name to SV_Stückliste.Add once. When _AusgabeImTextFenster is
    /// set, every list item is also written to the editor.
    /// </summary>
    public static SV_Stückliste CreateStückliste(bool _AusgabeImTextFenster)
    {
        _myInit();

        acSvDatas _svs = ReadFromDictionary();
        SV_Stückliste _stk = new SV_Stückliste();

        foreach (acSvData _sv in _svs)
        {
            _stk.Add(_sv.Name);

        }
        string _strout;
        if (_AusgabeImTextFenster)
        {
            foreach (stkDS _stkDS in _stk)
            {
                // Each item starts on a new line as count, type name and name, separated by tabs,
                // with DIN added last.
                _strout = "\n" + _stkDS.Anzahl.ToString() + "\t" + _stkDS.TypeName + "\t" + _stkDS.Name;
                // Exact type check, so only stkSchraube itself, not a subtype, gets "x" and Länge
                // appended after the name.
                if (_stkDS.GetType() == typeof(stkSchraube))
                    _strout += "x" + ((stkSchraube)_stkDS).Länge.ToString();
                _strout += "\t" + _stkDS.DIN;
                ToolMain.mInitialize._ed.WriteMessage(_strout);
            }
        }
        return _stk;
    }

    /// <summary>
    /// For every Viewport in the current space, adds one multileader per stored entry to paper
    /// space. Each leader sits at the entry's first object's position mapped through that viewport.
    /// </summary>
    public static void Beschriftung()
    {
        _myInit();
        
        acSvDatas _svs = ReadFromDictionary();

        using (Transaction _t = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
        {
            using (BlockTableRecord _CurSpace = AcObjectExtensions._Database.dtGetCurrentSpace(ToolMain.mInitialize._db, _t))
            { 
                foreach(ObjectId _oid in _CurSpace)
                {
                    using (DBObject _dbo = _t.GetObject(_oid, OpenMode.ForRead))
                    {
                        if (_dbo.GetType() == typeof(Viewport))
                        {
                            Viewport    _oVP    = (Viewport)_dbo;

                            //Berechnung Matrix für Punkt
                            Point3d     _iCenterPoint   = _oVP.CenterPoint;
                            Vector3d    _iViewDirection = _oVP.ViewDirection;
                            Point2d     _iViewCenter    = _oVP.ViewCenter;
                            Point3d     _iViewTarget    = _oVP.ViewTarget;
                            double      _iTwistAngle    = _oVP.TwistAngle;

                            // _mUR maps the view's display coordinates to world: align to the view
                            // direction, move to the view target, then undo the twist.
                            // PreMultiplyBy(A) yields A times the matrix, so each added factor is
                            // applied after the earlier ones.
                            Matrix3d    _mPlane     = Matrix3d.PlaneToWorld(_iViewDirection);
                            Matrix3d    _mTarget    = _mPlane.PreMultiplyBy(Matrix3d.Displacement(_iViewTarget - Point3d.Origin));
                            Matrix3d    _mUR        = _mTarget.PreMultiplyBy(Matrix3d.Rotation(-_iTwistAngle, _iViewDirection, _iViewTarget));
                            Matrix3d    _mtranslate = Matrix3d.Displacement(_iCenterPoint - new Point3d(_iViewCenter.X, _iViewCenter.Y, 0));
                            Matrix3d    _mscale     = _mtranslate.PreMultiplyBy(Matrix3d.Scaling((_oVP.Height / _oVP.ViewHeight), _iCenterPoint));
                            // _mInv applies the inverse of _mUR (world to display), then moves the
                            // view center onto CenterPoint, then scales by Height/ViewHeight about
                            // it; a 100-unit-high viewport showing 1000 units scales by 0.1.
                            Matrix3d    _mInv       = _mUR.Inverse().PreMultiplyBy(_mscale);

                            using (BlockTableRecord _PSpace = _t.GetObject(SymbolUtilityServices.GetBlockPaperSpaceId(ToolMain.mInitialize._db), OpenMode.ForWrite) as BlockTableRecord)
                            {
                                foreach (acSvData _sv in _svs)
                                {
                                    // Entries with no ids or an erased first id are skipped; the
                                    // label uses only the first id, not the extents position from
                                    // ReadFromDictionary.
                                    if (_sv.Oids.Count == 0 || _sv.Oids[0].IsErased) { continue; }
                                    using (BlockReference _br = _t.GetObject(_sv.Oids[0], OpenMode.ForRead) as BlockReference)
                                    {
                                        // The as cast gives null when the first object is not a
                                        // BlockReference, and such entries are skipped.
                                        if (_br == null) { continue; }
                                        Point3d     _nP     = _br.Position.TransformBy(_mInv);

                                        using (MLeader _mL = new MLeader())
                                        {
                                            _mL.SetDatabaseDefaults();
                                            _mL.LeaderLineType = LeaderType.StraightLeader;

                                            int _iln = _mL.AddLeaderLine(_mL.AddLeader());
                                            Point3d _p0 = _nP;
                                            // The text point lies 25 units along the normalized
                                            // (1,1,0) direction, about 17.68 units in both X and Y
                                            // from the anchor.
                                            Point3d _p1 = _nP.Add(new Vector3d(1, 1, 0).GetNormal().MultiplyBy(25));
                                            _mL.AddFirstVertex(_iln, _p0);
                                            _mL.AddLastVertex(_iln, _p1);

                                            _mL.TextAttachmentType = TextAttachmentType.AttachmentMiddle;

                                            using (MText _tx = new MText())
                                            {
                                                _tx.TextHeight = 2.5;
                                                _tx.BackgroundFill = true;
                                                _mL.EnableFrameText = true;

                                                _tx.Contents = _sv.Name;
                                                _mL.ContentType = ContentType.MTextContent;
                                                _mL.TextHeight = 2.5;
                                                _mL.MText = _tx;
                                                _mL.TextLocation = _p1;
                                                // The leader is appended inside this transaction and
                                                // becomes permanent only through the final commit.
                                                AcObjectExtensions._BlockTableRecord.dtAppendEntity(_PSpace, _t, _mL);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            _t.Commit();
        }
    }
}
}
