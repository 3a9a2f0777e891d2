/*
 * Tests the pxBgToLout command and the BGViewPort classes behind it, each test in a fresh drawing
 * from HostFixture.InNewDrawing that first gets a 200 x 50 x 80 wire box from NewDrawingWithBox.
 * Some tests drive the command through _host.Run, passing prompt answers in order (two corners of
 * the layout area, then the box's handles as the selection), and read back the block, the layers,
 * the stored vector and the viewports. Others construct the view classes directly and queue corner
 * answers through _host.Session beforehand. Viewports reads Layout1's viewports in order, and the
 * tests skip or count the two it has before any command runs.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using pxCommands.ViewPortBaugruppe;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace meldaNix.Tests
{
    /// <summary>pxBgToLout: views of an assembly in a 3x3 grid of viewports on a layout (no licence check).</summary>
    [Collection("host")]
    public class BgLayoutTests
    {
        /// <summary>
        /// xUnit passes this to the constructor through the "host" collection. Its Run method sends
        /// a command with its prompt answers and returns the text the command printed.
        /// </summary>
        readonly HostFixture _host;
        public BgLayoutTests(HostFixture host) { _host = host; }

        /// <summary>In a drawing of its own: the 12 edges of a box 200 x 50 x 80 in model space, Layout1 current; gives the edges' handles.</summary>
        static string NewDrawingWithBox(Database _db)
        {
            // These are the four base corners. With (i + 1) % 4 the last bottom and top edges
            // close back to corner 0, and each i adds a bottom, a top and a vertical edge, giving
            // 4 × 3 = 12 lines.
            var _p = new[] { new Point3d(0, 0, 0), new Point3d(200, 0, 0), new Point3d(200, 50, 0), new Point3d(0, 50, 0) };
            var _up = new Vector3d(0, 0, 80);
            using (var _t = _db.TransactionManager.StartTransaction())
            {
                var _ms = (BlockTableRecord)_t.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(_db), OpenMode.ForWrite);
                for (int i = 0; i < 4; i++)
                    foreach (var _l in new[] { new Line(_p[i], _p[(i + 1) % 4]), new Line(_p[i] + _up, _p[(i + 1) % 4] + _up), new Line(_p[i], _p[i] + _up) })
                    {
                        _ms.AppendEntity(_l);
                        _t.AddNewlyCreatedDBObject(_l, true);
                    }
                _t.Commit();
            }
            // This is set after the commit, so the command runs with Layout1 as the current tab
            // rather than model space.
            AcApp.SetSystemVariable("CTAB", "Layout1");
            // The handles of the model-space entities, joined with spaces, are what the tests pass
            // as the answer to the command's object selection.
            return string.Join(" ", ((BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(_db).GetObject(OpenMode.ForRead)).Cast<ObjectId>().Select(i => i.Handle.ToString()));
        }


        /// <summary>
        /// Finds Layout1 by name among the layout dictionary's entries and opens its viewports in
        /// the order GetViewports gives them.
        /// </summary>
        static Viewport[] Viewports(Database _db) => ((Layout)((DBDictionary)_db.LayoutDictionaryId.GetObject(OpenMode.ForRead)).Cast<DBDictionaryEntry>()
            .Select(e => e.Value.GetObject(OpenMode.ForRead)).OfType<Layout>().Single(l => l.LayoutName == "Layout1"))
            .GetViewports().Cast<ObjectId>().Select(i => (Viewport)i.GetObject(OpenMode.ForRead)).ToArray();

        [Fact]
        public void BgToLout_puts_nine_views_of_the_assembly_block_on_the_layout()
        {
            HostFixture.InNewDrawing(_db =>
            {
                string _box = NewDrawingWithBox(_db);
                // The answers follow prompt order: the two corners of the area on the layout, then
                // the selection.
                string _out = _host.Run("pxBgToLout", "20,20", "290,200", _box);
                // The host prints this for commands it does not define, so these lines prove that
                // _vplayer and BG_0001 were sent to the command line.
                Assert.Contains("Unknown command: _vplayer", _out);
                Assert.Contains("Unknown command: BG_0001", _out);

                // The block: copies of the 12 edges on BG_0001 around the box centre, inserted at centre + EXTMIN->EXTMAX, stored in PXBGBASEVECTOR.
                var _bt = (BlockTable)_db.BlockTableId.GetObject(OpenMode.ForRead);
                var _btr = (BlockTableRecord)_bt["BG_0001"].GetObject(OpenMode.ForRead);
                // The box spans 0..200, 0..50 and 0..80, so its centre, the block's base point, is
                // (100, 25, 40).
                Assert.Equal(new Point3d(100, 25, 40), _btr.Origin);
                Assert.Equal(12, _btr.Cast<ObjectId>().Count(i => ((Entity)i.GetObject(OpenMode.ForRead)).Layer == "BG_0001"));
                var _ref = ((BlockTableRecord)_bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead)).Cast<ObjectId>().Select(i => i.GetObject(OpenMode.ForRead)).OfType<BlockReference>().Single();
                // The centre plus the extents' span: (100, 25, 40) + (200, 50, 80) = (300, 75,
                // 120).
                Assert.Equal(new Point3d(300, 75, 120), _ref.Position);
                Assert.Equal("BG_0001", _ref.Layer);
                var _lt = (LayerTable)_db.LayerTableId.GetObject(OpenMode.ForRead);
                Assert.Equal(111, ((LayerTableRecord)_lt["BG_0001"].GetObject(OpenMode.ForRead)).Color.ColorIndex);
                Assert.Contains("Xrecord PXBGBASEVECTOR/VECTOR = (1040 200) (1040 50) (1040 80)", _host.Run("DUMP"));

                // Nine viewports on "Mansfen" in the cells of 90 x 60: front in the middle, the side views around it, the isometric ones in the corners.
                var _vps = Viewports(_db);
                // The two viewports Layout1 had before the command freeze the new block's layer.
                Assert.True(_vps.Take(2).All(v => v.IsLayerFrozenInViewport(_lt["BG_0001"])));
                var _new = _vps.Skip(2).ToArray();
                Assert.Equal(9, _new.Length);
                // Cell centres follow from the area 20,20 to 290,200: 270 / 3 = 90 and 180 / 3 =
                // 60, so the columns are at 65, 155 and 245 and the rows at 50, 110 and 170.
                var _expected = new[]
                {
                    (new Point3d(155, 110, 0), new Vector3d(0, -1, 0)), (new Point3d(245, 110, 0), new Vector3d(-1, 0, 0)), (new Point3d(65, 110, 0), new Vector3d(1, 0, 0)),
                    (new Point3d(155, 50, 0), new Vector3d(0, 0, 1)), (new Point3d(155, 170, 0), new Vector3d(0, 0, -1)),
                    (new Point3d(245, 50, 0), new Vector3d(1, 1, 1)), (new Point3d(245, 170, 0), new Vector3d(-1, 1, 1)),
                    (new Point3d(65, 50, 0), new Vector3d(1, -1, 1)), (new Point3d(65, 170, 0), new Vector3d(-1, -1, 1)),
                };
                for (int i = 0; i < 9; i++)
                {
                    Assert.Equal(_expected[i].Item1, _new[i].CenterPoint);
                    // Directions are compared by parallelism and a positive dot product, so a view
                    // direction of any length passes, such as a unit form of (1, 1, 1), but the
                    // opposite direction does not.
                    Assert.True(_expected[i].Item2.IsParallelTo(_new[i].ViewDirection) && _expected[i].Item2.DotProduct(_new[i].ViewDirection) > 0);
                    Assert.Equal("Mansfen", _new[i].Layer);
                    Assert.Equal(90, _new[i].Width, 6);
                    Assert.Equal(60, _new[i].Height, 6);
                    Assert.False(_new[i].IsLayerFrozenInViewport(_lt["BG_0001"]));
                }
                // Largest standard scale at which the front view (200 wide) fits its cell: 0.2; the side view (50 wide) shows the block narrower.
                Assert.Equal(0.2, _new[0].CustomScale, 6);
                // The front view is centred on the reference's X and Z, 300 and 120.
                Assert.Equal(new Point2d(300, 120), _new[0].ViewCenter);
                // At 0.2 the front view's 200 x 80 face takes 40 x 16 of the 90 x 60 cell.
                Assert.True(200 * _new[0].CustomScale <= 90 && 80 * _new[0].CustomScale <= 60);
                Assert.True(50 * _new[1].CustomScale < 200 * _new[0].CustomScale);
                // With direction (-1, 0, 0) and Z up, the view's horizontal axis runs along -Y, so
                // the reference's Y of 75 becomes -75.
                Assert.Equal(new Point2d(-75, 120), _new[1].ViewCenter);
                // The isometric views target the reference's position itself.
                Assert.Equal(new Point3d(300, 75, 120), _new[5].ViewTarget);

                // A second run: BG_0002 at the stored offset, frozen in all earlier viewports.
                _host.Run("pxBgToLout", "20,20", "290,200", _box);
                // The second run gets the same answers and uses the next block number.
                Assert.True(_bt.Has("BG_0002") && _lt.Has("BG_0002"));
                Assert.Equal(new Point3d(300, 75, 120), ((BlockTableRecord)_bt[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForRead)).Cast<ObjectId>()
                    .Select(i => i.GetObject(OpenMode.ForRead)).OfType<BlockReference>().Single(r => r.Name == "BG_0002").Position);
                // The 2 original viewports and the 9 from the first run make 11, all with BG_0002
                // frozen. The second run adds 9 more, 20 in all.
                Assert.True(Viewports(_db).Take(11).All(v => v.IsLayerFrozenInViewport(_lt["BG_0002"])));
                Assert.Equal(20, Viewports(_db).Length);
            });
        }

        [Fact]
        public void Front_and_back_views_take_their_scale_from_the_X_and_Z_extents()
        {
            HostFixture.InNewDrawing(_db =>
            {
                NewDrawingWithBox(_db);
                // TILEMODE 0 switches to the layout, in paper space, before the view classes are
                // made directly.
                AcApp.SetSystemVariable("TILEMODE", 0);
                using (var _t = _db.TransactionManager.StartTransaction())
                {
                    // The arguments are the box centre, then the corners of a 90 x 60 cell at the
                    // origin, so this view needs no corner prompt.
                    var _front = new BGViewPort_FrontView(new Point3d(100, 25, 40), new Point3d(0, 0, 0), new Point3d(90, 60, 0));
                    // Both views take X 200 and Z 80 and leave Y 50 aside, so both get the same
                    // scale of 0.2.
                    _front.SetScale(200, 50, 80);
                    var _back = new BGViewPort_BackView(new Point3d(100, 25, 40), new Point3d(0, 0, 0), new Point3d(90, 60, 0));
                    _back.SetScale(200, 50, 80);
                    Assert.Equal(0.2, _front.Scale, 6);
                    Assert.Equal(0.2, _back.Scale, 6);
                    _t.Commit();
                }
            });
        }

        [Fact]
        public void Views_made_on_their_own_are_set_up_and_the_back_view_is_centred_on_the_assembly()
        {
            HostFixture.InNewDrawing(_db =>
            {
                NewDrawingWithBox(_db);
                AcApp.SetSystemVariable("TILEMODE", 0);
                new BGViewPort_BackView(new Point3d(100, 25, 40), new Point3d(0, 0, 0), new Point3d(90, 60, 0));
                // These answers are queued for the front view below, which is given only a centre
                // and so prompts for its two corners. The back view above took its corners as
                // arguments.
                _host.Session.Answer("100,0", "190,60");
                new BGViewPort_FrontView(new Point3d(100, 25, 40));
                var _new = Viewports(_db).Skip(2).ToArray();
                // Seen from behind, the drawing's X axis points to the left of the view.
                Assert.Equal((new Vector3d(0, 1, 0), new Point2d(-100, 40), true), (_new[0].ViewDirection, _new[0].ViewCenter, _new[0].Locked));
                // The front view looks along -Y and is centred on the box centre's X and Z, (100,
                // 40). Its viewport sits midway between the picked corners 100,0 and 190,60.
                Assert.Equal((new Vector3d(0, -1, 0), new Point2d(100, 40), new Point3d(145, 30, 0)), (_new[1].ViewDirection, _new[1].ViewCenter, _new[1].CenterPoint));
            });
        }

        [Fact]
        public void A_view_whose_corner_prompt_is_cancelled_makes_no_viewport_and_takes_no_settings()
        {
            HostFixture.InNewDrawing(_db =>
            {
                NewDrawingWithBox(_db);
                AcApp.SetSystemVariable("TILEMODE", 0);
                // No corner answers are queued, so neither view gets a viewport, and the calls
                // after this must leave Number at -1.
                var _front = new BGViewPort_FrontView(new Point3d(100, 25, 40));
                var _iso = new BGViewPort_NonOrthoView(new Point3d(100, 25, 40), new Vector3d(1, 1, 1));
                _front.SetScale(200, 50, 80);
                _front.SetScale(0.5);
                _front.SetLayer(_db.LayerZero);
                _iso.SetScale(200, 50, 80);
                Assert.Equal((-1, -1), (_front.Number, _iso.Number));
                // Closing a view that has no viewport must add none either.
                _front.Close();
                Assert.Equal(2, Viewports(_db).Length);
            });
        }

        [Fact]
        public void Cancelled_points_or_an_empty_selection_make_no_block()
        {
            HostFixture.InNewDrawing(_db =>
            {
                NewDrawingWithBox(_db);
                // Cancelling the first point, and then the second point, ends the command before
                // anything is made.
                _host.Run("pxBgToLout", "*CANCEL*");
                _host.Run("pxBgToLout", "20,20", "*CANCEL*");
                AcApp.SetSystemVariable("CTAB", "Layout1");
                // An empty answer gives an empty selection.
                _host.Run("pxBgToLout", "20,20", "290,200", "");
                var _bt = (BlockTable)_db.BlockTableId.GetObject(OpenMode.ForRead);
                var _lt = (LayerTable)_db.LayerTableId.GetObject(OpenMode.ForRead);
                // After the three runs there is no block, no block layer and no Mansfen viewport
                // layer, and Layout1 keeps only its two viewports.
                Assert.False(_bt.Has("BG_0001") || _lt.Has("BG_0001") || _lt.Has("Mansfen"));
                Assert.Equal(2, Viewports(_db).Length);
            });
        }
    }
}
