using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;

using AcObjectExtensions;

using AcMain;
using meldaNix;
using ToolMain = meldaNix.ToolMain;

namespace pxCommands.ViewPortBaugruppe
{
    /// <summary>
    /// Wraps one viewport. It either adopts an existing one or creates one in the current space,
    /// then sets direction, view centre, on state, hidden plotting and lock. If the user cancels
    /// the rectangle prompt, no viewport exists. In that case Number returns -1 and SetLayer,
    /// SetScale and Close do nothing.
    /// </summary>
    public class BGViewPort : acMain.acMain
    {
        private OrthographicView _ViewDirection;
        protected Viewport _ViewPortObject;
        protected Point2d _UseMSCenterPoint;
        private double _Scale;
        private int _Number;

        private bool _IsNewViewPort = false;
        private bool _IsInitialized = false;


        public double Scale
        {
            get { return _Scale; }
            set { _Scale = value; }
        }

        /// <summary>
        /// Returns -1 until a viewport exists, otherwise that viewport's own number, which the
        /// command passes to CVPORT.
        /// </summary>
        public int Number { get { return this._IsInitialized ? _ViewPortObject.Number : -1; } }

        #region "Constructor"
            /// <summary>
            /// Erzeugt mit angegebenem Ansichtsfenster ein neues Ansichtsfenster.
            /// </summary>
            /// <param name="_vp"></param>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort(Viewport _vp, OrthographicView _ViewDir, Point3d _MSCenterPoint)
            {
                // Adopts an existing viewport. Nothing is prompted or appended; only its view is
                // set.
                this._ViewPortObject = _vp;
                _IsNewViewPort = false;
                // The vector is read only for NonOrthoView, so XAxis has no effect for
                // orthographic directions.
                this.Initialize(_ViewDir, Vector3d.XAxis, _MSCenterPoint);
            }

            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort(OrthographicView _ViewDir, Point3d _MSCenterPoint)
            { 
                // Without corner points the user is asked for the viewport rectangle.
                _IsNewViewPort = true;
                this.Initialize(_ViewDir, Vector3d.XAxis, _MSCenterPoint);
            }
            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort(OrthographicView _ViewDir, Point3d _MSCenterPoint, Point3d _AfPoint1, Point3d _AfPoint2)
            {
                // With corner points the viewport is built from them without a prompt.
                _IsNewViewPort = true;
                this.Initialize(_ViewDir, Vector3d.XAxis, _MSCenterPoint, _AfPoint1, _AfPoint2);
            }

            /// <summary>
            /// Erzeugt mit angegebenem Ansichtsfenster ein neues Ansichtsfenster.
            /// </summary>
            /// <param name="_vp"></param>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort(Viewport _vp, Vector3d _ViewDir, Point3d _MSCenterPoint)
            {
                this._ViewPortObject = _vp;
                _IsNewViewPort = false;
                // A vector always selects NonOrthoView, and the view runs along that vector.
                this.Initialize(OrthographicView.NonOrthoView, _ViewDir, _MSCenterPoint);
            }

            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort(Vector3d _ViewDir, Point3d _MSCenterPoint)
            {
                _IsNewViewPort = true;
                this.Initialize(OrthographicView.NonOrthoView, _ViewDir, _MSCenterPoint);
            }

            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort(Vector3d _ViewDir, Point3d _MSCenterPoint, Point3d _AfPoint1, Point3d _AfPoint2)
            {
                _IsNewViewPort = true;
                this.Initialize(OrthographicView.NonOrthoView, _ViewDir, _MSCenterPoint,
                    _AfPoint1, _AfPoint2);
            }
        #endregion


