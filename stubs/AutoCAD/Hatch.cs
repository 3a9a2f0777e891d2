// Stand-in for AutoCAD's hatch (not Autodesk's code, no pattern fill): its loops hold the boundary geometry given to them.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    [Flags]
    public enum HatchLoopTypes
    {
        Default = 0, External = 1, Polyline = 2, Derived = 4, Textbox = 8, Outermost = 16, NotClosed = 32,
        SelfIntersecting = 64, TextIsland = 128, Duplicate = 256
    }

    public partial struct BulgeVertex
    {
        public BulgeVertex(Point2d vertex, double bulge) { Vertex = vertex; Bulge = bulge; }
        public Point2d Vertex { get; set; }
        public double Bulge { get; set; }
    }

    public partial class BulgeVertexCollection : GeCollection<BulgeVertex>
    {
        public BulgeVertexCollection() { }
        public BulgeVertexCollection(BulgeVertex[] values) : base(values) { }
    }

    /// <summary>One boundary of a hatch, in the hatch's plane: either a polyline (vertices with bulges) or 2D curves.</summary>
    public partial class HatchLoop
    {
        public HatchLoop() { }
        public HatchLoop(HatchLoopTypes loopType) { LoopType = loopType; }
        public HatchLoopTypes LoopType { get; set; }
        public bool IsPolyline => (LoopType & HatchLoopTypes.Polyline) != 0;
        public BulgeVertexCollection Polyline { get; set; } = new BulgeVertexCollection();
        public Curve2dCollection Curves { get; set; } = new Curve2dCollection();

        internal HatchLoop Copy() => new HatchLoop(LoopType)
            { Polyline = new BulgeVertexCollection(Polyline.ToArray()), Curves = new Curve2dCollection(Curves.Select(c => (Curve2d)c.Clone()).ToArray()) };

        /// <summary>Points along the loop in the hatch's plane.</summary>
        internal IEnumerable<Point2d> Points()
        {
            if (IsPolyline)
            {
                var pl = new Polyline();
                for (int i = 0; i < Polyline.Count; i++) pl.AddVertexAt(i, Polyline[i].Vertex, Polyline[i].Bulge, 0, 0);
                pl.Closed = true;
                return pl.ExtentPoints().Select(p => new Point2d(p.X, p.Y));
            }
            return Curves.SelectMany(c =>
            {
                double a = c.GetParameterOf(c.StartPoint), b = c.GetParameterOf(c.EndPoint);
                if (c is CircularArc2d arc) { a = arc.StartAngle; b = arc.EndAngle; }
                return Enumerable.Range(0, 33).Select(k => c.EvaluatePoint(a + (b - a) * k / 32));
            });
        }
    }

    public partial class Hatch : Entity
    {
        internal List<HatchLoop> _loops = new List<HatchLoop>();

        public Hatch() { }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double Elevation { get; set; }
        public int NumberOfLoops => _loops.Count;
        public HatchLoop GetLoopAt(int loopIndex) => _loops[loopIndex].Copy();
        public void AppendLoop(HatchLoop loop) { Changing(); _loops.Add(loop.Copy()); }
        public void AppendLoop(HatchLoopTypes loopType, Curve2dCollection edgePtrs, IntegerCollection edgeTypes)
            => AppendLoop(new HatchLoop(loopType) { Curves = edgePtrs });
        public void RemoveLoopAt(int loopIndex) { Changing(); _loops.RemoveAt(loopIndex); }

        Point3d ToWorld(Point2d p) => new Point3d(p.X, p.Y, Elevation).TransformBy(Matrix3d.PlaneToWorld(Normal));
        internal override IEnumerable<Point3d> ExtentPoints() => _loops.SelectMany(l => l.Points()).Select(ToWorld);

        /// <summary>Moves every loop's points (lines and arcs of curve loops through their end and middle points).</summary>
        internal override void Transform(Matrix3d m)
        {
            var oldToWorld = Matrix3d.PlaneToWorld(Normal); double el = Elevation;
            Normal = (Normal.TransformBy(m) * (GeomUtil.Det(m) < 0 ? -1 : 1)).GetNormal();
            var toPlane = Matrix3d.WorldToPlane(Normal);
            Point2d Map(Point2d p)
            {
                var q = new Point3d(p.X, p.Y, el).TransformBy(oldToWorld).TransformBy(m).TransformBy(toPlane);
                Elevation = q.Z;
                return new Point2d(q.X, q.Y);
            }
            Curve2d MapCurve(Curve2d c)
            {
                if (!(c is CircularArc2d a)) return new LineSegment2d(Map(c.StartPoint), Map(c.EndPoint));
                if (a.EndAngle - a.StartAngle >= GeMath.TwoPi - 1e-9) return new CircularArc2d(Map(a.Center), Map(a.Center).GetDistanceTo(Map(a.StartPoint)));
                return new CircularArc2d(Map(a.StartPoint), Map(a.EvaluatePoint((a.StartAngle + a.EndAngle) / 2)), Map(a.EndPoint));
            }
            _loops = _loops.Select(l => new HatchLoop(l.LoopType)
            {
                Polyline = new BulgeVertexCollection(l.Polyline.Select(v => new BulgeVertex(Map(v.Vertex), GeomUtil.Det(m) < 0 ? -v.Bulge : v.Bulge)).ToArray()),
                Curves = new Curve2dCollection(l.Curves.Select(MapCurve).ToArray())
            }).ToList();
        }

        internal override string DumpGeometry()
            => "normal=" + Host.Dump.V(Normal) + " " + string.Join(" ", _loops.Select(l => "loop(" + l.LoopType + ": "
                + (l.IsPolyline ? string.Join(" ", l.Polyline.Select(v => Host.Dump.P(ToWorld(v.Vertex)) + (v.Bulge == 0 ? "" : " b=" + Host.Dump.N(v.Bulge))))
                               : string.Join(" ", l.Curves.Select(c => c.GetType().Name + " " + Host.Dump.P(ToWorld(c.StartPoint)) + "-" + Host.Dump.P(ToWorld(c.EndPoint))))) + ")"));
    }
}
