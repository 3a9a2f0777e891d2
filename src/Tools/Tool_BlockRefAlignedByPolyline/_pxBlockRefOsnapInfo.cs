/*
 * Supplies object-snap callbacks that build snap points and record the active kind of snap in the
 * shared static CurrentSnap, which the placement jig reads in Update. Block reference snaps reuse
 * one component result. Line snaps feed both a one-line and a two-lines result and pick the
 * two-lines one when it reports valid. Curve and polyline snaps only add quarter points.
 * ResetOsnapInfo drops every cached result so the next callbacks create fresh ones.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace meldaNix.ToolMain
{
    public class pxBlockRefOsnapInfo
    {
        public static Snapresult CurrentSnap = null;
        private static SnapPXBauteilResult CurrentSnapBauteilResult = null;
        private static SnapPXLineResult CurrentSnapLineResult = null;
        private static SnapPX2LinesResult CurrentSnap2LinesResult = null;

        public void SnapInfoBlockReference(ObjectSnapContext context, ObjectSnapInfo result)
        {
            // Clears line highlights and ids left by a previous line-based snap, so switching to a
            // block reference leaves no line highlighted.
            if (CurrentSnap != null)
            {
                if (CurrentSnap.GetType() == typeof(SnapPXLineResult))
                {
                    ((SnapPXLineResult)CurrentSnap).Line1.Unhighlight();
                    ((SnapPXLineResult)CurrentSnap).Line1Id = ObjectId.Null;
                }
                if (CurrentSnap.GetType() == typeof(SnapPX2LinesResult))
                {
                    ((SnapPX2LinesResult)CurrentSnap).Line1.Unhighlight();
                    ((SnapPX2LinesResult)CurrentSnap).Line2.Unhighlight();
                    ((SnapPX2LinesResult)CurrentSnap).Line1Id = ObjectId.Null;
                    ((SnapPX2LinesResult)CurrentSnap).Line2Id = ObjectId.Null;
                }
            }
            // The component result is created once and then reused across calls until
            // ResetOsnapInfo clears it.
            if (CurrentSnapBauteilResult == null)
                CurrentSnapBauteilResult = new SnapPXBauteilResult();

            CurrentSnapBauteilResult.AddNewSnap(ref context, ref result);
            CurrentSnap = CurrentSnapBauteilResult;
        }

        public void SnapInfoLine(ObjectSnapContext context, ObjectSnapInfo result)
        {
            if (CurrentSnap != null)
            {
                if (CurrentSnap.GetType() == typeof(SnapPXLineResult))
                {
                ((SnapPXLineResult)CurrentSnap).Line1.Unhighlight();
                ((SnapPXLineResult)CurrentSnap).Line1Id = ObjectId.Null;
                }

            }
            // The previous highlight is removed even when this check returns early. Lines outside
            // model space leave CurrentSnap unchanged, and the comparison ignores case.
            if (context.PickedObject.BlockName.ToUpper() != BlockTableRecord.ModelSpace.ToUpper())
                return;
            if (CurrentSnap2LinesResult == null)
                CurrentSnap2LinesResult = new SnapPX2LinesResult();

            if (CurrentSnapLineResult == null)
                CurrentSnapLineResult = new SnapPXLineResult();

            // Both results are fed the same snap, so either one can be selected below without
            // running the callback again.
            CurrentSnap2LinesResult.AddNewSnap(ref context, ref result);
            CurrentSnapLineResult.AddNewSnap(ref context, ref result);

            if (CurrentSnap2LinesResult.IsValid)
            {
                CurrentSnap = CurrentSnap2LinesResult;
            }
            else
            {
                CurrentSnap = CurrentSnapLineResult;
            }
        }
        public void SnapInfoCurve(ObjectSnapContext context, ObjectSnapInfo result)
        {
            Curve objCurve = context.PickedObject as Curve;
            if (objCurve == null)
                return;
            double d1 = objCurve.StartParam;
            double d2 = objCurve.EndParam;
            // Snap points go at 25% and 75% of the parameter range. For StartParam 0 and EndParam
            // 4 they fall at parameters 1 and 3. A quarter parameter of exactly 0 uses the start
            // point instead.
            double d3 = d1 + (d2 - d1) * 0.25;
            Point3d pt = objCurve.StartPoint;
            if (d3 != 0)
                pt = objCurve.GetPointAtParameter(d3);
            result.SnapPoints.Add(pt);
            d3 = d1 + (d2 - d1) * 0.75;
            // A failure while evaluating the 75% point is swallowed, leaving only the first point.
            try
            {
                pt = objCurve.GetPointAtParameter(d3);
                result.SnapPoints.Add(pt);
            }
            catch { }
            // Closed curves also snap to their start point, which is also their end.
            if (objCurve.Closed)
            {
                pt = objCurve.StartPoint;
                result.SnapPoints.Add(pt);
            }
        }
        public void SnapInfoPolyline(ObjectSnapContext context, ObjectSnapInfo result)
        {
            Polyline objPoly = context.PickedObject as Polyline;
            if (objPoly == null)
                return;
            double dStartSegment = objPoly.StartParam;
            double dEndSegment = objPoly.EndParam;
            double dCurrentStartSegment = dStartSegment;
            // One iteration per unit of parameter. For StartParam 0 and EndParam 2, the points lie
            // at 0.25, 0.75, 1.25 and 1.75, a quarter and three quarters into each segment.
            for (double i = dCurrentStartSegment + 1; i <= dEndSegment; i++)
            {
                double dParameter = dCurrentStartSegment + (i - dCurrentStartSegment) * 0.25;
                Point3d pt = objPoly.GetPointAtParameter(dParameter);
                result.SnapPoints.Add(pt);
                dParameter = dCurrentStartSegment + (i - dCurrentStartSegment) * 0.75;
                pt = objPoly.GetPointAtParameter(dParameter);
                result.SnapPoints.Add(pt);
                dCurrentStartSegment = i;
            }
        }

        /// <summary>
        /// Once CurrentSnap is null, the jig's Update returns false until a new snap is recorded.
        /// </summary>
        public static void ResetOsnapInfo()
        {
            CurrentSnapBauteilResult = null;
            CurrentSnapLineResult = null;
            CurrentSnap2LinesResult = null;
            CurrentSnap = null;

        }
    }
}
