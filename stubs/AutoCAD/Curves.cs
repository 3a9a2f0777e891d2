// Stand-in for AutoCAD's curve entities (not Autodesk's code): lines, arcs, circles, polylines with real parameters and points.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract partial class Curve : Entity
    {
        public abstract Point3d StartPoint { get; set; }
        public abstract Point3d EndPoint { get; set; }
        public virtual double StartParam => 0;
        public abstract double EndParam { get; }
        public virtual bool Closed => StartPoint.IsEqualTo(EndPoint);
        public virtual bool IsPeriodic => false;
        public virtual double Area => 0;
        public abstract Point3d GetPointAtParameter(double param);
        public virtual Vector3d GetFirstDerivative(double param)
        {
            double h = (EndParam - StartParam) * 1e-6;
            double a = Math.Max(StartParam, param - h), b = Math.Min(EndParam, param + h);
            return GetPointAtParameter(a).GetVectorTo(GetPointAtParameter(b)) / (b - a);
        }
        public Vector3d GetFirstDerivative(Point3d point) => GetFirstDerivative(GetParameterAtPoint(point));
        /// <summary>
        /// Always a zero vector in this stub. AutoCAD returns the curve's real second derivative,
        /// which is not zero on arcs and circles.
        /// </summary>
        public Vector3d GetSecondDerivative(double param) => new Vector3d();

        /// <summary>Parameter of the nearest point, found by sampling and refining.</summary>
        public virtual double GetParameterAtPoint(Point3d point) => NearestParam(point);

        /// <summary>
        /// GetParameterAtPoint here accepts any point and returns the parameter of the nearest
        /// point on the curve. It uses this search (201 samples, then 60 refining steps), or
        /// projection on a Line. AutoCAD instead throws eInvalidInput for a point that is not on
        /// the curve.
        /// </summary>
        internal double NearestParam(Point3d point)
        {
            double a = StartParam, b = EndParam;
            int n = 200;
            double best = a, bestD = double.MaxValue;
            for (int i = 0; i <= n; i++)
            {
                double t = a + (b - a) * i / n, d = GetPointAtParameter(t).DistanceTo(point);
                if (d < bestD) { bestD = d; best = t; }
            }
            double step = (b - a) / n;
            for (int k = 0; k < 60; k++)
            {
                double t1 = Math.Max(a, best - step), t2 = Math.Min(b, best + step);
                double d1 = GetPointAtParameter(t1).DistanceTo(point), d2 = GetPointAtParameter(t2).DistanceTo(point);
                if (d1 < bestD) { bestD = d1; best = t1; } else if (d2 < bestD) { bestD = d2; best = t2; } else step /= 2;
            }
            return best;
        }

        /// <summary>
        /// The extend flag is ignored here except by Line. AutoCAD extends the curve when the flag
        /// is true.
        /// </summary>
        public virtual Point3d GetClosestPointTo(Point3d point, bool extend) => GetPointAtParameter(NearestParam(point));
        /// <summary>
        /// The direction is ignored in this stub. AutoCAD projects the curve along that direction
        /// before finding the closest point.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d point, Vector3d direction, bool extend) => GetClosestPointTo(point, extend);

        /// <summary>
        /// Curves that don't override this get their length from 400 chords. AutoCAD computes the
        /// exact length.
        /// </summary>
        public virtual double GetDistanceAtParameter(double param)
        {
            int n = 400; double len = 0;
            var prev = GetPointAtParameter(StartParam);
            for (int i = 1; i <= n; i++)
            {
                var p = GetPointAtParameter(StartParam + (param - StartParam) * i / n);
                len += prev.DistanceTo(p); prev = p;
            }
            return len;
        }
        public double GetDistAtPoint(Point3d point) => GetDistanceAtParameter(GetParameterAtPoint(point));
        public virtual double GetParameterAtDistance(double dist)
        {
            double a = StartParam, b = EndParam;
            for (int i = 0; i < 60; i++) { double m = (a + b) / 2; if (GetDistanceAtParameter(m) < dist) a = m; else b = m; }
            return (a + b) / 2;
        }
        public Point3d GetPointAtDist(double dist) => GetPointAtParameter(GetParameterAtDistance(dist));
        public double Length => GetDistanceAtParameter(EndParam);

        /// <summary>
        /// Line, Circle and Arc don't override this here, so splitting them throws. AutoCAD splits
        /// them at the given points.
        /// </summary>
        public virtual DBObjectCollection GetSplitCurves(Point3dCollection points) => throw new Runtime.Exception(ErrorStatus.NotApplicable);
        /// <summary>
        /// Only Line overrides this here. AutoCAD also offsets arcs and circles.
        /// </summary>
        public virtual DBObjectCollection GetOffsetCurves(double offsetDist) => throw new Runtime.Exception(ErrorStatus.NotApplicable);
        public virtual void ReverseCurve() => throw new Runtime.Exception(ErrorStatus.NotApplicable);

        /// <summary>
        /// Bounds come from 65 sampled points, so an arc's or circle's extreme can be slightly
        /// missed. AutoCAD computes exact extents.
        /// </summary>
        internal override IEnumerable<Point3d> ExtentPoints()
        {
            int n = 64;
            for (int i = 0; i <= n; i++) yield return GetPointAtParameter(StartParam + (EndParam - StartParam) * i / n);
        }
    }

    public partial class Line : Curve
    {
        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { _start = pointer1; _end = pointer2; }
        Point3d _start, _end;
        public override Point3d StartPoint { get => _start; set { Changing(); _start = value; } }
        public override Point3d EndPoint { get => _end; set { Changing(); _end = value; } }
        public Vector3d Delta => _start.GetVectorTo(_end);
        public new double Length => Delta.Length;
        public double Angle => new Vector2d(Delta.X, Delta.Y).Angle;
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double Thickness { get; set; }
        public override bool Closed => false;
        public override double EndParam => Delta.Length;
        public override Point3d GetPointAtParameter(double param) => Delta.Length == 0 ? _start : _start + Delta.GetNormal() * param;
        public override Vector3d GetFirstDerivative(double param) => Delta.Length == 0 ? Delta : Delta.GetNormal();
        public override double GetParameterAtPoint(Point3d point) => Delta.Length == 0 ? 0 : _start.GetVectorTo(point).DotProduct(Delta.GetNormal());
        public override double GetDistanceAtParameter(double param) => param;
        public override double GetParameterAtDistance(double dist) => dist;
        public override Point3d GetClosestPointTo(Point3d point, bool extend)
        {
            double t = GetParameterAtPoint(point);
            if (!extend) t = Math.Max(0, Math.Min(Delta.Length, t));
            return GetPointAtParameter(t);
        }
        public override void ReverseCurve() { var s = _start; _start = _end; _end = s; }
        internal override IEnumerable<Point3d> ExtentPoints() { yield return _start; yield return _end; }
        internal override void Transform(Matrix3d m) { _start = _start.TransformBy(m); _end = _end.TransformBy(m); }
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var n = Delta.GetNormal().CrossProduct(Normal).GetNormal() * offsetDist;
            var c = new DBObjectCollection();
            c.Add(new Line(_start + n, _end + n));
            return c;
        }
    }

    public partial class Circle : Curve
    {
        public Circle() { }
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Normal = normal.GetNormal(); Radius = radius; }
        public Point3d Center { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double Radius { get; set; }
        public double Diameter { get => Radius * 2; set => Radius = value / 2; }
        public double Circumference => 2 * Math.PI * Radius;
        public double Thickness { get; set; }
        public override double Area => Math.PI * Radius * Radius;
        public override bool Closed => true;
        public override Point3d StartPoint { get => GetPointAtParameter(0); set { } }
        public override Point3d EndPoint { get => GetPointAtParameter(0); set { } }
        public override double EndParam => 2 * Math.PI;
        public override Point3d GetPointAtParameter(double param) => PointAt(Center, Normal, Radius, param);

        /// <summary>Point at an angle on a circle, measured from the x axis of the circle's plane (arbitrary axis algorithm).</summary>
        internal static Point3d PointAt(Point3d center, Vector3d normal, double radius, double angle)
        {
            var m = Matrix3d.PlaneToWorld(normal);
            var x = Vector3d.XAxis.TransformBy(m); var y = Vector3d.YAxis.TransformBy(m);
            return center + x * (radius * Math.Cos(angle)) + y * (radius * Math.Sin(angle));
        }
        /// <summary>Tangent at an angle: the derivative of the point on the circle by its angle.</summary>
        internal static Vector3d TangentAt(Vector3d normal, double radius, double angle)
            => PointAt(Point3d.Origin, normal, radius, angle + Math.PI / 2).GetAsVector();
        public override Vector3d GetFirstDerivative(double param) => TangentAt(Normal, Radius, param);
        public override double GetDistanceAtParameter(double param) => Radius * (param - StartParam);
        public override double GetParameterAtDistance(double dist) => StartParam + dist / Radius;
        internal override void Transform(Matrix3d m)
        {
            var p = GetPointAtParameter(0).TransformBy(m);
            Center = Center.TransformBy(m);
            Normal = Normal.TransformBy(m).GetNormal();
            Radius = Center.DistanceTo(p);
        }
    }

    public partial class Arc : Curve
    {
        public Arc() { }
        public Arc(Point3d center, double radius, double startAngle, double endAngle) { Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle; }
        public Arc(Point3d center, Vector3d normal, double radius, double startAngle, double endAngle) : this(center, radius, startAngle, endAngle) { Normal = normal; }
        public Point3d Center { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double Radius { get; set; }
        double _startAngle, _endAngle;
        public double StartAngle { get => _startAngle; set => _startAngle = Norm(value); }
        public double EndAngle { get => _endAngle; set => _endAngle = Norm(value); }
        static double Norm(double a) { a %= 2 * Math.PI; return a < 0 ? a + 2 * Math.PI : a; }
        public double TotalAngle => _endAngle > _startAngle ? _endAngle - _startAngle : _endAngle - _startAngle + 2 * Math.PI;
        public double Thickness { get; set; }
        public override double StartParam => _startAngle;
        public override double EndParam => _startAngle + TotalAngle;
        public override bool Closed => false;
        public override Point3d StartPoint { get => GetPointAtParameter(StartParam); set { } }
        public override Point3d EndPoint { get => GetPointAtParameter(EndParam); set { } }
        public override Point3d GetPointAtParameter(double param) => Circle.PointAt(Center, Normal, Radius, param);
        public override Vector3d GetFirstDerivative(double param) => Circle.TangentAt(Normal, Radius, param);
        public override double GetDistanceAtParameter(double param) => Radius * (param - StartParam);
        public override double GetParameterAtDistance(double dist) => StartParam + dist / Radius;
        internal override void Transform(Matrix3d m)
        {
            var s = StartPoint.TransformBy(m); var e = EndPoint.TransformBy(m);
            Center = Center.TransformBy(m);
            var n = Normal.TransformBy(m);
            bool mirrored = GeomUtil.Det(m) < 0;
            Normal = (mirrored ? -n : n).GetNormal();
            Radius = Center.DistanceTo(s);
            StartAngle = AngleIn(s); EndAngle = AngleIn(e);
            if (mirrored) { var t = _startAngle; _startAngle = _endAngle; _endAngle = t; }
        }
        double AngleIn(Point3d p)
        {
            var v = Center.GetVectorTo(p).TransformBy(Matrix3d.WorldToPlane(Normal));
            return Math.Atan2(v.Y, v.X);
        }
    }
}
