/*
 * Builds a solid from a pipe radius, a second radius, a bend radius and an angle, stores it with
 * its construction geometry in an anonymous block, and lets the user place a reference to that
 * block with a jig. GetPxObjects produces the entities. CollectToUnnamedBlock stores them in a new
 * block table record inside its own committed transaction, so the id already exists before
 * DrawMuffenbogen starts dragging and then appends the reference to model space in an outer
 * transaction. UpdateBlockTableRecord regenerates an existing block from the same GetPxObjects
 * output, using whatever transaction is already open.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.GraphicsSystem;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.PlottingServices;
using acMain;
using AcObjectExtensions;
using meldaNix.ToolMain;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace meldaNix.Bauteile
{
    class Tool : acMain.acMain
    {

        /// <summary>
        /// Passes _sizeMuffe as both the radius and the length of the straight part, so that part
        /// is always as long as its radius. _winkel reaches an Arc and is therefore in radians.
        /// </summary>
        public static void DrawMuffenbogen(double _size, double _sizeMuffe, double _radius, double _winkel)
        {
            _myInit();

            using (Transaction tr = mInitialize._db.TransactionManager.StartTransaction())
            {
                // The block record is created and committed before the jig runs, so the reference
                // can point at a valid id while it is being dragged.
                ObjectId btr = CollectToUnnamedBlock(GetPxObjects(_size, _radius, _sizeMuffe, _sizeMuffe, _winkel));


                BlockReference blockRef = new BlockReference(new Point3d(0, 0, 0), btr);


                BlockRefAlignedPositionJig j = new BlockRefAlignedPositionJig(blockRef);

                // The snap mode and the point monitor are attached only around Drag and are
                // removed before the cancel check, so neither stays active after an early return.
                pxBlockRefOsnapInfo.ResetOsnapInfo();
                CustomObjectSnapMode.Activate("pxOsnap");
                mInitialize._ed.PointMonitor += _ed_PointMonitor;
                PromptResult _res = mInitialize._ed.Drag(j);
                mInitialize._ed.PointMonitor -= _ed_PointMonitor;
                CustomObjectSnapMode.Deactivate("pxOsnap");
                // On cancel the reference is never appended, so nothing is added to model space.
                if (_res.Status == PromptStatus.Cancel) return;

                BlockTableRecord btrMS = mInitialize._db.dtGetModelSpace(tr);
                btrMS.dtAppendEntity(tr, blockRef);
                btrMS.Close();

                tr.Commit();
            }

        }

        /// <summary>
        /// The DN values are used as circle radii, not diameters. The arc is drawn in XY from
        /// (0,0,0) with its centre at (-R,0,0). mArc maps (x,y,z) to (x,z,y+L), which moves the
        /// arc's start to the top of the straight cylinder, with its tangent along +Z. Example:
        /// R=100, _winkel=π/2, L=20 gives an arc end of (-100,100,0), which maps to (-100,0,120).
        /// </summary>
        public static List<Entity> GetPxObjects(double _DNrohr, double _BiegeRadius, double _DNmuffe, double _lengthMuffe, double _winkel)
        {
            Point3d center = new Point3d(_BiegeRadius * -1, 0, 0);
            Arc arc2 = new Arc(center, _BiegeRadius, 0, _winkel);

            Matrix3d mArc = Matrix3d.AlignCoordinateSystem(
            new Point3d(0, 0, 0),
            Vector3d.XAxis,
            Vector3d.ZAxis,
            Vector3d.YAxis,
            new Point3d(0, 0, _lengthMuffe),
            Vector3d.XAxis,
            Vector3d.YAxis,
            Vector3d.ZAxis);

            arc2.TransformBy(mArc);

            Line l = new Line(new Point3d(0, 0, 0), new Point3d(0, 0, _lengthMuffe));

            Circle rohr = new Circle(new Point3d(0, 0, _lengthMuffe), Vector3d.ZAxis, _DNrohr);

            Circle muffe = new Circle(new Point3d(0, 0, 0), Vector3d.ZAxis, _DNmuffe);

            Solid3d sc = muffe.dtExtrude(_lengthMuffe);

            Solid3d s = rohr.dtExtrudeAlongPath(arc2);

            // The union merges s into sc, and only sc is returned. The returned list also carries
            // both profile circles, the axis line and the path arc, so the block holds that
            // construction geometry next to the solid.
            sc.BooleanOperation(BooleanOperationType.BoolUnite, s);

            return new List<Entity> { rohr, l, muffe, arc2, sc };
        }

        public static ObjectId CollectToUnnamedBlock(List<Entity> _ents)
        {
            ObjectId oid = ObjectId.Null;
            using (Transaction tr = mInitialize._db.TransactionManager.StartTransaction())
            {
                oid = mInitialize._db.dtAddUnnamedBlock(tr, "U", _ents);
                tr.Commit();
            }
            return oid;
        }
        /// <summary>
        /// This must be called while a transaction is open, because it takes TopTransaction rather
        /// than starting its own. Any block reference to this record then shows the regenerated
        /// geometry.
        /// </summary>
        public static void UpdateBlockTableRecord(ObjectId _BlockTableRecordId, double _DNrohr, double _BiegeRadius, double _DNmuffe, double _lengthMuffe, double _winkel)
        {
            Transaction tr = mInitialize._db.TransactionManager.TopTransaction;

            BlockTableRecord btr = (BlockTableRecord)tr.GetObject(_BlockTableRecordId, OpenMode.ForWrite);

            // Every existing entity is erased before the new set is appended, so old and new
            // geometry never sit side by side in the block.
            foreach (ObjectId id in btr)
            {
                Entity e = (Entity)tr.GetObject(id, OpenMode.ForWrite);
                e.Erase(true);
            }



            {
                List<Entity> eList = GetPxObjects(_DNrohr, _BiegeRadius, _DNmuffe, _lengthMuffe, _winkel);
                foreach (Entity ent in eList)
                {
                    btr.dtAppendEntity(tr, ent);
                }
            }
        }



        /// <summary>
        /// Selects with a 10 by 10 window centred on the origin, from (-5,-5,0) to (5,5,0). If
        /// anything is found, it shows the count and stops; otherwise it prints p1.X, which is 5.
        /// </summary>
        static void _ed_PromptingForPoint(object sender, PromptPointOptionsEventArgs e)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            Point3d p = new Point3d(0, 0, 0);
            Point3d p1 = p.Add(new Vector3d(5, 5, 0));
            Point3d p2 = p.Add(new Vector3d(-5, -5, 0));

            ObjectIdCollection selected = ed.dtSelectWindow(p2, p1, true);
            if (selected != null && selected.Count > 0)
            {
                Application.ShowAlertDialog(selected.Count.ToString());
                return;
            }


            ed.WriteMessage("\n" + p1.X.ToString());
        }

        /// <summary>
        /// Stores the latest cursor point computed during the drag in shared state on mInitialize,
        /// where other code can read it while the jig runs.
        /// </summary>
        static void _ed_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            mInitialize._ByMouseComputedPoint = e.Context.ComputedPoint;
        }

        static void _ed_Dragging(object sender, DraggingEventArgs e)
        {
        }

    }
}
