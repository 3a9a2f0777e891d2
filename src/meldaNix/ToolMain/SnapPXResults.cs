/*
 * Two object-snap result types turn a picked entity into snap points and then, once a cursor point
 * is known, into a base point and a direction, written to the inherited _BasePoint, _Target and
 * _IsValid. SnapPX2LinesResult builds up its state over successive AddNewSnap calls. It holds at
 * most two highlighted Line entities and becomes valid only once two distinct lines are held; its
 * ComputeSnapPoints reads both lines, so it depends on that state. SnapPXBauteilResult takes a
 * block reference and offers the DBPoint positions and Line ends found by exploding it. Later it
 * orients itself on the nearest such line, or on the first two points.
 */
using System.Web;
using System.Windows;
using System.ServiceModel;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using System.Windows.Interop;
using Autodesk.AutoCAD.Windows;

namespace meldaNix.ToolMain
{
    /// <summary>
    /// Pick order decides the roles: _Line1 supplies the base point and _Line2 the second
    /// direction, and re-picking a held line swaps them.
    /// </summary>
    public class SnapPX2LinesResult : Snapresult
    {
        public ObjectId Line1Id
        {
            get { return _Line1Id;}
            set {_Line1Id = value;}
        }

        public ObjectId Line2Id
        {
            get { return _Line2Id; }
            set { _Line2Id = value; }
        }

    private Autodesk.AutoCAD.DatabaseServices.Line _Line1;
    public Autodesk.AutoCAD.DatabaseServices.Line Line1
        {
            get { return _Line1; }
            set { _Line1 = value; }
        }

    private Autodesk.AutoCAD.DatabaseServices.Line _Line2;
        public Autodesk.AutoCAD.DatabaseServices.Line Line2
        {
            get { return _Line2; }
            set { _Line2 = value; }
        }


        public Point3d ComputedPoint2

        {
            get { return _ComputedPoint2; }
            set { _ComputedPoint2 = value; }
        }

        public Point3d BasePoint2
        {
            get { return _BasePoint2; }
            set { _BasePoint2 = value; }
        }

        public Vector3d Target2
        {
            get { return _Target2; }
            set { _Target2 = value; }
        }

        /// <summary>
        /// A null id means that slot holds no line yet. AddNewSnap branches on these two ids.
        /// </summary>
        private ObjectId _Line1Id = ObjectId.Null;
        private ObjectId _Line2Id = ObjectId.Null;
        private Point3d _ComputedPoint2;
        private Point3d _BasePoint2;
        private Vector3d _Target2;
        private ObjectId _LayerId;
        public ObjectId LayerId
        {
            get { return _LayerId; }
            set { _LayerId = value; }
        }

        public SnapPX2LinesResult()
        {
        }

        /// <summary>
        /// The picked object is cast to Line, so it must be a Line, or the cast throws. Its two end
        /// points are always offered as snap points, whichever branch then updates the state.
        /// </summary>
        public override void AddNewSnap(ref ObjectSnapContext context, ref ObjectSnapInfo result)
        {
            result.SnapPoints.Clear();
            result.SnapPoints.Add(((Autodesk.AutoCAD.DatabaseServices.Line)context.PickedObject).StartPoint);
            result.SnapPoints.Add(((Autodesk.AutoCAD.DatabaseServices.Line)context.PickedObject).EndPoint);

            if (_Line1Id == ObjectId.Null)
			{
                _Line1Id = context.PickedObject.ObjectId;
                _Line1 = (Autodesk.AutoCAD.DatabaseServices.Line)context.PickedObject;
				_LayerId = _Line1.LayerId;
                _Line1.Highlight();
                _IsValid = false;
				return;
			}

            if (_Line1Id != ObjectId.Null && _Line1Id == context.PickedObject.ObjectId)
            {
                _Line1Id = context.PickedObject.ObjectId;
                _Line1 = (Autodesk.AutoCAD.DatabaseServices.Line)context.PickedObject;
                _Line1.Highlight();
                return;
            }

            // A second, distinct line fills slot 2 and makes the result valid.
            if (_Line1Id != ObjectId.Null && _Line2Id == ObjectId.Null)
			{
                _Line2 = _Line1;
                _Line2Id = _Line1Id;

                _Line2Id = context.PickedObject.ObjectId;
                _Line2 = (Autodesk.AutoCAD.DatabaseServices.Line)context.PickedObject;
                _Line2.Highlight();
                _IsValid = true;
				return;
            }

            if (_Line1Id != ObjectId.Null && _Line2Id != ObjectId.Null && _Line2Id == context.PickedObject.ObjectId)
              {
                    _Line2 = _Line1;
                    _Line2Id = _Line1Id;
                
                    _Line1Id = context.PickedObject.ObjectId;
                    _Line1 = (Autodesk.AutoCAD.DatabaseServices.Line)context.PickedObject;
                    _Line1.Highlight();
				return;
			}

            if (_Line1Id != ObjectId.Null && _Line2Id != ObjectId.Null && _Line1Id != context.PickedObject.ObjectId && _Line2Id != context.PickedObject.ObjectId)
			{
                _Line1.Unhighlight();
                _Line2.Unhighlight();
				_Line1Id = ObjectId.Null;
                _Line2Id = ObjectId.Null;
                _IsValid = false;
                AddNewSnap(ref context, ref result);
			}
		}

