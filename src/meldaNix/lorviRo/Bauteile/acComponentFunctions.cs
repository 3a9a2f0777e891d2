/*
 * Removes one solid nested in a block reference by giving that reference its own copy of the block
 * definition. The command prompts for a nested entity and takes the first plain BlockReference
 * among its containers. It renames that reference's definition to a free "_dNNN" name. It clones
 * the definition back under the old name and points every other direct reference at the clone. It
 * then erases the picked solid from the renamed definition, so only the picked reference loses it,
 * and all changes happen in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Management;
using acApp = Autodesk.AutoCAD.ApplicationServices.Application;
using acWinApp = Autodesk.AutoCAD.Windows.Application;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.GraphicsSystem;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using meldaNix;
using meldaNix.Lizenz;
using meldaNix.ToolMain;

namespace meldaNix.lorviRo.Bauteile
{
    internal class acComponentFunctions : acMain.acMain
    {
        /// <summary>
        /// Die Funktion lässt den Benutzer eine verschachtelte Entität per Selektion wählen.
        /// Der Block mit dieser Entität wird kopiert und die ausgewählte Entität wird
        /// aus der Kopie gelöscht.
        /// Wenn der Block nicht von mehreren Blöcken referenziert wird, wird die Referenz
        /// des übergeordneten Blocks auf die Kopie geändert. Ansonsten werden alle Kopien
        /// referenziert.
        /// </summary>
        public static void DeleteNestedComponent()
        {
            acMain.acMain._myInit();

            PromptNestedEntityResult pneRes =
                AcObjectExtensions._Editor.dtNentsel(mInitialize._ed,
                "\nZu löschendes Element wählen: ", typeof(Solid3d));

            // A cancelled or failed pick ends the command before any transaction is started.
            if (pneRes.Status != PromptStatus.OK)
            {
                return;
            }

            using (Transaction myT = mInitialize._db.TransactionManager.StartTransaction())
            {
                ObjectId[] components = pneRes.GetContainers();
                ObjectId blockIDkomponente = ObjectId.Null;
                ObjectId blockIDteil = ObjectId.Null;

                // Containers are walked in the returned order and the loop stops at the first one
                // whose exact type is BlockReference; subclasses of BlockReference do not match.
                foreach (ObjectId objId in components)
                {
                    using (DBObject dbO = myT.GetObject(objId, OpenMode.ForRead))
                    {
                        if (dbO.GetType() == typeof(BlockReference))
                        {
                            blockIDteil = objId;
                            blockIDkomponente = ((BlockReference)dbO).BlockTableRecord;
                        }
                    }
                    if (blockIDkomponente != ObjectId.Null) { break; }
                }

                if (blockIDkomponente != ObjectId.Null)
                {
                    string name1 = "";
                    //alle Refs des Blocks
                    ObjectIdCollection idsBlockRefs = new ObjectIdCollection();

                    // get original Block
                    using (BlockTableRecord blockOrg = (BlockTableRecord)myT.GetObject(blockIDkomponente,
                        OpenMode.ForWrite))
                    {
                        // With directOnly set to true, only references placed directly on this
                        // definition are returned, and the list is taken before the rename.
                        idsBlockRefs = blockOrg.GetBlockReferenceIds(true, false);

                        name1 = blockOrg.Name;

                        string baseName1 = "";
                        Int32 index1 = 1;

                        // In the pattern each "#" matches one digit, so "Teil_d004" yields index 5
                        // and base "Teil_d". A name such as "Teil" gets base "Teil_d" and starts
                        // at index 1, giving "Teil_d001".
                        if (Autodesk.AutoCAD.Internal.Utils.WcMatch(name1, "*_d###"))
                        {
                            string i1 = name1.Substring(name1.Length - 3);

                            index1 = Convert.ToInt32(i1);

                            index1++;

                            baseName1 = name1.Substring(0, name1.Length - 3);
                        }
                        else
                        {
                            baseName1 = name1 + "_d";
                        }

                        string newName1 = baseName1;
                        newName1 = baseName1 + index1.ToString().PadLeft(3, '0');

                        // Taken names are skipped by counting upward. PadLeft only pads, so index
                        // 1000 produces a four-digit suffix.
                        while (AcObjectExtensions._Database.dtBlockExists(mInitialize._db, myT, newName1, true))
                        {
                            index1++;

                            newName1 = baseName1 + index1.ToString().PadLeft(3, '0');
                        }

                        // The picked reference keeps this renamed definition, so the solid is
                        // removed from it while the old name is freed for the clone.
                        blockOrg.Name = newName1;
                    }



                    // create clone of block
                    ObjectId idClone = ObjectId.Null;
                    using (BlockTableRecord blockClone = (BlockTableRecord)myT.GetObject(blockIDkomponente,
                        OpenMode.ForRead))
                    {
                        // The clone takes over the original name, so every reference redirected
                        // below still shows the same block name and contents.
                        idClone = AcObjectExtensions._BlockTableRecord.dtCloneBlockTableRecord(blockClone,
                        myT, name1);
                    }


                    // alle bis auf den originalen Block wurden geclont und müssen nun
                    // umgeleitet werden
                    idsBlockRefs.Remove(blockIDteil);

                    // Only the picked reference was removed from the list, so every other direct
                    // reference, including one on a locked layer or already erased, is moved to
                    // the unchanged clone.
                    foreach (ObjectId id in idsBlockRefs)
                    {
                        using (BlockReference bref = (BlockReference)myT.GetObject(id,
                            OpenMode.ForWrite, true, true))
                        {
                            bref.BlockTableRecord = idClone;
                        }
                    }

                    using (Solid3d s3d = (Solid3d)myT.GetObject(pneRes.ObjectId,
                            OpenMode.ForWrite, true, true))
                    {
                        s3d.Erase(true);
                    }

                    using (BlockReference bref = (BlockReference)myT.GetObject(blockIDteil,
                        OpenMode.ForWrite, true, true))
                    {
                        // Marks the picked reference as changed so its display is refreshed with
                        // the solid gone.
                        bref.RecordGraphicsModified(true);
                    }
                }
                // The commit also runs when no block reference was found, and nothing has changed
                // in that case; an exception before this point leaves the transaction uncommitted,
                // so the rename and clone are discarded.
                myT.Commit();
            }
        }
    }


}
