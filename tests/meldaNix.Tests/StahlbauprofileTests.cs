/*
 * Drives the steel profile drawing jobs directly by feeding point and keyword answers to the host
 * session and collecting what each job adds to model space. Neu snapshots the model space ids,
 * queues the answers, runs the job and returns the new entities, so the answers must match the
 * job's prompts in order. Geometry is checked through extents with a 1e-6 tolerance, and block
 * references through their names, attributes and definition contents. A definition is shared
 * between references until a job gives one reference its own. Ladders and railings are built
 * without their constructors by setting private fields through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using meldaNix.lorviRo;
using meldaNix.pxStahlbauprofile;
using meldaNix.ToolMain;
using Xunit;

namespace meldaNix.Tests
{
    /// <summary>Steel profiles: the palette's drawing jobs (front/side view, 3D, 3D block), stretch, mitre and delete part,
    /// called as the palette's menu items and the licensed branches of the commands call them.</summary>
    [Collection("host")]
    public class StahlbauprofileTests
    {
        readonly HostFixture _host;
        public StahlbauprofileTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Reloads the profile data file on every call and takes the first profile with that name
        /// across all groups; an unknown name makes First throw.
        /// </summary>
        static Profil Profil(string name) => meldaNix.pxStahlbauprofile.Profil.GetProfilesListe(
                acProfileData.Profiles.Load(mInitialize._regObject.STAHLBAUPROFILESDATAFILE), true)
            .Values.SelectMany(l => l).First(p => p.getName() == name);

        static Database Db => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

        /// <summary>
        /// Converts the profile record into the object whose draw jobs are called.
        /// </summary>
        static acStbProfile Stb(string name) => Commands.getAcProfile(Profil(name));

        /// <summary>Runs the action with the answer lines and gives the entities it added to model space.</summary>
        List<Entity> Neu(Action action, params string[] answers)
        {
            // The snapshot must come before the answers and the job, so that only entities the job
            // added are returned.
            var before = Ids();
            // The job's prompts consume the answers in order.
            _host.Session.Answer(answers);
            HostFixture.Capture(action);
            using (var tr = Db.TransactionManager.StartTransaction())
                return Ids().Where(id => !before.Contains(id)).Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
        }

        static HashSet<ObjectId> Ids()
        {
            using (var tr = Db.TransactionManager.StartTransaction())
                return new HashSet<ObjectId>(((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Db), OpenMode.ForRead)).Cast<ObjectId>());
        }

        static T Get<T>(ObjectId id) where T : DBObject
        {
            // Re-reads an object after a job so that references which were renamed show their
            // current block.
            using (var tr = Db.TransactionManager.StartTransaction()) return (T)tr.GetObject(id, OpenMode.ForRead);
        }

        static List<Entity> Inhalt(BlockReference br)
        {
            // Contents come from the definition, so every reference to that definition shows the
            // same entities.
            using (var tr = Db.TransactionManager.StartTransaction())
                return ((BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead)).Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
        }

        static Dictionary<string, string> Attribute(BlockReference br)
        {
            // Tags become keys, so two attributes with the same tag would make ToDictionary throw.
            using (var tr = Db.TransactionManager.StartTransaction())
                return br.AttributeCollection.Cast<ObjectId>().Select(id => (AttributeReference)tr.GetObject(id, OpenMode.ForRead)).ToDictionary(a => a.Tag, a => a.TextString);
        }

        static void Extents(Entity e, double x0, double y0, double z0, double x1, double y1, double z1)
        {
            var x = e.GeometricExtents;
            // Both corners are compared within 1e-6, and the failure message shows the actual
            // point.
            Assert.True(x.MinPoint.IsEqualTo(new Point3d(x0, y0, z0), new Tolerance(1e-6, 1e-6)), "min " + x.MinPoint);
            Assert.True(x.MaxPoint.IsEqualTo(new Point3d(x1, y1, z1), new Tolerance(1e-6, 1e-6)), "max " + x.MaxPoint);
        }

        BlockReference Block(string name, string start, string end)
        {
            var stb = Stb(name);
            // Start and end point are the two answers, and exactly one block reference must be
            // added.
            return Neu(() => stb.Draw3dAsBlock(), start, end).OfType<BlockReference>().Single();
        }

        [Fact]
        public void Front_view_of_an_IPE_200_and_of_a_tube()
        {
            var stb = Stb("IPE 200");
            // The IPE 200 outline starts at the picked point and is 100 wide and 200 high.
            var ipe = Neu(() => stb.Draw2dView(stb.GetViewFront), "100,100");
            var pl = Assert.IsType<Polyline>(Assert.Single(ipe));
            Assert.True(pl.Closed);
            Extents(pl, 100, 100, 0, 200, 300, 0);

            var r = Stb("R 60.3 X 4");
            // The outer and inner tube outlines: with a wall of 4, the inner one spans 4 to 56.3
            // inside the outer 0 to 60.3.
            var rohr = Neu(() => r.Draw2dView(r.GetViewFront), "0,-500").Cast<Polyline>().ToList();
            Assert.Equal(2, rohr.Count);
            Extents(rohr[0], 0, -500, 0, 60.3, -439.7, 0);
            Extents(rohr[1], 4, -496, 0, 56.3, -443.7, 0);
        }

        [Fact]
        public void Side_view_runs_from_start_to_end_point()
        {
            var stb = Stb("HEB 200");
            // Start and end points 750 apart give both the outline and the two lines that length.
            var ents = Neu(() => stb.Draw2dViewLengthVariable(stb.GetViewLeft), "0,1000", "750,1000");
            var outline = ents.OfType<Polyline>().Single();
            // The distance at parameter 1 is the length of the outline's first segment.
            Assert.Equal(750, outline.GetDistanceAtParameter(1), 6);
            Assert.Equal(2, ents.OfType<Line>().Count());
            Assert.All(ents.OfType<Line>(), l => Assert.Equal(750, l.Length, 6));
        }

        [Fact]
        public void Solid_from_start_to_end_point_with_base_point_keyword()
        {
            var stb = Stb("IPE 200");
            // UL answers the base point prompt, and the solid then runs from 0 to 1200 along Z
            // from its corner.
            var s = Assert.IsType<Solid3d>(Assert.Single(Neu(() => stb.Draw3d(), "0,0,0", "UL", "0,0,1200")));
            Extents(s, 0, 0, 0, 100, 200, 1200);

            var r = Stb("R 60.3 X 4");   // tube: outer circle extruded, inner one subtracted; default base point Z (centre)
            var rohr = Assert.IsType<Solid3d>(Assert.Single(Neu(() => r.Draw3d(), "0,-2000,0", "0,-2000,500")));
            // The solid is centred on the axis, extending 30.15, half of 60.3, to either side.
            Extents(rohr, -30.15, -2030.15, 0, 30.15, -1969.85, 500);
        }

        [Fact]
        public void Block_named_by_profile_and_length_with_attributes_reused_for_same_length()
        {
            // on a new drawing whose layer settings were never written, the axis line goes on the default ISO-Linien layer
            HostFixture.InNewDrawing(_ =>
            {
                // The run of 1500 from (0,2000,0) to (1500,2000,0) gives the name HEA 200x1500 and
                // a LAENGE1 value with two decimals.
                var br = Block("HEA 200", "0,2000,0", "1500,2000,0");
                Assert.Equal("HEA 200x1500", br.Name);
                var att = Attribute(br);
                Assert.Equal("HEA 200", att["BENENNUNG"]);
                Assert.Equal("1500.00", att["LAENGE1"]);
                var inhalt = Inhalt(br);
                Assert.Single(inhalt.OfType<Solid3d>());
                Assert.Equal("PX-ISO-Linien", inhalt.OfType<Line>().Single().Layer);
                // The block lies along world X with the profile centred on the picked line: y from
                // 1900 to 2100 and z from −95 to 95.
                Extents(br, 0, 1900, -95, 1500, 2100, 95);

                var zweiter = Block("HEA 200", "0,2500,0", "0,4000,0");
                // The same length drawn in another direction still reuses the existing definition.
                Assert.Equal(br.BlockTableRecord, zweiter.BlockTableRecord);
            });
        }
   
        /// <summary>A stair, ladder or railing with the values its constructor takes from the data record (the record's
        /// WPF base type does not load on Mono), to be drawn as its palette entry draws it.</summary>
        static T Bauteil<T>(params object[] werte)
        {
            // GetUninitializedObject creates the instance without running any constructor, so only
            // the fields set below hold values.
            var b = (T)FormatterServices.GetUninitializedObject(typeof(T));
            // werte alternates field names and values; a name with no private instance field makes
            // GetField return null, and the SetValue call then fails.
            for (int i = 0; i < werte.Length; i += 2)
                typeof(T).GetField((string)werte[i], BindingFlags.NonPublic | BindingFlags.Instance).SetValue(b, werte[i + 1]);
            return b;
        }

        [Fact]
        public void Ladder_in_a_turned_ucs_has_its_cage_on_the_side_of_the_direction_point()
        {
            var l = Bauteil<Leiter>("PfostAbstand", 500.0, "PfostHoehe", 1100.0, "SprossenAbstand", 280.0, "PfostenRad", 24.0,
                "SprossenRad", 13.0, "BackBogBeginn", 3000.0, "BackBogAbstand", 1500.0, "BackBogRad", 350.0);
            var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // The UCS is turned 90° about Z, and the finally block restores the world UCS.
            ed.CurrentUserCoordinateSystem = Matrix3d.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin);
            try
            {
                // the foot points as the constructor keeps them, in the UCS: the start, and the direction point 1000 along UCS -Y (world +X)
                l.Fusspunkt_1 = new Point3d(0, -1000, 0);
                l.Fusspunkt_2 = Point3d.Origin;
                // The single answer is the top point, 4000 up.
                var br = Neu(() => l.Draw3DAsComplexBauteilByLength("LEITER", 0, 0, 0, true), "0,0,4000").OfType<BlockReference>().Single();
                // the posts side by side along world Y, the cage towards world +X, the top hoop at 4000 + 1100 + 13
                Extents(br, -24, -362.87582009, 0, 713, 362.87582009, 5113);
            }
            finally { ed.CurrentUserCoordinateSystem = Matrix3d.Identity; }
        }

        [Fact]
        public void Block_names_keep_the_decimal_point_under_a_culture_with_a_decimal_comma()
        {
            var kultur = Thread.CurrentThread.CurrentCulture;
            // de-DE formats decimals with a comma, but block names must still use a point.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("HEA 200x1500.5", Block("HEA 200", "0,15000,0", "1500.5,15000,0").Name);

                var g = Bauteil<Geländer>("GeländerHoehe", 1100.0, "GeländerPfostenRad", 24.0, "GeländerPfostenAbstand", 1500.0,
                    "GeländerKnielauf_Anzahl", 1, "GeländerHandlauf_Radius", 24.0, "GeländerKnielauf_Radius", 13.0);
                // From (0,16000,0) to (3000,16000,500), the name starts with the 3D length √(3000²
                // + 500²) ≈ 3041.38 and the rise 500.00, followed by height, post spacing and
                // knee-rail count.
                var br = Neu(() => g.Draw3DAsComplexBauteilByLength("GELÄNDER"), "0,16000,0", "3000,16000,500").OfType<BlockReference>().Single();
                Assert.Equal("GELÄNDERx3041.38x500.00x1100x1500x1", br.Name);
            }
            finally { Thread.CurrentThread.CurrentCulture = kultur; }
        }

        [Fact]
        public void Stretch_draws_the_profile_again_from_its_fixed_end_and_erases_the_old()
        {
            var alt = Block("HEA 200", "0,5000,0", "1000,5000,0");
            // The first answer picks the block by handle at x 900, near its end at 1000, and the
            // second answer is the new end point.
            var neu = Neu(() => StbTool.StretchProfile(mInitialize._regObject), alt.Handle + " 900,5000,0", "2000,5000,0").OfType<BlockReference>().Single();
            // Stretching erases the old reference and draws a new one.
            Assert.True(alt.ObjectId.IsErased);
            Assert.Equal("HEA 200x2000", neu.Name);
            Assert.Equal("2000.00", Attribute(neu)["LAENGE1"]);
            var x = neu.GeometricExtents;
            // The start at x 0 stays where it was, and the new profile runs to 2000.
            Assert.Equal(0, x.MinPoint.X, 6);
            Assert.Equal(2000, x.MaxPoint.X, 6);
        }

        [Fact]
        public void Mitre_slices_both_profiles_and_leaves_the_other_reference()
        {
            var b1 = Block("HEA 200", "0,6000,0", "1200,6000,0");
            var b2 = Block("HEA 200", "1000,5800,0", "1000,7000,0");
            var b3 = Block("HEA 200", "0,9000,0", "1200,9000,0");
            // b1 and b3 share one definition before the cut.
            Assert.Equal(b1.BlockTableRecord, b3.BlockTableRecord);
            // The answers pick the two crossing profiles by handle; b2 crosses b1 at x 1000.
            _host.Session.Answer(b1.Handle.ToString(), b2.Handle.ToString());
            HostFixture.Capture(() => StbTool.CutProfiles(mInitialize._regObject));

            // The references must be re-read to see the definitions that the cut assigned.
            b1 = Get<BlockReference>(b1.ObjectId); b2 = Get<BlockReference>(b2.ObjectId); b3 = Get<BlockReference>(b3.ObjectId);
            // Each cut profile gets its own numbered definition, while b3 keeps the shared one.
            Assert.Equal("HEA 200x1200_g001", b1.Name);
            Assert.Equal("HEA 200x1200_g002", b2.Name);
            Assert.Equal("HEA 200x1200", b3.Name);
            // the solids in block coordinates (length along block Z): each cut back to the mitre plane, the other one whole
            Extents(Inhalt(b1).OfType<Solid3d>().Single(), 0, 0, 0, 200, 190, 1100);
            Extents(Inhalt(b2).OfType<Solid3d>().Single(), 0, 0, 100, 200, 190, 1200);
            Extents(Inhalt(b3).OfType<Solid3d>().Single(), 0, 0, 0, 200, 190, 1200);
        }

        [Fact]
        public void Delete_part_gives_the_picked_reference_its_own_definition_without_the_solid()
        {
            var b1 = Block("IPE 200", "0,12000,0", "800,12000,0");
            var b2 = Block("IPE 200", "0,13000,0", "800,13000,0");
            var solid = Inhalt(b1).OfType<Solid3d>().Single();
            // The handle pair picks the solid nested inside b1's block.
            _host.Session.Answer(b1.Handle + "/" + solid.Handle);
            HostFixture.Capture(() => meldaNix.lorviRo.Bauteile.acComponentFunctions.DeleteNestedComponent());

            b1 = Get<BlockReference>(b1.ObjectId); b2 = Get<BlockReference>(b2.ObjectId);
            // b1 gets a copied definition with the suffix _d001 that lacks the solid, while b2's
            // definition keeps it.
            Assert.Equal("IPE 200x800_d001", b1.Name);
            Assert.Empty(Inhalt(b1).OfType<Solid3d>());
            Assert.Equal("IPE 200x800", b2.Name);
            Assert.Single(Inhalt(b2).OfType<Solid3d>());
        }

        [Fact]
        public void Cancelled_drag_draws_nothing_and_a_missing_table_loads_nothing()
        {
            var stb = Stb("U 80");
            // Answering *CANCEL* at the second prompt ends the drag, and nothing may remain in
            // model space.
            Assert.Empty(Neu(() => stb.Draw3d(), "0,0,0", "*CANCEL*"));
            Assert.Empty(Neu(() => stb.Draw3dAsBlock(), "0,0,0", "*CANCEL*"));
            // A missing file yields null and an alert that the data file was not found.
            string alert = HostFixture.Capture(() => Assert.Null(acProfileData.Profiles.Load("/nicht/da.xml")));
            Assert.Contains("Datendatei wurde nicht gefunden", alert);
        }
    }
}
