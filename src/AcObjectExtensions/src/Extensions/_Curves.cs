/*
 * Geometry extensions for AutoCAD objects: polylines from point lists, regions and extruded or
 * swept solids from closed curves, chaining touching curves into polylines, line-solid
 * intersection, splitting an entity at a closed boundary, layer locking and string list helpers.
 * Circle and polyline extrusion both pass to _Curve.dtExtrude, and the boundary split builds its
 * cutting polyline with dtCreatePolylineBy. Created solids, regions, polylines and curve pieces
 * are new objects outside any database, owned by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AcObjectExtensions
{
    internal static class _PointCollection
    {
        internal static Polyline dtCreatePolylineBy(this Point3dCollection _pts)
        {
            return dtCreatePolylineBy(_pts, new DoubleCollection(), false);
        }

        internal static Polyline dtCreatePolylineBy(this Point3dCollection _pts, bool _Closed)
        {
            return dtCreatePolylineBy(_pts, new DoubleCollection(), _Closed);
        }

        /// <summary>Polylinie durch die Punkte (Z des ersten Punkts als Erhebung), mit den Ausbuchtungen je Scheitelpunkt.</summary>
        internal static Polyline dtCreatePolylineBy(this Point3dCollection _pts, DoubleCollection _Bulges, bool _Closed)
        {
            Polyline _pl = new Polyline();
            // Only X and Y of each point are used, and bulges match by index with missing ones
            // taken as 0: three points with bulges {0.5} give an arc on the first segment only.
            // The elevation comes from the first point alone.
            for (int i = 0; i < _pts.Count; i++)
                _pl.AddVertexAt(i, new Point2d(_pts[i].X, _pts[i].Y), i < _Bulges.Count ? _Bulges[i] : 0, 0, 0);
            if (_pts.Count > 0) _pl.Elevation = _pts[0].Z;
            _pl.Closed = _Closed;
            return _pl;
        }

        internal static Polyline2d dtCreatePolyline2dBy(this Point3dCollection _pts)
        {
            return new Polyline2d(Poly2dType.SimplePoly, _pts, 0, false, 0, 0, new DoubleCollection());
        }
    }

    internal static class _Circle
    {
        /// <summary>Zylinder: der Kreis in Richtung seiner Normalen um die Höhe extrudiert.</summary>
        internal static Solid3d dtExtrude(this Circle _c, double _Hoehe)
        {
            return _Curve.dtExtrude(_c, _c.Normal * _Hoehe);
        }

        /// <summary>Der Kreis entlang des Pfads (Bogen, Linie, Polylinie) geführt.</summary>
        internal static Solid3d dtExtrudeAlongPath(this Circle _c, Curve _Pfad)
        {
            using (Region _rg = (Region)Region.CreateFromCurves(new DBObjectCollection { _c })[0])
            using (SweepOptions _swo = new SweepOptions())
            {
                Solid3d _s = new Solid3d();
                _s.CreateSweptSolid(_rg, _Pfad, _swo);
                return _s;
            }
        }
    }

    internal static class _Polyline
    {
        /// <summary>Die geschlossene Polylinie in Richtung ihrer Normalen um die Höhe extrudiert.</summary>
        internal static Solid3d dtExtrude(this Polyline _pl, double _Hoehe)
        {
            return _Curve.dtExtrude(_pl, _pl.Normal * _Hoehe);
        }
    }

    internal static class _Curve
    {
        internal static Solid3d dtExtrude(Curve _crv, Vector3d _Richtung)
        {
            // Only the first region built from the curve is used; the region and the options are
            // disposed once the solid exists.
            using (Region _rg = (Region)Region.CreateFromCurves(new DBObjectCollection { _crv })[0])
            using (SweepOptions _swo = new SweepOptions())
            {
                Solid3d _s = new Solid3d();
                _s.CreateExtrudedSolid(_rg, _Richtung, _swo);
                return _s;
            }
        }
    }

    internal static class _Polyline2d
    {
        internal static Region dtConvertToRegion(this Polyline2d _pl)
        {
            return (Region)Region.CreateFromCurves(new DBObjectCollection { _pl })[0];
        }
    }

    internal static class _DBObjectCollection
    {
        /// <summary>Verbindet Kurven, deren Enden sich berühren, zu Polylinien (Linien und Bögen als Segmente).</summary>
        internal static DBObjectCollection dtJoinToPolyLine(this DBObjectCollection _curves)
        {
            // Objects that are not curves are dropped. Each pass of the outer loop builds one
            // polyline, starting at the start point of the first remaining curve.
            List<Curve> _rest = _curves.OfType<Curve>().ToList();
            DBObjectCollection _ret = new DBObjectCollection();
            while (_rest.Count > 0)
            {
                Polyline _pl = new Polyline();
                Curve _c = _rest[0]; _rest.RemoveAt(0);
                Point3d _end = _c.StartPoint;
                while (_c != null)
                {
                    // A curve is walked backwards when its start does not lie at the current end;
                    // e.g. after (0,0)-(10,0), a line (10,5)-(10,0) is reversed, adds vertex
                    // (10,0) and moves the end to (10,5).
                    bool _reverse = !_c.StartPoint.IsEqualTo(_end);
                    // The arc bulge is tan(angle/4), so a half circle gives 1; walking an arc
                    // backwards turns it the other way, hence the negative sign.
                    double _bulge = _c is Arc _a ? Math.Tan(_a.TotalAngle / 4) * (_reverse ? -1 : 1) : 0;
                    _pl.AddVertexAt(_pl.NumberOfVertices, new Point2d(_end.X, _end.Y), _bulge, 0, 0);
                    _end = _reverse ? _c.StartPoint : _c.EndPoint;
                    Point3d _e = _end;
                    // The first remaining curve touching the new end at either of its points
                    // continues the chain; null ends it.
                    _c = _rest.FirstOrDefault(x => x.StartPoint.IsEqualTo(_e) || x.EndPoint.IsEqualTo(_e));
                    _rest.Remove(_c);
                }
                // If the chain comes back to its first vertex in XY it is closed; otherwise the
                // final end becomes the last vertex.
                if (_end.IsEqualTo(new Point3d(_pl.GetPoint2dAt(0).X, _pl.GetPoint2dAt(0).Y, _end.Z))) _pl.Closed = true;
                else _pl.AddVertexAt(_pl.NumberOfVertices, new Point2d(_end.X, _end.Y), 0, 0, 0);
                _ret.Add(_pl);
            }
            return _ret;
        }
    }

    internal static class _Solid3d
    {
        /// <summary>Erster Schnittpunkt der Linie (vom Startpunkt aus) mit dem Körper und die Richtung der Linie; ohne Schnitt ein Nullvektor.</summary>
        internal static KeyValuePair<Point3d, Vector3d> dtGetIntersectWithLine(Solid3d _s, Transaction _tr, Line _l)
        {
            Point3dCollection _pts = new Point3dCollection();
            _s.IntersectWith(_l, Intersect.OnBothOperands, _pts, IntPtr.Zero, IntPtr.Zero);
            // Without an intersection the result is the origin with a zero vector, so callers test
            // the vector's length.
            if (_pts.Count == 0) return new KeyValuePair<Point3d, Vector3d>(Point3d.Origin, new Vector3d());
            // With several hits the one nearest the line's start wins; the vector is the unit
            // direction from start to end.
            Point3d _p = _pts.Cast<Point3d>().OrderBy(p => p.DistanceTo(_l.StartPoint)).First();
            return new KeyValuePair<Point3d, Vector3d>(_p, _l.Delta.GetNormal());
        }
    }

    internal static class _Entity
    {
        /// <summary>Teilt das Element an der geschlossenen Umgrenzung (Punkte in XY): Kurven werden an den Schnittpunkten geteilt, jedes Teil nach seiner Mitte zugeordnet, andere Elemente nach der Mitte ihrer Ausdehnung.</summary>
        internal static void dtSplitInsideOutSide(this Entity _ent, Transaction _tr, Point3dCollection _Umgrenzung, out List<Entity> _Innen, out List<Entity> _Aussen)
        {
            _Innen = new List<Entity>(); _Aussen = new List<Entity>();
            List<Entity> _Teile = new List<Entity> { _ent };
            if (_ent is Curve _crv)
            {
                using (Polyline _pl = _Umgrenzung.dtCreatePolylineBy(true))
                {
                    Point3dCollection _pts = new Point3dCollection();
                    _crv.IntersectWith(_pl, Intersect.OnBothOperands, _pts, IntPtr.Zero, IntPtr.Zero);
                    // Without intersections the entity itself, not a copy, is the only part.
                    if (_pts.Count > 0) _Teile = _crv.GetSplitCurves(_pts).Cast<Entity>().ToList();
                }
            }
            foreach (Entity _t in _Teile)
            {
                // Curve parts are judged by the point at half their length, other entities by the
                // centre of their bounding box.
                Point3d _m = _t is Curve _c ? _c.GetPointAtDist(_c.GetDistanceAtParameter(_c.EndParam) / 2)
                    : _t.GeometricExtents.MinPoint + (_t.GeometricExtents.MaxPoint - _t.GeometricExtents.MinPoint) / 2;
                (IsInside(_Umgrenzung, _m) ? _Innen : _Aussen).Add(_t);
            }
        }

        static bool IsInside(Point3dCollection _poly, Point3d _p)
        {
            bool _in = false;
            // Even-odd ray test in XY: each edge crossing the horizontal through p to its right
            // flips the result. For the square (0,0),(10,0),(10,10),(0,10) and p=(5,5) only the
            // edge at x=10 counts, so p is inside; edges with equal Y never reach the division.
            for (int i = 0, j = _poly.Count - 1; i < _poly.Count; j = i++)
                if ((_poly[i].Y > _p.Y) != (_poly[j].Y > _p.Y) && _p.X < (_poly[j].X - _poly[i].X) * (_p.Y - _poly[i].Y) / (_poly[j].Y - _poly[i].Y) + _poly[i].X) _in = !_in;
            return _in;
        }
    }

    internal static class _Layer
    {
        /// <summary>Ob der Layer gesperrt ist; mit _Entsperren wird er dann entsperrt.</summary>
        internal static bool dtLayerIsLocked(ObjectId _LayerId, bool _Entsperren, Transaction _tr)
        {
            LayerTableRecord _ltr = (LayerTableRecord)_tr.GetObject(_LayerId, OpenMode.ForRead);
            bool _locked = _ltr.IsLocked;
            // Returns the state before any unlocking, so the caller can relock with
            // dtLayerLockUnlock; UpgradeOpen is needed because the record was opened for reading.
            if (_locked && _Entsperren) { _ltr.UpgradeOpen(); _ltr.IsLocked = false; }
            return _locked;
        }

        internal static void dtLayerLockUnlock(ObjectId _LayerId, bool _Sperren, Transaction _tr)
        {
            ((LayerTableRecord)_tr.GetObject(_LayerId, OpenMode.ForWrite)).IsLocked = _Sperren;
        }
    }

    internal static class _List
    {
        internal static List<string> dtToUpper(this List<string> _list)
        {
            return _list.Select(s => s.ToUpper()).ToList();
        }

        /// <summary>Die Einträge als Platzhaltermuster "a,b,c" (Sonderzeichen mit ` maskiert).</summary>
        internal static string dtToWcmatchString(this List<string> _list)
        {
            // Each wildcard special character gets a backtick so it matches literally, and commas
            // separate the alternatives: {"A-1","B"} gives "A`-1,B".
            return string.Join(",", _list.Select(s => System.Text.RegularExpressions.Regex.Replace(s, "([#@.*?~\\[\\]`,-])", "`$1")));
        }
    }
}
