/*
 * Provides an abstract base for steel-structure parts that are placed interactively in an AutoCAD
 * drawing as 2D views, as extruded solids or as anonymous blocks. Subclasses supply the
 * cross-section entities, named base matrices, toggleable options and a center point. Each Draw
 * method calls _myInit, checks mInitialize._db, locks the document, opens a transaction and runs a
 * jig with one point phase. The jig callbacks rebuild geometry for every cursor position: the 2D
 * variants return fresh entities, while the 3D variants reshape one solid or one block reference.
 * The block variants fill the BENENNUNG and LAENGE1 attributes and may rename or swap the block
 * definition by length.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;

using meldaNix.ToolMain;
using meldaNix.pxLayer;
using meldaNix.lorviRo.JigFrameworks;
using meldaNix.pxStahlbauprofile;

using AcObjectExtensions;

namespace meldaNix.lorviRo
{
    /// <summary>
    /// Base for profile parts. Concrete subclasses implement the five view producers, the option
    /// providers, GetCenterPoint and DrawAsComplexBauteilByLength. They must call AcProfilInit
    /// before Draw3dAsBlock, which reads _profil.
    /// </summary>
    abstract class acStbProfile : acMain.acMain
    {
        /// <summary>
        /// Set to true only for the duration of the GetViewFront call inside Draw3dAsBlock and
        /// reset right after it. A subclass can check it to tell when its front view is being built
        /// as the extrusion source of a block rather than as a plain 2D drawing.
        /// </summary>
        protected bool _Draw_Is3dInProgress = false;

        #region 2D Zeichnung

        /// <summary>
        /// Returns the cross-section at _base. Draw2dFront uses the first entity as the drag handle
        /// and casts it to Curve, so the list must not be empty. The 3D methods keep only entities
        /// whose exact type is Polyline; the first of those becomes the outer contour and every
        /// later one is subtracted as an opening.
        /// </summary>
        public abstract List<Entity> GetViewFront(Point3d _base);
        /// <summary>
        /// Side views take a base point, a direction and a length. This matches the delegate shape
        /// Draw2dViewLengthVariable expects, so these four methods fit it as method groups.
        /// </summary>
        public abstract List<Entity> GetViewLeft(Point3d _base, Vector3d _Richtung, double _length);
        public abstract List<Entity> GetViewRight(Point3d _base, Vector3d _Richtung, double _length);
        public abstract List<Entity> GetViewTop(Point3d _base, Vector3d _Richtung, double _length);
        public abstract List<Entity> GetViewBottom(Point3d _base, Vector3d _Richtung, double _length);

        /// <summary>
        /// Return a Directory with the Name of the Matrix3d and the Matrix.
        /// E.g.: ["Z90Deg", Rotation0(-Pi/2, Vector3d.ZAxis, Point3d.Origin)]
        /// </summary>
        public abstract Dictionary<string, Matrix3d> GetBaseVectors();
        /// <summary>
        /// Properties offered as extra jig options. ComplexBauteilAsBlock reads and writes a
        /// selected one through reflection as a bool on the part instance. On that path each entry
        /// must be a readable and writable bool property of the subclass.
        /// </summary>
        public abstract Dictionary<string, PropertyInfo> GetOtherOptions();
        /// <summary>
        /// Reference point of the cross-section, read once per block placement.
        /// SolidByProfileAsBlock starts the axis line here and runs it along the block's Z axis for
        /// the member length.
        /// </summary>
        public abstract Point3d GetCenterPoint();

        /// <summary>
        /// Builds the full part geometry for ComplexBauteilAsBlock. The list arrives in a fixed
        /// order: length (double), alignment matrix (Matrix3d), then start point and end point
        /// (Point3d, both already transformed by the UCS); implementations must unpack by that
        /// position. An Autodesk runtime exception thrown here is absorbed and treated as an empty
        /// result.
        /// </summary>
        public abstract List<Entity> DrawAsComplexBauteilByLength(List<object> _params);

        #endregion

        #region 3D Zeichnung

        protected bool Draw_AsSimple
        {
            get
            {
                // Reads the shared setting from mInitialize on every access, so a change there is
                // seen by subclasses without re-initialising the part.
                return mInitialize.Draw3dAsSimple;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Profile data of this part, set only through AcProfilInit. Draw3dAsBlock calls
        /// _profil.getName() for the BENENNUNG value, so AcProfilInit must have run first or that
        /// call fails on null.
        /// </summary>
        protected Profil _profil { get; set; }

        #endregion

        protected void AcProfilInit(Profil _cProfil)
        {
            _profil = _cProfil;
        }

        public virtual String GetBlockName(double _Length)
        {
            // The default name is the current tick count as text and ignores _Length. Two calls at
            // different times therefore give different names, and an existing block is rarely
            // found. An override that derives the name from _Length lets ComplexBauteilAsBlock
            // reuse one definition for equal lengths.
            return DateTime.Now.Ticks.ToString();
        }

        #region DrawFunctions

        /// <summary>
        /// Inserts the front view. It builds the view at the origin, moves it into the current UCS,
        /// appends every entity to the current space, and then drags the first entity to the
        /// insertion point. Everything is committed in finally, so the appended entities remain
        /// even when the jig ends with an error.
        /// </summary>
        public void Draw2dFront()
        {
            // _myInit must run before mInitialize is read. A null database means there is no
            // usable drawing, and the method returns without prompting.
            _myInit();
            if (mInitialize._db == null)
            {
                return;
            }

            using (DocumentLock lockDoc = mInitialize._doc.LockDocument())
            {
                // Built at the world origin and then transformed by the UCS matrix, so a profile
                // defined in XY appears in the user's current plane. For example, with a UCS
                // rotated 90° about X the section stands vertically.
                List<Entity> _GetEntities = GetViewFront(new Point3d(0, 0, 0));
                Dictionary<String, Matrix3d> _GetBaseVectors = GetBaseVectors();
                Dictionary<String, PropertyInfo> _GetOtherOptions = GetOtherOptions();
                foreach (Entity _e in _GetEntities)
                {
                    _e.TransformBy(mInitialize._ed.CurrentUserCoordinateSystem);
                }
                
                EntityJigFramework _jig;
                using (Transaction tr = mInitialize._db.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btr;
                    try
                    {
                        // Every view entity is appended before the jig starts, so all of them are
                        // in the drawing while the first one is being placed.
                        btr = (BlockTableRecord)tr.GetObject(mInitialize._db.CurrentSpaceId, OpenMode.ForWrite);

                        //Visible
                        foreach (Entity e in _GetEntities)
                        {
                            btr.dtAppendEntity(tr, e);
                        }

                        // _pt_Def is the origin because the entities were built there. The
                        // callback below measures the displacement from the handle curve's own
                        // start point rather than from this value.
                        _jig = new EntityJigFramework(
                            _cUCS: mInitialize._ed.CurrentUserCoordinateSystem
                            , _e: _GetEntities[0] //Hilfebauteil, damit Verschiebung funktioniert
                            , _pt_Def: new Point3d(0, 0, 0) //Hilfebauteil, damit Verschiebung funktioniert
                            , _Phases: new List<Phase>
                            {
                                new PointPhase("\nEinfügepunkt: "
                                    , _combination: _GetBaseVectors
                                    , _other: _GetOtherOptions
                                    , valueDefault: default(Point3d)
                                    , func: (vals, pt) =>
                                    {
                                        // The returned offset is the zero vector for any picked
                                        // point. A zero vector stays zero under any matrix, so
                                        // neither _vecNULL0 nor the displacement changes it.
                                        Point3d _CenterPoint = (Point3d)(vals[0].Value);
                                        Matrix3d _NewMatrix_Zero;
                                        Vector3d _vecNULL0 = _CenterPoint.GetAsVector();
                                        _NewMatrix_Zero = Matrix3d.Displacement(_vecNULL0.Negate());
                                        return new Vector3d(0, 0, 0).TransformBy(_NewMatrix_Zero);
                                    }
                                )
                            },
                            _func: (e, vals, pt, ucs, CreateBlockName) =>
                            {
                                Point3d _CenterPoint = (Point3d)(vals[0].Value);
                                if (vals.Count > 0)
                                {
                                    try
                                    {
                                        Curve _c = (Curve)e;
                                        // Parameter 0 is the curve's start, and the shift is the
                                        // vector from it to the picked point in world coordinates.
                                        // Example: start (0,0,0), world UCS and pick (120,40,0)
                                        // give a displacement of (120,40,0). Because the start is
                                        // re-read on each update, the moves do not add up across
                                        // cursor positions.
                                        Point3d _StartPoint = _c.GetPointAtParameter(0);
                                        _CenterPoint = _CenterPoint.TransformBy(ucs);
                                        Vector3d _Richtung = _StartPoint.GetVectorTo(_CenterPoint);
                                        Matrix3d _Mat = Matrix3d.Displacement(_Richtung);
                                        e.TransformBy(_Mat);
                                        return true;
                                    }
                                    catch
                                    {
                                        // A handle that is not a Curve fails the cast above. The
                                        // callback then reports false instead of throwing into the
                                        // jig.
                                        return false;
                                    }
                                }

                                return false;
                            });
                        _jig.RunTillComplete(mInitialize._ed, tr);
                    }
                    finally
                    {
                        // Commit sits in finally, so the appended entities and their last position
                        // are kept even if RunTillComplete throws.
                        tr.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Verlängert das Bauteil in Z-Achse. Hier werden 2 Vektoren für die 2d-Darstellung übergeben.
        /// </summary>
        /// <param name="_GetFunction"></param>
        public void Draw2dView(Func<Point3d, List<Entity>> _GetFunction)
        {
            // Places a fixed-size view. The supplied delegate is called at every cursor position
            // to build fresh entities, which are handed to
            // RunTillCompleteWithCreateObjectsinCurrentSpace together with btr. Unlike
            // Draw2dFront, nothing is appended before the jig and no start point is asked for.
            _myInit();
            if (mInitialize._db == null)
            {
                return;
            }

            using (DocumentLock lockDoc = mInitialize._doc.LockDocument())
            {
                using (Transaction tr = mInitialize._db.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btr =
                        (BlockTableRecord)tr.GetObject(mInitialize._db.CurrentSpaceId, OpenMode.ForWrite);

                    DrawJigFramework _jigDraw = new DrawJigFramework(
                        _cUCS: mInitialize._ed.CurrentUserCoordinateSystem
                        , _startPt: new Point3d(0, 0, 0)
                        , _Phases: new List<Phase>
                        {
                            new PointPhase("\nEinfügepunkt: "
                                , _combination: new Dictionary<String, Matrix3d>()
                                , _other: new Dictionary<String, PropertyInfo>()
                                , valueDefault: new Point3d(0, 0, 0)
                                , func: (vals, pt) =>
                                {
                                    // Returns the zero vector whatever pt is, because transforming
                                    // a zero vector by a displacement leaves it zero.
                                    Matrix3d _MatrixDef = Matrix3d.Displacement(pt.GetAsVector());
                                    return new Vector3d(0, 0, 0).TransformBy(_MatrixDef);
                                }
                            )
                        }
                        , _funcEntities: (vals, pt, ucs) =>
                        {
                            // The first collected value is the picked point. The delegate builds
                            // the view there in world axes, and then each entity is transformed by
                            // the UCS matrix. Example: a value of (50,0,0) in a UCS whose origin
                            // is (0,100,0) with world axes builds at (50,0,0) and ends at
                            // (50,100,0).
                            Point3d _CenterPoint = (Point3d)(vals[0].Value);
                            if (vals.Count > 0)
                            {
                                try
                                {
                                    List<Entity> _funcEntity =
                                        _GetFunction(_CenterPoint);

                                    foreach (Entity _e in _funcEntity)
                                    {
                                        _e.TransformBy(ucs);
                                    }

                                    return _funcEntity;
                                }
                                catch
                                {
                                    // Any exception from the delegate yields an empty list. The
                                    // preview then shows nothing for that cursor position instead
                                    // of aborting the command.
                                    return new List<Entity>();
                                }
                            }
                            
                            return new List<Entity>();
                        });
                    _jigDraw.RunTillCompleteWithCreateObjectsinCurrentSpace(mInitialize._ed, tr, btr);
                }
            }
        }

        /// <summary>
        /// Verlängert das Bauteil in Z-Achse. Hier werden 2 Vektoren für die 2d-Darstellung übergeben.
        /// </summary>
        /// <param name="_GetFunction"></param>
        public void Draw2dViewLengthVariable(
            Func<Point3d, Vector3d, double, List<Entity>> _GetFunction)
        {
            // Draws a view whose length follows the cursor. A start point is asked for first; on
            // each update the jig then passes a base point, the direction and the distance to the
            // end point to the delegate. Cancelling the start prompt ends the method without
            // opening a transaction.
            _myInit();
            if (mInitialize._db == null)
            {
                return;
            }

            using (DocumentLock lockDoc = mInitialize._doc.LockDocument())
            {
                PromptPointResult _point = mInitialize._ed.GetPoint("\nStartpunkt: ");
                if (_point.Status == PromptStatus.OK)
                {
                    using (Transaction tr = mInitialize._db.TransactionManager.StartTransaction())
                    {
                        BlockTableRecord btr =
                            (BlockTableRecord)tr.GetObject(mInitialize._db.CurrentSpaceId, OpenMode.ForWrite);

                        DrawJigFramework _jigDraw = new DrawJigFramework(
                            _cUCS: mInitialize._ed.CurrentUserCoordinateSystem
                            , _startPt: _point.Value
                            , _Phases: new List<Phase>
                            {
                                new PointPhase("\nEndpunkt: "
                                    , _combination: new Dictionary<String, Matrix3d>()
                                    , _other: new Dictionary<String, PropertyInfo>()
                                    , valueDefault: _point.Value
                                    , func: (vals, pt) =>
                                    {
                                        Matrix3d _MatrixDef = Matrix3d.Displacement(pt.GetAsVector());
                                        return new Vector3d(0, 0, 0).TransformBy(_MatrixDef);
                                    }
                                )
                            }
                            , _funcEntities: (vals, pt, ucs) =>
                            {
                                // The delegate gets pt together with the vector and the distance
                                // from pt to the end point. Example: pt (0,0,0) and end
                                // (300,400,0) give direction (300,400,0) and length 500. The
                                // entities are then moved from world into UCS coordinates.
                                Point3d _EndPoint = (Point3d)(vals[0].Value);
                                if (vals.Count > 0)
                                {
                                    try
                                    {
                                        
                                        List<Entity> _funcEntity =
                                            _GetFunction(
                                                pt
                                                , pt.GetVectorTo(_EndPoint)
                                                , pt.DistanceTo(_EndPoint)
                                            );

                                        foreach (Entity _e in _funcEntity)
                                        {
                                            _e.TransformBy(ucs);
                                        }

                                        return _funcEntity;
                                    }
                                    catch
                                    {
                                        return new List<Entity>();
                                    }
                                }

                                return new List<Entity>();
                            });
                        _jigDraw.RunTillCompleteWithCreateObjectsinCurrentSpace(mInitialize._ed, tr, btr);
                    }
                }
            }
        }

        /// <summary>
        /// Extrudes the front cross-section between two picked points into a single Solid3d in the
        /// current space. The solid is appended empty and is reshaped by SolidByProfile on every
        /// jig update, using the polylines collected once before the prompt.
        /// </summary>
        public void Draw3d()
        {
            _myInit();
            if (mInitialize._db == null)
            {
                return;
            }

            using (DocumentLock lockDoc = mInitialize._doc.LockDocument())
            {
                List<Entity> _GetEntities = GetViewFront(new Point3d(0, 0, 0));
                Dictionary<String, Matrix3d> _GetBaseVectors = GetBaseVectors();
                Dictionary<String, PropertyInfo> _GetOtherOptions = GetOtherOptions();

                List<Polyline> _pls = new List<Polyline>();
                List<Polyline> _plsInner = new List<Polyline>();
                // Only entities whose runtime type is exactly Polyline are kept, and in their
                // original order. That order decides which one SolidByProfile treats as the outer
                // contour.
                foreach (Entity _ent in _GetEntities)
                {
                    if (_ent.GetType() == typeof(Polyline))
                    {
                        _pls.Add((Polyline)_ent);
                    }
                }

                PromptPointResult _pWinkelAnfang = mInitialize._ed.GetPoint("\nStartpunkt: ");
                if (_pWinkelAnfang.Status == PromptStatus.OK)
                {
                    using (Transaction tr = mInitialize._db.TransactionManager.StartTransaction())
                    {
                        BlockTableRecord btr;
                        btr = (BlockTableRecord)tr.GetObject(mInitialize._db.CurrentSpaceId, OpenMode.ForWrite);

                        // Appended while still empty so the jig has a database-resident entity to
                        // update. SolidByProfile writes the extrusion into this same object on
                        // each update.
                        Solid3d _s = new Solid3d();

                        //Visible
                        btr.dtAppendEntity(tr, _s);

                        EntityJigFramework _jig = new EntityJigFramework(
                            _cUCS: mInitialize._ed.CurrentUserCoordinateSystem
                            , _e: _s
                            , _pt_Def: _pWinkelAnfang.Value
                            , _Phases: new List<Phase>
                            {
                                new PointPhase("\nEndpunkt: "
                                    , _combination: _GetBaseVectors
                                    , _other: _GetOtherOptions
                                    , valueDefault: _pWinkelAnfang.Value
                                    , func: (vals, pt) =>
                                    {
                                        // The offset is the zero vector for every point, as in the
                                        // other point phases.
                                        Matrix3d _NewMatrix_Zero;
                                        Vector3d _vecNULL0 = pt.GetAsVector();
                                        _NewMatrix_Zero = Matrix3d.Displacement(_vecNULL0);
                                        return new Vector3d(0, 0, 0).TransformBy(_NewMatrix_Zero);
                                    }
                                )
                            },
                            _func: (e, vals, pt, ucs, CreateBlockName) =>
                            {
                                // CurrentPositionMatrix carries the base-vector option currently
                                // chosen in the phase, for example a quarter turn about Z.
                                // SolidByProfile applies it to the section before aligning the
                                // section with the member.
                                Point3d _CenterPoint = (Point3d)(vals[0].Value);
                                Matrix3d _PositionMatrix = vals[0].CurrentPositionMatrix;

                                if (vals.Count > 0)
                                {
                                    try
                                        {
                                            SolidByProfile(
                                                mInitialize._ed,
                                                (Solid3d)e
                                                , _pls
                                                , pt
                                                , (Point3d)vals[0].Value
                                                , _PositionMatrix
                                            );
                                        return true;
                                    }
                                    catch
                                    {
                                        return false;
                                    }
                                }
                                return false;
                            });
                        _jig.RunTillComplete(mInitialize._ed, tr);
                    }
                }
            }
        }

        /// <summary>
        /// Verlängert das Bauteil in Z-Achse.
        /// </summary>
        public void Draw3dAsBlock(double _spX =double.NaN, double _spY = double.NaN, double _spZ = double.NaN
            ,double _rotZ = double.NaN)
        {
            // Places the profile as a block reference to an anonymous block. NaN coordinates mean
            // the start point is asked for, and _rotZ, in radians, is applied to every base
            // matrix. The block first holds only an axis line and attribute definitions.
            // SolidByProfileAsBlock then refills, renames or swaps it on every cursor move.
            _myInit();
            if (mInitialize._db == null)
            {
                return;
            }

            using (DocumentLock lockDoc = mInitialize._doc.LockDocument())
            {
                // The flag is raised only around this call, so subclasses can build the section
                // differently when it feeds the block solid.
                _Draw_Is3dInProgress = true;
                List<Entity> _GetEntities = GetViewFront(new Point3d(0, 0, 0));
                _Draw_Is3dInProgress = false;
                Dictionary<String, Matrix3d> _GetBaseVectors = GetBaseVectors();
                if (!double.IsNaN(_rotZ))
                {
                    // PreMultiplyBy puts the rotation after each base matrix. A section is
                    // therefore first oriented by the base option and then turned by _rotZ about
                    // the world Z axis through the origin. Example: _rotZ = π/2 turns a section
                    // whose web lies on X onto Y.
                    Matrix3d _Mat = Matrix3d.Rotation(
                        _rotZ, Vector3d.ZAxis, Point3d.Origin);
                    // The keys are copied first so the dictionary is not written to while its key
                    // collection is being enumerated.
                    List<String> keys = new List<string>();
                    foreach (String key in _GetBaseVectors.Keys)
                    {
                        keys.Add(key);
                    }
                    //Block vorher nicht drehen
                    foreach (String key in keys)
                    {
                        _GetBaseVectors[key] = _GetBaseVectors[key].PreMultiplyBy(_Mat);
                    }
                    
                }
                Dictionary<String, PropertyInfo> _GetOtherOptions = GetOtherOptions();

                Point3d _CenterPoint = GetCenterPoint();

                List<Entity> _Entities = new List<Entity>();

                #region defAttrs
                // Maps the fixed keys TYP and LENGTH to the template's attribute tags BENENNUNG
                // and LAENGE1. SolidByProfileAsBlock looks up only these two keys.
                Dictionary<String, String> _AttributZuordnung = new Dictionary<String, String>();
                _AttributZuordnung.Add("TYP", "BENENNUNG");
                _AttributZuordnung.Add("LENGTH", "LAENGE1");
                #endregion defAttrs

                List<Polyline> _pls = new List<Polyline>(); 
                List<Polyline> _plsInner = new List<Polyline>();
                // Color index 0 with ColorMethod.ByBlock, layer 0 and the ByBlock linetype make
                // the extruded geometry take its appearance from the block reference rather than
                // from its own layer.
                Color _LineCOlor = Color.FromColorIndex(ColorMethod.ByBlock, 0);
                foreach (Entity _ent in _GetEntities)
                {
                    if (_ent.GetType() == typeof(Polyline))
                    {
                        _ent.LayerId = mInitialize._db.LayerZero;
                        _ent.LinetypeId = mInitialize._db.ByBlockLinetype;
                        _ent.Color = _LineCOlor;
                        _pls.Add((Polyline)_ent);
                    }
                }

                //Begin Block
                String _nn;
                _nn = _profil.getName();

                Point3d _pWinkelAnfang = Point3d.Origin;
                PromptStatus _ps = PromptStatus.Other;
                // The start point follows these rules. If _spX is NaN, the user is prompted. If
                // all three coordinates are set, they are used directly. If _spX is set but _spY
                // or _spZ is NaN, the status stays Other and nothing is drawn. Example: (10, NaN,
                // 0) draws nothing and shows no prompt.
                if (double.IsNaN(_spX))
                {
                    PromptPointResult _pWinkelAnfang_0 = mInitialize._ed.GetPoint("\nStartpunkt: ");
                    if (_pWinkelAnfang_0.Status == PromptStatus.OK)
                    {
                        _pWinkelAnfang = _pWinkelAnfang_0.Value;
                    }
                    _ps = _pWinkelAnfang_0.Status;
                }
                else if(!double.IsNaN(_spX) && !double.IsNaN(_spY) && !double.IsNaN(_spZ))
                {
                    _pWinkelAnfang = new Point3d(_spX, _spY, _spZ);
                    _ps = PromptStatus.OK;
                }

                if (_ps == PromptStatus.OK)
                {
                    using (Transaction tr = mInitialize._db.TransactionManager.StartTransaction())
                    {
                        BlockTableRecord btr;
                        btr = (BlockTableRecord)tr.GetObject(mInitialize._db.CurrentSpaceId, OpenMode.ForWrite);

                        //Variablen
                        Line _Axis_Z = new Line(Point3d.Origin, Point3d.Origin.Add(Vector3d.XAxis.MultiplyBy(10)));
                        LispFunctions.CheckOrSetLayerVorgaben();
                        // The axis line runs 10 units along X on the ISO-Linien layer. CreateLayer
                        // is called before the name is assigned, so the layer exists when the line
                        // uses it. The line only seeds the initial anonymous block.
                        clBasicLayer _iso_Linien = clLayerManagement.cmdGetBasicLayer(
                                "ISO-Linien", "");
                        _iso_Linien.CreateLayer(mInitialize._db, false);
                        _Axis_Z.Layer = _iso_Linien.LayerName;
                        

                        _Entities.Add(_Axis_Z);

                        #region readAttSatz Block
                        // The attribute template is a drawing file whose name without extension is
                        // also its block name; for example, a file Satz.dwg gives block Satz. It
                        // is imported only when no block of that name exists. If the import yields
                        // no id, the block is built without attributes.
                        String _ff = mInitialize._regObject.PARTS_ATTSATZ;
                        FileInfo _TDefFile = new FileInfo(_ff);
                        String _fn = _TDefFile.Name.Substring(
                            0, _TDefFile.Name.Length - _TDefFile.Extension.Length);
                        ObjectId _id = mInitialize._db.dtGetBlockTableRecordId(tr, _fn);

                        if (_id == ObjectId.Null)
                        {
                            mInitialize._db.dtImportBlockDWG(tr, _ff, out _id);
                        }
                        #endregion readAttSatz Block

                        List<AttributeDefinition> _attDefs = new List<AttributeDefinition>();
                        if (_id != ObjectId.Null)
                        {
                            BlockTableRecord _btrLaenge = (BlockTableRecord)tr.GetObject(_id, OpenMode.ForRead);
                            // Only attribute definitions are taken, and as clones, so the template
                            // block stays unchanged and the copies can be owned by the new
                            // anonymous block.
                            foreach (ObjectId _idCheck in _btrLaenge)
                            {
                                Entity _entCheck = (Entity)tr.GetObject(_idCheck, OpenMode.ForRead);
                                if (_entCheck.GetType() == typeof(AttributeDefinition))
                                {
                                    _attDefs.Add((AttributeDefinition)_entCheck.Clone());
                                }
                                _entCheck.Close();
                            }
                            _btrLaenge.Close();
                        }

                        // The anonymous block is made from the axis line plus the cloned
                        // definitions, with its base point at the origin. Its reference also sits
                        // at the origin; the jig later places it by matrices.
                        foreach (Entity _E in _attDefs)
                        {
                            _Entities.Add(_E);
                        }

                        //End Block
                        ObjectId _idUnnamed = mInitialize._db.dtAddUnnamedBlock(tr, "U", _Entities, Point3d.Origin);

                        //Unnamed block
                        BlockReference _brUnnamed = new BlockReference(Point3d.Origin, _idUnnamed);

                        // Add the block reference to the current space
                        btr.dtAppendEntity(tr, _brUnnamed);
                        // Called after the reference is in the current space, while the block
                        // already holds the cloned attribute definitions. The later
                        // dtSetAttributes call writes into the reference's attribute collection.
                        _brUnnamed.dtAddBlockAttributes(tr);

                        #region jig

                        // The jig drags this reference from the start point and hands it to
                        // SolidByProfileAsBlock on each update. That method resets the reference's
                        // position and reapplies the matrices, so updates do not build on one
                        // another.
                        EntityJigFramework _jig = new EntityJigFramework(
                            _cUCS: mInitialize._ed.CurrentUserCoordinateSystem
                            , _e: _brUnnamed
                            , _pt_Def: _pWinkelAnfang
                            , _Phases: new List<Phase>
                            {
                                new PointPhase("\nEndpunkt: "
                                    , _combination: _GetBaseVectors
                                    , _other: _GetOtherOptions
                                    , valueDefault: _pWinkelAnfang
                                    , func: (vals, pt) =>
                                    {
                                        Matrix3d _NewMatrix_Zero;
                                        Vector3d _vecNULL0 = pt.GetAsVector();
                                        _NewMatrix_Zero = Matrix3d.Displacement(_vecNULL0);
                                        return new Vector3d(0, 0, 0).TransformBy(_NewMatrix_Zero);
                                    }
                                )
                            },
                            _func: (e, vals, pt, ucs, CreateBlockName) =>
                            {
                                // CreateBlockName comes from the jig. It chooses between renaming
                                // or reusing a named definition and refilling the anonymous one.
                                Point3d _EndPoint = (Point3d)(vals[0].Value);
                                Matrix3d _PositionMatrix = vals[0].CurrentPositionMatrix;

                                if (vals.Count > 0)
                                {
                                    try
                                    {
                                        SolidByProfileAsBlock(
                                            mInitialize._ed
                                            , (BlockReference)e
                                            , _pls
                                            , pt
                                            , _EndPoint
                                            , _PositionMatrix
                                            , _nn
                                            , _CenterPoint
                                            , _AttributZuordnung
                                            , CreateBlockName
                                        );
                                        return true;
                                    }
                                    catch
                                    {
                                        return false;
                                    }
                                }
                                return false;
                            });
                        _jig.RunTillComplete(mInitialize._ed, tr);
                        #endregion jig
                    }
                }
            }
        }

        /// <summary>
        /// Verlängert das Bauteil in Z-Achse.
        /// </summary>
        public void Draw3DAsComplexBauteilByLength(string _ObjectName, double _GivenBasePoint_X = 0d, double _GivenBasePoint_Y = 0d, double _GivenBasePoint_Z = 0d
            , bool _UseBasePoint = false)
        {
            // Places a part built by DrawAsComplexBauteilByLength as a block, with _ObjectName as
            // the BENENNUNG value. With _UseBasePoint the given coordinates are the start point;
            // otherwise the user picks one, and a cancelled pick returns before any transaction.
            // Each cursor move calls ComplexBauteilAsBlock with this instance.
            _myInit();
            if (mInitialize._db == null)
            {
                return;
            }

            using (DocumentLock lockDoc = mInitialize._doc.LockDocument())
            {
                Dictionary<String, Matrix3d> _GetBaseVectors = GetBaseVectors();
                Dictionary<String, PropertyInfo> _GetOtherOptions = GetOtherOptions();

                Point3d _CenterPoint = GetCenterPoint();

                List<Entity> _Entities = new List<Entity>();

                #region defAttrs
                Dictionary<String, String> _AttributZuordnung = new Dictionary<String, String>();
                _AttributZuordnung.Add("TYP", "BENENNUNG");
                _AttributZuordnung.Add("LENGTH", "LAENGE1");
                #endregion defAttrs

                //Begin Block
                String _nn;
                _nn = _ObjectName;

                // Defaults to (0,0,0) when no coordinates are given, and is used as is only when
                // _UseBasePoint is true.
                Point3d _pWinkelAnfang = new Point3d(_GivenBasePoint_X, _GivenBasePoint_Y, _GivenBasePoint_Z);
                if (!_UseBasePoint)
                {
                    PromptPointResult _pWinkelAnfang_0 = mInitialize._ed.GetPoint("\nStartpunkt: ");
                    if (_pWinkelAnfang_0.Status == PromptStatus.OK)
                    {
                        _pWinkelAnfang = _pWinkelAnfang_0.Value;
                    }
                    else
                    {
                        return;
                    }
                }

                using (Transaction tr = mInitialize._db.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btr;
                    btr = (BlockTableRecord)tr.GetObject(mInitialize._db.CurrentSpaceId, OpenMode.ForWrite);

                    //Variablen
                    Line _Axis_Z = new Line(Point3d.Origin, Point3d.Origin.Add(Vector3d.XAxis.MultiplyBy(10)));

                    // Unlike in Draw3dAsBlock, no layer is assigned to this axis line here. It
                    // only seeds the anonymous block.
                    _Entities.Add(_Axis_Z);

                    #region readAttSatz Block
                    // Same template lookup as in Draw3dAsBlock: the block name is the file name
                    // without its extension, and the file is imported only when that block is
                    // missing.
                    string _ParametersFile = mInitialize._regObject.PARTS_ATTSATZ;
                    FileInfo _TDefFile = new FileInfo(_ParametersFile);
                    String _fn = _TDefFile.Name.Substring(
                        0, _TDefFile.Name.Length - _TDefFile.Extension.Length);
                    ObjectId _id = mInitialize._db.dtGetBlockTableRecordId(tr, _fn);

                    if (_id == ObjectId.Null)
                    {
                        mInitialize._db.dtImportBlockDWG(tr, _ParametersFile, out _id);
                    }
                    #endregion readAttSatz Block

                    List<AttributeDefinition> _attDefs = new List<AttributeDefinition>();
                    if (_id != ObjectId.Null)
                    {
                        BlockTableRecord _btrLaenge = (BlockTableRecord)tr.GetObject(_id, OpenMode.ForRead);
                        foreach (ObjectId _idCheck in _btrLaenge)
                        {
                            Entity _entCheck = (Entity)tr.GetObject(_idCheck, OpenMode.ForRead);
                            if (_entCheck.GetType() == typeof(AttributeDefinition))
                            {
                                _attDefs.Add((AttributeDefinition)_entCheck.Clone());
                            }
                            _entCheck.Close();
                        }
                        _btrLaenge.Close();
                    }

                    foreach (Entity _E in _attDefs)
                    {
                        _Entities.Add(_E);
                    }

                    //End Block
                    ObjectId _idUnnamed = mInitialize._db.dtAddUnnamedBlock(tr, "U", _Entities, Point3d.Origin);

                    //Unnamed block
                    BlockReference _brUnnamed = new BlockReference(Point3d.Origin, _idUnnamed);

                    // Add the block reference to the current space
                    btr.dtAppendEntity(tr, _brUnnamed);
                    _brUnnamed.dtAddBlockAttributes(tr);

                    #region jig

                    EntityJigFramework _jig = new EntityJigFramework(
                        _cUCS: mInitialize._ed.CurrentUserCoordinateSystem
                        , _e: _brUnnamed
                        , _pt_Def: _pWinkelAnfang
                        , _Phases: new List<Phase>
                            {
                                new PointPhase("\nEndpunkt: "
                                    , _combination: _GetBaseVectors
                                    , _other: _GetOtherOptions
                                    , valueDefault: _pWinkelAnfang
                                    , func: (vals, pt) =>
                                    {
                                        Matrix3d _NewMatrix_Zero;
                                        Vector3d _vecNULL0 = pt.GetAsVector();
                                        _NewMatrix_Zero = Matrix3d.Displacement(_vecNULL0);
                                        return new Vector3d(0, 0, 0).TransformBy(_NewMatrix_Zero);
                                    }
                                )
                            },
                        _func: (e, vals, pt, ucs, CreateBlockName) =>
                        {
                            // Besides the point and the base matrix, the phase reports whether an
                            // extra option was chosen and which property it refers to.
                            // ComplexBauteilAsBlock toggles that property before rebuilding.
                            Point3d _CenterPoint2 = (Point3d)(vals[0].Value);
                            Matrix3d _PositionMatrix = vals[0].CurrentPositionMatrix;
                            bool _OtherOptionIsSelected = vals[0].OtherOptionIsSelected;
                            PropertyInfo _ChangedProperty = vals[0].CurrentOtherOption;

                            if (vals.Count > 0)
                            {
                                try
                                {
                                    ComplexBauteilAsBlock(
                                        mInitialize._ed
                                        , (BlockReference)e
                                        , this
                                        , pt
                                        , (Point3d)vals[0].Value
                                        , _PositionMatrix
                                        , _OtherOptionIsSelected
                                        , _ChangedProperty
                                        , _nn
                                        , _CenterPoint
                                        , _AttributZuordnung
                                        , CreateBlockName
                                    );
                                    return true;
                                }
                                catch
                                {
                                    return false;
                                }
                            }
                            return false;
                        });
                    _jig.RunTillComplete(mInitialize._ed, tr);
                    #endregion jig
                }
            }
        }


        #endregion

        /// <summary>
        /// Rebuilds the block for the part between two points. It works in world coordinates and
        /// derives an orientation plane from the member direction, with special handling for
        /// Treppe, Leiter and Geländer. It then asks the part for its entities in that frame,
        /// updates or swaps the block definition, repositions the reference and writes results back
        /// onto the part through reflection. Errors are swallowed, and the reference is returned in
        /// whatever state it reached.
        /// </summary>
        static BlockReference ComplexBauteilAsBlock(
            Editor _ed
            , BlockReference _br
            , acStbProfile _cBauteil
            , Point3d _XstartPoint
            , Point3d _XendPoint
            , Matrix3d _PositionMatrix
            , bool _OtherPropIsChanged
            , PropertyInfo _ChangedProperty
            , string _ProfilTyp
            , Point3d _CenterPoint
            , Dictionary<string, string> _AttributZuordnung
            , bool CreateBlockName)
        {
            try
            {
                // Both points are taken from UCS into world coordinates before measuring, so the
                // length is the true 3D distance. Example: (0,0,0) to (3000,0,4000) gives 5000.
                Point3d _XEndPoint = _XendPoint.TransformBy(_ed.CurrentUserCoordinateSystem);
                Point3d _XstartpointUCS = _XstartPoint.TransformBy(_ed.CurrentUserCoordinateSystem);
                double _dLengthOfBauteil = _XstartpointUCS.DistanceTo(_XEndPoint);

                // A chosen extra option flips a bool property on the part before the geometry is
                // rebuilt, so true becomes false and the change shows in this update. A property
                // that is not bool makes the cast throw, and the outer catch ends the update.
                if (_OtherPropIsChanged && _ChangedProperty != null)
                {    
                    bool _ChangingProp = (bool)_ChangedProperty.GetValue(_cBauteil, null);
                    _ChangedProperty.SetValue(_cBauteil, !(bool)_ChangedProperty.GetValue(_cBauteil, null), null);
                }

                // Builds tag/value pairs: TYP yields the profile name, and LENGTH yields the
                // length with format 00.00 in the current culture. With that format, 5.2 becomes
                // 05.20 and 1234.567 becomes 1234.57. Other keys in the mapping are ignored.
                Dictionary<string, string> _Attributes = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> _Entry in _AttributZuordnung)
                {
                    if (_Entry.Key == "TYP")
                    {
                        _Attributes.Add(_Entry.Value, _ProfilTyp);
                    }
                    else if (_Entry.Key == "LENGTH")
                    {
                        _Attributes.Add(_Entry.Value, _dLengthOfBauteil.ToString("00.00"));
                    }
                }

                #region Mach was
                Vector3d _vi = Vector3d.ZAxis;
                Vector3d _Laengenvektor = _vi.MultiplyBy(_dLengthOfBauteil);

                List<Entity> _ret_ = new List<Entity>();
                
                Vector3d _PositionVector;
                // Vector from start to end in world coordinates. Its direction becomes the normal
                // of the working plane, that is, the member axis.
                _PositionVector = _XstartpointUCS.GetVectorTo(_XEndPoint);

                #region RotateSimpleBauteile
                Vector3d _Normal = _PositionVector.GetNormal();
                Plane _p = new Plane(_XstartpointUCS, _Normal);

                // For Treppe and Leiter, the plane is turned about its own normal so its axes
                // follow the direction between the part's two foot points. The angle is that
                // direction measured in the plane, plus a quarter turn for Treppe and minus a
                // quarter turn for Leiter.
                if (_cBauteil.GetType() == typeof(Treppe) || _cBauteil.GetType() == typeof(Leiter))
                {
                    Vector3d _korrWinkel = Vector3d.YAxis;
                    double _dwink = 0;
                    if (_cBauteil.GetType() == typeof(Treppe))
                    {
                        Treppe _ct = (Treppe)_cBauteil;
                         _korrWinkel = _ct.Fusspunkt_1.GetVectorTo(_ct.Fusspunkt_2).GetNormal().TransformBy(_ed.CurrentUserCoordinateSystem);
                        _dwink = _korrWinkel.AngleOnPlane(_p) + Math.PI / 2;
                    }
                    if (_cBauteil.GetType() == typeof(Leiter))
                    {
                        Leiter _ct1 = (Leiter)_cBauteil;
                        _korrWinkel = _ct1.Fusspunkt_1.GetVectorTo(_ct1.Fusspunkt_2).GetNormal().TransformBy(_ed.CurrentUserCoordinateSystem);
                        _dwink = _korrWinkel.AngleOnPlane(_p) - Math.PI / 2;
                    }

                    {
                        Matrix3d _mm = Matrix3d.Rotation(_dwink, _p.Normal, _XstartpointUCS);
                        _p.TransformBy(_mm);
                    }
                    
                    Vector3d _Xaxis = _p.GetCoordinateSystem().Yaxis;
                    _Xaxis.GetNormal();
                }
                else if (_cBauteil.GetType() == typeof(Geländer))
                {
                    Matrix3d _uus = _ed.CurrentUserCoordinateSystem;
                    var _CoSy = _uus.CoordinateSystem3d;
                    Vector3d _ucsNormal = _CoSy.Zaxis;
                    
                    Vector3d _p1_p2_Richtung = Vector3d.YAxis;
                    _p1_p2_Richtung = _XstartpointUCS.GetVectorTo(_XEndPoint).GetNormal();

                    _Normal = _ucsNormal.GetNormal();
                    _p = new Plane(_XstartpointUCS, _Normal);
                    double _dwink = _p1_p2_Richtung.AngleOnPlane(_p) + Math.PI / 2;
                    Matrix3d _mm = Matrix3d.Rotation(_dwink, _p.Normal, _XstartpointUCS);
                    _p.TransformBy(_mm);
                }
                CoordinateSystem3d _cs2 = _p.GetCoordinateSystem();
                #endregion rotateSimpleBauteile

                #region UCS curvedBauteile
                var origin = new Point3d(0, 0, 0);
                var x = Vector3d.XAxis;
                var y = Vector3d.YAxis;
                var z = Vector3d.ZAxis;

                // Maps the world origin and axes onto the start point, the plane's X and Y axes
                // and _Normal. For ordinary parts, local Z therefore runs from start towards end,
                // so geometry drawn along +Z for the length lands on the member.
                Matrix3d _transform = Matrix3d.AlignCoordinateSystem(origin, x, y, z,
                    _XstartpointUCS, _p.GetCoordinateSystem().Xaxis, _p.GetCoordinateSystem().Yaxis, _Normal);
                #endregion UCS curvedBauteile

                List<Entity> _Entities;
                _Entities = new List<Entity>();
                // Only Autodesk runtime exceptions are caught here, and they leave the list empty
                // so the block stays as it is. Other exception types go to the outer catch.
                try
                {
                    _Entities = _cBauteil.DrawAsComplexBauteilByLength(new List<object> { _dLengthOfBauteil, _transform , _XstartpointUCS, _XEndPoint });
                }
                catch(Autodesk.AutoCAD.Runtime.Exception)
                {

                }

                // Nothing in the database changes when the part returned no entities.
                if (_Entities != null && _Entities.Count > 0)
                {
                    using (Transaction tr = mInitialize._db.TransactionManager.StartTransaction())
                    {
                        //New Position
                        String _blockName = _cBauteil.GetBlockName(_dLengthOfBauteil);
                        bool _Erase = false;
                        BlockTableRecord btr = (BlockTableRecord)tr.GetObject(_br.BlockTableRecord, OpenMode.ForWrite);
                        // With CreateBlockName, a definition with the part's block name is looked
                        // up. If none exists, the current anonymous record takes that name. If one
                        // exists, the reference is switched to it and the old record is erased, so
                        // equal names share one definition. The new entities are not added in this
                        // branch.
                        if (CreateBlockName)
                        {
                            ObjectId _bId = mInitialize._db.dtGetBlockTableRecordId(tr, _blockName);
                            if (_bId == ObjectId.Null)
                            {
                                btr.Name = _cBauteil.GetBlockName(_dLengthOfBauteil);
                            }
                            else
                            {
                                _br.BlockTableRecord = _bId;
                                _Erase = true; 
                            }
                        }
                        else
                        {
                            // Otherwise the anonymous definition is refilled. Everything except
                            // attribute definitions is erased, with objects opened even on locked
                            // layers (the last GetObject flag), and then the new entities are
                            // appended.
                            foreach (ObjectId _id in btr)
                            {
                                DBObject _obj = tr.GetObject(_id, OpenMode.ForWrite, false, true);
                                if (_obj.GetType() != typeof(AttributeDefinition))
                                {
                                    _obj.Erase(true);
                                }
                                _obj.Dispose();
                            }

                            for (int i = 0; i < _Entities.Count; i++)
                            {
                                Entity _E = _Entities[i];
                                btr.dtAppendEntity(tr, _E);
                                _E.Dispose();
                            }
                        }

                        if (_Erase)
                        {
                            btr.Erase(true);
                        }
                        btr.Dispose();

                        // The reference is reset to the origin, zero rotation and the world Z
                        // normal before the position matrix and then the alignment are applied.
                        // Each update therefore starts from the same state, and the combined
                        // effect equals _transform × _PositionMatrix.
                        _br.Position = Point3d.Origin;
                        _br.Rotation = 0;
                        _br.Normal = Vector3d.ZAxis;
                        _br.TransformBy(_PositionMatrix);
                        _br.TransformBy(_transform);
                        _br.ScaleFactors = new Scale3d(1d);

                        // The attribute references are moved onto the new insertion point; only
                        // their position is changed here.
                        foreach (ObjectId _att in _br.AttributeCollection)
                        {
                            AttributeReference _AttReference = (AttributeReference)tr.GetObject(_att, OpenMode.ForWrite);
                            _AttReference.Position = _br.Position;
                            _AttReference.Dispose();
                        }

                        // Optional write-back. When the part has StartPoint and EndPoint
                        // properties, it must also have UseforNewStartPoint, TransMatrix,
                        // UseforNewStarTransMatrix and BlockTableRecord, all set by reflection. If
                        // one is missing, the call throws, the outer catch skips Commit, and this
                        // update's changes are discarded.
                        PropertyInfo _cStartPointProp, _cEndPointProp;
                        _cStartPointProp = _cBauteil.GetType().GetProperty("StartPoint");
                        _cEndPointProp = _cBauteil.GetType().GetProperty("EndPoint");

                        if(_cStartPointProp  != null && _cEndPointProp != null)
                        {
                            _cStartPointProp.SetValue(_cBauteil, _XstartpointUCS, null);
                            _cEndPointProp.SetValue(_cBauteil, _XEndPoint, null);

                            PropertyInfo _cUseForNewStartPointProp = _cBauteil.GetType().GetProperty("UseforNewStartPoint");
                            // UseforNewStartPoint gets the end point mapped by the inverse of the
                            // combined matrix and then back through the position matrix and the
                            // alignment, in the same order as they are applied to the reference.
                            Matrix3d _StartPointMatrixInv = _PositionMatrix;
                            _StartPointMatrixInv = _StartPointMatrixInv.PreMultiplyBy(_transform);
                            Point3d _StartPointForCalculation = _XEndPoint.TransformBy(_StartPointMatrixInv.Inverse());
                            _StartPointForCalculation = _StartPointForCalculation.TransformBy(_PositionMatrix);
                            _StartPointForCalculation = _StartPointForCalculation.TransformBy(_transform);
                            _cUseForNewStartPointProp.SetValue(_cBauteil, _StartPointForCalculation, null);

                            #region TransferProp

                            #region TransMatrix
                            Matrix3d _TransMatrix;
                            
                            _TransMatrix = _PositionMatrix;
                            // TransMatrix is the same composite that was applied to the reference
                            // (position first, then alignment). UseforNewStarTransMatrix keeps the
                            // position matrix alone.
                            _TransMatrix = _TransMatrix.PreMultiplyBy(_transform);

                            PropertyInfo _cTransMatrix = _cBauteil.GetType().GetProperty("TransMatrix");
                            _cTransMatrix.SetValue(_cBauteil, _TransMatrix, null);

                            PropertyInfo _cUseForNewStartPointTransMatrix = _cBauteil.GetType().GetProperty("UseforNewStarTransMatrix");
                            _cUseForNewStartPointTransMatrix.SetValue(_cBauteil, _PositionMatrix, null);
                            #endregion TransMatrix

                            // Stores the definition the reference now points to, which may be a
                            // reused named block.
                            PropertyInfo _cBlock = _cBauteil.GetType().GetProperty("BlockTableRecord");
                            _cBlock.SetValue(_cBauteil, _br.BlockTableRecord, null);

                            #endregion TransferProp

                        }

                        // Attribute values are written last, after the block may have been
                        // swapped, so they land on the reference's current attribute collection.
                        _br.AttributeCollection.dtSetAttributes(tr, _Attributes);
                        
                        tr.Commit();
                    }
                }

                // Releases the generated entities after the transaction. In the naming branch they
                // were never added to a block, so this loop is their only disposal.
                for (int i = 0; i < _Entities.Count; i++)
                {
                    Entity _E = _Entities[i];
                    _E.Dispose();
                }
                
                #endregion Mach was

            }
            catch(System.Exception)
            {

            }
            return _br;
        }

        #region Create Solids

        #region Create Solids for 3d-Object

        /// <summary>
        /// 2d-Profil als Solid erzeugen
        /// </summary>
        internal static Solid3d SolidByProfileXXX(Editor _ed
            , Solid3d _s
            , Point3d _XstartPoint
            , Point3d _XendPoint
            , Matrix3d _cUCS
            , Func<Point3d, List<Entity>> _createFunc)
        {
            // Variant that builds its own cross-section by calling _createFunc at the origin and
            // takes an explicit matrix _cUCS for the points instead of the editor's UCS. It
            // applies no position matrix, and it writes the plane normal and axes to the command
            // line.
            List<Entity> _Entities = _createFunc.Invoke(new Point3d(0,0,0));
            List<Polyline> _QuerschnittPolyLines = new List<Polyline>();
            List<Polyline> _plsInner = new List<Polyline>();

            // The first Polyline returned becomes the outer contour, and each later one becomes an
            // opening subtracted from the solid.
            foreach (Entity _ent in _Entities)
            {
                if (_ent.GetType() == typeof(Polyline))
                {
                    if (_QuerschnittPolyLines.Count == 0)
                    {
                        _QuerschnittPolyLines.Add((Polyline)_ent);
                    }
                    else
                    {
                        _plsInner.Add((Polyline)_ent);
                    }
                }
            }
            try
            {
                Point3d _XEndPoint = _XendPoint.TransformBy(_cUCS);
                Point3d _XstartpointUCS = _XstartPoint.TransformBy(_cUCS);

                Polyline _pl = (Polyline)_QuerschnittPolyLines[0].Clone();

                Vector3d _PositionVector;
                _PositionVector = _XstartpointUCS.GetVectorTo(_XEndPoint);

                Vector3d _Normal = _PositionVector.GetNormal();
                
                Plane _p = new Plane(_XstartpointUCS, _Normal);
                CoordinateSystem3d _cs2 = _p.GetCoordinateSystem();

                _ed.WriteMessage("\nN: " + _Normal.X + ", " + _Normal.Y + ", " + _Normal.Z);

                _ed.WriteMessage("\nX: " + _p.GetCoordinateSystem().Xaxis.X + ", " + _p.GetCoordinateSystem().Xaxis.Y + ", " + _p.GetCoordinateSystem().Xaxis.Z);
                _ed.WriteMessage("\nY: " + _p.GetCoordinateSystem().Yaxis.X + ", " + _p.GetCoordinateSystem().Yaxis.Y + ", " + _p.GetCoordinateSystem().Yaxis.Z);

                var origin = new Point3d(0, 0, 0);
                var x = Vector3d.XAxis;
                var y = Vector3d.YAxis;
                var z = Vector3d.ZAxis;


                Matrix3d _transform = Matrix3d.AlignCoordinateSystem(origin, x, y, z,
                    _XstartpointUCS, _p.GetCoordinateSystem().Xaxis, _p.GetCoordinateSystem().Yaxis, _Normal);

                _pl.TransformBy(_transform);

                _s = GetAsSolid(_s, _pl, _PositionVector);

                foreach (Polyline _pl_0 in _plsInner)
                {
                    Polyline _plNeu = (Polyline)_pl_0.Clone();
                    _plNeu.TransformBy(_transform);

                    Solid3d _sSub = GetAsSolid(_plNeu, _PositionVector);
                    _s.BooleanOperation(BooleanOperationType.BoolSubtract, _sSub);
                    _sSub.Dispose();
                    _plNeu.Dispose();
                }

                _pl.Dispose();
            }
            catch (System.Exception)
            {

            }
            return _s;
        }

        /// <summary>
        /// 2d-Profil als Solid erzeugen
        /// </summary>
        internal static Solid3d SolidByProfile(Editor _ed
            , Solid3d _s
            , List<Polyline> _QuerschnittPolyLines
            , Point3d _XstartPoint
            , Point3d _XendPoint
            , Matrix3d _PositionMatrix)
        {
            // The first Polyline in the list is the outer contour, and every following one is an
            // opening.
            List<Polyline> _plsNew = new List<Polyline>();
            List<Polyline> _plsInner = new List<Polyline>();
            foreach (Polyline _ent in _QuerschnittPolyLines)
            {
                if (_ent.GetType() == typeof(Polyline))
                {
                    if (_plsNew.Count == 0)
                    {
                        _plsNew.Add(_ent);
                    }
                    else
                    {
                        _plsInner.Add(_ent);
                    }
                }
            }

            try
            {
                // The picked points are UCS values. Converting both to world coordinates keeps the
                // direction and the length consistent with the world-space solid.
                Point3d _XEndPoint = _XendPoint.TransformBy(_ed.CurrentUserCoordinateSystem);
                Point3d _XstartpointUCS = _XstartPoint.TransformBy(_ed.CurrentUserCoordinateSystem);

                // Cloned because the caller's list is reused on every jig update; transforming the
                // original would stack the matrices each time.
                Polyline _pl = (Polyline)_plsNew[0].Clone();
                // Order matters: the base-option matrix acts on the section in its own XY plane
                // first, and then the alignment moves the section to the start point,
                // perpendicular to the member.
                _pl.TransformBy(_PositionMatrix);

                Vector3d _PositionVector;
                _PositionVector = _XstartpointUCS.GetVectorTo(_XEndPoint);

                Vector3d _Normal = _PositionVector.GetNormal();
                // The plane's X and Y axes are derived by AutoCAD from the normal alone. The
                // section's spin about the member axis therefore follows that choice plus the
                // position matrix.
                Plane _p = new Plane(_XstartpointUCS, _Normal);
                CoordinateSystem3d _cs2 = _p.GetCoordinateSystem();

                
                Matrix3d _transform = Matrix3d.AlignCoordinateSystem(
                    new Point3d(0,0,0)
                    , Vector3d.XAxis
                    , Vector3d.YAxis
                    , Vector3d.ZAxis
                    , _XstartpointUCS
                    , _p.GetCoordinateSystem().Xaxis, _p.GetCoordinateSystem().Yaxis
                    , _Normal);

                _pl.TransformBy(_transform);

                // Extrudes by the full start-to-end vector, so the solid length equals the picked
                // distance. Example: start (0,0,0) and end (0,2000,0) give a solid 2000 long along
                // Y.
                _s = GetAsSolid(_s, _pl, _PositionVector);

                // Each opening is cloned, placed with the same two matrices, extruded the same way
                // and subtracted. The temporary solid and the clone are disposed afterwards.
                foreach (Polyline _pl_0 in _plsInner)
                {
                    Polyline _plNeu = (Polyline)_pl_0.Clone();
                    _plNeu.TransformBy(_PositionMatrix);
                    _plNeu.TransformBy(_transform);

                    Solid3d _sSub = GetAsSolid(_plNeu, _PositionVector);
                    _s.BooleanOperation(BooleanOperationType.BoolSubtract, _sSub);
                    _sSub.Dispose();
                    _plNeu.Dispose();
                }

                _pl.Dispose();
            }
            catch (System.Exception)
            {

            }
            // Any failure inside the try, such as an empty polyline list, leaves the solid as it
            // was, and it is returned as is.
            return _s;
        }

        /// <summary>
        /// 2d-Profil als Solid erzeugen
        /// </summary>
        internal static BlockReference SolidByProfileAsBlock(Editor _ed
            , BlockReference _br
            , List<Polyline> _QuerschnittPolyLines
            , Point3d _XstartPoint
            , Point3d _XendPoint
            , Matrix3d _PositionMatrix
            
            , string _ProfilTyp
            , Point3d _CenterPoint
            , Dictionary<string, string> _AttributZuordnung
            , bool CreateBlockName)
        {
            // Block counterpart of SolidByProfile. The solid is built in block coordinates along
            // +Z for the member length, and placement is done by transforming the block reference
            // instead of the geometry. The naming rules are the same as in ComplexBauteilAsBlock,
            // with the name made from the profile type and the length.
            List<Polyline>_plsNew = new List<Polyline>();
            List<Polyline> _plsInner = new List<Polyline>();
            foreach (Polyline _ent in _QuerschnittPolyLines)
            {
                if (_ent.GetType() == typeof(Polyline))
                {
                    if (_plsNew.Count == 0)
                    {
                        _plsNew.Add(_ent);
                    }
                    else
                    {
                        _plsInner.Add(_ent);
                    }
                }
            }

            try
            {
                Point3d _XEndPoint = _XendPoint.TransformBy(_ed.CurrentUserCoordinateSystem);
                Point3d _XstartpointUCS = _XstartPoint.TransformBy(_ed.CurrentUserCoordinateSystem);

                Polyline _pl = (Polyline)_plsNew[0].Clone();

                
                // World-space distance between the converted points, used both as the extrusion
                // length and as the LAENGE1 value.
                double _dLengthOfBauteil = _XstartpointUCS.DistanceTo(_XEndPoint);

                // Same attribute mapping as in ComplexBauteilAsBlock. For example, a length of
                // 2500.5 is written as 2500.50 with the current culture's decimal separator.
                Dictionary<string, string> _Attributes = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> _Entry in _AttributZuordnung)
                {
                    if (_Entry.Key == "TYP")
                    {
                        _Attributes.Add(_Entry.Value, _ProfilTyp);
                    }
                    else if (_Entry.Key == "LENGTH")
                    {
                        _Attributes.Add(_Entry.Value, _dLengthOfBauteil.ToString("00.00"));
                    }
                }

                //Create Block
                Vector3d _vZ;
                _vZ = Vector3d.ZAxis;
                Vector3d _Laengenvektor = _vZ.MultiplyBy(_dLengthOfBauteil);
                Solid3d _s = new Solid3d();

                // The solid is extruded in place, so the return value is not needed. The section
                // stays in its drawn XY plane because the block reference carries the placement.
                GetAsSolid(_s, _pl, _Laengenvektor);

                foreach (Polyline _pl_0 in _plsInner)
                {
                    Polyline _plNeu = (Polyline)_pl_0.Clone();

                    Solid3d _sSub = GetAsSolid(_plNeu, _Laengenvektor);
                    _s.BooleanOperation(BooleanOperationType.BoolSubtract, _sSub);
                    _sSub.Dispose();
                    _plNeu.Dispose();
                }

                List<Entity> _Entities = new List<Entity>();

                _Entities.Add(_s);

                Vector3d _PositionVector;
                _PositionVector = _XstartpointUCS.GetVectorTo(_XEndPoint);

                Vector3d _Normal = _PositionVector.GetNormal();
                Plane _p = new Plane(_XstartpointUCS, _Normal);
                CoordinateSystem3d _cs2 = _p.GetCoordinateSystem();

                Matrix3d _transform = Matrix3d.AlignCoordinateSystem(
                    new Point3d(0,0,0)
                    , Vector3d.XAxis
                    , Vector3d.YAxis
                    , Vector3d.ZAxis
                    , _XstartpointUCS
                    , _p.GetCoordinateSystem().Xaxis, _p.GetCoordinateSystem().Yaxis
                    , _Normal);

                // The block name is the type, an x and the length in invariant culture; for
                // example, P100 with 2500.5 gives P100x2500.5. This holds whatever decimal
                // separator the LAENGE1 attribute uses.
                using (Transaction tr = mInitialize._db.TransactionManager.StartTransaction())
                {
                    //New Position
                    string _f = _ProfilTyp + "x" + _dLengthOfBauteil.ToString(CultureInfo.InvariantCulture);

                    bool _Erase = false;
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(_br.BlockTableRecord, OpenMode.ForWrite);
                    // Same rule as in ComplexBauteilAsBlock: rename the anonymous record when the
                    // name is free, otherwise point the reference at the existing block and erase
                    // the old record.
                    if (CreateBlockName)
                    {
                        ObjectId _id = mInitialize._db.dtGetBlockTableRecordId(tr, _f);
                        if (_id == ObjectId.Null)
                        {
                            btr.Name = _ProfilTyp + "x" + _dLengthOfBauteil.ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {

                            _br.BlockTableRecord = _id;
                            _Erase = true;
                        }
                    }
                    else
                    {
                        // Otherwise the anonymous definition is emptied except for its attribute
                        // definitions. It then receives an axis line from the center point along
                        // +Z for the member length, plus the new solid.
                        foreach (ObjectId _id in btr)
                        {
                            DBObject _obj = tr.GetObject(_id, OpenMode.ForWrite, false, true);
                            if (_obj.GetType() != typeof(AttributeDefinition))
                            {
                                _obj.Erase(true);
                            }
                            _obj.Close();
                        }

                        Line _Axis_Z = new Line(_CenterPoint, _CenterPoint.Add(Vector3d.ZAxis.MultiplyBy(_dLengthOfBauteil)));
                        clBasicLayer _iso_Linien = clLayerManagement.cmdGetBasicLayer(
                                "ISO-Linien", "");
                        _iso_Linien.CreateLayer(mInitialize._db, false);
                        _Axis_Z.Layer = _iso_Linien.LayerName;
                        
                        btr.dtAppendEntity(tr, _Axis_Z);
                        _Axis_Z.Close();
                        btr.dtAppendEntity(tr, _s);
                    }

                    if (_Erase)
                    {
                        btr.Erase(true);
                    }
                    btr.Close();

                    // The reference is reset and then placed by the position matrix followed by
                    // the alignment, exactly as in ComplexBauteilAsBlock, so repeated updates do
                    // not accumulate.
                    _br.Position = Point3d.Origin;
                    _br.Rotation = 0;
                    _br.Normal = Vector3d.ZAxis;
                    _br.TransformBy(_PositionMatrix);
                    _br.TransformBy(_transform);
                    _br.ScaleFactors = new Scale3d(1d);

                    foreach (ObjectId _att in _br.AttributeCollection)
                    {
                        AttributeReference _AttReference = (AttributeReference)tr.GetObject(_att, OpenMode.ForWrite);
                        _AttReference.Position = _br.Position;
                        _AttReference.Dispose();
                    }

                    _br.AttributeCollection.dtSetAttributes(tr, _Attributes);
                    tr.Commit();
                }
            }
            catch (System.Exception)
            {

            }
            return _br;
        }

        /// <summary>
        /// Polyline zu Solid
        /// </summary>
        internal static Solid3d GetAsSolid(
            Polyline _pl,
            Vector3d _ZAxis)
        {
            Solid3d _s = new Solid3d();
            return GetAsSolid(_s, _pl, _ZAxis);
        }

        /// <summary>
        /// Polyline zu Solid
        /// </summary>
        internal static Solid3d GetAsSolid(
            Solid3d _s,
            Polyline _pl,
            Vector3d _ZAxis)
        {
            // Turns the polyline into a region and extrudes it into _s along _ZAxis, whose length
            // and direction set the extrusion. A polyline with zero area, a failed region creation
            // or a failed extrusion leaves _s as it was passed in.
            Curve _crv = _pl;
            if (_crv.Area > 0)
            {
                DBObjectCollection _objs = new DBObjectCollection();
                try
                {
                    DBObjectCollection _crvs = new DBObjectCollection();
                    _crvs.Add(_crv);
                    _objs = Region.CreateFromCurves(_crvs);
                }
                catch
                {
                    ;
                }
                if (_objs.Count > 0)
                {
                    // Only the first region created from the curve is used.
                    Region _rg = (Region)_objs[0];
                    SweepOptions _swo = new SweepOptions();
                    try
                    {
                        Solid3d _sZero = new Solid3d();
                        Color _LineCOlor = Color.FromColorIndex(ColorMethod.ByBlock, 0);
                        // Layer 0, the ByBlock linetype and the ByBlock color make the solid
                        // follow the block reference it ends up in.
                        _s.LayerId = mInitialize._db.LayerZero;
                        _s.LinetypeId = mInitialize._db.ByBlockLinetype;
                        _s.Color = _LineCOlor;

                        _sZero.CreateExtrudedSolid(_rg, _ZAxis, _swo);
                        _sZero.Dispose();
                        _s.CreateExtrudedSolid(_rg, _ZAxis, _swo);
                    }
                    catch
                    {
                        ;
                    }
                    finally
                    {
                        // The region and the sweep options are disposed in finally on every path
                        // after the region has been created.
                        _rg.Dispose();
                        _swo.Dispose();
                    }
                }
            }
            return _s;
        }
        #endregion Create Solids for 3d-Object

        #endregion Create Solids

    }
}
