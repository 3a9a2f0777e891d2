// Stand-in for AutoCAD's solids, regions and surfaces (not Autodesk's code, no modeller): each keeps the operations applied
// to it and a box (8 corners, moved exactly by transforms); extents, IntersectWith and Slice work on that box.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using static Autodesk.AutoCAD.Host.Dump;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Solids and surfaces keep an eight-corner box and regions keep their boundary points and
    /// normal, each beside a text list of the operations applied. Creating a solid replaces both. A
    /// boolean folds the other body's list into this one and empties the other. Slice, transform
    /// and extents act on those points only, so none of AutoCAD's exact shape, volume or topology
    /// exists here.
    /// </summary>
    public enum BooleanOperationType { BoolUnite = 0, BoolIntersect = 1, BoolSubtract = 2 }

    public partial class SweepOptions : DisposableWrapper { }

    public partial class Solid3d : Entity
    {
        internal Point3d[] _box;
        internal List<string> _ops = new List<string>();

        public Solid3d() { }

        /// <summary>
        /// sweepOptions is ignored here and in CreateSweptSolid, unlike AutoCAD, which applies its
        /// draft, twist and scale settings.
        /// </summary>
        public void CreateExtrudedSolid(Entity profile, Vector3d direction, SweepOptions sweepOptions)
            => Create("extrude " + V(direction), Body.Extrude(profile, direction));
        public void CreateSweptSolid(Entity profile, Entity path, SweepOptions sweepOptions)
            => Create("sweep along " + Body.PathOf(path).GetType().Name, Body.Sweep(profile, Body.PathOf(path)));
        /// <summary>
        /// taperAngle is ignored here and in ExtrudeAlongPath, whereas AutoCAD tapers the extruded
        /// sides by that angle.
        /// </summary>
        public void Extrude(Region region, double height, double taperAngle)
            => Create("extrude " + V(region.Normal * height), Body.Extrude(region, region.Normal * height));
        public void ExtrudeAlongPath(Region region, Curve path, double taperAngle)
            => Create("sweep along " + path.GetType().Name, Body.Sweep(region, path));

        /// <summary>A solid made anew replaces what the solid held.</summary>
        void Create(string op, Point3d[] box)
        {
            Changing();
            _ops.Clear(); _ops.Add(op); _box = box;
        }

        /// <summary>Unite: box of both; subtract: the first box; intersect: the overlap. The other solid is used up, as in AutoCAD.</summary>
        public void BooleanOperation(BooleanOperationType operation, Solid3d solid)
        {
            Changing(); solid.Changing();
            // For subtract the box stays exactly as it was, whereas AutoCAD removes the other
            // solid's volume, so extents there can shrink.
            _box = Body.Boolean(operation, _box, solid._box);
            _ops.Add(Body.OpName(operation) + " [" + string.Join("; ", solid._ops) + "]");
            solid._box = null; solid._ops.Clear();
        }

        /// <summary>Keeps the part on the side the plane's normal points to.</summary>
        public void Slice(Plane plane)
        {
            Changing();
            _box = Body.Slice(_box, plane);
            _ops.Add("slice " + P(plane.PointOnPlane) + " normal " + V(plane.Normal));
        }

        internal override IEnumerable<Point3d> ExtentPoints() => _box ?? new Point3d[0];
        internal override void Transform(Matrix3d m) { Body.Transform(_box, m); _ops.Add("transform"); }
        internal override string DumpGeometry() => Body.Dump(_ops, _box);
    }

    public partial class Surface : Entity
    {
        internal Point3d[] _box;
        internal List<string> _ops = new List<string>();

        internal override IEnumerable<Point3d> ExtentPoints() => _box ?? new Point3d[0];
        internal override void Transform(Matrix3d m) { Body.Transform(_box, m); _ops.Add("transform"); }
        internal override string DumpGeometry() => Body.Dump(_ops, _box);
    }

    /// <summary>A planar area: the points of its boundary, its normal and the operations applied to it.</summary>
    public partial class Region : Entity
    {
        internal List<Point3d> _pts = new List<Point3d>();
        internal Vector3d _normal = Vector3d.ZAxis;
        internal List<string> _ops = new List<string>();

        public Region() { }
        public Vector3d Normal => _normal;

        /// <summary>One region for each closed curve and for each closed chain of open curves joined end to end.</summary>
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curveSegments)
        {
            var result = new DBObjectCollection();
            var open = new List<Curve>();
            foreach (DBObject o in curveSegments)
            {
                if (!(o is Curve c)) throw new Runtime.Exception(ErrorStatus.InvalidInput);
                if (c.Closed) result.Add(Of(c.ExtentPoints(), new[] { c.GetType().Name })); else open.Add(c);
            }
            while (open.Count > 0)
            {
                var chain = new List<IEnumerable<Point3d>> { open[0].ExtentPoints() };
                Point3d start = open[0].StartPoint, end = open[0].EndPoint;
                var names = new List<string> { open[0].GetType().Name };
                open.RemoveAt(0);
                for (bool found = true; found && !start.IsEqualTo(end, Tol(start));)
                {
                    var next = open.FirstOrDefault(c => c.StartPoint.IsEqualTo(end, Tol(end)) || c.EndPoint.IsEqualTo(end, Tol(end)));
                    if (found = next != null)
                    {
                        bool forward = next.StartPoint.IsEqualTo(end, Tol(end));
                        open.Remove(next); names.Add(next.GetType().Name);
                        chain.Add(forward ? next.ExtentPoints() : next.ExtentPoints().Reverse());
                        end = forward ? next.EndPoint : next.StartPoint;
                    }
                }
                if (start.IsEqualTo(end, Tol(start))) result.Add(Of(chain.SelectMany(x => x), names));
            }
            if (result.Count == 0) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            return result;
        }

        static Tolerance Tol(Point3d p) => new Tolerance(1e-10, 1e-8 * Math.Max(1, p.GetAsVector().Length));

        static Region Of(IEnumerable<Point3d> loop, IEnumerable<string> curves)
        {
            var r = new Region { _pts = loop.ToList() };
            r._normal = Body.NormalOf(r._pts);
            var x = Extents3d.Of(r._pts);
            if (r._pts.Any(p => Math.Abs(r._pts[0].GetVectorTo(p).DotProduct(r._normal)) > 1e-6 * Math.Max(1, x.MinPoint.DistanceTo(x.MaxPoint))))
                throw new Runtime.Exception(ErrorStatus.NotApplicable);
            r._ops.Add("from " + string.Join(",", curves));
            return r;
        }

        /// <summary>Unite: the points of both; subtract: the first; intersect: the corners of the overlap box. The other region is used up.</summary>
        public void BooleanOperation(BooleanOperationType operation, Region otherRegion)
        {
            Changing(); otherRegion.Changing();
            // Unite only appends the other region's points and subtract leaves the points
            // untouched, unlike AutoCAD, which computes a new boundary.
            if (operation == BooleanOperationType.BoolUnite) _pts.AddRange(otherRegion._pts);
            else if (operation == BooleanOperationType.BoolIntersect)
            {
                var box = Body.Boolean(operation, Body.BoxOf(_pts), Body.BoxOf(otherRegion._pts));
                _pts = box == null ? new List<Point3d>() : box.Distinct().ToList();
            }
            _ops.Add(Body.OpName(operation) + " [" + string.Join("; ", otherRegion._ops) + "]");
            otherRegion._pts.Clear(); otherRegion._ops.Clear();
        }

        internal override IEnumerable<Point3d> ExtentPoints() => _pts;
        internal override void Transform(Matrix3d m)
        {
            for (int i = 0; i < _pts.Count; i++) _pts[i] = _pts[i].TransformBy(m);
            _normal = _normal.TransformBy(m).GetNormal() * (GeomUtil.Det(m) < 0 ? -1 : 1);
            _ops.Add("transform");
        }
        internal override string DumpGeometry() => Body.Dump(_ops, Body.BoxOf(_pts));
    }

    /// <summary>The box geometry behind solids, regions and surfaces. A box is its 8 corners, index bits x=4, y=2, z=1.</summary>
    internal static class Body
    {
        internal static Point3d[] BoxOf(IEnumerable<Point3d> points)
            => points.Any() ? Extents3d.Of(points).Corners().ToArray() : null;

        static IEnumerable<Point3d> ProfilePoints(Entity profile)
            => profile is Region r ? r._pts : profile is Curve c ? c.ExtentPoints() : profile.GeometricExtents.Corners();

        internal static Curve PathOf(Entity path) => path as Curve ?? throw new Runtime.Exception(ErrorStatus.InvalidInput);

        internal static Point3d[] Extrude(Entity profile, Vector3d direction)
        {
            var pts = ProfilePoints(profile).ToList();
            return BoxOf(pts.Concat(pts.Select(p => p + direction)));
        }

        /// <summary>The profile carried along the path: at each point of the path moved there and turned as the path's tangent turns.</summary>
        internal static Point3d[] Sweep(Entity profile, Curve path)
        {
            var pts = ProfilePoints(profile).ToList();
            var p0 = path.StartPoint; var t0 = path.GetFirstDerivative(path.StartParam).GetNormal();
            var all = new List<Point3d>();
            int n = 64;
            for (int i = 0; i <= n; i++)
            {
                double u = path.StartParam + (path.EndParam - path.StartParam) * i / n;
                var p = path.GetPointAtParameter(u); var t = path.GetFirstDerivative(u).GetNormal();
                var axis = t0.CrossProduct(t);
                double angle = t0.GetAngleTo(t);
                if (axis.IsZeroLength()) axis = t0.GetPerpendicularVector();
                var m = Matrix3d.Displacement(p0.GetVectorTo(p)) * Matrix3d.Rotation(angle, axis, p0);
                all.AddRange(pts.Select(q => q.TransformBy(m)));
            }
            return BoxOf(all);
        }

        internal static string OpName(BooleanOperationType op)
            => op == BooleanOperationType.BoolUnite ? "unite" : op == BooleanOperationType.BoolSubtract ? "subtract" : "intersect";

        internal static Point3d[] Boolean(BooleanOperationType op, Point3d[] a, Point3d[] b)
        {
            if (op == BooleanOperationType.BoolSubtract) return a;
            if (a == null || b == null) return op == BooleanOperationType.BoolUnite ? a ?? b : null;
            if (op == BooleanOperationType.BoolUnite) return BoxOf(a.Concat(b));
            Extents3d x = Extents3d.Of(a), y = Extents3d.Of(b);
            var min = new Point3d(Math.Max(x.MinPoint.X, y.MinPoint.X), Math.Max(x.MinPoint.Y, y.MinPoint.Y), Math.Max(x.MinPoint.Z, y.MinPoint.Z));
            var max = new Point3d(Math.Min(x.MaxPoint.X, y.MaxPoint.X), Math.Min(x.MaxPoint.Y, y.MaxPoint.Y), Math.Min(x.MaxPoint.Z, y.MaxPoint.Z));
            return min.X > max.X || min.Y > max.Y || min.Z > max.Z ? null : BoxOf(new[] { min, max });
        }

        /// <summary>The corners on the kept side and the crossings of the box's edges with the plane, boxed again.</summary>
        internal static Point3d[] Slice(Point3d[] box, Plane plane)
        {
            if (box == null) return null;
            var kept = new List<Point3d>();
            for (int i = 0; i < 8; i++)
            {
                double di = plane.SignedDistanceTo(box[i]);
                if (di >= 0) kept.Add(box[i]);
                foreach (int j in new[] { i ^ 4, i ^ 2, i ^ 1 })
                {
                    double dj = plane.SignedDistanceTo(box[j]);
                    if (j > i && di * dj < 0) kept.Add(box[i] + box[i].GetVectorTo(box[j]) * (di / (di - dj)));
                }
            }
            return BoxOf(kept);
        }

        internal static void Transform(Point3d[] box, Matrix3d m)
        {
            if (box != null) for (int i = 0; i < box.Length; i++) box[i] = box[i].TransformBy(m);
        }

        /// <summary>Normal of a planar point set (Newell's method over the points in their order).</summary>
        internal static Vector3d NormalOf(List<Point3d> pts)
        {
            var n = new Vector3d();
            for (int i = 0; i < pts.Count; i++)
            {
                Point3d p = pts[i], q = pts[(i + 1) % pts.Count];
                n += new Vector3d((p.Y - q.Y) * (p.Z + q.Z), (p.Z - q.Z) * (p.X + q.X), (p.X - q.X) * (p.Y + q.Y));
            }
            return n.IsZeroLength() ? Vector3d.ZAxis : n.GetNormal();
        }

        internal static string Dump(List<string> ops, Point3d[] box)
        {
            string x = box == null ? "empty" : "extents=" + P(Extents3d.Of(box).MinPoint) + "-" + P(Extents3d.Of(box).MaxPoint);
            return "ops=[" + string.Join("; ", ops) + "] " + x;
        }
    }
}

namespace Autodesk.AutoCAD.BoundaryRepresentation
{
    using Autodesk.AutoCAD.DatabaseServices;

    /// <summary>The boundary of an entity; the stand-in knows of a solid only its box.</summary>
    public partial class Brep : Runtime.DisposableWrapper
    {
        public Brep(Entity entity) { Entity = entity; }
        public Entity Entity { get; }
        public Extents3d BoundBlock => Entity.GeometricExtents;
    }
}
