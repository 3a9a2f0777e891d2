// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry (not Autodesk's code): plain real math for the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    internal static class GeMath
    {
        internal const double TwoPi = 2.0 * Math.PI;

        internal static double NormalizeAngle(double a)
        {
            a %= TwoPi;
            if (a < 0) a += TwoPi;
            return a >= TwoPi ? 0.0 : a;
        }

        // Arbitrary Axis Algorithm: the X axis of the coordinate system whose Z axis is the given normal.
        internal static Vector3d ArbitraryXAxis(Vector3d normal)
        {
            Vector3d n = normal.GetNormal();
            Vector3d ax = (Math.Abs(n.X) < 1.0 / 64.0 && Math.Abs(n.Y) < 1.0 / 64.0)
                ? Vector3d.YAxis.CrossProduct(n)
                : Vector3d.ZAxis.CrossProduct(n);
            return ax.GetNormal();
        }

        internal static int Hash(double d) => (d == 0.0 ? 0.0 : d).GetHashCode();

        internal static int Hash(params double[] values)
        {
            unchecked
            {
                int h = 17;
                foreach (double d in values) h = h * 31 + Hash(d);
                return h;
            }
        }

        internal static string Format(IFormatProvider provider, params double[] values)
        {
            IFormatProvider p = provider ?? CultureInfo.InvariantCulture;
            string[] parts = new string[values.Length];
            for (int i = 0; i < values.Length; i++) parts[i] = values[i].ToString(p);
            return "(" + string.Join(",", parts) + ")";
        }

        internal static double[] CheckArray(double[] values, int length)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            if (values.Length < length) throw new ArgumentException("Array needs " + length + " elements.", nameof(values));
            return values;
        }
    }

    public partial struct Tolerance
    {
        static Tolerance _global = new Tolerance(1e-12, 1e-10);

        public Tolerance(double equalVector, double equalPoint)
        {
            EqualVector = equalVector;
            EqualPoint = equalPoint;
        }

        public double EqualVector { get; }
        public double EqualPoint { get; }
        public static Tolerance Global => _global;

        public override string ToString() => GeMath.Format(null, EqualVector, EqualPoint);
    }

    public partial struct Point2d : IEquatable<Point2d>
    {
        readonly double _x, _y;

        public Point2d(double x, double y) { _x = x; _y = y; }
        public Point2d(double[] xy) { GeMath.CheckArray(xy, 2); _x = xy[0]; _y = xy[1]; }

        public double X => _x;
        public double Y => _y;
        public double this[int index] => index == 0 ? _x : index == 1 ? _y : throw new IndexOutOfRangeException();
        public static Point2d Origin => new Point2d(0, 0);

        public Vector2d GetVectorTo(Point2d point) => new Vector2d(point._x - _x, point._y - _y);
        public double GetDistanceTo(Point2d point) => GetVectorTo(point).Length;
        public Vector2d GetAsVector() => new Vector2d(_x, _y);
        public Point2d Add(Vector2d vector) => new Point2d(_x + vector.X, _y + vector.Y);
        public Point2d Subtract(Vector2d vector) => new Point2d(_x - vector.X, _y - vector.Y);
        public Point2d MultiplyBy(double value) => new Point2d(_x * value, _y * value);
        public Point2d DivideBy(double value) => new Point2d(_x / value, _y / value);
        public Point2d RotateBy(double angle, Point2d centerPoint) => centerPoint + centerPoint.GetVectorTo(this).RotateBy(angle);
        public Point2d ScaleBy(double scaleFactor, Point2d centerPoint) => centerPoint + centerPoint.GetVectorTo(this) * scaleFactor;
        public Point3d Convert3d(PlanarEntity planarEntity) => new Point3d(planarEntity, this);
        public bool IsEqualTo(Point2d point) => IsEqualTo(point, Tolerance.Global);
        public bool IsEqualTo(Point2d point, Tolerance tolerance) => GetDistanceTo(point) <= tolerance.EqualPoint;
        public double[] ToArray() => new[] { _x, _y };

        public static Point2d operator +(Point2d p, Vector2d v) => p.Add(v);
        public static Point2d operator -(Point2d p, Vector2d v) => p.Subtract(v);
        public static Vector2d operator -(Point2d a, Point2d b) => b.GetVectorTo(a);
        public static Point2d operator *(Point2d p, double s) => p.MultiplyBy(s);
        public static Point2d operator *(double s, Point2d p) => p.MultiplyBy(s);
        public static Point2d operator /(Point2d p, double s) => p.DivideBy(s);
        public static bool operator ==(Point2d a, Point2d b) => a.IsEqualTo(b);
        public static bool operator !=(Point2d a, Point2d b) => !a.IsEqualTo(b);

        public bool Equals(Point2d other) => _x.Equals(other._x) && _y.Equals(other._y);
        public override bool Equals(object obj) => obj is Point2d p && Equals(p);
        public override int GetHashCode() => GeMath.Hash(_x, _y);
        public override string ToString() => ToString(null);
        public string ToString(IFormatProvider provider) => GeMath.Format(provider, _x, _y);
    }

    public partial struct Vector2d : IEquatable<Vector2d>
    {
        readonly double _x, _y;

        public Vector2d(double x, double y) { _x = x; _y = y; }
        public Vector2d(double[] xy) { GeMath.CheckArray(xy, 2); _x = xy[0]; _y = xy[1]; }

        public double X => _x;
        public double Y => _y;
        public double this[int index] => index == 0 ? _x : index == 1 ? _y : throw new IndexOutOfRangeException();
        public static Vector2d XAxis => new Vector2d(1, 0);
        public static Vector2d YAxis => new Vector2d(0, 1);

        public double Length => Math.Sqrt(_x * _x + _y * _y);
        public double LengthSqrd => _x * _x + _y * _y;
        public double Angle => GeMath.NormalizeAngle(Math.Atan2(_y, _x));

        public Vector2d GetNormal() => GetNormal(Tolerance.Global);
        public Vector2d GetNormal(Tolerance tolerance)
        {
            double l = Length;
            return l <= tolerance.EqualVector ? this : new Vector2d(_x / l, _y / l);
        }
        public double DotProduct(Vector2d vector) => _x * vector._x + _y * vector._y;
        public double GetAngleTo(Vector2d vector) => Math.Abs(Math.Atan2(_x * vector._y - _y * vector._x, DotProduct(vector)));
        public Vector2d GetPerpendicularVector() => new Vector2d(-_y, _x);
        public Vector2d RotateBy(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Vector2d(_x * c - _y * s, _x * s + _y * c);
        }
        public Vector2d Negate() => new Vector2d(-_x, -_y);
        public Vector2d Add(Vector2d vector) => new Vector2d(_x + vector._x, _y + vector._y);
        public Vector2d Subtract(Vector2d vector) => new Vector2d(_x - vector._x, _y - vector._y);
        public Vector2d MultiplyBy(double value) => new Vector2d(_x * value, _y * value);
        public Vector2d DivideBy(double value) => new Vector2d(_x / value, _y / value);
        public Vector3d Convert3d(PlanarEntity planarEntity) => new Vector3d(planarEntity, this);
        public bool IsZeroLength() => IsZeroLength(Tolerance.Global);
        public bool IsZeroLength(Tolerance tolerance) => Length <= tolerance.EqualVector;
        public bool IsUnitLength() => IsUnitLength(Tolerance.Global);
        public bool IsUnitLength(Tolerance tolerance) => Math.Abs(Length - 1.0) <= tolerance.EqualVector;
        public bool IsParallelTo(Vector2d vector) => IsParallelTo(vector, Tolerance.Global);
        public bool IsParallelTo(Vector2d vector, Tolerance tolerance)
        {
            double la = Length, lb = vector.Length;
            if (la <= tolerance.EqualVector || lb <= tolerance.EqualVector) return false;
            return Math.Abs(_x * vector._y - _y * vector._x) / (la * lb) <= tolerance.EqualVector;
        }
        public bool IsPerpendicularTo(Vector2d vector) => IsPerpendicularTo(vector, Tolerance.Global);
        public bool IsPerpendicularTo(Vector2d vector, Tolerance tolerance)
        {
            double la = Length, lb = vector.Length;
            if (la <= tolerance.EqualVector || lb <= tolerance.EqualVector) return false;
            return Math.Abs(DotProduct(vector)) / (la * lb) <= tolerance.EqualVector;
        }
        public bool IsEqualTo(Vector2d vector) => IsEqualTo(vector, Tolerance.Global);
        public bool IsEqualTo(Vector2d vector, Tolerance tolerance) => Subtract(vector).Length <= tolerance.EqualVector;
        public double[] ToArray() => new[] { _x, _y };

        public static Vector2d operator +(Vector2d a, Vector2d b) => a.Add(b);
        public static Vector2d operator -(Vector2d a, Vector2d b) => a.Subtract(b);
        public static Vector2d operator -(Vector2d v) => v.Negate();
        public static Vector2d operator *(Vector2d v, double s) => v.MultiplyBy(s);
        public static Vector2d operator *(double s, Vector2d v) => v.MultiplyBy(s);
        public static Vector2d operator /(Vector2d v, double s) => v.DivideBy(s);
        public static bool operator ==(Vector2d a, Vector2d b) => a.IsEqualTo(b);
        public static bool operator !=(Vector2d a, Vector2d b) => !a.IsEqualTo(b);

        public bool Equals(Vector2d other) => _x.Equals(other._x) && _y.Equals(other._y);
        public override bool Equals(object obj) => obj is Vector2d v && Equals(v);
        public override int GetHashCode() => GeMath.Hash(_x, _y);
        public override string ToString() => ToString(null);
        public string ToString(IFormatProvider provider) => GeMath.Format(provider, _x, _y);
    }

    public partial struct Point3d : IEquatable<Point3d>
    {
        readonly double _x, _y, _z;

        public Point3d(double x, double y, double z) { _x = x; _y = y; _z = z; }
        public Point3d(double[] xyz) { GeMath.CheckArray(xyz, 3); _x = xyz[0]; _y = xyz[1]; _z = xyz[2]; }
        public Point3d(PlanarEntity planarEntity, Point2d point)
        {
            if (planarEntity == null) throw new ArgumentNullException(nameof(planarEntity));
            this = planarEntity.EvaluatePoint(point);
        }

        public double X => _x;
        public double Y => _y;
        public double Z => _z;
        public double this[int index] => index == 0 ? _x : index == 1 ? _y : index == 2 ? _z : throw new IndexOutOfRangeException();
        public static Point3d Origin => new Point3d(0, 0, 0);

        public Vector3d GetVectorTo(Point3d point) => new Vector3d(point._x - _x, point._y - _y, point._z - _z);
        public double DistanceTo(Point3d point) => GetVectorTo(point).Length;
        public Vector3d GetAsVector() => new Vector3d(_x, _y, _z);
        public Point3d Add(Vector3d vector) => new Point3d(_x + vector.X, _y + vector.Y, _z + vector.Z);
        public Point3d Subtract(Vector3d vector) => new Point3d(_x - vector.X, _y - vector.Y, _z - vector.Z);
        public Point3d MultiplyBy(double value) => new Point3d(_x * value, _y * value, _z * value);
        public Point3d DivideBy(double value) => new Point3d(_x / value, _y / value, _z / value);
        public Point3d TransformBy(Matrix3d leftSide) => leftSide.TransformPoint(this);
        public Point3d RotateBy(double angle, Vector3d vector, Point3d centerPoint) => centerPoint + centerPoint.GetVectorTo(this).RotateBy(angle, vector);
        public Point3d ScaleBy(double scaleFactor, Point3d centerPoint) => centerPoint + centerPoint.GetVectorTo(this) * scaleFactor;
        public Point3d OrthoProject(Plane plane)
        {
            Vector3d n = plane.Normal;
            return this - n * plane.PointOnPlane.GetVectorTo(this).DotProduct(n);
        }
        public Point2d Convert2d(PlanarEntity planarEntity)
        {
            CoordinateSystem3d cs = planarEntity.GetCoordinateSystem();
            Vector3d d = cs.Origin.GetVectorTo(this);
            return new Point2d(d.DotProduct(cs.Xaxis), d.DotProduct(cs.Yaxis));
        }
        public bool IsEqualTo(Point3d point) => IsEqualTo(point, Tolerance.Global);
        public bool IsEqualTo(Point3d point, Tolerance tolerance) => DistanceTo(point) <= tolerance.EqualPoint;
        public double[] ToArray() => new[] { _x, _y, _z };

        public static Point3d operator +(Point3d p, Vector3d v) => p.Add(v);
        public static Point3d operator -(Point3d p, Vector3d v) => p.Subtract(v);
        public static Vector3d operator -(Point3d a, Point3d b) => b.GetVectorTo(a);
        public static Point3d operator *(Point3d p, double s) => p.MultiplyBy(s);
        public static Point3d operator *(double s, Point3d p) => p.MultiplyBy(s);
        public static Point3d operator /(Point3d p, double s) => p.DivideBy(s);
        public static Point3d operator *(Matrix3d m, Point3d p) => m.TransformPoint(p);
        public static bool operator ==(Point3d a, Point3d b) => a.IsEqualTo(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.IsEqualTo(b);

        public bool Equals(Point3d other) => _x.Equals(other._x) && _y.Equals(other._y) && _z.Equals(other._z);
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => GeMath.Hash(_x, _y, _z);
        public override string ToString() => ToString(null);
        public string ToString(IFormatProvider provider) => GeMath.Format(provider, _x, _y, _z);
    }

    public partial struct Vector3d : IEquatable<Vector3d>
    {
        readonly double _x, _y, _z;

        public Vector3d(double x, double y, double z) { _x = x; _y = y; _z = z; }
        public Vector3d(double[] xyz) { GeMath.CheckArray(xyz, 3); _x = xyz[0]; _y = xyz[1]; _z = xyz[2]; }
        public Vector3d(PlanarEntity planarEntity, Vector2d vector)
        {
            if (planarEntity == null) throw new ArgumentNullException(nameof(planarEntity));
            CoordinateSystem3d cs = planarEntity.GetCoordinateSystem();
            this = cs.Xaxis * vector.X + cs.Yaxis * vector.Y;
        }

        public double X => _x;
        public double Y => _y;
        public double Z => _z;
        public double this[int index] => index == 0 ? _x : index == 1 ? _y : index == 2 ? _z : throw new IndexOutOfRangeException();
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(_x * _x + _y * _y + _z * _z);
        public double LengthSqrd => _x * _x + _y * _y + _z * _z;

        public Vector3d GetNormal() => GetNormal(Tolerance.Global);
        public Vector3d GetNormal(Tolerance tolerance)
        {
            double l = Length;
            return l <= tolerance.EqualVector ? this : new Vector3d(_x / l, _y / l, _z / l);
        }
        public double DotProduct(Vector3d vector) => _x * vector._x + _y * vector._y + _z * vector._z;
        public Vector3d CrossProduct(Vector3d vector) =>
            new Vector3d(_y * vector._z - _z * vector._y, _z * vector._x - _x * vector._z, _x * vector._y - _y * vector._x);
        public double GetAngleTo(Vector3d vector) => Math.Atan2(CrossProduct(vector).Length, DotProduct(vector));
        public double GetAngleTo(Vector3d vector, Vector3d referenceVector)
        {
            double a = GetAngleTo(vector);
            if (CrossProduct(vector).DotProduct(referenceVector) < 0) a = GeMath.TwoPi - a;
            return GeMath.NormalizeAngle(a);
        }
        public double AngleOnPlane(PlanarEntity planarEntity)
        {
            CoordinateSystem3d cs = planarEntity.GetCoordinateSystem();
            return GeMath.NormalizeAngle(Math.Atan2(DotProduct(cs.Yaxis), DotProduct(cs.Xaxis)));
        }
        public Vector2d Convert2d(PlanarEntity planarEntity)
        {
            CoordinateSystem3d cs = planarEntity.GetCoordinateSystem();
            return new Vector2d(DotProduct(cs.Xaxis), DotProduct(cs.Yaxis));
        }
        public Vector3d GetPerpendicularVector() => GeMath.ArbitraryXAxis(this);
        public Vector3d OrthoProject(Vector3d planeNormal)
        {
            Vector3d n = planeNormal.GetNormal();
            return this - n * DotProduct(n);
        }
        public Vector3d RotateBy(double angle, Vector3d axis)
        {
            Vector3d k = axis.GetNormal();
            if (k.IsZeroLength()) return this;
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return this * c + k.CrossProduct(this) * s + k * (k.DotProduct(this) * (1.0 - c));
        }
        public Vector3d TransformBy(Matrix3d leftSide) => leftSide.TransformVector(this);
        public Vector3d Negate() => new Vector3d(-_x, -_y, -_z);
        public Vector3d Add(Vector3d vector) => new Vector3d(_x + vector._x, _y + vector._y, _z + vector._z);
        public Vector3d Subtract(Vector3d vector) => new Vector3d(_x - vector._x, _y - vector._y, _z - vector._z);
        public Vector3d MultiplyBy(double value) => new Vector3d(_x * value, _y * value, _z * value);
        public Vector3d DivideBy(double value) => new Vector3d(_x / value, _y / value, _z / value);
        public bool IsZeroLength() => IsZeroLength(Tolerance.Global);
        public bool IsZeroLength(Tolerance tolerance) => Length <= tolerance.EqualVector;
        public bool IsUnitLength() => IsUnitLength(Tolerance.Global);
        public bool IsUnitLength(Tolerance tolerance) => Math.Abs(Length - 1.0) <= tolerance.EqualVector;
        public bool IsParallelTo(Vector3d vector) => IsParallelTo(vector, Tolerance.Global);
        public bool IsParallelTo(Vector3d vector, Tolerance tolerance)
        {
            double la = Length, lb = vector.Length;
            if (la <= tolerance.EqualVector || lb <= tolerance.EqualVector) return false;
            return CrossProduct(vector).Length / (la * lb) <= tolerance.EqualVector;
        }
        public bool IsCodirectionalTo(Vector3d vector) => IsCodirectionalTo(vector, Tolerance.Global);
        public bool IsCodirectionalTo(Vector3d vector, Tolerance tolerance) => IsParallelTo(vector, tolerance) && DotProduct(vector) > 0;
        public bool IsPerpendicularTo(Vector3d vector) => IsPerpendicularTo(vector, Tolerance.Global);
        public bool IsPerpendicularTo(Vector3d vector, Tolerance tolerance)
        {
            double la = Length, lb = vector.Length;
            if (la <= tolerance.EqualVector || lb <= tolerance.EqualVector) return false;
            return Math.Abs(DotProduct(vector)) / (la * lb) <= tolerance.EqualVector;
        }
        public bool IsEqualTo(Vector3d vector) => IsEqualTo(vector, Tolerance.Global);
        public bool IsEqualTo(Vector3d vector, Tolerance tolerance) => Subtract(vector).Length <= tolerance.EqualVector;
        public double[] ToArray() => new[] { _x, _y, _z };

        public static Vector3d operator +(Vector3d a, Vector3d b) => a.Add(b);
        public static Vector3d operator -(Vector3d a, Vector3d b) => a.Subtract(b);
        public static Vector3d operator -(Vector3d v) => v.Negate();
        public static Vector3d operator *(Vector3d v, double s) => v.MultiplyBy(s);
        public static Vector3d operator *(double s, Vector3d v) => v.MultiplyBy(s);
        public static Vector3d operator /(Vector3d v, double s) => v.DivideBy(s);
        public static Vector3d operator *(Matrix3d m, Vector3d v) => m.TransformVector(v);
        public static bool operator ==(Vector3d a, Vector3d b) => a.IsEqualTo(b);
        public static bool operator !=(Vector3d a, Vector3d b) => !a.IsEqualTo(b);

        public bool Equals(Vector3d other) => _x.Equals(other._x) && _y.Equals(other._y) && _z.Equals(other._z);
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
        public override int GetHashCode() => GeMath.Hash(_x, _y, _z);
        public override string ToString() => ToString(null);
        public string ToString(IFormatProvider provider) => GeMath.Format(provider, _x, _y, _z);
    }

    public partial struct Scale3d : IEquatable<Scale3d>
    {
        readonly double _x, _y, _z;

        public Scale3d(double factor) { _x = factor; _y = factor; _z = factor; }
        public Scale3d(double x, double y, double z) { _x = x; _y = y; _z = z; }
        public Scale3d(double[] xyz) { GeMath.CheckArray(xyz, 3); _x = xyz[0]; _y = xyz[1]; _z = xyz[2]; }

        public double X => _x;
        public double Y => _y;
        public double Z => _z;
        public double this[int index] => index == 0 ? _x : index == 1 ? _y : index == 2 ? _z : throw new IndexOutOfRangeException();

        public bool IsProportional() => IsProportional(Tolerance.Global);
        public bool IsProportional(Tolerance tolerance) =>
            Math.Abs(_x - _y) <= tolerance.EqualVector && Math.Abs(_x - _z) <= tolerance.EqualVector;
        public Scale3d MultiplyBy(double factor) => new Scale3d(_x * factor, _y * factor, _z * factor);
        public Scale3d Inverse() => new Scale3d(1.0 / _x, 1.0 / _y, 1.0 / _z);
        public bool IsEqualTo(Scale3d other) => IsEqualTo(other, Tolerance.Global);
        public bool IsEqualTo(Scale3d other, Tolerance tolerance) =>
            Math.Abs(_x - other._x) <= tolerance.EqualVector && Math.Abs(_y - other._y) <= tolerance.EqualVector && Math.Abs(_z - other._z) <= tolerance.EqualVector;
        public double[] ToArray() => new[] { _x, _y, _z };

        public static Scale3d operator *(Scale3d s, double f) => s.MultiplyBy(f);
        public static Scale3d operator *(double f, Scale3d s) => s.MultiplyBy(f);
        public static bool operator ==(Scale3d a, Scale3d b) => a.IsEqualTo(b);
        public static bool operator !=(Scale3d a, Scale3d b) => !a.IsEqualTo(b);

        public bool Equals(Scale3d other) => _x.Equals(other._x) && _y.Equals(other._y) && _z.Equals(other._z);
        public override bool Equals(object obj) => obj is Scale3d s && Equals(s);
        public override int GetHashCode() => GeMath.Hash(_x, _y, _z);
        public override string ToString() => ToString(null);
        public string ToString(IFormatProvider provider) => GeMath.Format(provider, _x, _y, _z);
    }

    public partial struct CoordinateSystem3d : IEquatable<CoordinateSystem3d>
    {
        readonly Point3d _origin;
        readonly Vector3d _x, _y, _z;

        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis)
            : this(origin, xAxis, yAxis, xAxis.CrossProduct(yAxis).GetNormal()) { }

        internal CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            _origin = origin; _x = xAxis; _y = yAxis; _z = zAxis;
        }

        public static CoordinateSystem3d Identity => new CoordinateSystem3d(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);
        public Point3d Origin => _origin;
        public Vector3d Xaxis => _x;
        public Vector3d Yaxis => _y;
        public Vector3d Zaxis => _z;

        public bool Equals(CoordinateSystem3d other) => _origin.Equals(other._origin) && _x.Equals(other._x) && _y.Equals(other._y) && _z.Equals(other._z);
        public override bool Equals(object obj) => obj is CoordinateSystem3d c && Equals(c);
        public override int GetHashCode() => GeMath.Hash(_origin.GetHashCode(), _x.GetHashCode(), _y.GetHashCode(), _z.GetHashCode());
        public override string ToString() => "(" + _origin + "," + _x + "," + _y + "," + _z + ")";
    }

    // 4x4, row-major, acting on column vectors (p' = M * p). default(Matrix3d) is the zero matrix.
    public partial struct Matrix3d : IEquatable<Matrix3d>
    {
        readonly double[] _m;

        public Matrix3d(double[] data)
        {
            GeMath.CheckArray(data, 16);
            _m = new double[16];
            Array.Copy(data, _m, 16);
        }

        Matrix3d(double[] owned, bool unused) { _m = owned; }

        public double this[int row, int column]
        {
            get
            {
                if (row < 0 || row > 3 || column < 0 || column > 3) throw new IndexOutOfRangeException();
                return _m == null ? 0.0 : _m[row * 4 + column];
            }
        }

        public double ElementAt(int row, int column) => this[row, column];
        public double[] ToArray() => _m == null ? new double[16] : (double[])_m.Clone();

        static Matrix3d FromColumns(Vector3d c0, Vector3d c1, Vector3d c2, Vector3d t) => new Matrix3d(new[]
        {
            c0.X, c1.X, c2.X, t.X,
            c0.Y, c1.Y, c2.Y, t.Y,
            c0.Z, c1.Z, c2.Z, t.Z,
            0.0, 0.0, 0.0, 1.0,
        }, true);

        public static Matrix3d Identity => FromColumns(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, new Vector3d());

        public static Matrix3d Displacement(Vector3d vector) => FromColumns(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, vector);

        public static Matrix3d Scaling(double scaleAll, Point3d center) =>
            FromColumns(Vector3d.XAxis * scaleAll, Vector3d.YAxis * scaleAll, Vector3d.ZAxis * scaleAll, center.GetAsVector() * (1.0 - scaleAll));

        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d k = axis.GetNormal();
            if (k.IsZeroLength()) throw new ArgumentException("Rotation axis has zero length.", nameof(axis));
            Vector3d c0 = Vector3d.XAxis.RotateBy(angle, k);
            Vector3d c1 = Vector3d.YAxis.RotateBy(angle, k);
            Vector3d c2 = Vector3d.ZAxis.RotateBy(angle, k);
            Vector3d c = center.GetAsVector();
            Vector3d rc = c0 * c.X + c1 * c.Y + c2 * c.Z;
            return FromColumns(c0, c1, c2, c - rc);
        }

        public static Matrix3d Mirroring(Point3d mirrorPoint) =>
            FromColumns(-Vector3d.XAxis, -Vector3d.YAxis, -Vector3d.ZAxis, mirrorPoint.GetAsVector() * 2.0);

        public static Matrix3d Mirroring(Plane mirrorPlane)
        {
            Vector3d n = mirrorPlane.Normal;
            Vector3d c0 = Vector3d.XAxis - n * (2.0 * n.X);
            Vector3d c1 = Vector3d.YAxis - n * (2.0 * n.Y);
            Vector3d c2 = Vector3d.ZAxis - n * (2.0 * n.Z);
            return FromColumns(c0, c1, c2, n * (2.0 * mirrorPlane.PointOnPlane.GetAsVector().DotProduct(n)));
        }

        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
                                                     Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            Matrix3d from = FromColumns(fromXAxis, fromYAxis, fromZAxis, fromOrigin.GetAsVector());
            Matrix3d to = FromColumns(toXAxis, toYAxis, toZAxis, toOrigin.GetAsVector());
            return to * from.Inverse();
        }

        public static Matrix3d PlaneToWorld(Vector3d normal)
        {
            Vector3d n = normal.GetNormal();
            if (n.IsZeroLength()) throw new ArgumentException("Normal has zero length.", nameof(normal));
            Vector3d ax = GeMath.ArbitraryXAxis(n);
            return FromColumns(ax, n.CrossProduct(ax), n, new Vector3d());
        }

        public static Matrix3d PlaneToWorld(Plane plane)
        {
            CoordinateSystem3d cs = plane.GetCoordinateSystem();
            return FromColumns(cs.Xaxis, cs.Yaxis, cs.Zaxis, cs.Origin.GetAsVector());
        }

        public static Matrix3d WorldToPlane(Vector3d normal) => PlaneToWorld(normal).Inverse();
        public static Matrix3d WorldToPlane(Plane plane) => PlaneToWorld(plane).Inverse();

        public Vector3d Translation => new Vector3d(this[0, 3], this[1, 3], this[2, 3]);

        public CoordinateSystem3d CoordinateSystem3d => new CoordinateSystem3d(
            new Point3d(this[0, 3], this[1, 3], this[2, 3]),
            new Vector3d(this[0, 0], this[1, 0], this[2, 0]),
            new Vector3d(this[0, 1], this[1, 1], this[2, 1]),
            new Vector3d(this[0, 2], this[1, 2], this[2, 2]));

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
                    r[i * 4 + j] = s;
                }
            return new Matrix3d(r, true);
        }

        public Matrix3d PreMultiplyBy(Matrix3d leftSide) => leftSide * this;
        public Matrix3d PostMultiplyBy(Matrix3d rightSide) => this * rightSide;

        public Matrix3d Transpose()
        {
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++) r[j * 4 + i] = this[i, j];
            return new Matrix3d(r, true);
        }

        public Matrix3d Inverse()
        {
            double[] a = ToArray();
            double[] inv = Identity.ToArray();
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                    if (Math.Abs(a[r * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = r;
                if (Math.Abs(a[pivot * 4 + col]) < 1e-300) throw new InvalidOperationException("Matrix is singular.");
                if (pivot != col)
                    for (int k = 0; k < 4; k++)
                    {
                        double t = a[col * 4 + k]; a[col * 4 + k] = a[pivot * 4 + k]; a[pivot * 4 + k] = t;
                        t = inv[col * 4 + k]; inv[col * 4 + k] = inv[pivot * 4 + k]; inv[pivot * 4 + k] = t;
                    }
                double d = a[col * 4 + col];
                for (int k = 0; k < 4; k++) { a[col * 4 + k] /= d; inv[col * 4 + k] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    double f = a[r * 4 + col];
                    if (f == 0.0) continue;
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[col * 4 + k]; inv[r * 4 + k] -= f * inv[col * 4 + k]; }
                }
            }
            return new Matrix3d(inv, true);
        }

        public double Determinant
        {
            get
            {
                double[] a = ToArray();
                double det = 1.0;
                for (int col = 0; col < 4; col++)
                {
                    int pivot = col;
                    for (int r = col + 1; r < 4; r++)
                        if (Math.Abs(a[r * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = r;
                    if (a[pivot * 4 + col] == 0.0) return 0.0;
                    if (pivot != col)
                    {
                        det = -det;
                        for (int k = 0; k < 4; k++) { double t = a[col * 4 + k]; a[col * 4 + k] = a[pivot * 4 + k]; a[pivot * 4 + k] = t; }
                    }
                    det *= a[col * 4 + col];
                    for (int r = col + 1; r < 4; r++)
                    {
                        double f = a[r * 4 + col] / a[col * 4 + col];
                        for (int k = col; k < 4; k++) a[r * 4 + k] -= f * a[col * 4 + k];
                    }
                }
                return det;
            }
        }

        internal Point3d TransformPoint(Point3d p)
        {
            double x = this[0, 0] * p.X + this[0, 1] * p.Y + this[0, 2] * p.Z + this[0, 3];
            double y = this[1, 0] * p.X + this[1, 1] * p.Y + this[1, 2] * p.Z + this[1, 3];
            double z = this[2, 0] * p.X + this[2, 1] * p.Y + this[2, 2] * p.Z + this[2, 3];
            double w = this[3, 0] * p.X + this[3, 1] * p.Y + this[3, 2] * p.Z + this[3, 3];
            return (w == 1.0 || w == 0.0) ? new Point3d(x, y, z) : new Point3d(x / w, y / w, z / w);
        }

        internal Vector3d TransformVector(Vector3d v) => new Vector3d(
            this[0, 0] * v.X + this[0, 1] * v.Y + this[0, 2] * v.Z,
            this[1, 0] * v.X + this[1, 1] * v.Y + this[1, 2] * v.Z,
            this[2, 0] * v.X + this[2, 1] * v.Y + this[2, 2] * v.Z);

        public bool IsEqualTo(Matrix3d matrix) => IsEqualTo(matrix, Tolerance.Global);
        public bool IsEqualTo(Matrix3d matrix, Tolerance tolerance)
        {
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    if (Math.Abs(this[i, j] - matrix[i, j]) > tolerance.EqualVector) return false;
            return true;
        }

        public static bool operator ==(Matrix3d a, Matrix3d b) => a.IsEqualTo(b);
        public static bool operator !=(Matrix3d a, Matrix3d b) => !a.IsEqualTo(b);

        public bool Equals(Matrix3d other)
        {
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    if (!this[i, j].Equals(other[i, j])) return false;
            return true;
        }
        public override bool Equals(object obj) => obj is Matrix3d m && Equals(m);
        public override int GetHashCode() => GeMath.Hash(ToArray());
        public override string ToString() => ToString(null);
        public string ToString(IFormatProvider provider)
        {
            string[] rows = new string[4];
            for (int i = 0; i < 4; i++) rows[i] = GeMath.Format(provider, this[i, 0], this[i, 1], this[i, 2], this[i, 3]);
            return "(" + string.Join(",", rows) + ")";
        }
    }

    public abstract partial class Entity3d : ICloneable
    {
        public abstract Entity3d TransformBy(Matrix3d transformationMatrix);
        public Entity3d TranslateBy(Vector3d translateVector) => TransformBy(Matrix3d.Displacement(translateVector));
        public bool IsOn(Point3d point) => IsOn(point, Tolerance.Global);
        public abstract bool IsOn(Point3d point, Tolerance tolerance);
        public virtual object Clone() => MemberwiseClone();
    }

    // Kept orthonormal: origin, unit U axis, unit V axis perpendicular to U, Normal = U x V.
    public abstract partial class PlanarEntity : Entity3d
    {
        Point3d _origin;
        Vector3d _u, _v, _n;

        protected void SetFrame(Point3d origin, Vector3d uAxis, Vector3d vAxis)
        {
            Vector3d n = uAxis.CrossProduct(vAxis);
            if (uAxis.IsZeroLength() || vAxis.IsZeroLength() || n.Length <= Tolerance.Global.EqualVector * uAxis.Length * vAxis.Length)
                throw new ArgumentException("Plane axes must be non-zero and not parallel.");
            _origin = origin;
            _n = n.GetNormal();
            _u = uAxis.GetNormal();
            _v = _n.CrossProduct(_u).GetNormal();
        }

        protected void SetFrame(Point3d origin, Vector3d normal)
        {
            if (normal.IsZeroLength()) throw new ArgumentException("Plane normal has zero length.", nameof(normal));
            _origin = origin;
            _n = normal.GetNormal();
            _u = GeMath.ArbitraryXAxis(_n);
            _v = _n.CrossProduct(_u).GetNormal();
        }

        public Vector3d Normal => _n;
        public Point3d PointOnPlane => _origin;
        public CoordinateSystem3d GetCoordinateSystem() => new CoordinateSystem3d(_origin, _u, _v, _n);
        public Point3d EvaluatePoint(Point2d parameter) => _origin + _u * parameter.X + _v * parameter.Y;
        public double SignedDistanceTo(Point3d point) => _origin.GetVectorTo(point).DotProduct(_n);
        public double DistanceTo(Point3d point) => Math.Abs(SignedDistanceTo(point));
        public override bool IsOn(Point3d point, Tolerance tolerance) => DistanceTo(point) <= tolerance.EqualPoint;
        public bool IsParallelTo(PlanarEntity otherPlanarEntity) => IsParallelTo(otherPlanarEntity, Tolerance.Global);
        public bool IsParallelTo(PlanarEntity otherPlanarEntity, Tolerance tolerance) => _n.IsParallelTo(otherPlanarEntity.Normal, tolerance);
        public bool IsPerpendicularTo(PlanarEntity otherPlanarEntity) => IsPerpendicularTo(otherPlanarEntity, Tolerance.Global);
        public bool IsPerpendicularTo(PlanarEntity otherPlanarEntity, Tolerance tolerance) => _n.IsPerpendicularTo(otherPlanarEntity.Normal, tolerance);
        public bool IsCoplanarTo(PlanarEntity otherPlanarEntity) => IsCoplanarTo(otherPlanarEntity, Tolerance.Global);
        public bool IsCoplanarTo(PlanarEntity otherPlanarEntity, Tolerance tolerance) =>
            IsParallelTo(otherPlanarEntity, tolerance) && otherPlanarEntity.IsOn(_origin, tolerance);

        public override Entity3d TransformBy(Matrix3d transformationMatrix)
        {
            SetFrame(_origin.TransformBy(transformationMatrix), _u.TransformBy(transformationMatrix), _v.TransformBy(transformationMatrix));
            return this;
        }
    }

    public partial class Plane : PlanarEntity
    {
        public Plane() { SetFrame(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis); }
        public Plane(Point3d origin, Vector3d normal) { SetFrame(origin, normal); }
        public Plane(Point3d origin, Vector3d uAxis, Vector3d vAxis) { SetFrame(origin, uAxis, vAxis); }
        public Plane(Point3d pointU, Point3d origin, Point3d pointV) { SetFrame(origin, origin.GetVectorTo(pointU), origin.GetVectorTo(pointV)); }
        public Plane(double a, double b, double c, double d)
        {
            Vector3d n = new Vector3d(a, b, c);
            if (n.IsZeroLength()) throw new ArgumentException("Plane coefficients a, b, c are all zero.");
            SetFrame(Point3d.Origin + n * (-d / n.LengthSqrd), n);
        }

        public Plane Set(Point3d origin, Vector3d normal) { SetFrame(origin, normal); return this; }
        public Plane Set(Point3d origin, Vector3d uAxis, Vector3d vAxis) { SetFrame(origin, uAxis, vAxis); return this; }
        public override string ToString() => "(" + PointOnPlane + "," + Normal + ")";
    }

    public abstract partial class Curve2d : ICloneable
    {
        public abstract Point2d StartPoint { get; }
        public abstract Point2d EndPoint { get; }
        public abstract Point2d EvaluatePoint(double parameter);
        public abstract double GetParameterOf(Point2d point);
        public virtual object Clone() => MemberwiseClone();

        /// <summary>Points at equal steps of the parameter from the curve's start to its end, both included.</summary>
        public Point2d[] GetSamplePoints(int numSample)
        {
            GetBounds(out double a, out double b);
            var pts = new Point2d[numSample];
            for (int k = 0; k < numSample; k++) pts[k] = EvaluatePoint(a + (b - a) * k / Math.Max(1, numSample - 1));
            return pts;
        }
        internal virtual void GetBounds(out double a, out double b) { a = GetParameterOf(StartPoint); b = GetParameterOf(EndPoint); }
    }

    public partial class LineSegment2d : Curve2d
    {
        Point2d _start, _end;

        public LineSegment2d() : this(Point2d.Origin, new Point2d(1, 0)) { }
        public LineSegment2d(Point2d point1, Point2d point2) { _start = point1; _end = point2; }

        public override Point2d StartPoint => _start;
        public override Point2d EndPoint => _end;
        public Point2d MidPoint => _start + (_end - _start) * 0.5;
        public Vector2d Direction => (_end - _start).GetNormal();
        public double Length => _start.GetDistanceTo(_end);
        public LineSegment2d Set(Point2d point1, Point2d point2) { _start = point1; _end = point2; return this; }

        // Parameter 0 at StartPoint, 1 at EndPoint.
        public override Point2d EvaluatePoint(double parameter) => _start + (_end - _start) * parameter;
        public override double GetParameterOf(Point2d point)
        {
            Vector2d d = _end - _start;
            double l2 = d.LengthSqrd;
            return l2 == 0.0 ? 0.0 : (point - _start).DotProduct(d) / l2;
        }
        public override string ToString() => "(" + _start + "," + _end + ")";
    }

    // Parameter = angle in radians from ReferenceVector, measured in the arc's direction (counter-clockwise unless IsClockWise).
    public partial class CircularArc2d : Curve2d
    {
        Point2d _center;
        double _radius, _start, _end;
        Vector2d _ref;
        bool _clockwise;

        public CircularArc2d() : this(Point2d.Origin, 1.0) { }
        public CircularArc2d(Point2d center, double radius) : this(center, radius, 0.0, GeMath.TwoPi, Vector2d.XAxis, false) { }

        public CircularArc2d(Point2d center, double radius, double startAngle, double endAngle, Vector2d referenceVector, bool isClockWise)
        {
            _center = center;
            _radius = radius;
            _ref = referenceVector.IsZeroLength() ? Vector2d.XAxis : referenceVector.GetNormal();
            _clockwise = isClockWise;
            _start = startAngle;
            _end = endAngle;
            while (_end < _start) _end += GeMath.TwoPi;
        }

        public CircularArc2d(Point2d startPoint, Point2d pointOnArc, Point2d endPoint)
        {
            Vector2d b = pointOnArc - startPoint, c = endPoint - startPoint;
            double d = 2.0 * (b.X * c.Y - b.Y * c.X);
            if (Math.Abs(d) <= Tolerance.Global.EqualPoint * Math.Max(1.0, b.LengthSqrd + c.LengthSqrd))
                throw new ArgumentException("The three points are collinear.");
            double ux = (c.Y * b.LengthSqrd - b.Y * c.LengthSqrd) / d;
            double uy = (b.X * c.LengthSqrd - c.X * b.LengthSqrd) / d;
            _center = startPoint + new Vector2d(ux, uy);
            _radius = Math.Sqrt(ux * ux + uy * uy);
            _ref = Vector2d.XAxis;
            _clockwise = d < 0;
            _start = RawParameter(startPoint);
            _end = RawParameter(endPoint);
            while (_end <= _start) _end += GeMath.TwoPi;
        }

        public Point2d Center => _center;
        public double Radius => _radius;
        public double StartAngle => _start;
        public double EndAngle => _end;
        public Vector2d ReferenceVector => _ref;
        public bool IsClockWise => _clockwise;
        public override Point2d StartPoint => EvaluatePoint(_start);
        public override Point2d EndPoint => EvaluatePoint(_end);

        public override Point2d EvaluatePoint(double parameter)
        {
            double a = _ref.Angle + (_clockwise ? -parameter : parameter);
            return new Point2d(_center.X + _radius * Math.Cos(a), _center.Y + _radius * Math.Sin(a));
        }

        double RawParameter(Point2d point)
        {
            double a = (point - _center).Angle - _ref.Angle;
            return GeMath.NormalizeAngle(_clockwise ? -a : a);
        }

        public override double GetParameterOf(Point2d point)
        {
            const double eps = 1e-9;
            double t = RawParameter(point);
            return t + GeMath.TwoPi * Math.Ceiling((_start - eps - t) / GeMath.TwoPi);
        }

        internal override void GetBounds(out double a, out double b) { a = _start; b = _end; }
        public override string ToString() => "(" + _center + "," + _radius.ToString(CultureInfo.InvariantCulture) + ")";
    }

    // Parameter t: the point Center + MajorAxis * MajorRadius * cos t + MinorAxis * MinorRadius * sin t.
    public partial class EllipticalArc2d : Curve2d
    {
        public EllipticalArc2d(Point2d center, Vector2d majorAxis, Vector2d minorAxis, double majorRadius, double minorRadius)
            : this(center, majorAxis, minorAxis, majorRadius, minorRadius, 0.0, GeMath.TwoPi) { }
        public EllipticalArc2d(Point2d center, Vector2d majorAxis, Vector2d minorAxis, double majorRadius, double minorRadius, double startAngle, double endAngle)
        {
            Center = center; MajorAxis = majorAxis.GetNormal(); MinorAxis = minorAxis.GetNormal();
            MajorRadius = majorRadius; MinorRadius = minorRadius; StartAngle = startAngle; EndAngle = endAngle;
        }

        public Point2d Center { get; }
        public Vector2d MajorAxis { get; }
        public Vector2d MinorAxis { get; }
        public double MajorRadius { get; }
        public double MinorRadius { get; }
        public double StartAngle { get; }
        public double EndAngle { get; }
        public override Point2d StartPoint => EvaluatePoint(StartAngle);
        public override Point2d EndPoint => EvaluatePoint(EndAngle);
        public override Point2d EvaluatePoint(double parameter)
            => Center + MajorAxis * (MajorRadius * Math.Cos(parameter)) + MinorAxis * (MinorRadius * Math.Sin(parameter));
        public override double GetParameterOf(Point2d point)
        {
            Vector2d v = point - Center;
            double t = Math.Atan2(v.DotProduct(MinorAxis) / MinorRadius, v.DotProduct(MajorAxis) / MajorRadius);
            return t + GeMath.TwoPi * Math.Ceiling((StartAngle - 1e-9 - t) / GeMath.TwoPi);
        }
        internal override void GetBounds(out double a, out double b) { a = StartAngle; b = EndAngle; }
    }

    /// <summary>Common shape of the geometry collections: a list whose Add gives the new index.</summary>
    public abstract partial class GeCollection<T> : Collection<T>, IDisposable
    {
        protected GeCollection() { }
        protected GeCollection(T[] values) : base(new List<T>(values)) { }
        public new int Add(T value) { base.Add(value); return Count - 1; }
        /// <summary>
        /// Dispose has an empty body in this stub and frees nothing, so the items stay readable
        /// afterwards. AutoCAD's geometry collections, such as Point3dCollection, wrap native
        /// memory that Dispose releases.
        /// </summary>
        public void Dispose() { }
    }

    public partial class Point3dCollection : GeCollection<Point3d>
    {
        public Point3dCollection() { }
        public Point3dCollection(Point3d[] values) : base(values) { }
    }

    public partial class Point2dCollection : GeCollection<Point2d>
    {
        public Point2dCollection() { }
        public Point2dCollection(Point2d[] values) : base(values) { }
    }

    public partial class Vector3dCollection : GeCollection<Vector3d>
    {
        public Vector3dCollection() { }
        public Vector3dCollection(Vector3d[] values) : base(values) { }
    }

    public partial class DoubleCollection : GeCollection<double>
    {
        public DoubleCollection() { }
        public DoubleCollection(double[] values) : base(values) { }
    }

    public partial class IntegerCollection : GeCollection<int>
    {
        public IntegerCollection() { }
        public IntegerCollection(int[] values) : base(values) { }
    }

    public partial class Curve2dCollection : GeCollection<Curve2d>
    {
        public Curve2dCollection() { }
        public Curve2dCollection(Curve2d[] values) : base(values) { }
    }
}
