// Stand-in for AutoCAD's lightweight polyline and multiple insert (not Autodesk's code).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Polyline : Curve
    {
        internal List<Point2d> _pts = new List<Point2d>();
        internal List<double> _bulges = new List<double>();
        bool _closed;

        public int NumberOfVertices => _pts.Count;
        public double Elevation { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double ConstantWidth { get; set; }
        public double Thickness { get; set; }
        public new bool Closed { get => _closed; set => _closed = value; }
        public bool HasBulges => _bulges.Any(b => b != 0);
        public bool IsOnlyLines => !HasBulges;

        /// <summary>
        /// The start and end widths are ignored in this stub; AutoCAD stores them as the widths of
        /// the new vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            _pts.Insert(index, pt); _bulges.Insert(index, bulge);
        }
        public void RemoveVertexAt(int index) { _pts.RemoveAt(index); _bulges.RemoveAt(index); }
        public Point2d GetPoint2dAt(int index) => _pts[index];
        public Point3d GetPoint3dAt(int index) => new Point3d(_pts[index].X, _pts[index].Y, Elevation).TransformBy(Matrix3d.PlaneToWorld(Normal));
        public void SetPointAt(int index, Point2d pt) => _pts[index] = pt;
        public double GetBulgeAt(int index) => _bulges[index];
        public void SetBulgeAt(int index, double bulge) => _bulges[index] = bulge;
        /// <summary>
        /// Every vertex reports ConstantWidth in this stub, while AutoCAD returns each vertex's own
        /// start or end width.
        /// </summary>
        public double GetStartWidthAt(int index) => ConstantWidth;
        public double GetEndWidthAt(int index) => ConstantWidth;
        /// <summary>
        /// These setters have empty bodies in this stub, unlike AutoCAD, which stores the width at
        /// that vertex.
        /// </summary>
        public void SetStartWidthAt(int index, double w) { }
        public void SetEndWidthAt(int index, double w) { }
        /// <summary>
        /// This stub tells apart only lines, arcs and segments past the end, while AutoCAD also
        /// reports Coincident for a zero-length segment and Point for a single vertex.
        /// </summary>
        public SegmentType GetSegmentType(int index) => index >= Segments ? SegmentType.Empty : _bulges[index] == 0 ? SegmentType.Line : SegmentType.Arc;

        int Segments => _pts.Count < 2 ? 0 : _closed ? _pts.Count : _pts.Count - 1;

        public override bool IsPeriodic => false;
        public override double StartParam => 0;
        public override double EndParam => Segments;
        public override Point3d StartPoint { get => GetPoint3dAt(0); set { } }
        public override Point3d EndPoint { get => _closed ? GetPoint3dAt(0) : GetPoint3dAt(_pts.Count - 1); set { } }

        public override Point3d GetPointAtParameter(double param) => Poly2d.PointAt(_pts, _bulges, Segments, Elevation, Normal, param);

        public override double Area
        {
            get
            {
                double a = 0;
                for (int i = 0; i < _pts.Count; i++) { var p = _pts[i]; var q = _pts[(i + 1) % _pts.Count]; a += p.X * q.Y - q.X * p.Y; }
                // each arc segment adds (or takes) its circular segment: r^2/2 (t - sin t), t = 4 atan(bulge)
                for (int i = 0; i < Segments; i++)
                {
                    double t = 4 * Math.Atan(_bulges[i]), c = _pts[i].GetDistanceTo(_pts[(i + 1) % _pts.Count]);
                    if (t != 0) a += c * c / (4 * Math.Pow(Math.Sin(t / 2), 2)) * (t - Math.Sin(t));
                }
                return Math.Abs(a) / 2;
            }
        }

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            for (int i = 0; i < Segments; i++)
            {
                int n = _bulges[i] == 0 ? 1 : 32;
                for (int k = 0; k <= n; k++) yield return GetPointAtParameter(i + (double)k / n);
            }
            if (Segments == 0 && _pts.Count > 0) yield return GetPoint3dAt(0);
        }

        internal override void Transform(Matrix3d m)
        {
            var n = Normal; var el = Elevation;
            Poly2d.Transform(_pts, ref n, ref el, m);
            Normal = n; Elevation = el;
        }
    }

    public enum Poly2dType { SimplePoly = 0, FitCurvePoly = 1, QuadSplinePoly = 2, CubicSplinePoly = 3 }

    /// <summary>The old-style 2D polyline: vertices in the plane of its normal at an elevation, with bulges.</summary>
    public partial class Polyline2d : Curve
    {
        internal List<Point2d> _pts = new List<Point2d>();
        internal List<double> _bulges = new List<double>();
        bool _closed;

        public Polyline2d() { }
        /// <summary>
        /// The widths are ignored in this stub, while AutoCAD gives each new vertex those widths.
        /// </summary>
        public Polyline2d(Poly2dType type, Point3dCollection vertices, double elevation, bool closed, double startWidth, double endWidth, DoubleCollection bulges)
        {
            PolyType = type; Elevation = elevation; _closed = closed;
            for (int i = 0; i < vertices.Count; i++) { _pts.Add(new Point2d(vertices[i].X, vertices[i].Y)); _bulges.Add(bulges != null && i < bulges.Count ? bulges[i] : 0); }
        }

        public Poly2dType PolyType { get; set; }
        public double Elevation { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public new bool Closed { get => _closed; set { Changing(); _closed = value; } }
        int Segments => _pts.Count < 2 ? 0 : _closed ? _pts.Count : _pts.Count - 1;
        public override double EndParam => Segments;
        public override Point3d StartPoint { get => Vertex(0); set { } }
        public override Point3d EndPoint { get => _closed ? Vertex(0) : Vertex(_pts.Count - 1); set { } }
        Point3d Vertex(int i) => new Point3d(_pts[i].X, _pts[i].Y, Elevation).TransformBy(Matrix3d.PlaneToWorld(Normal));
        public override Point3d GetPointAtParameter(double param) => Poly2d.PointAt(_pts, _bulges, Segments, Elevation, Normal, param);

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            for (int i = 0; i < Segments; i++)
                for (int k = 0, n = _bulges[i] == 0 ? 1 : 32; k <= n; k++) yield return GetPointAtParameter(i + (double)k / n);
            if (Segments == 0 && _pts.Count > 0) yield return Vertex(0);
        }

        internal override void Transform(Matrix3d m)
        {
            var n = Normal; var el = Elevation;
            Poly2d.Transform(_pts, ref n, ref el, m);
            Normal = n; Elevation = el;
        }

        /// <summary>Adds a line, arc or 2D polyline that touches one of this open polyline's ends; anything else fails.</summary>
        public override void JoinEntity(Entity secondaryEntity)
        {
            var pts = new List<Point3d>(); var bulges = new List<double>();
            switch (secondaryEntity)
            {
                case Line l: pts.Add(l.StartPoint); pts.Add(l.EndPoint); bulges.Add(0); break;
                case Arc a when a.Normal.IsCodirectionalTo(Normal): pts.Add(a.StartPoint); pts.Add(a.EndPoint); bulges.Add(Math.Tan(a.TotalAngle / 4)); break;
                case Polyline2d p when !p._closed && p.Normal.IsCodirectionalTo(Normal):
                    for (int i = 0; i < p._pts.Count; i++) { pts.Add(p.Vertex(i)); if (i < p._pts.Count - 1) bulges.Add(p._bulges[i]); }
                    break;
                default: throw new Runtime.Exception(ErrorStatus.NotApplicable);
            }
            if (_closed || _pts.Count == 0) throw new Runtime.Exception(ErrorStatus.NotApplicable);
            var tol = new Tolerance(1e-10, 1e-6);
            bool atEnd = EndPoint.IsEqualTo(pts[0], tol) || EndPoint.IsEqualTo(pts[pts.Count - 1], tol);
            bool reverse = atEnd ? !EndPoint.IsEqualTo(pts[0], tol) : !StartPoint.IsEqualTo(pts[pts.Count - 1], tol);
            if (!atEnd && !StartPoint.IsEqualTo(pts[0], tol) && !StartPoint.IsEqualTo(pts[pts.Count - 1], tol)) throw new Runtime.Exception(ErrorStatus.NotApplicable);
            if (reverse) { pts.Reverse(); bulges.Reverse(); bulges = bulges.Select(b => -b).ToList(); }
            Changing();
            var toPlane = Matrix3d.WorldToPlane(Normal);
            var p2 = pts.Select(p => { var q = p.TransformBy(toPlane); return new Point2d(q.X, q.Y); }).ToList();
            if (atEnd) { _bulges[_bulges.Count - 1] = bulges[0]; _pts.AddRange(p2.Skip(1)); _bulges.AddRange(bulges.Skip(1)); _bulges.Add(0); }
            else { p2.RemoveAt(p2.Count - 1); _pts.InsertRange(0, p2); _bulges.InsertRange(0, bulges); }
        }

        internal override string DumpGeometry()
            => (_closed ? "closed " : "") + string.Join(" ", Enumerable.Range(0, _pts.Count).Select(i => Host.Dump.P(Vertex(i)) + (_bulges[i] == 0 ? "" : " b=" + Host.Dump.N(_bulges[i]))));
    }

    /// <summary>Math shared by the 2D polylines: vertices in the plane of a normal at an elevation, bulges per segment.</summary>
    internal static class Poly2d
    {
        internal static Point3d PointAt(List<Point2d> pts, List<double> bulges, int segments, double elevation, Vector3d normal, double param)
        {
            int i = Math.Min((int)Math.Floor(param), segments - 1);
            if (i < 0) i = 0;
            double t = param - i;
            var a = pts[i]; var b = pts[(i + 1) % pts.Count];
            double bulge = bulges[i];
            Point2d p;
            if (bulge == 0) p = a + (b - a) * t;
            else
            {
                double theta = 4 * Math.Atan(bulge);
                var chord = b - a;
                double c = chord.Length, r = c / (2 * Math.Sin(theta / 2));
                var mid = a + chord * 0.5;
                var perp = new Vector2d(-chord.Y, chord.X).GetNormal();
                double h = r * Math.Cos(theta / 2);
                var center = mid + perp * h;
                double start = (a - center).Angle;
                double ang = start + theta * t;
                p = center + new Vector2d(Math.Cos(ang), Math.Sin(ang)) * Math.Abs(r);
            }
            return new Point3d(p.X, p.Y, elevation).TransformBy(Matrix3d.PlaneToWorld(normal));
        }

        internal static void Transform(List<Point2d> pts2, ref Vector3d normal, ref double elevation, Matrix3d m)
        {
            var toWorld = Matrix3d.PlaneToWorld(normal);
            double el = elevation;
            var pts = pts2.Select(p => new Point3d(p.X, p.Y, el).TransformBy(toWorld).TransformBy(m)).ToList();
            bool mirrored = GeomUtil.Det(m) < 0;
            normal = normal.TransformBy(m).GetNormal();
            if (mirrored) normal = -normal;
            var toPlane = Matrix3d.WorldToPlane(normal);
            for (int i = 0; i < pts.Count; i++)
            {
                var q = pts[i].TransformBy(toPlane);
                pts2[i] = new Point2d(q.X, q.Y);
                elevation = q.Z;
            }
        }
    }

    public enum SegmentType { Line = 0, Arc = 1, Coincident = 2, Point = 3, Empty = 4 }

    public partial class MInsertBlock : BlockReference
    {
        public MInsertBlock(Point3d position, ObjectId blockTableRecord, int columns, int rows, double colSpacing, double rowSpacing)
            : base(position, blockTableRecord) { Columns = columns; Rows = rows; ColumnSpacing = colSpacing; RowSpacing = rowSpacing; }
        public int Columns { get; set; }
        public int Rows { get; set; }
        public double ColumnSpacing { get; set; }
        public double RowSpacing { get; set; }
    }

    public partial class Database
    {
        /// <summary>
        /// The DWG version, backup and security arguments are ignored in this stub, while AutoCAD
        /// writes the file in the given version and applies them.
        /// </summary>
        public void SaveAs(string fileName, DwgVersion version) => DwgFile.Save(this, fileName);
        public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, SecurityParameters security) => DwgFile.Save(this, fileName);
        /// <summary>
        /// The open mode, code-page conversion and password arguments are ignored in this stub,
        /// unlike AutoCAD, which uses them when opening the file.
        /// </summary>
        public void ReadDwgFile(string fileName, System.IO.FileShare mode, bool allowCPConversion, string password) => DwgFile.Read(this, fileName);
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password) => DwgFile.Read(this, fileName);
    }

    public enum FileOpenMode { OpenForReadAndReadShare = 1, OpenForReadAndWriteNoShare = 2, OpenForReadAndAllShare = 3, OpenTryForReadShare = 4 }
    public partial class SecurityParameters { }
}
