using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using meldaNix.pxGAEB.GAEB_StlWriter;
using meldaNix.Schraubverbindung;
using meldaNix.ToolMain;
using Xunit;

namespace meldaNix.Tests
{
    [Collection("host")]
    public class SchraubverbindungTests
    {
        readonly HostFixture _host;
        public SchraubverbindungTests(HostFixture host) { _host = host; }

        static Database Db => Application.DocumentManager.MdiActiveDocument.Database;

        /// <summary>Empties the joint dictionary and inserts one 10 x 4 block per point in model space.</summary>
        static ObjectIdCollection Blöcke(params Point3d[] punkte)
        {
            var ids = new ObjectIdCollection();
            using (var t = Db.TransactionManager.StartTransaction())
            {
                var nod = (DBDictionary)t.GetObject(Db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                if (nod.Contains("pxSV")) nod.Remove("pxSV");
                var bt = (BlockTable)t.GetObject(Db.BlockTableId, OpenMode.ForWrite);
                if (!bt.Has("SVTEST"))
                {
                    var def = new BlockTableRecord { Name = "SVTEST" };
                    bt.Add(def); t.AddNewlyCreatedDBObject(def, true);
                    var l = new Line(new Point3d(0, 0, 0), new Point3d(10, 4, 0));
                    def.AppendEntity(l); t.AddNewlyCreatedDBObject(l, true);
                }
                var ms = (BlockTableRecord)t.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                foreach (var p in punkte)
                {
                    var br = new BlockReference(p, bt["SVTEST"]);
                    ids.Add(ms.AppendEntity(br)); t.AddNewlyCreatedDBObject(br, true);
                }
                t.Commit();
            }
            return ids;
        }

        static ObjectIdCollection Teil(ObjectIdCollection ids, int von, int anzahl) => new ObjectIdCollection(ids.Cast<ObjectId>().Skip(von).Take(anzahl).ToArray());

        [Fact]
        public void SvAdd_stores_two_joints_that_read_back()
        {
            var ids = Blöcke(new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(0, 50, 0));
            SVTool.AddToDictionary("8xM16x65", Teil(ids, 0, 2));
            SVTool.AddToDictionary("4xM12x50", Teil(ids, 2, 1));

            var svs = SVTool.ReadFromDictionary().OrderBy(s => s.Name).ToList();
            Assert.Equal(new[] { "4xM12x50", "8xM16x65" }, svs.Select(s => s.Name));
            Assert.Equal(new[] { ids[0], ids[1] }, svs[1].Oids.Cast<ObjectId>());
            Assert.Equal(new Point3d(55, 2, 0), svs[1].TextPosition);
            Assert.Equal(new Point3d(5, 52, 0), svs[0].TextPosition);
        }

        [Fact]
        public void SvShow_marks_each_joint_at_the_middle_of_its_blocks_and_SvHide_removes_it()
        {
            var ids = Blöcke(new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(0, 50, 0));
            SVTool.AddToDictionary("8xM16x65", Teil(ids, 0, 2));
            SVTool.AddToDictionary("4xM12x50", Teil(ids, 2, 1));

            string show = HostFixture.Capture(() => Markierung.GetInstance.StartOverruling(1, 3, SVTool.ReadFromDictionary(), 0.1, 5));
            Assert.Contains("text \"8xM16x65\" at (55,2,0)", show);
            Assert.Contains("text \"4xM12x50\" at (5,52,0)", show);
            string regen = _host.Run("REGEN");
            Assert.Contains("text \"8xM16x65\" at (55,2,0)", regen);
            Assert.Equal(2, regen.Split('\n').Count(z => z.Contains("text")));
            Markierung.GetInstance.ResetOverrule(true);
            Assert.DoesNotContain("text", _host.Run("REGEN"));
        }
    }
}
