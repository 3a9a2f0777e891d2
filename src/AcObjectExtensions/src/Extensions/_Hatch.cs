/*
 * Turns the boundary loops of a hatch into other entities, either as polylines or as one combined
 * Region. Both methods walk the loops by index and branch on whether a loop is stored as a bulge
 * polyline or as a list of 2D curves. Polyline loops are rebuilt directly from their vertices and
 * bulges. Curve loops are sampled or converted segment by segment and then joined. The dt-prefixed
 * helpers called here for point conversion, polyline creation and joining live in other parts of
 * the extension set.
 */
using System.Collections.Generic;//功能組件用模組
using System;

using Autodesk.AutoCAD.DatabaseServices;                                    //CAD用模組
using Autodesk.AutoCAD.Geometry;


/********************************************************
    加強欄位功能集合                    
    
    ●  類型對像：  填充物件（Pattern）
*********************************************************/
namespace AcObjectExtensions
{
    internal static class _Hatch
    {

        /// <summary>
        /// 將Hatch的邊界轉成多段線
        /// 思路：Line則連接成一段多段線；PolyLine只是閉合多段線；弧線/橢圓就真的常成多段線
        /// </summary>
        /// <param name="_hatch"></param>
        /// <returns></returns>
        internal static DBObjectCollection dtGetBoundaryAsPolylines(this Hatch _hatch)
        {
            // Receives at most one polyline per loop, in loop order; a hatch with no loops gives
            // an empty collection.
            DBObjectCollection POLINES = new DBObjectCollection();                                              //設置回傳用資料
            for (int i = 0; i < _hatch.NumberOfLoops; i++)                                                    //遍歷所有邊
            {
                HatchLoop loop = _hatch.GetLoopAt(i);                                                       //獲取填充的邊線
                if (loop.IsPolyline)
                {                                                                                           //多段線的狀況
                    var pts = new Point3dCollection();
                    var bus = new DoubleCollection();
                    foreach (BulgeVertex BUL in loop.Polyline)
                    {                                                                                           //取得多段線的點並加入清單
                        pts.Add(BUL.Vertex.dtToPoint3d());
                        bus.Add(BUL.Bulge);
                    }
                    // Built as a closed simple 2D polyline with zero elevation and widths; the
                    // bulge list stays aligned with the vertex list so each arc segment keeps its
                    // curvature.
                    var pl = new Polyline2d(Poly2dType.SimplePoly, pts, 0, true, 0, 0, bus);                 //生成一條Polyline2d
                    POLINES.Add(pl);
                }
                else                                                                                        //曲線狀況
                {
                    // Stays null only while the first segment is processed, which is what makes
                    // all of the first segment's points key vertices and its polyline the base
                    // that later pieces are joined onto.
                    Polyline2d lastPline = null;                                                            //上一條Pline
                    // Collects sampled curve pieces that failed to join onto the base polyline.
                    List<Polyline2d> POLOW = new List<Polyline2d>();                                        //故障的LIST(接不起來)
                    // Fallback outline: all points of the first segment, plus the end points of
                    // every later segment whose join fails.
                    Point3dCollection keyVertex = new Point3dCollection();                                  //斷點的關鍵點
                    foreach (Curve2d seg in loop.Curves)
                    {                                                            //遍歷邊界路徑中的所有曲線
                        Point3dCollection SGVX = new Point3dCollection();                                   //曲線分割後的點

                        // GetSamplePoints spaces points evenly over the parameter range, including
                        // both ends, so a straight segment needs only its 2 end points while any
                        // other curve gets 33 points, i.e. 32 chords.
                        foreach (Point2d pt in seg.GetSamplePoints(seg is LineSegment2d ? 2 : 33))
                        {             //由起點參數往終點參數取點（含終點）
                            SGVX.Add(pt.dtToPoint3d());                                                     //將分割點以3D點形式加入清單
                            if (lastPline == null) keyVertex.Add(pt.dtToPoint3d());                           //第一段曲線的點加入關鍵點
                        }
                        Polyline2d PL = SGVX.dtCreatePolyline2dBy();                                        //點清單直接成多段線
                        // Forced open so that later segments can be joined at its ends.
                        PL.Closed = false;
                        if (lastPline == null) { lastPline = PL; }                                          //第一次時當作初始的連接線段
                        else
                        {
                            try
                            {
                                // When the new piece does not meet the current end, the join
                                // throws and the catch keeps that geometry as key vertices
                                // instead.
                                lastPline.JoinEntity(PL);                                                    //嘗試加入新的線段
                            }
                            catch
                            {                                                                                   //接合失敗時
                                if (SGVX.Count == 2)
                                {
                                    keyVertex.Add(SGVX[1]);                                                     //若為直線則以終點為新的關鍵點
                                }
                                else
                                {
                                    // Skips index 0, the curve's start point, and adds the
                                    // remaining 32 samples.
                                    for (int k = 1; k < SGVX.Count; k++) keyVertex.Add(SGVX[k]);                //若為曲線則其點為新的關鍵點
                                    POLOW.Add(PL);                                                              //若為曲線則短段記錄
                                }
                            }
                        }
                    }
                    //關鍵點處理
                    if (keyVertex.Count - 1 > lastPline.EndParam)
                    {                                                      //關鍵點數比線段長時
                        // Reached when the key vertices span more segments than the joined
                        // polyline's end parameter, meaning joins failed. For example, a first
                        // line gives 2 key vertices and two failed later lines add 2 more end
                        // points, so the key vertices span 3 segments. The unjoined base still
                        // ends at parameter 1, so it is replaced.
                        lastPline = keyVertex.dtCreatePolyline2dBy();                                                  //以關鍵點生成一條新的多段線
                    }
                    //生成多段線
                    if (lastPline != null) POLINES.Add(lastPline);                                                  //將線段推入新清單
                }
            }
            return POLINES;
        }

