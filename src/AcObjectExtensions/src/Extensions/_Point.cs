/*
 * Small geometry helpers: a midpoint, 2D and 3D point conversion, the intersection of two lines in
 * the XY plane, and removal of scaling from a transformation matrix.
 */
using Autodesk.AutoCAD.Geometry;

namespace AcObjectExtensions
{
    internal static class _Point
    {
        internal static Point3d dtGetMidPointTo(this Point3d _p1, Point3d _p2)
        {
            // Example: (0,0,0) and (4,2,0) give (0,0,0) + (2,1,0) = (2,1,0).
            return _p1 + (_p2 - _p1) / 2.0;
        }

        internal static Point3d dtToPoint3d(this Point2d _p)
        {
            // Z becomes 0 when a point goes to 3D and is dropped when it goes to 2D.
            return new Point3d(_p.X, _p.Y, 0);
        }

        internal static Point2d dtToPoint2d(this Point3d _p)
        {
            return new Point2d(_p.X, _p.Y);
        }

        internal static bool dtIsEqualTo(this Point3d _p1, Point3d _p2)
        {
            return _p1.IsEqualTo(_p2);
        }
    }

    internal static class _MATH
    {
        /// <summary>Schnittpunkt der Geraden p1-p2 und p3-p4 (in XY, Z von p1); mit _OnSegment nur innerhalb beider Strecken, sonst Point3d.Origin.</summary>
        internal static Point3d dtInters(Point3d _p1, Point3d _p2, Point3d _p3, Point3d _p4, bool _OnSegment)
        {
            // d is the 2D cross product of the two directions. Near zero the lines are parallel or
            // degenerate, and Origin is returned.
            double _d = (_p2.X - _p1.X) * (_p4.Y - _p3.Y) - (_p2.Y - _p1.Y) * (_p4.X - _p3.X);
            if (System.Math.Abs(_d) < 1e-12) return Point3d.Origin;
            // t runs along p1-p2 and u along p3-p4, each from 0 to 1 within its segment. Example:
            // p1(0,0), p2(2,0), p3(1,-1), p4(1,1) give d=4, t=0.5, u=0.5 and the result
            // (1,0,p1.Z).
            double _t = ((_p3.X - _p1.X) * (_p4.Y - _p3.Y) - (_p3.Y - _p1.Y) * (_p4.X - _p3.X)) / _d;
            double _u = ((_p3.X - _p1.X) * (_p2.Y - _p1.Y) - (_p3.Y - _p1.Y) * (_p2.X - _p1.X)) / _d;
            if (_OnSegment && (_t < 0 || _t > 1 || _u < 0 || _u > 1)) return Point3d.Origin;
            return new Point3d(_p1.X + _t * (_p2.X - _p1.X), _p1.Y + _t * (_p2.Y - _p1.Y), _p1.Z);
        }
    }

    internal static class _Matrix
    {
        /// <summary>Die Matrix mit Einheitsachsen (Maßstab 1 in allen Achsen), Ursprung und Achsrichtungen bleiben.</summary>
        internal static Matrix3d dtToUniformScaledMatrix(this Matrix3d _m)
        {
            CoordinateSystem3d _cs = _m.CoordinateSystem3d;
            // Aligns WCS with the matrix's origin and normalised axes, so any scale is dropped.
            // For example, scale 2 with origin (5,0,0) becomes a pure move to (5,0,0).
            return Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                _cs.Origin, _cs.Xaxis.GetNormal(), _cs.Yaxis.GetNormal(), _cs.Zaxis.GetNormal());
        }
    }
}
