/*
 * Builds a 3D railing as a list of solids: a handrail, evenly spaced knee rails and round posts,
 * all following the slope from a start point to an end point. The constructor copies the sizes
 * from a GeländerData object. DrawAsComplexBauteilByLength then computes the slope, extrudes
 * circles, places the pieces and stores the vertical rise in _hoehe. GetBlockName reads that rise,
 * so it describes the last drawn run and belongs after drawing. The view overrides return empty
 * lists, and the remaining overrides give fixed offsets and a center point taken from the post
 * radius.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using meldaNix.ToolMain;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace meldaNix.lorviRo
{
    using acMain;
    using AcObjectExtensions;
    using meldaNix.lorviRo.Bauteile.DataElements;

    class Geländer : acStbProfile
    {
        /// <summary>
        /// Vertical rise of the last drawn run, end Z minus start Z. It stays 0 until
        /// DrawAsComplexBauteilByLength runs and is read by GetBlockName.
        /// </summary>
        double _hoehe;

        /// <summary>
        /// These defaults are replaced by the constructor's GeländerData values for every instance.
        /// </summary>
        double GeländerHoehe = 1100.0;
        double GeländerPfostenRad = 24.0;
        double GeländerPfostenAbstand = 1500.0;
        int GeländerKnielauf_Anzahl = 1;

        double GeländerHandlauf_Radius = 24.0;
        double GeländerKnielauf_Radius = 13.0;


        public Geländer(GeländerData _gd)
        {
            acMain._myInit();

            GeländerHoehe = _gd.Höhe;
            GeländerKnielauf_Anzahl = _gd.Knielauf_Anzahl;
            GeländerKnielauf_Radius = _gd.Knielauf_Radius;

            GeländerHandlauf_Radius = _gd.Handlauf_Radius;
            GeländerPfostenRad = _gd.Pfosten_Radius;
            GeländerPfostenAbstand = _gd.Pfosten_MaxAbstand;
        }

        /// <summary>
        /// Expects _params[2] as the start point and _params[3] as the end point. The matrix read
        /// from _params[1] is overwritten before any use.
        /// </summary>
        public override List<Entity> DrawAsComplexBauteilByLength(List<object> _params)
        {
            Point3d location = ((Point3d)_params[2]);
            Point3d stapoint = ((Point3d)_params[3]);
            Matrix3d rotmatrix = ((Matrix3d)_params[1]);

            _hoehe = stapoint.Z - location.Z;

            double profillength;
            List<Entity> extruded_entities = new List<Entity>();

            Point3d iPointF00 = new Point3d(location.X, location.Y, 0);
            // The XY-projected run, used for the slope angle and later for spacing the posts
            // horizontally.
            Vector3d vec3dH = iPointF00.GetVectorTo(new Point3d(stapoint.X, stapoint.Y, 0));
            profillength = vec3dH.Length;

            double length3d;
            int profileInterval;
            double profileIntervalByXY;
            double profileIntervalByHO;

            length3d = location.GetVectorTo(stapoint).Length;

            double alpha;
            // Slope angle of the run. A 3000 horizontal run rising 1500 gives atan(0.5), about
            // 26.6 degrees.
            alpha = Math.Atan(_hoehe / profillength);

            Plane archPlane = new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

            extruded_entities = new List<Entity>();
            // From here on the extrusion length is the sloped 3D length, not the horizontal one.
            profillength = length3d;
            // Rotating by 90° minus alpha about X maps the local Z axis to (0, -cos alpha, sin
            // alpha). Straight Z extrusions therefore follow the slope toward -Y, the same
            // direction the posts are offset below.
            rotmatrix = Matrix3d.Rotation((Math.PI / 2) - alpha, Vector3d.XAxis, Point3d.Origin);

            //Für Handlauf
            using (Circle createdCircle = new Circle(new Point3d(0, 0, 0 - GeländerHandlauf_Radius), Vector3d.ZAxis, GeländerHandlauf_Radius))
            {
                // The circle sits one radius below the origin along Z and the length gets two
                // radii extra. Once tilted, the tube can reach one radius past each end of the
                // run.
                Solid3d createdSolid = createdCircle.dtExtrude(profillength + GeländerHandlauf_Radius * 2);
                if (createdSolid == null) { createdSolid?.Dispose(); }
                else
                {
                    createdSolid.TransformBy(rotmatrix);
                    // Lifted by the full railing height so the handrail meets the tops of the
                    // posts, which are extruded to that same height.
                    Matrix3d trans = Matrix3d.Displacement(new Vector3d(0, 0, GeländerHoehe));
                    createdSolid.TransformBy(trans);
                    extruded_entities.Add(createdSolid);
                }
            }


            // Knee rails divide the height into Anzahl+1 equal gaps. Height 1100 with two rails
            // gives gaps of 366.67, putting the rails at 366.67 and 733.33.
            double SabstandZ = 1.0 * GeländerHoehe / (GeländerKnielauf_Anzahl + 1);

            for (int iKL = 1; iKL <= GeländerKnielauf_Anzahl; iKL++)
            {
                using (Circle createdCircle = new Circle(new Point3d(0, 0, 0), Vector3d.ZAxis, GeländerKnielauf_Radius))
                {
                    Solid3d createdSolid = createdCircle.dtExtrude(profillength);
                    if (createdSolid == null) { createdSolid?.Dispose(); }
                    else
                    {
                        createdSolid.TransformBy(rotmatrix);
                        Matrix3d trans = Matrix3d.Displacement(new Vector3d(0, 0, SabstandZ * iKL));
                        createdSolid.TransformBy(trans);
                        extruded_entities.Add(createdSolid);
                    }
                }
            }


            using (Circle createdCircleP = new Circle(new Point3d(0, 0, 0), Vector3d.ZAxis, GeländerPfostenRad))
            {
                // This first post stands at the origin. The sloped posts are only created when
                // this extrusion succeeds.
                Solid3d createdSolid = createdCircleP.dtExtrude(GeländerHoehe);
                if (createdSolid == null) { createdSolid?.Dispose(); }
                else
                {
                    extruded_entities.Add(createdSolid);
                    // Number of post gaps along the sloped length. A length of 4000 with a maximum
                    // spacing of 1500 gives floor(2.67)+1 = 3 gaps, so 4 posts including the
                    // first.
                    profileInterval = (Convert.ToInt16(Math.Floor(profillength / GeländerPfostenAbstand))) + 1;
                    profileIntervalByXY = vec3dH.Length / profileInterval;
                    // Each gap adds an equal share of the horizontal run and of the rise, so the
                    // post feet follow the sloped line.
                    profileIntervalByHO = _hoehe / profileInterval;

                    for (int profileCounter = 1; profileCounter <= profileInterval; profileCounter++)
                    {
                        // Post k moves k gaps toward -Y and up by k share of the rise. The last
                        // post ends exactly at the full run and rise.
                        Matrix3d trans = Matrix3d.Displacement(new Vector3d(0, 0 - (profileCounter * profileIntervalByXY), (profileCounter * profileIntervalByHO)));

                        Solid3d createdSolid1 = createdCircleP.dtExtrude(GeländerHoehe);

                        if (createdSolid1 == null) { createdSolid1?.Dispose(); }
                        else
                        {
                            createdSolid1.TransformBy(trans);
                            extruded_entities.Add(createdSolid1);
                        }
                    }


                }
            }

            // Layer 0, ByBlock linetype and ByBlock color let a block reference containing these
            // solids control how they display.
            Color c1 = Color.FromColorIndex(ColorMethod.ByBlock, 0);
            foreach (Entity ent in extruded_entities)
            {
                ent.LayerId = mInitialize._db.LayerZero;
                ent.LinetypeId = mInitialize._db.ByBlockLinetype;
                ent.Color = c1;
            }

            return extruded_entities;
        }


        /// <summary>
        /// No front view geometry is produced. Like the other view methods below, it returns a new
        /// empty list.
        /// </summary>
        public override List<Entity> GetViewFront(Point3d _base)
        {
            List<Entity> _deletelist = new List<Entity>();
            return _deletelist;
        }

        private List<Entity> GetSideView1(Point3d _base, Vector3d _Richtung, double _length)
        {
            return new List<Entity>();
        }

        public override List<Entity> GetViewLeft(Point3d _base, Vector3d _Richtung, double _length)
        {
            return new List<Entity>();
        }
        public override List<Entity> GetViewRight(Point3d _base, Vector3d _Richtung, double _length)
        {
            return new List<Entity>();
        }

        public override List<Entity> GetViewTop(Point3d _base, Vector3d _Richtung, double _length)
        {
            return new List<Entity>();
        }
        public override List<Entity> GetViewBottom(Point3d _base, Vector3d _Richtung, double _length)
        {
            return new List<Entity>();
        }

        /// <summary>
        /// Encodes the run length, the rise from the last drawing, the floored railing height, the
        /// floored post spacing and the rail count. For example, length 4000, rise 1500.5, height
        /// 1100, spacing 1500 and one rail give GELÄNDERx4000.00x1500.50x1100x1500x1.
        /// </summary>
        public override string GetBlockName(double _Length)
        {
            string _myname = "GELÄNDER";
            // The invariant culture keeps a dot as the decimal separator whatever the user's
            // locale.
            _myname += "x" + _Length.ToString("00.00", CultureInfo.InvariantCulture);
            _myname += "x" + _hoehe.ToString("00.00", CultureInfo.InvariantCulture);
            _myname += "x" + Convert.ToInt32(Math.Floor(GeländerHoehe));
            _myname += "x" + Convert.ToInt32(Math.Floor(GeländerPfostenAbstand));
            _myname += "x" + GeländerKnielauf_Anzahl.ToString();
            return _myname;
        }

        /// <summary>
        /// Three insertion offsets along X: none for Z, one post radius to the left for L, and one
        /// to the right for R.
        /// </summary>
        public override Dictionary<string, Matrix3d> GetBaseVectors()
        {
            Dictionary<string, Matrix3d> _myReturns = new Dictionary<string, Matrix3d>();

            _myReturns.Add("Z", Matrix3d.Displacement(new Vector3d(0, 0, 0)));
            _myReturns.Add("L", Matrix3d.Displacement(new Vector3d(0-GeländerPfostenRad, 0, 0)));
            _myReturns.Add("R", Matrix3d.Displacement(new Vector3d(0+GeländerPfostenRad, 0, 0)));


            return _myReturns;
        }

        /// <summary>
        /// Returns an empty dictionary; no option is added to it.
        /// </summary>
        public override Dictionary<string, PropertyInfo> GetOtherOptions()
        {
            Dictionary<string, PropertyInfo> _options = new Dictionary<string, PropertyInfo>();


            PropertyInfo[] listOfProperties = typeof(Treppe).GetProperties();

            return _options;
        }

        /// <summary>
        /// Lies one post radius along X from the origin, matching the R offset in GetBaseVectors.
        /// </summary>
        public override Point3d GetCenterPoint()
        {
            return new Point3d(GeländerPfostenRad, 0, 0);
        }
    }
}