        /// <summary>
        /// 將Hatch內容轉成Region 
        /// 2018/11/11修正：可能多筆形成Region，但沒合併的問題
        /// </summary>
        /// <param name="_hatch"></param>
        /// <returns></returns>
        internal static Region dtConvertToRegion(this Hatch _hatch)
        {
            // Loops flagged External or Outermost go to OuterLoops and all others to InnerLoops;
            // this split decides union versus subtraction at the end.
            List<Region> OuterLoops = new List<Region>();                                                        //區域物件
            List<Region> InnerLoops = new List<Region>();
            for (int i = 0; i < _hatch.NumberOfLoops; i++)  //遍歷所有邊
            {
                var loop = _hatch.GetLoopAt(i);//獲取填充的邊線
                if (loop.IsPolyline)
                {
                    var pts = new Point3dCollection();
                    var bus = new DoubleCollection();
                    foreach (BulgeVertex BUL in loop.Polyline)
                    {                                                                                           //取得多段線的點並加入清單
                        pts.Add(BUL.Vertex.dtToPoint3d());
                        bus.Add(BUL.Bulge);
                    }
                    Polyline2d pl = new Polyline2d(Poly2dType.SimplePoly, pts, 0, true, 0, 0, bus);                 //將Polyline轉成Polyline2d
                    Region rg = pl.dtConvertToRegion();                                                       //Polyline2d再轉成Region  
                    if ((loop.LoopType & (HatchLoopTypes.External | HatchLoopTypes.Outermost)) != 0) OuterLoops.Add(rg); //區域依邊界型態加入外圍/內圍清單
                    else InnerLoops.Add(rg);
                }
                else
                {
                    DBObjectCollection collect = new DBObjectCollection();                                      //CAD物件組，以放線段
                    foreach (Curve2d seg in loop.Curves)
                    {                                                                                   //遍歷邊界路徑中的所有曲線
                        // Exact type comparisons, so only LineSegment2d itself becomes a Line and
                        // only CircularArc2d itself becomes an Arc; every other curve type falls
                        // through to sampling.
                        if (seg.GetType() == typeof(LineSegment2d))
                        {                                                                           //直線
                            LineSegment2d LS = (LineSegment2d)seg;
                            Line LE = new Line(LS.StartPoint.dtToPoint3d(), LS.EndPoint.dtToPoint3d());            //新增對應的直線
                            collect.Add(LE);
                        }
                        else if (seg.GetType() == typeof(CircularArc2d))
                        {                                                                 //曲線
                            CircularArc2d AS = (CircularArc2d)seg;
                            // An AutoCAD Arc runs counter-clockwise from its start angle to its
                            // end angle, so for a clockwise hatch arc the start angle is taken
                            // from its end point, and the same points are covered.
                            double SA = ((AS.IsClockWise ? AS.EndPoint : AS.StartPoint) - AS.Center).Angle;         //逆時針起點的角度（相對X軸）
                            double SW = AS.EndAngle - AS.StartAngle;                                                  //圓心角
                            // A full sweep would give an Arc whose start and end coincide, so it
                            // is split in two. With SA = 0, the first arc covers 0 to π, then SA
                            // becomes π and the arc below covers π to 2π. The 1e-9 tolerance
                            // catches sweeps that fall just short of 2π through rounding.
                            if (SW >= 2 * Math.PI - 1e-9)
                            {                                                                                       //整圓：分成兩個半圓
                                collect.Add(new Arc(AS.Center.dtToPoint3d(), AS.Radius, SA, SA + Math.PI));
                                SA += Math.PI; SW = Math.PI;
                            }
                            Arc AR = new Arc(AS.Center.dtToPoint3d(), AS.Radius, SA, SA + SW);                        //新增對應的曲線
                            collect.Add(AR);
                        }
                        else
                        {                                                                                   //橢圓/樣條：取點成直線段
                            // Ellipses and splines become straight chords between 33 evenly
                            // parameterised samples, so the region only approximates them.
                            Point2d[] SP = seg.GetSamplePoints(33);
                            for (int k = 1; k < SP.Length; k++) collect.Add(new Line(SP[k - 1].dtToPoint3d(), SP[k].dtToPoint3d()));
                        }
                    }
                    var Joindclct = collect.dtJoinToPolyLine();                                                 //將多段曲線組成多段線
                    try
                    {
                        // CreateFromCurves needs curves that enclose an area. Only the first
                        // returned region is kept. If it throws, or returns nothing so that
                        // regions[0] throws, the empty catch drops this loop and the result is
                        // built from the remaining loops.
                        var regions = Region.CreateFromCurves(Joindclct);
                        var region = (Region)regions[0];
                        if ((loop.LoopType & (HatchLoopTypes.External | HatchLoopTypes.Outermost)) != 0) OuterLoops.Add(region);
                        else InnerLoops.Add(region);
                    }
                    catch { }//有可能在邊組成Region時就失敗
                }
            }

            //外圍區域聯集，內圍區域差集
            if (OuterLoops.Count > 0)
            {
                // The first outer region becomes the result, the other outer regions are united
                // into it, and then every inner region is subtracted. With no outer loops at all,
                // null is returned even if inner loops exist.
                Region OuterRegion = OuterLoops[0]; OuterLoops.RemoveAt(0);
                foreach (Region OL in OuterLoops) OuterRegion.BooleanOperation(BooleanOperationType.BoolUnite, OL);
                foreach (Region IL in InnerLoops) OuterRegion.BooleanOperation(BooleanOperationType.BoolSubtract, IL);

                return OuterRegion;
            }
            else return null;
        }


    }
}