        public override void ComputeSnapPoints(Point3d _ComputedPoint)
        {

        if (_ComputedPoint.DistanceTo(_Line1.StartPoint) > _ComputedPoint.DistanceTo(_Line1.EndPoint))
            {
                _BasePoint = _Line1.EndPoint;
                _Target = _Line1.EndPoint.GetVectorTo(_Line1.StartPoint).GetNormal();
            }
            else
            {
                _BasePoint = _Line1.StartPoint;
                _Target = _Line1.StartPoint.GetVectorTo(_Line1.EndPoint).GetNormal();
            }
            if (_ComputedPoint.DistanceTo(_Line2.StartPoint) > _ComputedPoint.DistanceTo(_Line2.EndPoint))
            {
                _Target2 = _BasePoint.GetVectorTo(_Line2.StartPoint).GetNormal();
            }
            else
            {
                _Target2 = _BasePoint.GetVectorTo(_Line2.EndPoint).GetNormal();
            }
             


	     }

	
    }

    public class SnapPXBauteilResult : Snapresult
    {
        private BlockReference _br;
        private AttributeCollection _atts;
        private ObjectId _LayerId;
        public AttributeCollection Attributes
        {
            get { return _atts; }
            set { _atts = value; }
        }

        public ObjectId LayerId
        {
            get { return _LayerId; }
            set { _LayerId = value; }
        }

        public SnapPXBauteilResult()
        {

        }

        /// <summary>
        /// The picked object must be a BlockReference. Exploding yields separate copies of its
        /// entities, which are disposed after their points are read. The result is marked valid
        /// even if no points were found.
        /// </summary>
        public override void AddNewSnap(ref ObjectSnapContext context, ref ObjectSnapInfo result)
        {
            result.SnapPoints.Clear();
            _br = (BlockReference)context.PickedObject;
            _LayerId = _br.LayerId;
            _atts = _br.AttributeCollection;
            DBObjectCollection c = new DBObjectCollection();

            _br.Explode(c);
            foreach (DBObject ob in c)
            {

                // The exact type comparison skips derived types, and nested block references are
                // not exploded further, so only the block's own top-level points and lines
                // contribute.
                if (ob.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.DBPoint))
                {
                    result.SnapPoints.Add(((Autodesk.AutoCAD.DatabaseServices.DBPoint)ob).Position);
                }
                if(ob.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line))
                {
                    Autodesk.AutoCAD.DatabaseServices.Line l = (Autodesk.AutoCAD.DatabaseServices.Line)ob;
                    result.SnapPoints.Add(l.StartPoint);
                    result.SnapPoints.Add(l.EndPoint);
                }
                ob.Dispose();
            }
            _IsValid = true;
        }

        /// <summary>
        /// The reference is exploded again on each call. Lines take precedence over points. The
        /// line whose segment passes closest to the cursor wins, and its nearer end becomes the
        /// base point. Example: segments (0,0)-(0,10) and (5,0)-(5,10) with the cursor at (4,9)
        /// pick the second one, giving base (5,10) and target (0,-1,0).
        /// </summary>
        public override void ComputeSnapPoints(Point3d _ComputedPoint)
        {

            DBObjectCollection c = new DBObjectCollection();
            _br.Explode(c);
            Point3dCollection lp = new Point3dCollection();
            // Starting at MaxValue means the first line is always accepted. The strict comparison
            // keeps the earlier line when two are equally close.
            double minDist = double.MaxValue;
            Point3d startPoint = new Point3d();
            Point3d endPoint = new Point3d();
            bool calcLine = false;
            foreach (DBObject ob in c)
            {
                if (ob.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.DBPoint))
                {
                    
                    lp.Add(((Autodesk.AutoCAD.DatabaseServices.DBPoint)ob).Position);
                }
                if (ob.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line))
                {
                    calcLine = true;
                    Line l = (Line)ob;
                    Point3d p3d = l.GetClosestPointTo(_ComputedPoint, false);
                    double d = p3d.DistanceTo(_ComputedPoint);
                    if (d < minDist)
                    {
                        minDist = d;
                        startPoint = l.StartPoint;
                        endPoint = l.EndPoint;
                    }

                }
                ob.Dispose();
            }

            if (calcLine)
            {

                if (startPoint.DistanceTo(_ComputedPoint) > endPoint.DistanceTo(_ComputedPoint))
                {
                    _BasePoint = endPoint;
                    _Target = endPoint.GetVectorTo(startPoint).GetNormal();
                }
                else
                {
                    _BasePoint = startPoint;
                    _Target = startPoint.GetVectorTo(endPoint).GetNormal();
                }
                return;
            }
            // Without lines, the first two exploded points, in explode order, define the
            // direction. With fewer than two points, the base point and target keep their previous
            // values.
            if (lp.Count > 1)
            {
                Point3d p0 = lp[0];
                if (p0.DistanceTo(_ComputedPoint) > lp[1].DistanceTo(_ComputedPoint))
                {
                    _BasePoint = lp[1];
                    _Target = lp[1].GetVectorTo(lp[0]).GetNormal();
                }
                else
                {
                    _BasePoint = lp[0];
                    _Target = lp[0].GetVectorTo(lp[1]).GetNormal();
                }
                _IsValid = true;
            }
         }
    }




}
