/*
 * Extension methods for ObjectIds and ObjectIdCollections: exact type checks, handle strings,
 * conversion from a list and combined geometric extents. They also export a set of entities to a
 * named block, a new database or a drawing file that can be reattached as an external reference.
 * The export methods take the database from the first id, so the collection must not be empty.
 * dtToWBlock and dtToXRef both go through the four-argument dtToXRef, which writes the file via
 * dtWblock.
 */
using csExtensions;

using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AcObjectExtensions {
    internal static class _ObjectId {
        /// <summary>
        /// Compares the exact runtime type, so an object of a derived class does not match a
        /// base-class Type.
        /// </summary>
        internal static bool dtIsTypeOf(this ObjectId _oid, Transaction _tr, Type _CheckType) {
            bool cStatus = false;
            DBObject cObject = _tr.GetObject(_oid, OpenMode.ForRead);
            cStatus = cObject.GetType() == _CheckType;
            cObject.Close();
            return cStatus;
        }

        internal static string dtToHandleString(this ObjectId _oid) {
            return _oid.Handle.ToString();
        }

        internal static ObjectIdCollection dtToObjectIdCollection(this List<ObjectId> _oids) {
            ObjectIdCollection cOIDs = new ObjectIdCollection();
            foreach (ObjectId cOid in _oids) {
                cOIDs.Add(cOid);
            }
            return cOIDs;
        }

        /// <summary>
        /// Builds a bounding box around the geometric extents of every entity in the collection.
        /// With no ids, min stays at double.MaxValue and max at double.MinValue. An id that is not
        /// an Entity fails the cast.
        /// </summary>
        internal static Extents3d dtGeometricExtents(this ObjectIdCollection _oids, Transaction _tr) {
            double cpMinx = double.MaxValue;
            double cpMiny = double.MaxValue;
            double cpMinz = double.MaxValue;
            double cpMaxx = double.MinValue;
            double cpMaxy = double.MinValue;
            double cpMaxz = double.MinValue;
            foreach (ObjectId item in _oids) {
                using (Entity cEnt = (Entity)_tr.GetObject(item, OpenMode.ForRead)) {
                    Extents3d cExtends = cEnt.GeometricExtents;
                    Point3d _max = cExtends.MaxPoint;
                    Point3d _min = cExtends.MinPoint;
                    if (_min.X < cpMinx) cpMinx = _min.X;
                    if (_min.Y < cpMiny) cpMiny = _min.Y;
                    if (_min.Z < cpMinz) cpMinz = _min.Z;
                    if (_max.X > cpMaxx) cpMaxx = _max.X;
                    if (_max.Y > cpMaxy) cpMaxy = _max.Y;
                    if (_max.Z > cpMaxz) cpMaxz = _max.Z;
                }
            }
            return new Extents3d(new Point3d(cpMinx, cpMiny, cpMinz),
                                 new Point3d(cpMaxx, cpMaxy, cpMaxz));
        }

        /// <summary>
        /// Erzeugt einen neuen (namenlosen) Block und
        /// kopiert darauf die Objekte, deren Objekt-IDs 
        /// das ObjectIdColleciton enthält.
        /// </summary>
        /// <param name="_oids">ObjectIdCollection mit allen Blocks, 
        /// welche als Zeilentrippel enhalten sind.</param>
        /// <param name="_Name">Name des Blocks</param>
        internal static void dtToBlock(this ObjectIdCollection _oids, string _Name) {
            // Entities are cloned in memory rather than moved and are handed to dtAddNamedBlock
            // with the origin as base point, so the originals stay in place.
            Database cDB = _oids[0].Database;
            using (Transaction cTO = cDB.TransactionManager.StartTransaction()) {
                var cEntities = new List<Entity>();
                foreach (ObjectId item in _oids) {
                    using (var cEnt = (Entity)cTO.GetObject(item, OpenMode.ForRead)) {
                        cEntities.Add((Entity)cEnt.Clone());
                    }
                }
                cDB.dtAddNamedBlock(cTO, _Name, cEntities, Point3d.Origin);
                cTO.Commit();
            }
        }

        internal static Database dtWblock(this ObjectIdCollection _oids) {
            Database cDB = _oids[0].Database;
            // Writes the objects to a new database with the origin as base point.
            return cDB.Wblock(_oids, Point3d.Origin);
        }

        internal static void dtToWBlock(this ObjectIdCollection _oids, string _nFileName) {
            dtToXRef(_oids, _nFileName, false, false);
        }

        internal static void dtToXRef(this ObjectIdCollection _oids, string _nFileName) {
            dtToXRef(_oids, _nFileName, false, true);
        }

        internal static void dtToXRef(this ObjectIdCollection _oids, string _nFileName, bool _EraseObjects, bool _ReInsertAsXRef) {
            Database cDB = _oids[0].Database;
            ObjectId cTargetSpaceId = ObjectId.Null;
            using (Transaction cTO = cDB.TransactionManager.StartTransaction()) {
                using (Entity cEnt = (Entity)cTO.GetObject(_oids[0], OpenMode.ForRead)) {
                    // The owner of the first entity becomes the space that receives the xref
                    // insert.
                    cTargetSpaceId = cEnt.OwnerId;
                }

                var cWblock = dtWblock(_oids);
                cWblock.SaveAs(_nFileName, DwgVersion.AC1027);

                if (_ReInsertAsXRef) {
                    string fName = new System.IO.FileInfo(_nFileName).Name;
                    // The block name is the file name without its last four characters, so
                    // Plan.dwg gives Plan.
                    fName = fName.Substring(0, fName.Length - 4);
                    var cXrefId = cDB.AttachXref(_nFileName, fName);
                    using (var cSpace = (BlockTableRecord)cTO.GetObject(cTargetSpaceId, OpenMode.ForWrite))
                    using (var cBlock = (BlockTableRecord)cTO.GetObject(cXrefId, OpenMode.ForRead)) {
                        cBlock.dtInsert(Point3d.Origin, cSpace);
                    }
                }

                if (_EraseObjects) {
                    foreach (ObjectId item in _oids) {
                        // Opened with openErased set, and erased only after the file is written
                        // and any xref is inserted.
                        using (var cEnt = (Entity)cTO.GetObject(item, OpenMode.ForWrite, false, true)) {
                            cEnt.Erase(true);
                        }
                    }
                }
                cTO.Commit();
            }
        }
    }
}