        #region "Initialize"
        /// <summary>
        /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
        /// </summary>
        /// <param name="_ViewDir"></param>
        /// <param name="_MSCenterPoint"></param>
        /// <param name="_AfPoint1"></param>
        /// <param name="_AfPoint2"></param>
        private void Initialize(OrthographicView _ViewDir, Vector3d _ViewDirVector, Point3d _MSCenterPoint,
            Point3d _AfPoint1, Point3d _AfPoint2)
        {
            acMain.acMain._myInit();
            if (_IsNewViewPort)
            {
                this._IsInitialized = false;

                this._ViewPortObject = new Viewport();
                // The corners may come in any order. Corners (100,50) and (200,100) give centre
                // (150,75), width 100 and height 50.
                _ViewPortObject.CenterPoint = _Point.dtGetMidPointTo(_AfPoint1, _AfPoint2);
                _ViewPortObject.Height = Math.Abs(_AfPoint1.Y - _AfPoint2.Y);
                _ViewPortObject.Width = Math.Abs(_AfPoint1.X - _AfPoint2.X);

                using (Transaction TransMgr = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
                {
                    // The layer must exist before the viewport can be put on it by name, so it is
                    // fetched with creation allowed. The prompting path below sets no layer, so
                    // its viewport keeps the current layer.
                    _Database.dtGetLayerTableRecord(ToolMain.mInitialize._db, TransMgr, "Mansfen", true);
                    _ViewPortObject.Layer = "Mansfen";
                    BlockTableRecord btr = (BlockTableRecord)
                        TransMgr.GetObject(ToolMain.mInitialize._db.CurrentSpaceId,
                        OpenMode.ForWrite);
                    _BlockTableRecord.dtAppendEntity(btr, TransMgr, this._ViewPortObject);
                    btr.Close();
                    TransMgr.Commit();
                }
                // The flag has to be cleared before the second Initialize. With it cleared, that
                // call treats the viewport as existing and only sets its view. Left true, it would
                // prompt for a rectangle and create a second viewport.
                _IsNewViewPort = false;
                this._IsInitialized = true;
            }

            Initialize(_ViewDir, _ViewDirVector, _MSCenterPoint);
        }

        /// <summary>
        /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
        /// </summary>
        /// <param name="_ViewDir"></param>
        /// <param name="_MSCenterPoint"></param>
        private void Initialize(OrthographicView _ViewDir, Vector3d _ViewDirVector, Point3d _MSCenterPoint)
        {
            acMain.acMain._myInit();
            // The user may cancel at either point. The method then returns before any view is set
            // and the object stays uninitialized.
            if (_IsNewViewPort)
            {
                this._IsInitialized = false;
                PromptPointOptions ppo = new PromptPointOptions("\nNeues Ansichtsfenster - Erster Punkt: ");
                PromptPointResult f = ToolMain.mInitialize._ed.GetPoint(ppo);
                if (f.Status != PromptStatus.OK)
                {
                    return;
                }
                Point3d P1 = f.Value;
                PromptCornerOptions pco = new PromptCornerOptions("\nNeues Ansichtsfenster - Zweiter Punkt: ", P1);
                pco.UseDashedLine = true;
                f = ToolMain.mInitialize._ed.GetCorner(pco);
                if (f.Status != PromptStatus.OK)
                {
                    return;
                }
                Point3d P2 = f.Value;

                this._ViewPortObject = new Viewport();
                _ViewPortObject.CenterPoint = _Point.dtGetMidPointTo(P1, P2);
                _ViewPortObject.Height = Math.Abs(P1.Y - P2.Y);
                _ViewPortObject.Width = Math.Abs(P1.X - P2.X);

                using (Transaction TransMgr = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btr = (BlockTableRecord)
                        TransMgr.GetObject(ToolMain.mInitialize._db.CurrentSpaceId,
                        OpenMode.ForWrite);
                    _BlockTableRecord.dtAppendEntity(btr, TransMgr, this._ViewPortObject);
                    btr.Close();
                    TransMgr.Commit();
                }
                this._IsInitialized = true;
            }
            else
            {
                this._IsInitialized = true;
            }

            this._ViewDirection = _ViewDir;
            // The if is the body of the using, so the transaction is always disposed. Nothing is
            // changed when no viewport was created.
            using (Transaction TransMgr = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            if (this._IsInitialized)
            {
                // The viewport was appended in a transaction that has already been committed. It
                // is opened again here so its view can be changed.
                _ViewPortObject = (Viewport)TransMgr.GetObject(_ViewPortObject.ObjectId, OpenMode.ForWrite);
                _ViewPortObject.SetViewDirection(this._ViewDirection);
                // Maps the world centre point into display coordinates for each orthographic view.
                // For centre (10,20,30): front gives (10,30), back (-10,30), left (-20,30), right
                // (20,30), top (10,20), and bottom (10,-20) with the view twisted by 180 degrees.
                switch (this._ViewDirection)
                {
                    case OrthographicView.BackView:
                        _UseMSCenterPoint = new Point2d(-_MSCenterPoint.X, _MSCenterPoint.Z);
                        break;
                    case OrthographicView.FrontView:
                        _UseMSCenterPoint = new Point2d(_MSCenterPoint.X, _MSCenterPoint.Z);
                        break;
                    case OrthographicView.LeftView:
                        _UseMSCenterPoint = new Point2d(-_MSCenterPoint.Y, _MSCenterPoint.Z);
                            break;
                    case OrthographicView.RightView:
                        _UseMSCenterPoint = new Point2d(_MSCenterPoint.Y, _MSCenterPoint.Z);
                        break;
                    case OrthographicView.TopView:
                        _UseMSCenterPoint = new Point2d(_MSCenterPoint.X, _MSCenterPoint.Y);
                        break;
                    case OrthographicView.BottomView:
                        _ViewPortObject.TwistAngle = Math.PI;
                        _UseMSCenterPoint = new Point2d(_MSCenterPoint.X, -_MSCenterPoint.Y);

                        break;
                    case OrthographicView.NonOrthoView:
                        _ViewPortObject.ViewDirection = _ViewDirVector;
                        break;
                }
                if (this._ViewDirection != OrthographicView.NonOrthoView)
                {
                    _ViewPortObject.ViewCenter = _UseMSCenterPoint;
                } else
                {
                    // The view target is the centre point itself. The matrix maps display
                    // coordinates to world: the plane of the view direction, moved to the target,
                    // then turned by the twist. Its inverse maps the centre back. Because target
                    // and centre coincide, the result is (0,0), which puts the target in the
                    // middle of the viewport.
                    _ViewPortObject.ViewTarget = _MSCenterPoint;
                    Matrix3d mat = Matrix3d.PlaneToWorld(_ViewPortObject.ViewDirection);

                    mat = Matrix3d.Displacement(_ViewPortObject.ViewTarget -
                        Point3d.Origin) * mat;

                    mat = Matrix3d.Rotation(_ViewPortObject.TwistAngle,
                        _ViewPortObject.ViewDirection,
                        _ViewPortObject.ViewTarget) * mat;
                    Point3d worldCenter = _MSCenterPoint.TransformBy(mat.Inverse());
                    _ViewPortObject.ViewCenter = _Point.dtToPoint2d(worldCenter);
                }
                _ViewPortObject.On = true;
                _ViewPortObject.ShadePlot = ShadePlotType.Hidden;
                // Locking keeps zooming inside the viewport from changing the scale set
                // afterwards.
                _ViewPortObject.Locked = true;
                _ViewPortObject.UpdateDisplay();
                TransMgr.Commit();
            }
        }
        #endregion

        #region "Methods"
            /// <summary>
            /// Does nothing when no viewport was created.
            /// </summary>
            public void SetLayer(ObjectId _TargetLayer)
            {
                if(this._IsInitialized != true) { return; }
                _ViewPortObject.LayerId = _TargetLayer;
            }

            /// <summary>
            /// Applies the value as given, without rounding to a candidate. The command uses it to
            /// give all orthographic views one common scale.
            /// </summary>
            public void SetScale(double _uScale)
            {
                if(this._IsInitialized != true) { return; }
                this._Scale = _uScale;
                _ViewPortObject.CustomScale = _uScale;
                _ViewPortObject.UpdateDisplay();
            }

            protected void SetScale(double _needX, double _needY)
            {
                if(this._IsInitialized != true) { return; }
                // The candidates are not ordered in the literal. The sort is needed because both
                // loops stop at the first candidate that is too large.
                List<double> arrScales = new List<double>
                    { 1000000.0, 500000.0, 200000.0, 100000.0, 50000.0, 20000.0, 10000.0, 5000.0,
                        2000.0, 1000.0, 500.0, 200.0, 100.0, 50.0, 20.0, 10.0, 5.0, 2.0, 1.0, 0.1, 0.2,
                        0.5, 0.01, 0.02, 0.05, 0.001, 0.002, 0.005, 0.0001, 0.0002, 0.0005, 0.00001,
                        0.00002, 0.00005, 0.000001, 0.000002, 0.000005, 0.0000001, 0.0000002, 0.0000005 };
                                arrScales.Sort();
                // Each ratio is viewport size over the extent it must show: height against the
                // vertical extent, width against the horizontal one. Each loop keeps the largest
                // candidate not above its ratio, and the smaller result wins, so both directions
                // fit. For a viewport 100 wide and 50 high with extents 400 by 100, the ratios
                // 0.25 and 0.5 give 0.2 and 0.5, so the scale is 0.2.
                double mskX = _ViewPortObject.Height/_needY;
                double mskY = _ViewPortObject.Width/_needX;

                // A zero extent with a positive viewport size gives an infinite ratio, so the
                // largest candidate, 1000000, is chosen. A ratio below the smallest candidate
                // leaves the start value 1.
                double fitMin = 1;
                double fitItem;
                foreach(double s in arrScales)
                {
                    fitItem = s;
                    if(mskY < fitItem) { break; }
                    fitMin = fitItem;
                }

                double fitMax = 1;
                double fitItem2;
                foreach (double s in arrScales)
                {
                    fitItem2 = s;
                    if (mskX < fitItem2) { break; }
                    fitMax = fitItem2;
                }

                _Scale = fitMin < fitMax ? fitMin : fitMax;
                _ViewPortObject.CustomScale = _Scale;
                _ViewPortObject.UpdateDisplay();                
            }
        #endregion


        /// <summary>
        /// Closes only a viewport that was actually created or adopted.
        /// </summary>
        public void Close()
        {
            if(this._IsInitialized != true) { return; }
            this._ViewPortObject.Close();
        }
    }




    /// <summary>
    /// Looks from the back. Its SetScale fits the X extent across and the Z extent upward.
    /// </summary>
    public class BGViewPort_BackView : BGViewPort
    {
        private const OrthographicView _cViewDir = OrthographicView.BackView;

        #region "Testprojekte"
                /// <summary>
                /// Erzeugt mit angegebenem Ansichtsfenster ein neues Ansichtsfenster.
                /// </summary>
                /// <param name="_vp"></param>
                /// <param name="_MSCenterPoint"></param>
                public BGViewPort_BackView(Viewport _vp, Point3d _MSCenterPoint)
                    : base(_vp, _cViewDir, _MSCenterPoint)
                {
                }

                /// <summary>
                /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
                /// </summary>
                /// <param name="_ViewDir"></param>
                /// <param name="_MSCenterPoint"></param>
                public BGViewPort_BackView(Point3d _MSCenterPoint)
                    : base(_cViewDir, _MSCenterPoint)
                {
                }
                /// <summary>
                /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
                /// </summary>
                /// <param name="_ViewDir"></param>
                /// <param name="_MSCenterPoint"></param>
                public BGViewPort_BackView(Point3d _MSCenterPoint, Point3d _AfPoint1, Point3d _AfPoint2)
                    : base(_cViewDir, _MSCenterPoint, _AfPoint1, _AfPoint2)
                {
                }

                /// <summary>
                /// Legt den Ansichtsmaßstab im angegeben Bereich fest.
                /// </summary>
                /// <param name="_maxMsX"></param>
                /// <param name="_maxMsY"></param>
                /// <param name="_maxMsZ"></param>
                public void SetScale(double _maxMsX, double _maxMsY, double _maxMsZ)
                {
                    SetScale(_maxMsX, _maxMsZ);
                }
        #endregion
    }



    /// <summary>
    /// Looks from the front. Its SetScale fits the X extent across and the Z extent upward.
    /// </summary>
    public class BGViewPort_FrontView : BGViewPort
    {
        private const OrthographicView _cViewDir = OrthographicView.FrontView;

        #region "Testprojekte"
            /// <summary>
            /// Erzeugt mit angegebenem Ansichtsfenster ein neues Ansichtsfenster.
            /// </summary>
            /// <param name="_vp"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_FrontView(Viewport _vp, Point3d _MSCenterPoint)
                : base(_vp, _cViewDir, _MSCenterPoint)
            {
            }

            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_FrontView(Point3d _MSCenterPoint)
                : base(_cViewDir, _MSCenterPoint)
            {
            }
            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_FrontView(Point3d _MSCenterPoint, Point3d _AfPoint1, Point3d _AfPoint2)
                : base(_cViewDir, _MSCenterPoint, _AfPoint1, _AfPoint2)
            {
            }

            /// <summary>
            /// Legt den Ansichtsmaßstab im angegeben Bereich fest.
            /// </summary>
            /// <param name="_maxMsX"></param>
            /// <param name="_maxMsY"></param>
            /// <param name="_maxMsZ"></param>
            public void SetScale(double _maxMsX, double _maxMsY, double _maxMsZ)
            {
                SetScale(_maxMsX, _maxMsZ);
            }
        #endregion
    }



    /// <summary>
    /// Looks from the left. Its SetScale fits the Y extent across and the Z extent upward.
    /// </summary>
    public class BGViewPort_LeftView : BGViewPort
    {
        private const OrthographicView _cViewDir = OrthographicView.LeftView;

        #region "Testprojekte"
            /// <summary>
            /// Erzeugt mit angegebenem Ansichtsfenster ein neues Ansichtsfenster.
            /// </summary>
            /// <param name="_vp"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_LeftView(Viewport _vp, Point3d _MSCenterPoint)
                : base(_vp, _cViewDir, _MSCenterPoint)
            {
            }

            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_LeftView(Point3d _MSCenterPoint)
                : base(_cViewDir, _MSCenterPoint)
            {
            }
            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_LeftView(Point3d _MSCenterPoint, Point3d _AfPoint1, Point3d _AfPoint2)
                : base(_cViewDir, _MSCenterPoint, _AfPoint1, _AfPoint2)
            {
            }

            /// <summary>
            /// Legt den Ansichtsmaßstab im angegeben Bereich fest.
            /// </summary>
            /// <param name="_maxMsX"></param>
            /// <param name="_maxMsY"></param>
            /// <param name="_maxMsZ"></param>
            public void SetScale(double _maxMsX, double _maxMsY, double _maxMsZ)
            {
                SetScale(_maxMsY, _maxMsZ);
            }
        #endregion
    }



    /// <summary>
    /// Looks from the right. Its SetScale fits the Y extent across and the Z extent upward.
    /// </summary>
    public class BGViewPort_RightView : BGViewPort
    {
        private const OrthographicView _cViewDir = OrthographicView.RightView;

        #region "Testprojekte"
            /// <summary>
            /// Erzeugt mit angegebenem Ansichtsfenster ein neues Ansichtsfenster.
            /// </summary>
            /// <param name="_vp"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_RightView(Viewport _vp, Point3d _MSCenterPoint)
                : base(_vp, _cViewDir, _MSCenterPoint)
            {
            }

            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_RightView(Point3d _MSCenterPoint)
                : base(_cViewDir, _MSCenterPoint)
            {
            }
            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_RightView(Point3d _MSCenterPoint, Point3d _AfPoint1, Point3d _AfPoint2)
                : base(_cViewDir, _MSCenterPoint, _AfPoint1, _AfPoint2)
            {
            }

            /// <summary>
            /// Legt den Ansichtsmaßstab im angegeben Bereich fest.
            /// </summary>
            /// <param name="_maxMsX"></param>
            /// <param name="_maxMsY"></param>
            /// <param name="_maxMsZ"></param>
            public void SetScale(double _maxMsX, double _maxMsY, double _maxMsZ)
            {
                SetScale(_maxMsY, _maxMsZ);
            }
        #endregion
    }



    /// <summary>
    /// Looks from the top. Its SetScale fits the X extent across and the Y extent upward.
    /// </summary>
    public class BGViewPort_TopView : BGViewPort
    {
        private const OrthographicView _cViewDir = OrthographicView.TopView;

        #region "Testprojekte"
            /// <summary>
            /// Erzeugt mit angegebenem Ansichtsfenster ein neues Ansichtsfenster.
            /// </summary>
            /// <param name="_vp"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_TopView(Viewport _vp, Point3d _MSCenterPoint)
                : base(_vp, _cViewDir, _MSCenterPoint)
            {
            }

            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_TopView(Point3d _MSCenterPoint)
                : base(_cViewDir, _MSCenterPoint)
            {
            }
            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_TopView(Point3d _MSCenterPoint, Point3d _AfPoint1, Point3d _AfPoint2)
                : base(_cViewDir, _MSCenterPoint, _AfPoint1, _AfPoint2)
            {
            }

            /// <summary>
            /// Legt den Ansichtsmaßstab im angegeben Bereich fest.
            /// </summary>
            /// <param name="_maxMsX"></param>
            /// <param name="_maxMsY"></param>
            /// <param name="_maxMsZ"></param>
            public void SetScale(double _maxMsX, double _maxMsY, double _maxMsZ)
            {
                SetScale(_maxMsX, _maxMsY);
            }
        #endregion
    }



    /// <summary>
    /// Looks from below, twisted by 180 degrees. Its SetScale fits the X extent across and the Y
    /// extent upward.
    /// </summary>
    public class BGViewPort_BottomView : BGViewPort
    {
        private const OrthographicView _cViewDir = OrthographicView.BottomView;

        #region "Testprojekte"
            /// <summary>
            /// Erzeugt mit angegebenem Ansichtsfenster ein neues Ansichtsfenster.
            /// </summary>
            /// <param name="_vp"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_BottomView(Viewport _vp, Point3d _MSCenterPoint)
                : base(_vp, _cViewDir, _MSCenterPoint)
            {
            }

            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_BottomView(Point3d _MSCenterPoint)
                : base(_cViewDir, _MSCenterPoint)
            {
            }
            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_BottomView(Point3d _MSCenterPoint, Point3d _AfPoint1, Point3d _AfPoint2)
                : base(_cViewDir, _MSCenterPoint, _AfPoint1, _AfPoint2)
            {
            }

            /// <summary>
            /// Legt den Ansichtsmaßstab im angegeben Bereich fest.
            /// </summary>
            /// <param name="_maxMsX"></param>
            /// <param name="_maxMsY"></param>
            /// <param name="_maxMsZ"></param>
            public void SetScale(double _maxMsX, double _maxMsY, double _maxMsZ)
            {
                SetScale(_maxMsX, _maxMsY);
            }
        #endregion
    }




    /// <summary>
    /// Uses a free view direction. Its constructors take the centre point before the direction,
    /// unlike the base class.
    /// </summary>
    public class BGViewPort_NonOrthoView : BGViewPort
    {
        private const OrthographicView _cViewDir = OrthographicView.NonOrthoView;


        #region "Testprojekte"
            /// <summary>
            /// Erzeugt mit angegebenem Ansichtsfenster ein neues Ansichtsfenster.
            /// </summary>
            /// <param name="_vp"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_NonOrthoView(Viewport _vp, Point3d _MSCenterPoint, Vector3d _ViewDirVector)
                : base(_vp, _ViewDirVector, _MSCenterPoint)
            {
            }

            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_NonOrthoView(Point3d _MSCenterPoint, Vector3d _ViewDirVector)
                : base(_ViewDirVector, _MSCenterPoint)
            {
            }
            /// <summary>
            /// Initialisiert ein neues im angegebenen Bereich neues Ansichtsfenster.
            /// </summary>
            /// <param name="_ViewDir"></param>
            /// <param name="_MSCenterPoint"></param>
            public BGViewPort_NonOrthoView(Point3d _MSCenterPoint, Vector3d _ViewDirVector, Point3d _AfPoint1, Point3d _AfPoint2)
                : base(_ViewDirVector, _MSCenterPoint, _AfPoint1, _AfPoint2)
            {
            }

            /// <summary>
            /// Legt den Ansichtsmaßstab im angegeben Bereich fest.
            /// </summary>
            /// <param name="_maxMsX"></param>
            /// <param name="_maxMsY"></param>
            /// <param name="_maxMsZ"></param>
            public void SetScale(double _maxMsX, double _maxMsY, double _maxMsZ)
            {
                // A cancelled prompt leaves no viewport, so this returns before reading a
                // direction.
                if(this._ViewPortObject == null) { return; }
                Vector3d n = this._ViewPortObject.ViewDirection;
                Plane p;

                Vector3d axisOne = Vector3d.ZAxis;
                axisOne.CrossProduct(n);

                p = new Plane(new Point3d(), n);
                Vector3d.ZAxis.Convert2d(p);
                // Across, the larger of the X and Y extents is used; upward, the Z extent. Extents
                // 40, 60 and 30 are fitted as 60 across and 30 up.
                SetScale(_maxMsX > _maxMsY ? _maxMsX : _maxMsY,
                    _maxMsZ);
            }
        #endregion
    }


}
