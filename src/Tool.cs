/*
 * Locks and unlocks an AutoCAD drawing by moving block contents and model-space entities into
 * anonymous blocks, then restoring them later. LockDrawing copies each block table record into an
 * unnamed block. It records "new handle → original name" in a dictionary stored under
 * _DictKeyForLockConvert, and repoints references on the listed layers to the copy. It then
 * gathers model-space entities on those layers into one unnamed block, placed as an MInsertBlock.
 * UnLockDrawing reads the same dictionary, rebuilds named blocks, and explodes the MInsertBlocks.
 * Each pass ends with a purge in its own transaction, after the earlier transactions have
 * committed.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using acMain;
using meldaNix.Properties;
using meldaNix.ToolMain;
using meldaNix.pxLayer;
using System.Security.Principal;
using System.Windows.Interop;

namespace meldaNix
{
  internal class Tool : acMain.acMain
  {
    /// <summary>
    /// Set to Settings.Default by both RunTool overloads.
    /// </summary>
    internal static Settings _Settings;

    public static void LockDrawing()
    {
      acMain.acMain._myInit();
      // Two confirmations are needed: this editor yes/no prompt, then the message box below;
      // cancelling or answering no to either leaves the drawing unchanged.
      PromptResult yn = AcObjectExtensions._Editor.dtGetYesNo(ToolMain.mInitialize._ed, "Wollen Sie die Zeichnung wirklich sperren?", false);
      if (yn.Status != PromptStatus.OK) return;
      if (yn.StringResult == "Nein") return;
      // Layer matching upper-cases the entity's layer before Contains, so only upper-case entries
      // in this list can match.
      List<String> LeitungLayerNames = clLayerManagement.GetLeitungLayerNamen(true);
      DialogResult result = MessageBox.Show("Möchten Sie die Zeichnung wirklich sperren?", "Zeichnung sperren", MessageBoxButtons.YesNo, MessageBoxIcon.Hand);
      if (result == DialogResult.No) return;

      ObjectIdCollection BtrIDs;
      using (Transaction t = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
      {
        // Block records are copied before model space is grouped, so references grouped below
        // already point to the unnamed copies.
        BtrIDs = AcObjectExtensions._Database.dtGetBlockTableRecords(ToolMain.mInitialize._db, t, false);
        foreach (ObjectId id in BtrIDs)
        {
          // Each call runs its own transaction nested inside this one and commits it before the
          // outer commit.
          CloneBtrToUnnamendBtr(id, LeitungLayerNames);
        }
        t.Commit();
      }

      using (Transaction t = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
      {
        BlockTableRecord btr = AcObjectExtensions._Database.dtGetModelSpace(ToolMain.mInitialize._db, t);

        List<Entity> newEnts = new List<Entity>();
        foreach (ObjectId id in btr)
        {
          Entity ent = (Entity)t.GetObject(id, OpenMode.ForWrite);
          // Only entities on the listed layers are moved; others stay in model space untouched.
          if (LeitungLayerNames.Contains(ent.Layer.ToUpper()))
          {
            newEnts.Add((Entity)ent.Clone());
            ent.Erase(true);
          }
          ent.Close();
        }
        // Origin is (0,0,0) and the MInsertBlock below is placed at (0,0,0), so grouped entities
        // keep their world positions. This block gets no entry in the name table.
        ObjectId newBtrId = AcObjectExtensions._Database.dtAddUnnamedBlock(ToolMain.mInitialize._db, t, "X", newEnts, new Point3d());
        // One row, one column, zero spacing: a single insert of the group block.
        MInsertBlock minsert = new MInsertBlock(new Point3d(), newBtrId, 1, 1, 0, 0);
        AcObjectExtensions._BlockTableRecord.dtAppendEntity(btr, t, minsert);
        minsert.Close();
        btr.Close();
        t.Commit();
      }
      using (Transaction t = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
      {
        AcObjectExtensions._Database.dtPurge(ToolMain.mInitialize._db, t);
        t.Commit();
      }
    }

    /// <summary>
    /// Reverses LockDrawing: restores named blocks first, then explodes the group, then purges.
    /// </summary>
    public static void UnLockDrawing()
    {
      acMain.acMain._myInit();
      List<String> LeitungLayerNames = clLayerManagement.GetLeitungLayerNamen(true);

      Dictionary<string, string> nameTable;
      ObjectIdCollection unnamedBTRs;
      using (Transaction t = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
      {
        // Maps unnamed-block handle strings to the original block names written by
        // SaveToConvertTable.
        nameTable = ReadFromConvertTable(t);
        unnamedBTRs = AcObjectExtensions._Database.dtGetBlockTableRecords(ToolMain.mInitialize._db, t, true);
        foreach (ObjectId id in unnamedBTRs)
        {
          // Unnamed blocks without a table entry, such as the group block from LockDrawing, are
          // skipped here.
          CloneBtrFromUnnamendBtr(id, nameTable);
        }
        t.Commit();
      }
      using (Transaction t = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
      {
        BlockTableRecord btr = AcObjectExtensions._Database.dtGetModelSpace(ToolMain.mInitialize._db, t);

        foreach (ObjectId id in btr)
        {
          Entity ent = (Entity)t.GetObject(id, OpenMode.ForWrite);
          // Exact type match, so subclasses of MInsertBlock are not exploded; every MInsertBlock
          // in model space is, not only the lock group.
          if (ent.GetType() == typeof(MInsertBlock))
          {
            MInsertBlock minsert = (MInsertBlock)ent;
            // Contents are added to model space before the insert itself is erased.
            minsert.ExplodeToOwnerSpace();
            ent.Erase(true);
          }
          ent.Close();
        }
        btr.Close();
        t.Commit();
      }
      using (Transaction t = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
      {
        AcObjectExtensions._Database.dtPurge(ToolMain.mInitialize._db, t);
        t.Commit();
      }
    }

    /// <summary>
    /// Key of the dictionary holding the name table.
    /// </summary>
    static string _DictKeyForLockConvert = "PXLOCKCONVERT";

    /// <summary>
    /// Returns ObjectId.Null when the record is empty, in which case no copy, table entry or
    /// reference change is made.
    /// </summary>
    private static ObjectId CloneBtrToUnnamendBtr(ObjectId _btrIdToClone, List<string> _LeitungLayerNames)
    {
      Database database = _btrIdToClone.Database;
      ObjectId newBtrId = ObjectId.Null;
      using (Transaction transaction = database.TransactionManager.StartTransaction())
      {
        List<Entity> entities = new List<Entity>();
        BlockTableRecord btr = (BlockTableRecord)transaction.GetObject(_btrIdToClone, OpenMode.ForRead);
        string btrName = btr.Name;

        foreach (ObjectId id in btr)
        {
          Entity ent = (Entity)transaction.GetObject(id, OpenMode.ForWrite);
          var clone = (Entity)ent.Clone();
          entities.Add(clone);
          ent.Close();
        }
        if (entities.Count > 0)
        {
          newBtrId = AcObjectExtensions._Database.dtAddUnnamedBlock(database, transaction, "X", entities, btr.Origin);
          // The handle string is the table key; CloneBtrFromUnnamendBtr looks it up by the same
          // handle.
          string newName = newBtrId.Handle.ToString();
          ObjectIdCollection brefIDs = btr.GetBlockReferenceIds(true, true);
          btr.Close();
          SaveToConvertTable(transaction, btrName, newName);
          foreach (ObjectId brefID in brefIDs)
          {
            BlockReference br = (BlockReference)transaction.GetObject(brefID, OpenMode.ForWrite);
            // References on other layers keep pointing at the original named block.
            if (_LeitungLayerNames.Contains(br.Layer.ToUpper())) br.BlockTableRecord = newBtrId;
            br.Close();
          }
        }
        transaction.Commit();
      }
      return newBtrId;
    }

    /// <summary>
    /// Rebuilds a named block from an unnamed one when its handle is in the name table, and
    /// repoints all its direct references to it.
    /// </summary>
    private static void CloneBtrFromUnnamendBtr(ObjectId _ubtrIdToClone, Dictionary<string, string> _NamenZuordnung)
    {
      Database database = _ubtrIdToClone.Database;
      using (Transaction transaction = database.TransactionManager.StartTransaction())
      {
        List<Entity> entities = new List<Entity>();
        BlockTableRecord btr = (BlockTableRecord)transaction.GetObject(_ubtrIdToClone, OpenMode.ForRead);
        string btrName = btr.Name;

        if (_NamenZuordnung.ContainsKey(_ubtrIdToClone.Handle.ToString()))
        {
          foreach (ObjectId id in btr)
          {
            Entity ent = (Entity)transaction.GetObject(id, OpenMode.ForWrite);
            var clone = (Entity)ent.Clone();
            entities.Add(clone);
            ent.Close();
          }
          if (entities.Count > 0)
          {
            // The original name comes from the table, e.g. key "1A2" → "Pumpe" creates block
            // "Pumpe".
            ObjectId newBtrId = AcObjectExtensions._BlockTable.dtAddBlock(database, transaction, _NamenZuordnung[_ubtrIdToClone.Handle.ToString()], entities, btr.Origin);
            ObjectIdCollection brefIDs = btr.GetBlockReferenceIds(true, true);
            btr.Close();
            foreach (ObjectId brefID in brefIDs)
            {
              BlockReference br = (BlockReference)transaction.GetObject(brefID, OpenMode.ForWrite);
              // Unlike locking, every reference is repointed, whatever its layer.
              br.BlockTableRecord = newBtrId;
              br.Close();
            }
          }
        }
        transaction.Commit();
      }
    }

    /// <summary>
    /// Stores the original name in an Xrecord keyed by the unnamed block's handle; nothing is
    /// written if the dictionary id is null.
    /// </summary>
    private static void SaveToConvertTable(Transaction _t, string _origName, string _UnnamendName)
    {
      ObjectId dictId = AcObjectExtensions._DbDictionary.dtGetOrCreateDictionary(ToolMain.mInitialize._db, _t, _DictKeyForLockConvert);
      if (dictId != ObjectId.Null)
      {
        DBDictionary myDiz = (DBDictionary)_t.GetObject(dictId, OpenMode.ForWrite);
        Xrecord xrec = AcObjectExtensions.Helper.MakeXRecord(new object[] { _origName });
        // SetAt replaces any existing entry with the same key.
        myDiz.SetAt(_UnnamendName, xrec);
        xrec.Close();
        myDiz.Close();
      }
    }

    /// <summary>
    /// Returns an empty map when the dictionary id is null, so unlocking then restores nothing.
    /// </summary>
    private static Dictionary<string, string> ReadFromConvertTable(Transaction _t)
    {
      Dictionary<string, string> nameTable = new Dictionary<string, string>();
      ObjectId dictId = AcObjectExtensions._DbDictionary.dtGetOrCreateDictionary(ToolMain.mInitialize._db, _t, _DictKeyForLockConvert);
      if (dictId != ObjectId.Null)
      {
        DBDictionary myDiz = (DBDictionary)_t.GetObject(dictId, OpenMode.ForRead);
        foreach (DBDictionaryEntry item in myDiz)
        {
          string newName = item.Key;
          ObjectId oldId = item.Value;
          Xrecord xrec = (Xrecord)_t.GetObject(oldId, OpenMode.ForRead);
          // Stays empty when the Xrecord has no Text value; if several exist, the last one wins.
          string origName = "";
          foreach (TypedValue tv in xrec.Data)
          {
            if (tv.TypeCode == (int)DxfCode.Text) origName = (string)tv.Value;
          }
          nameTable.Add(newName, origName);
        }
        myDiz.Close();
      }
      return nameTable;
    }

    #region Steuerung
    /// <summary>
    /// Loads settings, initializes, lets the user pick a config, then delegates to the database
    /// overload.
    /// </summary>
    public static void RunTool(bool _ExportToAutoCAD, bool _Batch)
    {
      _Settings = Settings.Default;
      acMain.acMain._myInit();
      ConfigTemplate.SelectConfig(ToolMain.mInitialize._ed);
      RunTool(ToolMain.mInitialize._db);
    }

    public static void RunTool(Database _db)
    {
      _Settings = Settings.Default;
      using (Transaction trans = _db.TransactionManager.StartTransaction())
      {
        trans.Commit();
      }
    }
    #endregion

  }
}
