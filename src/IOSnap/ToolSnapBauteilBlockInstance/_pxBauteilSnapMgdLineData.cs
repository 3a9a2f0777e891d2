/*
 * Holds snap state shared between object-snap callbacks. pxAxis collects point pairs. The two
 * static holders keep the last component or line snap results, a layer name, a DNN value, axes and
 * snap points for later reads. The statics start as null, false, layer "0" and 0, and keep their
 * values until a caller changes them.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;

namespace meldaNix.ToolMain
{
    using AcObjectExtensions;

    /// <summary>
    /// Container für Bauteilkoordinaten eines OSNAPS
    /// </summary>
    class pxAxis
    {
        /// <summary>
        /// Each pair is one axis stored as a start and end point. AddAxe does not filter
        /// duplicates.
        /// </summary>
        List<KeyValuePair<Point3d, Point3d>> _Axen;
        public List<KeyValuePair<Point3d, Point3d>> Axen { get { return _Axen; } set { _Axen = value; } }
        public pxAxis()
        {
            _Axen = new List<KeyValuePair<Point3d, Point3d>>();
        }
        public void AddAxe(Point3d _p1, Point3d _p2)
        {
            _Axen.Add(new KeyValuePair<Point3d, Point3d>(_p1, _p2));
        }
        public void Clear()
        {
            _Axen.Clear();
        }
        public bool ContainsAxe(Point3d _p1, Point3d _p2)
        {
            bool bResult = false;
            foreach (var kvp in _Axen)
            {
                // Matches in either direction, so an axis stored as (A,B) is also found when asked
                // for (B,A). The first match ends the search, and an empty list yields false.
                if ((kvp.Key.dtIsEqualTo(_p1) && kvp.Value.dtIsEqualTo(_p2))
                    || (kvp.Key.dtIsEqualTo(_p2) && kvp.Value.dtIsEqualTo(_p1)))
                {
                    bResult = true;
                    break;
                }
            }
            return bResult;
        }
    }

    /// <summary>
    /// Container für Bauteilkoordinaten eines OSNAPS
    /// </summary>
    static class pxSnappedBauteilPoints
    {
        public static SnapPXBauteilResult CurrentSnapBauteilResult = null;
        public static bool IsValid = false;
        public static string LayerName = "0";
        public static double DNN = 0;
        public static pxAxis BauteilAxen = new pxAxis();
        public static Point3dCollection CurrentSnapPoints = new Point3dCollection();
    }
    /// <summary>
    /// Container für eine Linienkoordinaten eines OSNAPS
    /// </summary>
    static class pxSnappedLinePoints
    {
        public static SnapPXLineResult CurrentSnapLineResult = null;
        public static SnapPX2LinesResult CurrentSnap2LinesResult = null;
        public static bool OneLineSnap = false;
        public static bool TwoLinesSnap = false;
        public static string LayerName = "0";
        public static double DNN = 0;
        public static pxAxis BauteilAxen = new pxAxis();
        public static Point3dCollection CurrentSnapPoints = new Point3dCollection();
    }
}
