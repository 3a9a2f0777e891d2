/*
 * Holds the outcome of a custom object snap. The base class carries a validity flag, a base point
 * and a unit direction, and the line variant also remembers the picked line. AddNewSnap receives
 * the snap context and must run before ComputeSnapPoints, which reads the stored line and picks
 * the endpoint nearer a given point.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace meldaNix.ToolMain
{
    public abstract class Snapresult
    {
        protected bool _IsValid { get; set; }
        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }

        protected Point3d _BasePoint { get; set; }
        public Point3d BasePoint
        {
            get { return _BasePoint; }
            set { _BasePoint = value; }
        }

        protected Vector3d _Target { get; set; }
        public Vector3d Target
        {
            get { return _Target; }
            set { _Target = value; }
        }

        public abstract void AddNewSnap(ref ObjectSnapContext context, ref ObjectSnapInfo result);
        /// <summary>
        /// Implementations set BasePoint and Target from the given point; the jigs call it before
        /// reading them.
        /// </summary>
        public abstract void ComputeSnapPoints(Point3d _ComputedPoint);
    }

    public class SnapPXLineResult : Snapresult
    {
        public ObjectId Line1Id
        {
            get { return _Line1Id; }
            set { _Line1Id = value; }
        }
        public Autodesk.AutoCAD.DatabaseServices.Line Line1
        {
            get { return _Line1; }
            set { _Line1 = value; }
        }

        public ObjectId LayerId
        {
            get { return _LayerId; }
            set { _LayerId = value; }
        }

        private Autodesk.AutoCAD.DatabaseServices.Line _Line1;
        private ObjectId _LayerId;
        private ObjectId _Line1Id = ObjectId.Null;
        Point3d _LineStartPunkt, _LineEndPunkt;

        public SnapPXLineResult()
        { }

        public override void AddNewSnap(ref ObjectSnapContext context, ref ObjectSnapInfo result)
        {
            // Clearing first means the snap offers exactly the picked line's two endpoints; a
            // picked object that is not a Line throws on the cast.
            result.SnapPoints.Clear();
            result.SnapPoints.Add(((Autodesk.AutoCAD.DatabaseServices.Line)context.PickedObject).StartPoint);
            result.SnapPoints.Add(((Autodesk.AutoCAD.DatabaseServices.Line)context.PickedObject).EndPoint);
            _Line1Id = context.PickedObject.ObjectId;

            var _Line = (Autodesk.AutoCAD.DatabaseServices.Line)context.PickedObject;
            _Line1 = _Line;
            _LayerId = _Line1.LayerId;
            _Line.Highlight();
            _IsValid = true;
        }

        public override void ComputeSnapPoints(Point3d _ComputedPoint)
        {
            var _Line = _Line1;
            // E.g. line (0,0,0)-(10,0,0) and point (8,1,0): the end is nearer, so BasePoint is
            // (10,0,0) and Target is (-1,0,0), pointing back along the line; equal distances
            // choose the start point.
            if (_Line.StartPoint.DistanceTo(_ComputedPoint) > _Line.EndPoint.DistanceTo(_ComputedPoint))
            {
                _BasePoint = _Line.EndPoint;
                _Target = _Line.EndPoint.GetVectorTo( _Line.StartPoint).GetNormal();
            }
            else
            {
                _BasePoint = _Line.StartPoint;
                _Target = _Line.StartPoint.GetVectorTo( _Line.EndPoint).GetNormal();
            }
            _Line1 = _Line;
            _Line.Highlight();
            _IsValid = true;
        }
    }
}
