// Stand-in for AutoCAD's IntersectWith (not Autodesk's code): curves as fine polylines, segment against segment in 3D; other entities as their box.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class Intersections
    {
        internal static void Add(Entity a, Entity b, Intersect type, Point3dCollection points)
        {
            bool extA = type == Intersect.ExtendThis || type == Intersect.ExtendBoth;
            bool extB = type == Intersect.ExtendArgument || type == Intersect.ExtendBoth;
            var sa = Segments(a, extA); var sb = Segments(b, extB);
            void Put(Point3d x) { if (!points.Cast<Point3d>().Any(y => y.DistanceTo(x) < 1e-6)) points.Add(x); }
            // What is no curve is its box: the other's segments cross the box's faces.
            if (!(b is Curve)) foreach (var p in sa) foreach (var x in Faces(b, p.Key, p.Value)) Put(x);
            if (!(a is Curve)) foreach (var q in sb) foreach (var x in Faces(a, q.Key, q.Value)) Put(x);
            if (!(a is Curve) || !(b is Curve)) return;
            foreach (var p in sa)
                foreach (var q in sb)
                    if (Cross(p.Key, p.Value, q.Key, q.Value, out Point3d x)) Put(x);
        }

        /// <summary>Where a segment crosses the faces of an entity's box.</summary>
        static IEnumerable<Point3d> Faces(Entity e, Point3d p, Point3d q)
        {
            var x = e.GeometricExtents; var d = p.GetVectorTo(q);
            for (int axis = 0; axis < 3; axis++)
                foreach (double level in new[] { x.MinPoint[axis], x.MaxPoint[axis] })
                {
                    if (d[axis] == 0) continue;
                    double t = (level - p[axis]) / d[axis];
                    if (t < -1e-9 || t > 1 + 1e-9) continue;
                    var c = p + d * t;
                    bool inside = true;
                    for (int k = 0; k < 3; k++) if (k != axis && (c[k] < x.MinPoint[k] - 1e-9 || c[k] > x.MaxPoint[k] + 1e-9)) inside = false;
                    if (inside) yield return c;
                }
        }

        static List<KeyValuePair<Point3d, Point3d>> Segments(Entity e, bool extend)
        {
            var list = new List<KeyValuePair<Point3d, Point3d>>();
            if (e is Line l)
            {
                var d = l.Delta;
                // When extension is asked for, a Line grows by a fixed 1e7 units at each end, so
                // any crossing farther out is missed, unlike AutoCAD, which treats an extended
                // line as unbounded.
                double big = extend ? 1e7 : 0;
                var dn = d.Length == 0 ? d : d.GetNormal();
                list.Add(new KeyValuePair<Point3d, Point3d>(l.StartPoint - dn * big, l.EndPoint + dn * big));
                return list;
            }
            // Every curve other than Line ignores the extend flag in this stub, so arcs and other
            // curves are intersected only as drawn.
            if (e is Curve c)
            {
                int n = 720;
                var prev = c.GetPointAtParameter(c.StartParam);
                for (int i = 1; i <= n; i++)
                {
                    var p = c.GetPointAtParameter(c.StartParam + (c.EndParam - c.StartParam) * i / n);
                    list.Add(new KeyValuePair<Point3d, Point3d>(prev, p));
                    prev = p;
                }
                return list;
            }
            var pts = e.GeometricExtents.Corners().ToList();
            for (int i = 0; i < 8; i++)
                foreach (int j in new[] { i ^ 4, i ^ 2, i ^ 1 }) if (i < j) list.Add(new KeyValuePair<Point3d, Point3d>(pts[i], pts[j]));
            return list;
        }

        /// <summary>Closest approach of two segments; they cross when it is (nearly) zero.</summary>
        static bool Cross(Point3d p1, Point3d p2, Point3d q1, Point3d q2, out Point3d x)
        {
            x = Point3d.Origin;
            var d1 = p1.GetVectorTo(p2); var d2 = q1.GetVectorTo(q2); var r = q1.GetVectorTo(p1);
            double a = d1.DotProduct(d1), e = d2.DotProduct(d2), f = d2.DotProduct(r), c = d1.DotProduct(r), b = d1.DotProduct(d2);
            double den = a * e - b * b;
            if (a == 0 || e == 0 || Math.Abs(den) < 1e-12 * a * e) return false;
            double s = (b * f - c * e) / den, t = (a * f - b * c) / den;
            const double eps = 1e-9;
            if (s < -eps || s > 1 + eps || t < -eps || t > 1 + eps) return false;
            var pa = p1 + d1 * s; var pb = q1 + d2 * t;
            if (pa.DistanceTo(pb) > 1e-6 * Math.Max(1, Math.Sqrt(Math.Max(a, e)))) return false;
            x = pa;
            return true;
        }
    }
}
