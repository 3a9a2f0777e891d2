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
        public double GetStartWidthAt(int index) => ConstantWidth;
        public double GetEndWidthAt(int index) => ConstantWidth;
        public void SetStartWidthAt(int index, double w) { }
        public void SetEndWidthAt(int index, double w) { }
        public SegmentType GetSegmentType(int index) => index >= Segments ? SegmentType.Empty : _bulges[index] == 0 ? SegmentType.Line : SegmentType.Arc;

        int Segments => _pts.Count < 2 ? 0 : _closed ? _pts.Count : _pts.Count - 1;

        public override bool IsPeriodic => false;
        public override double StartParam => 0;
        public override double EndParam => Segments;
        public override Point3d StartPoint { get => GetPoint3dAt(0); set { } }
        public override Point3d EndPoint { get => _closed ? GetPoint3dAt(0) : GetPoint3dAt(_pts.Count - 1); set { } }

        public override Point3d GetPointAtParameter(double param)
        {
            int i = Math.Min((int)Math.Floor(param), Segments - 1);
            if (i < 0) i = 0;
            double t = param - i;
            var a = _pts[i]; var b = _pts[(i + 1) % _pts.Count];
            double bulge = _bulges[i];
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
            return new Point3d(p.X, p.Y, Elevation).TransformBy(Matrix3d.PlaneToWorld(Normal));
        }

        public override double Area
        {
            get
            {
                double a = 0;
                for (int i = 0; i < _pts.Count; i++) { var p = _pts[i]; var q = _pts[(i + 1) % _pts.Count]; a += p.X * q.Y - q.X * p.Y; }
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
            var pts = Enumerable.Range(0, _pts.Count).Select(i => GetPoint3dAt(i).TransformBy(m)).ToList();
            bool mirrored = GeomUtil.Det(m) < 0;
            Normal = Normal.TransformBy(m).GetNormal();
            if (mirrored) Normal = -Normal;
            var toPlane = Matrix3d.WorldToPlane(Normal);
            for (int i = 0; i < pts.Count; i++)
            {
                var q = pts[i].TransformBy(toPlane);
                _pts[i] = new Point2d(q.X, q.Y);
                Elevation = q.Z;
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
        public void SaveAs(string fileName, DwgVersion version) => DwgFile.Save(this, fileName);
        public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, SecurityParameters security) => DwgFile.Save(this, fileName);
        public void ReadDwgFile(string fileName, System.IO.FileShare mode, bool allowCPConversion, string password) => DwgFile.Read(this, fileName);
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password) => DwgFile.Read(this, fileName);
    }

    public enum FileOpenMode { OpenForReadAndReadShare = 1, OpenForReadAndWriteNoShare = 2, OpenForReadAndAllShare = 3, OpenTryForReadShare = 4 }
    public partial class SecurityParameters { }
}
