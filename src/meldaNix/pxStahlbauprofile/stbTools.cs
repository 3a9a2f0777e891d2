/*
 * Provides two AutoCAD commands for steel profile block references, each matched by its BENENNUNG
 * attribute against a profile catalog loaded from the data file named in the registry. CutProfiles
 * takes two picked references and finds each block definition's axis line. It builds the plane
 * that bisects the angle between the two axes in their common plane, gives each picked reference a
 * definition of its own by renaming and cloning, and slices the Solid3d objects in both
 * definitions with that plane. StretchProfile redraws one picked profile from the axis end chosen
 * by the pick point, then erases the old reference. Both save the UCS after initialising and set
 * it back before returning normally.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using static meldaNix.pxStahlbauprofile.acProfileData;
using acMain;

namespace meldaNix.pxStahlbauprofile {

  /// <summary>
  /// Static command helpers built on acMain; each command uses the shared editor, document and
  /// database held by ToolMain.mInitialize, so _myInit is called first.
  /// </summary>
  class StbTool:acMain.acMain {

    /// <summary>
    /// Miter-cuts two picked profiles against each other, using a single plane that both slices
    /// share. Nothing is changed unless both picks succeed, a BENENNUNG value is found in the
    /// catalog, and both definitions hold an axis line of non-zero length.
    /// </summary>
    public static void CutProfiles(pxRegistry.PX_RegistryRead _reg) {
      _myInit();
      Matrix3d cCs = ToolMain.mInitialize._ed.CurrentUserCoordinateSystem;
      Autodesk.AutoCAD.GraphicsSystem.Manager gMgr = ToolMain.mInitialize._doc.GraphicsManager;
      int cvport = (short)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CVPORT");
      ViewTableRecord view = ToolMain.mInitialize._ed.GetCurrentView();
      // View frame: X runs from the UCS origin to the view target, Z is the view direction, both
      // normalised, and Y is X cross Z.
      Vector3d viewXaxis = view.Target - view.Ucs.Origin;
      viewXaxis = viewXaxis.MultiplyBy(1 / viewXaxis.Length);
      Vector3d viewZaxis = view.ViewDirection;
      viewZaxis = viewZaxis.MultiplyBy(1 / viewZaxis.Length);
      Vector3d viewYaxis = viewXaxis.CrossProduct(viewZaxis);
      Matrix3d finalCs = Matrix3d.AlignCoordinateSystem(new Point3d(0, 0, 0), Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, new Point3d(0, 0, 0), viewXaxis, viewYaxis, viewZaxis);
      finalCs = finalCs.Inverse();

      PromptEntityResult bRefRS1 = AcObjectExtensions._Editor.dtEntsel(ToolMain.mInitialize._ed, "\nStahlbauprofil (1) w" + ((Char)(228)).ToString() + "hlen: ", typeof(BlockReference));
      if (bRefRS1.Status != PromptStatus.OK) return;
      PromptEntityResult bRefRS2 = AcObjectExtensions._Editor.dtEntsel(ToolMain.mInitialize._ed, "\nStahlbauprofil (2) w" + ((Char)(228)).ToString() + "hlen: ", typeof(BlockReference));
      if (bRefRS2.Status != PromptStatus.OK) return;

      String profileName = "";
      ObjectId btrId1 = ObjectId.Null;
      ObjectId btrId2 = ObjectId.Null;
      Matrix3d m1 = Matrix3d.Identity;
      Matrix3d m2 = Matrix3d.Identity;
      Autodesk.AutoCAD.Geometry.Vector3d normVec = new Vector3d(0, 0, 1);
      Vector3d v = Vector3d.ZAxis;
      // Read-only transaction, disposed without commit. If both references carry BENENNUNG, the
      // second value wins; the first is only kept when the second has none.
      using (Transaction tR = ToolMain.mInitialize._db.TransactionManager.StartTransaction()) {
        using (BlockReference bRef = (BlockReference)tR.GetObject(bRefRS1.ObjectId, OpenMode.ForRead)) {
          m1 = bRef.BlockTransform;
          btrId1 = bRef.BlockTableRecord;
          String btrName1 = bRef.Name;
          Dictionary<String, String> atts1 = AcObjectExtensions._BlockReference.dtGetAttributes(bRef, tR);
          if (atts1.ContainsKey("BENENNUNG"))
            profileName = atts1["BENENNUNG"];
        }
        using (BlockReference bRef = (BlockReference)tR.GetObject(bRefRS2.ObjectId, OpenMode.ForRead)) {
          m2 = bRef.BlockTransform;
          btrId2 = bRef.BlockTableRecord;
          String btrName2 = bRef.Name;
          Dictionary<String, String> atts2 = AcObjectExtensions._BlockReference.dtGetAttributes(bRef, tR);
          if (atts2.ContainsKey("BENENNUNG"))
            profileName = atts2["BENENNUNG"];
        }

      }
      if (profileName != "") {
        // The catalog match only gates the cut; the found profile is not used in the geometry
        // below.
        Profiles prfls = Profiles.Load(_reg.STAHLBAUPROFILESDATAFILE);
        Dictionary<Typ, List<Profil>> pDict = new Dictionary<Typ, List<Profil>>();
        pDict = Profil.GetProfilesListe(prfls, true);
        Profil prof = null;
        foreach (Typ t in pDict.Keys) {
          foreach (Profil p in pDict[t]) {
            // Names compare case-insensitively, and the first match over all types ends both
            // loops.
            if (p.getName().ToUpper() == profileName.ToUpper()) {
              prof = p;
              break;
            }
          }
          if (prof != null) break;
        }
        if (prof != null) {
          using (Transaction tr = ToolMain.mInitialize._db.TransactionManager.StartTransaction()) {
            Point3d StartPoint1 = Point3d.Origin;
            Point3d EndPoint1 = Point3d.Origin;
            Point3d StartPoint2 = Point3d.Origin;
            Point3d EndPoint2 = Point3d.Origin;
            GetStartEndPointByProfile(tr, btrId1, out StartPoint1, out EndPoint1);
            GetStartEndPointByProfile(tr, btrId2, out StartPoint2, out EndPoint2);
            // A definition without any Line leaves both points at the origin, so its length is 0
            // within 1e-05 and the whole cut is skipped.
            if (!csExtensions._Double.dtEqual(StartPoint1.DistanceTo(EndPoint1), 0, 1e-05) && !csExtensions._Double.dtEqual(StartPoint2.DistanceTo(EndPoint2), 0, 1e-05)) {
              Point3d pickedPoint = bRefRS1.PickedPoint;
              // Axis ends are taken from block definition space into world space through each
              // reference's BlockTransform.
              StartPoint1 = StartPoint1.TransformBy(m1);
              EndPoint1 = EndPoint1.TransformBy(m1);
              StartPoint2 = StartPoint2.TransformBy(m2);
              EndPoint2 = EndPoint2.TransformBy(m2);
              // The plane passes through the midpoint of axis 1, its foot on the extended axis 2,
              // and the end of axis 2, so both axes lie in or near it; change maps world
              // coordinates into that plane.
              Point3d m = AcObjectExtensions._Point.dtGetMidPointTo(StartPoint1, EndPoint1);
              Point3d clPoint = Point3d.Origin;
              using (Line l = new Line(StartPoint2, EndPoint2)) {
                clPoint = l.GetClosestPointTo(m, true);
              }
              Plane plane = new Plane(m, clPoint, EndPoint2);

              Matrix3d change = Matrix3d.WorldToPlane(plane);

              Point3d pS1 = StartPoint1.TransformBy(change);
              Point3d pS2 = EndPoint1.TransformBy(change);
              Point3d pB1 = StartPoint2.TransformBy(change);
              Point3d pB2 = EndPoint2.TransformBy(change);
              // Flattening to 2D drops any offset off the plane, so the two axes always meet in
              // one point unless they are parallel.
              pS1 = AcObjectExtensions._Point.dtToPoint3d(AcObjectExtensions._Point.dtToPoint2d(pS1));
              pS2 = AcObjectExtensions._Point.dtToPoint3d(AcObjectExtensions._Point.dtToPoint2d(pS2));
              pB1 = AcObjectExtensions._Point.dtToPoint3d(AcObjectExtensions._Point.dtToPoint2d(pB1));
              pB2 = AcObjectExtensions._Point.dtToPoint3d(AcObjectExtensions._Point.dtToPoint2d(pB2));
              Point3d crossSS1BB1 = AcObjectExtensions._MATH.dtInters(pS1, pS2, pB1, pB2, true);
              Matrix3d matxToZero = Matrix3d.Displacement(crossSS1BB1.GetAsVector());
              // Unit directions from the intersection toward each profile's midpoint, scaled to
              // length 100. For example, directions (1,0) and (0,1) give end points (100,0) and
              // (0,100), their midpoint (50,50), and a normalised bisector of about (0.707,0.707).
              Vector3d vStoSS1 = crossSS1BB1.GetVectorTo(AcObjectExtensions._Point.dtGetMidPointTo(pS1, pS2)).GetNormal();
              Vector3d VS = vStoSS1.MultiplyBy(100);
              Vector3d vStoBB1 = crossSS1BB1.GetVectorTo(AcObjectExtensions._Point.dtGetMidPointTo(pB1, pB2)).GetNormal();
              Vector3d VB = vStoBB1.MultiplyBy(100);
              crossSS1BB1.TransformBy(matxToZero);
              Point3d vEndPoint = AcObjectExtensions._Point.dtGetMidPointTo(crossSS1BB1.Add(VS), crossSS1BB1.Add(VB));
              Vector3d vv = crossSS1BB1.GetVectorTo(vEndPoint);
              Vector3d Yaxis = vv.GetNormal();
              // The cross product of two in-plane vectors points along the plane normal, so each
              // cutting plane spans the bisector and that normal and stands upright on the common
              // plane.
              Vector3d Xaxis = VS.CrossProduct(VB);
              v = normVec;
              v.Negate();
              // Both planes hold the same points but swap their axes, so their normals are
              // opposite and the two solids are trimmed from opposite sides.
              Plane plane1 = new Plane(crossSS1BB1, Yaxis, Xaxis);
              Plane plane2 = new Plane(crossSS1BB1, Xaxis, Yaxis);
              plane2.TranslateBy(normVec);

              // Each plane goes back to world space and then into its own block's definition
              // space, because Slice works on the solids stored in the definition.
              plane1.TransformBy(change.Inverse());

              plane2.TransformBy(change.Inverse());

              plane1.TransformBy(m1.Inverse());
              plane2.TransformBy(m2.Inverse());

              // Isolates the picked reference: the original definition is renamed and sliced, and
              // a clone under the old name takes over every other reference.
              if (btrId1 != ObjectId.Null) {
                String btrName = "";
                ObjectIdCollection bRefs = new ObjectIdCollection();
                using (BlockTableRecord btr = (BlockTableRecord)tr.GetObject(btrId1, OpenMode.ForWrite)) {
                  bRefs = btr.GetBlockReferenceIds(true, false);
                  btrName = btr.Name;
                  String basisName = "";
                  int i = 1;
                  // A name ending in _g plus three digits is counted up, so HEB_g004 tries
                  // HEB_g005; any other name starts at base_g001. The loop then counts on until it
                  // finds a free name, and numbers above 999 produce four digits.
                  if (Autodesk.AutoCAD.Internal.Utils.WcMatch(btrName, "*_g###")) {
                    String sI = btrName.Substring(btrName.Length - 3);
                    i = Convert.ToInt32(sI);
                    i++;
                    basisName = btrName.Substring(0, btrName.Length - 3);
                  }
                  else
                    basisName = btrName + "_g";
                  String newBlockName = basisName;
                  newBlockName = basisName + i.ToString().PadLeft(3, '0');
                  while (AcObjectExtensions._Database.dtBlockExists(ToolMain.mInitialize._db, tr, newBlockName, true)) {
                    i++;
                    newBlockName = basisName + i.ToString().PadLeft(3, '0');
                  }
                  // The rename must happen before the clone, so the old name is free for the clone
                  // to take.
                  btr.Name = newBlockName;
                }
                ObjectId btrId = ObjectId.Null;
                using (BlockTableRecord btr = (BlockTableRecord)tr.GetObject(btrId1, OpenMode.ForRead)) {
                  btrId = AcObjectExtensions._BlockTableRecord.dtCloneBlockTableRecord(btr, tr, btrName);
                }
                // The picked reference stays on the renamed original. If the second pick shared
                // this definition, it moves to the clone and btrId2 follows, so the second cut
                // does not reach the first definition.
                bRefs.Remove(bRefRS1.ObjectId);
                if (bRefs.Contains(bRefRS2.ObjectId))
                  btrId2 = btrId;
                foreach (ObjectId bRsId in bRefs) {
                  using (BlockReference bR = (BlockReference)tr.GetObject(bRsId, OpenMode.ForWrite, true, true)) {
                    bR.BlockTableRecord = btrId;
                  }
                }
                // Marks the picked reference's graphics as changed, since only its definition's
                // content changed.
                using (BlockReference bRs1 = (BlockReference)tr.GetObject(bRefRS1.ObjectId, OpenMode.ForWrite, true, true)) {
                  bRs1.RecordGraphicsModified(true);
                }
              }

              // Only objects whose exact type is Solid3d are sliced; each is opened for read and
              // upgraded just before slicing.
              using (BlockTableRecord btr = (BlockTableRecord)tr.GetObject(btrId1, OpenMode.ForRead)) {
                foreach (ObjectId o in btr) {
                  using (DBObject ob = tr.GetObject(o, OpenMode.ForRead)) {
                    if (ob.GetType() == typeof(Solid3d)) {
                      ob.UpgradeOpen();
                      ((Solid3d)ob).Slice(plane1);
                    }
                  }
                }
              }
              // Same isolation as for the first profile, applied to the second definition, which
              // may be the clone made above.
              if (btrId2 != ObjectId.Null) {
                String btrName = "";
                ObjectIdCollection bRefs = new ObjectIdCollection();
                using (BlockTableRecord btr = (BlockTableRecord)tr.GetObject(btrId2, OpenMode.ForWrite)) {
                  bRefs = btr.GetBlockReferenceIds(true, false);
                  btrName = btr.Name;
                  String basisName = "";
                  int i = 1;
                  if (Autodesk.AutoCAD.Internal.Utils.WcMatch(btrName, "*_g###")) {
                    String sI = btrName.Substring(btrName.Length - 3);
                    i = Convert.ToInt32(sI);
                    i++;
                    basisName = btrName.Substring(0, btrName.Length - 3);
                  }
                  else
                    basisName = btrName + "_g";
                  String newBlockName = basisName;
                  newBlockName = basisName + i.ToString().PadLeft(3, '0');
                  while (AcObjectExtensions._Database.dtBlockExists(ToolMain.mInitialize._db, tr, newBlockName, true)) {
                    i++;
                    newBlockName = basisName + i.ToString().PadLeft(3, '0');
                  }
                  btr.Name = newBlockName;
                }
                ObjectId btrId = ObjectId.Null;
                using (BlockTableRecord btr = (BlockTableRecord)tr.GetObject(btrId2, OpenMode.ForRead)) {
                  btrId = AcObjectExtensions._BlockTableRecord.dtCloneBlockTableRecord(btr, tr, btrName);
                }
                bRefs.Remove(bRefRS2.ObjectId);
                foreach (ObjectId bRsId in bRefs) {
                  using (BlockReference bR = (BlockReference)tr.GetObject(bRsId, OpenMode.ForWrite, true, true)) {
                    bR.BlockTableRecord = btrId;
                  }
                }
                using (BlockReference bRs2 = (BlockReference)tr.GetObject(bRefRS2.ObjectId, OpenMode.ForWrite, true, true)) {
                  bRs2.RecordGraphicsModified(true);
                }
              }
              using (BlockTableRecord btr = (BlockTableRecord)tr.GetObject(btrId2, OpenMode.ForRead)) {
                foreach (ObjectId o in btr) {
                  using (DBObject ob = tr.GetObject(o, OpenMode.ForRead)) {
                    if (ob.GetType() == typeof(Solid3d)) {
                      ob.UpgradeOpen();
                      ((Solid3d)ob).Slice(plane2);
                    }
                  }
                }
              }
            }
            // Commits the renames, clones, re-pointed references and slices together.
            tr.Commit();
          }
        }
      }
      // Restores the UCS saved at the start.
      ToolMain.mInitialize._ed.CurrentUserCoordinateSystem = cCs;
    }

    /// <summary>
    /// Returns the ends of the axis line in block definition coordinates. Every Line overwrites the
    /// result, so the last Line in iteration order wins; with no Line, both ends stay at the
    /// origin.
    /// </summary>
    private static void GetStartEndPointByProfile(Transaction _tr, ObjectId _btrId, out Point3d _StartPoint, out Point3d _EndPoint) {
      _StartPoint = Point3d.Origin;
      _EndPoint = Point3d.Origin;
      using (BlockTableRecord btr1 = (BlockTableRecord)_tr.GetObject(_btrId, OpenMode.ForRead)) {
        foreach (ObjectId b1Id in btr1) {
          using (DBObject o = _tr.GetObject(b1Id, OpenMode.ForRead)) {
            if (o.GetType() == typeof(Line)) {
              _StartPoint = ((Line)o).StartPoint;
              _EndPoint = ((Line)o).EndPoint;
            }
          }
        }
      }
    }

    /// <summary>
    /// Redraws one picked profile from the catalog at the axis end chosen by the pick, using the
    /// reference's rotation and scale, then erases the old reference. Nothing happens if the pick
    /// fails, BENENNUNG is empty, or no catalog profile matches.
    /// </summary>
    public static void StretchProfile(pxRegistry.PX_RegistryRead _reg) {
      _myInit();
      Matrix3d cCs = ToolMain.mInitialize._ed.CurrentUserCoordinateSystem;
      Autodesk.AutoCAD.GraphicsSystem.Manager gMgr = ToolMain.mInitialize._doc.GraphicsManager;
      int cvport = (short)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CVPORT");
      ViewTableRecord view = ToolMain.mInitialize._ed.GetCurrentView();
      Vector3d viewXaxis = view.Target - view.Ucs.Origin;
      viewXaxis = viewXaxis.MultiplyBy(1 / viewXaxis.Length);
      Vector3d viewZaxis = view.ViewDirection;
      viewZaxis = viewZaxis.MultiplyBy(1 / viewZaxis.Length);
      Vector3d viewYaxis = viewXaxis.CrossProduct(viewZaxis);
      Matrix3d finalCs = Matrix3d.AlignCoordinateSystem(new Point3d(0, 0, 0), Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, new Point3d(0, 0, 0), viewXaxis, viewYaxis, viewZaxis);
      finalCs = finalCs.Inverse();

      PromptEntityResult bRefRS = AcObjectExtensions._Editor.dtEntsel(ToolMain.mInitialize._ed, "\nStahlbauprofil w" + ((Char)(228)).ToString() + "hlen: ", typeof(BlockReference));
      if (bRefRS.Status != PromptStatus.OK) return;

      String profileName = "";
      ObjectId btrId = ObjectId.Null;
      Matrix3d m = Matrix3d.Identity;
      double rotation = 0;
      double sFactXY1 = 1;
      double sFactXY2 = 1;
      // Read-only transaction that captures the placement data and the BENENNUNG value before the
      // catalog is loaded.
      using (Transaction tR = ToolMain.mInitialize._db.TransactionManager.StartTransaction()) {
        using (BlockReference bRef = (BlockReference)tR.GetObject(bRefRS.ObjectId, OpenMode.ForRead)) {
          rotation = bRef.Rotation;
          sFactXY1 = bRef.ScaleFactors.X;
          sFactXY2 = bRef.ScaleFactors.Y;
          double z = bRef.ScaleFactors.Z;
          m = bRef.BlockTransform;
          btrId = bRef.BlockTableRecord;
          String btrName = bRef.Name;
          Dictionary<String, String> atts = AcObjectExtensions._BlockReference.dtGetAttributes(bRef, tR);
          if (atts.ContainsKey("BENENNUNG"))
            profileName = atts["BENENNUNG"];
        }

      }
      if (profileName != "") {
        Profiles prfls = Profiles.Load(_reg.STAHLBAUPROFILESDATAFILE);
        Dictionary<Typ, List<Profil>> pDict = new Dictionary<Typ, List<Profil>>();
        pDict = Profil.GetProfilesListe(prfls, true);
        Profil prof = null;
        foreach (Typ t in pDict.Keys) {
          foreach (Profil p in pDict[t]) {
            if (p.getName().ToUpper() == profileName.ToUpper()) {
              prof = p;
              break;
            }
          }
          if (prof != null) break;
        }
        if (prof != null) {
          using (Transaction tr = ToolMain.mInitialize._db.TransactionManager.StartTransaction()) {
            Point3d StartPoint1 = Point3d.Origin;
            Point3d EndPoint1 = Point3d.Origin;
            // As in GetStartEndPointByProfile, the last Line in the definition gives the axis
            // ends.
            using (BlockTableRecord btr1 = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead)) {
              foreach (ObjectId b1Id in btr1) {
                using (DBObject o = tr.GetObject(b1Id, OpenMode.ForRead)) {
                  if (o.GetType() == typeof(Line)) {
                    StartPoint1 = ((Line)o).StartPoint;
                    EndPoint1 = ((Line)o).EndPoint;
                  }
                }
              }
            }
            Point3d pickedPoint = bRefRS.PickedPoint;
            StartPoint1.TransformBy(m);
            EndPoint1.TransformBy(m);
            // The pick point goes from UCS to world coordinates. The pick point and both axis ends
            // are then expressed in the view frame and flattened, so the nearer end is judged as
            // seen on screen.
            Point3d pp1 = AcObjectExtensions._Point.dtToPoint3d(AcObjectExtensions._Point.dtToPoint2d(pickedPoint.TransformBy(ToolMain.mInitialize._ed.CurrentUserCoordinateSystem).TransformBy(finalCs)));
            Point3d pS1 = AcObjectExtensions._Point.dtToPoint3d(AcObjectExtensions._Point.dtToPoint2d(StartPoint1.TransformBy(m).TransformBy(finalCs)));
            Point3d pS2 = AcObjectExtensions._Point.dtToPoint3d(AcObjectExtensions._Point.dtToPoint2d(EndPoint1.TransformBy(m).TransformBy(finalCs)));
            // The UCS is set to the reference's block transform, so coordinates given in block
            // definition space line up with the reference's placement.
            ToolMain.mInitialize._ed.CurrentUserCoordinateSystem = Matrix3d.Identity.PreMultiplyBy(m);
            // StartPoint1 and EndPoint1 are not reassigned after reading, so sP stays in
            // definition coordinates. A pick nearer the start uses the end point instead and turns
            // the profile by pi.
            Point3d sP = Point3d.Origin;
            if (pp1.DistanceTo(pS1) < pp1.DistanceTo(pS2)) {
              Matrix3d.Rotation(Math.PI, ToolMain.mInitialize._ed.CurrentUserCoordinateSystem.CoordinateSystem3d.Yaxis, Point3d.Origin);
              sP = EndPoint1;
              rotation += Math.PI;
            }
            else {
              sP = StartPoint1;
            }

            meldaNix.lorviRo.acStbProfile stbp = ToolMain.Commands.getAcProfile(prof);
            // X and Y pass through unchanged, while Z is multiplied by the X and Y scale factors
            // of the old reference.
            stbp.Draw3dAsBlock(sP.X * 1, sP.Y * 1, sP.Z * sFactXY1 * sFactXY2, rotation);
            // The old reference is opened even on a locked layer and erased in the same
            // transaction as the redraw.
            using (BlockReference bRs1 = (BlockReference)tr.GetObject(bRefRS.ObjectId, OpenMode.ForWrite, false, true)) {
              bRs1.Erase(true);
            }
            tr.Commit();
          }
        }
      }
      // Restores the UCS saved at the start, undoing the block-transform UCS set for drawing.
      ToolMain.mInitialize._ed.CurrentUserCoordinateSystem = cCs;
    }
  }
}
