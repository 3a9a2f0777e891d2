/*
 * Exercises helper-library extension methods against live AutoCAD objects in the shared host
 * session. Hatches built from polyline, line, arc and ellipse loops are turned into regions or
 * boundary polylines, and the results are checked through their dump text or extents. Block
 * references in new drawings are burst, clipped, copied as layouts and inserted with attributes.
 * Small static builders make the hatches, loops, block definitions and model-space references.
 * Every drawing test runs inside HostFixture.InNewDrawing in one transaction that is never
 * committed, and calls that print go through HostFixture.Capture so their console output stays out
 * of the test log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcObjectExtensions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace meldaNix.Tests
{
    /// <summary>Extension methods of the helper library that the jobs rest on: hatch to region, block burst and clip, layout copy, block insert.</summary>
    [Collection("host")]
    public class HelperLibraryTests
    {
        /// <summary>
        /// Injected through the "host" collection, so the plug-in is already started in the host
        /// before any test here runs.
        /// </summary>
        readonly HostFixture _host;
        public HelperLibraryTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Builds a hatch that is not added to any database, appending the loops in argument order;
        /// callers pass the external loop first.
        /// </summary>
        static Hatch Schraffur(params HatchLoop[] _loops)
        {
            var _h = new Hatch();
            foreach (var _l in _loops) _h.AppendLoop(_l);
            return _h;
        }

        /// <summary>
        /// Reads _xy as x,y pairs, so it must hold an even count; for example
        /// 0,0,100,0,100,100,0,100 gives the four corners of a 100 square.
        /// </summary>
        static HatchLoop Polylinie(HatchLoopTypes _typ, params double[] _xy)
        {
            // The Polyline flag is ORed onto the given type so the loop holds vertices rather than
            // curves.
            var _l = new HatchLoop(_typ | HatchLoopTypes.Polyline);
            // Bulge 0 on every vertex makes every edge straight.
            for (int i = 0; i < _xy.Length; i += 2) _l.Polyline.Add(new BulgeVertex(new Point2d(_xy[i], _xy[i + 1]), 0));
            return _l;
        }

        /// <summary>
        /// Unlike Polylinie, this keeps the type exactly as given and fills the loop with separate
        /// 2D curves.
        /// </summary>
        static HatchLoop Kurven(HatchLoopTypes _typ, params Curve2d[] _c) => new HatchLoop(_typ) { Curves = new Curve2dCollection(_c) };
        static LineSegment2d L(Point2d _a, Point2d _b) => new LineSegment2d(_a, _b);
        static LineSegment2d L(double _x1, double _y1, double _x2, double _y2) => L(new Point2d(_x1, _y1), new Point2d(_x2, _y2));

        [Fact]
        public void Hatch_to_region_cuts_out_islands_of_a_polyline_of_lines_and_of_an_ellipse()
        {
            // Outer boundary: the square from (0,0) to (100,100).
            var _aussen = Polylinie(HatchLoopTypes.External, 0, 0, 100, 0, 100, 100, 0, 100);
            // The same 20 by 20 island from 40 to 60 is given once as a polyline and once as four
            // line segments, and then as a full ellipse about (50,50) with radii 20 and 10, which
            // spans x 30..70 and fits inside the outer square.
            var _inseln = new[]
            {
                Polylinie(HatchLoopTypes.Default, 40, 40, 60, 40, 60, 60, 40, 60),
                Kurven(HatchLoopTypes.Default, L(40, 40, 60, 40), L(60, 40, 60, 60), L(60, 60, 40, 60), L(40, 60, 40, 40)),
                Kurven(HatchLoopTypes.Default, new EllipticalArc2d(new Point2d(50, 50), Vector2d.XAxis, Vector2d.YAxis, 20, 10)),
            };
            // Each island gets its own hatch with the outer square. The dump must show a region
            // from a Polyline2d with one region subtracted, and the optional "2d" lets the
            // island's source be reported either way.
            foreach (var _insel in _inseln)
                Assert.Matches(@"ops=\[from Polyline2d; subtract \[from Polyline(2d)?\]\]", Autodesk.AutoCAD.Host.Dump.Entity(Schraffur(_aussen, _insel).dtConvertToRegion()));
        }

        [Fact]
        public void Hatch_to_region_keeps_a_clockwise_arc_an_arc_through_angle_zero_and_a_circle()
        {
            // clockwise from (0,0) over (50,50) to (100,0), back along the X axis: the half disc above the axis
            var _x = Schraffur(Kurven(HatchLoopTypes.External, new CircularArc2d(new Point2d(0, 0), new Point2d(50, 50), new Point2d(100, 0)), L(100, 0, 0, 0)))
                .dtConvertToRegion().GeometricExtents;
            // The three points fix a circle with centre (50,0) and radius 50, so the half disc
            // spans y 0 to 50.
            Assert.Equal(0, _x.MinPoint.Y, 6);
            Assert.Equal(50, _x.MaxPoint.Y, 6);

            // from -45 to 45 degrees about the origin, closed by its chord
            var _bogen = new CircularArc2d(Point2d.Origin, 100, 1.75 * Math.PI, 0.25 * Math.PI, Vector2d.XAxis, false);
            // The closing segment runs from the arc's end back to its start, so the loop is the
            // arc plus its chord.
            _x = Schraffur(Kurven(HatchLoopTypes.External, _bogen, L(_bogen.EndPoint, _bogen.StartPoint))).dtConvertToRegion().GeometricExtents;
            // The arc runs counterclockwise from 315° through 0° to 45°. Its smallest x lies at
            // both chord ends, 100·cos 45° ≈ 70.71, and its largest x is 100 at angle 0, which a
            // region that dropped the zero crossing would miss.
            Assert.Equal(100 * Math.Sqrt(0.5), _x.MinPoint.X, 6);
            Assert.Equal(100, _x.MaxPoint.X, 6);

            // a whole circle of radius 10 about (50,50)
            _x = Schraffur(Kurven(HatchLoopTypes.External, new CircularArc2d(new Point2d(50, 50), 10))).dtConvertToRegion().GeometricExtents;
            // A full circle with no other curve must give the square extents 40..60 on both axes.
            Assert.Equal(new Point3d(40, 40, 0), _x.MinPoint);
            Assert.Equal(new Point3d(60, 60, 0), _x.MaxPoint);
        }

        [Fact]
        public void Hatch_boundary_as_polyline_follows_an_arc_of_1_5_radians_to_its_end()
        {
            // Ends at (100·cos 1.5, 100·sin 1.5) ≈ (7.07, 99.75).
            var _bogen = new CircularArc2d(Point2d.Origin, 100, 0, 1.5, Vector2d.XAxis, false);
            // The loop is the line from the origin to the arc's start (100,0), the arc, and the
            // line from the arc's end back to the origin; only the first boundary polyline is
            // examined.
            var _pl = (Polyline2d)Schraffur(Kurven(HatchLoopTypes.External, L(0, 0, 100, 0), _bogen, L(_bogen.EndPoint, Point2d.Origin))).dtGetBoundaryAsPolylines()[0];
            // Integer parameters 0..EndParam are the polyline's vertices, so this lists every
            // vertex in order.
            var _pts = Enumerable.Range(0, (int)_pl.EndParam + 1).Select(i => _pl.GetPointAtParameter(i)).ToList();
            // The arc's end must be one of the vertices, which shows the arc was followed to its
            // full 1.5 radians.
            Assert.Contains(_pts, p => p.IsEqualTo(new Point3d(_bogen.EndPoint.X, _bogen.EndPoint.Y, 0)));
            // The last vertex closes the loop back at the origin.
            Assert.True(_pts.Last().IsEqualTo(Point3d.Origin));
        }

        /// <summary>A block definition of the entities, in a transaction of the drawing.</summary>
        static ObjectId Block(Transaction _tr, Database _db, string _name, params Entity[] _ents)
        {
            // The block table is opened for write because the new record is added to it.
            var _bt = (BlockTable)_tr.GetObject(_db.BlockTableId, OpenMode.ForWrite);
            var _btr = new BlockTableRecord { Name = _name };
            _bt.Add(_btr);
            _tr.AddNewlyCreatedDBObject(_btr, true);
            // Each entity is appended and registered with the transaction, so it belongs to the
            // caller's uncommitted transaction.
            foreach (var _e in _ents) { _btr.AppendEntity(_e); _tr.AddNewlyCreatedDBObject(_e, true); }
            return _btr.ObjectId;
        }

        static BlockReference Einfuegen(Transaction _tr, Database _db, ObjectId _block, Scale3d _scale)
        {
            // Places the reference at the origin in model space with the given scale factors.
            var _ms = (BlockTableRecord)_tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(_db), OpenMode.ForWrite);
            var _br = new BlockReference(Point3d.Origin, _block) { ScaleFactors = _scale };
            _ms.AppendEntity(_br);
            _tr.AddNewlyCreatedDBObject(_br, true);
            return _br;
        }

        /// <summary>
        /// Counts model-space entities through ObjectId.GetObject, which uses the top transaction,
        /// so callers must have one open; erased entities are not enumerated.
        /// </summary>
        static int ImModell(Database _db) => ((BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(_db).GetObject(OpenMode.ForRead)).Cast<ObjectId>().Count();

        [Fact]
        public void Burst_of_an_unevenly_scaled_block_keeps_to_its_flags_and_gives_ids_of_new_objects()
        {
            HostFixture.InNewDrawing(_db =>
            {
                using (var _tr = _db.TransactionManager.StartTransaction())
                {
                    var _id = Block(_tr, _db, "B", new Line(Point3d.Origin, new Point3d(10, 0, 0)));
                    // Both references scale X by 2 and Y by 1, so the block is scaled unevenly.
                    var _br1 = Einfuegen(_tr, _db, _id, new Scale3d(2, 1, 1));
                    var _br2 = Einfuegen(_tr, _db, _id, new Scale3d(2, 1, 1));

                    List<object> _teile = null;
                    HostFixture.Capture(() => _teile = _br1.dtBurst(_tr, true, false));
                    // The burst gives a single Line whose ObjectId is null, meaning it was not
                    // added to the database.
                    Assert.True(Assert.IsType<Line>(Assert.Single(_teile)).ObjectId.IsNull);
                    Assert.True(_br1.IsErased);
                    // Model space held two references; _br1 is erased and its line was not added,
                    // which leaves only _br2.
                    Assert.Equal(1, ImModell(_db));

                    var _neu = new List<object>();
                    HostFixture.Capture(() => _br2.dtBurstRecursiv(_tr, false, true, ref _neu));
                    // The one new id is a line whose end (10,0,0) was scaled by X 2 to (20,0,0).
                    Assert.Equal(new Point3d(20, 0, 0), ((Line)_tr.GetObject((ObjectId)Assert.Single(_neu), OpenMode.ForRead)).EndPoint);
                }
            });
        }

        [Fact]
        public void Recursive_clip_sorts_the_nested_block_in_and_the_entities_of_both_levels()
        {
            HostFixture.InNewDrawing(_db =>
            {
                using (var _tr = _db.TransactionManager.StartTransaction())
                {
                    // The inner block holds a line from 10 to 20 at y 10.
                    var _innen = Block(_tr, _db, "INNEN", new Line(new Point3d(10, 10, 0), new Point3d(20, 10, 0)));
                    // The outer block holds a line inside the clip rectangle, a line at x 200..210
                    // outside it, and the nested INNEN reference at the origin.
                    var _aussen = Block(_tr, _db, "AUSSEN", new Line(new Point3d(30, 30, 0), new Point3d(40, 30, 0)),
                        new Line(new Point3d(200, 0, 0), new Point3d(210, 0, 0)), new BlockReference(Point3d.Origin, _innen));
                    var _br = Einfuegen(_tr, _db, _aussen, new Scale3d(1));
                    // clipped to the rectangle (0,0)-(100,100): ACAD_FILTER/SPATIAL in its extension dictionary
                    _br.CreateExtensionDictionary();
                    var _filter = new DBDictionary();
                    ((DBDictionary)_tr.GetObject(_br.ExtensionDictionary, OpenMode.ForWrite)).SetAt("ACAD_FILTER", _filter);
                    _tr.AddNewlyCreatedDBObject(_filter, true);
                    // The two points are opposite corners of the clip rectangle; the normal is Z
                    // and the final true enables the filter.
                    var _sf = new SpatialFilter { Definition = new SpatialFilterDefinition(new Point2dCollection(new[] { new Point2d(0, 0), new Point2d(100, 100) }), Vector3d.ZAxis, 0, 0, 0, true) };
                    _filter.SetAt("SPATIAL", _sf);
                    _tr.AddNewlyCreatedDBObject(_sf, true);

                    List<Entity> _drin = null, _draussen = null;
                    // The final argument true makes the clip descend into the nested reference.
                    HostFixture.Capture(() => _br.dtGetClippedObjects(_tr, out _drin, out _draussen, true));
                    // Each line is written as "startX-endX" and the list is sorted. Cast<Line>
                    // throws on a block reference, so both lists must hold only lines, with the
                    // nested reference replaced by its line.
                    Func<List<Entity>, string> _linien = l => string.Join(" ", l.Cast<Line>().Select(x => x.StartPoint.X + "-" + x.EndPoint.X).OrderBy(s => s));
                    // Lines from both levels inside (0,0)-(100,100) fall in _drin, and the line at
                    // x 200 falls in _draussen.
                    Assert.Equal("10-20 30-40", _linien(_drin));
                    Assert.Equal("200-210", _linien(_draussen));
                }
            });
        }

        [Fact]
        public void Layout_copy_adds_the_layout_under_the_new_name_with_its_content()
        {
            HostFixture.InNewDrawing(_db =>
            {
                using (var _tr = _db.TransactionManager.StartTransaction())
                {
                    var _lay = (Layout)_tr.GetObject(_db.dtGetLayout(_tr, "Layout1"), OpenMode.ForWrite);
                    // The source layout is renamed first, so the check below shows that the copy
                    // keeps it under its new name.
                    _lay.LayoutName = "Blatt A";
                    var _ps = (BlockTableRecord)_tr.GetObject(_lay.BlockTableRecordId, OpenMode.ForWrite);
                    var _l = new Line(Point3d.Origin, new Point3d(10, 0, 0));
                    _ps.AppendEntity(_l);
                    _tr.AddNewlyCreatedDBObject(_l, true);

                    _lay.dtLayoutCopy(_tr, "Blatt B");
                    var _layouts = _db.dtGetLayouts(_tr);
                    Assert.True(_layouts.ContainsKey("Blatt A"));
                    var _kopie = (Layout)_tr.GetObject(_layouts["Blatt B"], OpenMode.ForRead);
                    // The copy must get its own paper-space block record, not share the
                    // original's.
                    Assert.NotEqual(_lay.BlockTableRecordId, _kopie.BlockTableRecordId);
                    var _inhalt = ((BlockTableRecord)_tr.GetObject(_kopie.BlockTableRecordId, OpenMode.ForRead)).Cast<ObjectId>().Select(i => _tr.GetObject(i, OpenMode.ForRead));
                    // OfType skips non-line objects such as viewports; the single line ending at
                    // (10,0,0) shows the content was carried over.
                    Assert.Equal(new Point3d(10, 0, 0), Assert.Single(_inhalt.OfType<Line>()).EndPoint);
                }
            });
        }

        [Fact]
        public void Insert_with_rotation_gives_the_reference_its_attributes()
        {
            HostFixture.InNewDrawing(_db =>
            {
                using (var _tr = _db.TransactionManager.StartTransaction())
                {
                    // The attribute definition has the default text "X" and the tag "NAME".
                    var _btr = (BlockTableRecord)_tr.GetObject(Block(_tr, _db, "MIT_ATT", new Line(Point3d.Origin, new Point3d(10, 0, 0)),
                        new AttributeDefinition(Point3d.Origin, "X", "NAME", "Name:", _db.Textstyle)), OpenMode.ForRead);
                    var _ms = (BlockTableRecord)_tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(_db), OpenMode.ForWrite);
                    // Both dtInsert overloads place the block at (5,5,0) with 0.5; the second also
                    // passes 2.0.
                    foreach (var _id in new[] { _btr.dtInsert(new Point3d(5, 5, 0), 0.5, _ms), _btr.dtInsert(new Point3d(5, 5, 0), 0.5, 2.0, _ms) })
                    {
                        var _ar = (AttributeReference)_tr.GetObject(Assert.Single(((BlockReference)_tr.GetObject(_id, OpenMode.ForRead)).AttributeCollection.Cast<ObjectId>()), OpenMode.ForRead);
                        // Each reference gets exactly one attribute reference, carrying the
                        // definition's tag and default text.
                        Assert.Equal("NAME=X", _ar.Tag + "=" + _ar.TextString);
                    }
                }
            });
        }
    }
}
