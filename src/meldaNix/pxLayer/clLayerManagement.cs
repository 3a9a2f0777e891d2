/*
 * Reads and writes layer settings that are kept as Xrecords in named dictionaries of the current
 * drawing, and provides the command-line prompts and the palette that use them. Two kinds of entry
 * are handled side by side: numbered clLeitungLayer entries, which the prompts read from
 * PXLEITUNGLAYERS, and clBasicLayer entries keyed by usage text. A write first compares the new
 * list with what the drawing holds, then moves every entity on a renamed layer, then clears the
 * dictionary and refills it, all inside one transaction. Most entry points call _myInit first and
 * use the database and editor held by ToolMain.mInitialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

using meldaNix.LayerHandling.UI;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;


using acMain;
using AcObjectExtensions;


namespace meldaNix.pxLayer
{
    public class clLayerManagement : acMain.acMain
    {
        /// <summary>
        /// Created once by OpenClosePalette and then shared by every later call;
        /// SetLayerSettingsToDrawing refreshes _control whenever it exists.
        /// </summary>
        static ucLayerLeitungSelect _control;
        static PaletteSet mySet;

        static string _PanelTitle = "pipeXPRESS - LeitungLayer";

        //LeitungLayerCollection lesen
        public static List<clLeitungLayer> GetLayerSettingsFromDrawing(string DictKey)
        {
            _myInit();

            // Builds one clLeitungLayer per dictionary entry; the list stays empty when there is
            // no database or the dictionary id is Null.
            List<clLeitungLayer> _LeitungLayers = new List<clLeitungLayer>();

            if (ToolMain.mInitialize._db != null)
            {
                using (Transaction trans = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
                {
                    ObjectId NOD_Id = ToolMain.mInitialize._db.dtGetOrCreateDictionary(trans, DictKey);

                    if (NOD_Id != ObjectId.Null)
                    {
                        DBDictionary NOD = (DBDictionary)trans.GetObject(NOD_Id, OpenMode.ForRead);

                        string _Key; ObjectId _Value;
                        Xrecord _Record;

                        int _Farbe;
                        string _Layer;
                        string _LayerDescription;
                        bool _IsDescription = false;

                        foreach (DBDictionaryEntry _entry in NOD)
                        {
                            _Key = _entry.Key;
                            _Value = _entry.Value;

                            _Record = (Xrecord)trans.GetObject(_Value, OpenMode.ForRead);

                            _Farbe = 0;
                            _Layer = "";
                            _LayerDescription = "";
                            _IsDescription = false;
                            // Within a record, the Int32 value acts as a separator: text before it
                            // becomes the layer name, and text after it the description. For data
                            // (Text "L1", Int32 5, Text "Desc") this yields layer L1, color 5 and
                            // description Desc. Without an Int32, each text overwrites the name
                            // and the description stays empty.
                            foreach (TypedValue _val in _Record.Data)
                            {
                                if (_val.TypeCode == (int)DxfCode.Int32)
                                {
                                    _Farbe = (int)_val.Value;
                                    _IsDescription = true;
                                }

                                else if (_val.TypeCode == (int)DxfCode.Text && !_IsDescription)
                                {
                                    _Layer = (string)_val.Value;
                                }
                                else if (_val.TypeCode == (int)DxfCode.Text)
                                {
                                    if (_IsDescription)
                                    {
                                        _LayerDescription = (string)_val.Value;
                                    }
                                }
                            }

                            // Keys must be numeric: Convert.ToInt32 throws FormatException on any
                            // other key, and that ends the whole read.
                            int _KeyInt = System.Convert.ToInt32(_Key);
                            clLeitungLayer _sl = new clLeitungLayer(_KeyInt, _Layer, _Farbe, _LayerDescription);
                            _LeitungLayers.Add(_sl);

                            _Record.Close();
                        }

                        NOD.Close();
                    }
                }
            }
            return _LeitungLayers;
        }

        /// <summary>
        /// Reads basic entries, keeping the dictionary key as the usage text. Here the last Int32
        /// in a record becomes the color and the last Text becomes the layer name, whatever their
        /// order.
        /// </summary>
        public static List<clBasicLayer> GetBasicLayerSettingsFromDrawing(string DictKey)
        {
            _myInit();

            List<clBasicLayer> _LeitungLayers = new List<clBasicLayer>();

            using (Transaction trans = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            {
                ObjectId NOD_Id = ToolMain.mInitialize._db.dtGetOrCreateDictionary(trans, DictKey);

                DBDictionary NOD = (DBDictionary)trans.GetObject(NOD_Id, OpenMode.ForWrite);

                string _Key; ObjectId _Value;
                Xrecord _Record;

                int _FarbIndex; string _LayerName;
                foreach (DBDictionaryEntry _entry in NOD)
                {
                    _Key = _entry.Key;
                    _Value = _entry.Value;

                    _Record = (Xrecord)trans.GetObject(_Value, OpenMode.ForWrite);

                    _FarbIndex = 0;
                    _LayerName = "";
                    foreach (TypedValue _val in _Record.Data)
                    {
                        if (_val.TypeCode == (int)DxfCode.Int32)
                        {
                            _FarbIndex = (int)_val.Value;
                        }

                        if (_val.TypeCode == (int)DxfCode.Text)
                        {
                            _LayerName = (string)_val.Value;
                        }
                    }
                    clBasicLayer _sl = new clBasicLayer(_Key, _LayerName, _FarbIndex);
                    _LeitungLayers.Add(_sl);

                    _Record.Close();
                }

                NOD.Close();
            }
            return _LeitungLayers;
        }



        //SetLeitungLayerCollection Wrapper
        public static void SetLayerSettingsToDrawing(clLeitungLayersCollection _LeitungLayersCollection, string DictKey)
        {
            _myInit();

            // Copies the collection into a plain list so the List overload does the work;
            // afterwards the palette, if it was ever opened, is refreshed to show the new entries.
            List<clLeitungLayer> _LeitungLayers = new List<clLeitungLayer>();

            foreach (clLeitungLayer _sl in _LeitungLayersCollection)
                _LeitungLayers.Add(_sl);

            SetLayerSettingsToDrawing(_LeitungLayers, DictKey);

            if (_control != null)
                _control.Refresh();
        }
        /// <summary>
        /// Basic-entry counterpart of the wrapper above; it does not refresh the palette.
        /// </summary>
        public static void SetBasicLayerSettingsToDrawing(clBasicLayersCollection _LeitungLayersCollection, string DictKey)
        {
            _myInit();

            List<clBasicLayer> _LeitungLayers = new List<clBasicLayer>();

            foreach (clBasicLayer _sl in _LeitungLayersCollection)
                _LeitungLayers.Add(_sl);

            SetBasicLayerSettingsToDrawing(_LeitungLayers, DictKey);
        }


        #region _SetLeitungLayerToDrawing
        //SetLeitungLayerCollection
        public static void SetLayerSettingsToDrawing(List<clLeitungLayer> _LeitungLayers, string DictKey)
        {
            _myInit();

            using (Transaction trans = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            {
                #region Referenz auf geänderte Layer machen durch Löschen
                // The registry object for the current pipe version supplies LTGNR, the attribute
                // tag whose text is renamed along with the layers.
                string _pipeVersion = "";
                meldaNix.pxHelper.PipeHelperClass.GetPipeVersion(ref _pipeVersion);
                meldaNix.pxRegistry.PX_RegistryRead _regObject = new meldaNix.pxRegistry.PX_RegistryRead(_pipeVersion);
                string _LTGNR_prop = _regObject.LTGNR;

                // _ChangedLayers maps an old layer name, upper-cased, to the new name, and only
                // keys already stored in the drawing take part. Example: the drawing holds 3 ->
                // "L_OLD" and the new list holds 3 -> "L_New", so the map gets "L_OLD" -> "L_New".
                // A key that appears only in the new list adds nothing. Dictionary.Add throws if
                // two entries produce the same upper-cased old name.
                Dictionary<string, string> _ChangedLayers = new Dictionary<string, string>();

                clLeitungLayersCollection _sLeitungLayers = new clLeitungLayersCollection(true);

                foreach (clLeitungLayer _ll in _LeitungLayers)
                {
                    if (_sLeitungLayers.Contains(_ll.PXLeitungNummer))
                    {
                        clLeitungLayer _l = _sLeitungLayers.GetLeitungLayer(_ll.PXLeitungNummer, _ll.LayerName);
                        if (_l.LayerName.ToUpper() != _ll.LayerName.ToUpper())
                        {
                            _ChangedLayers.Add(_l.LayerName.ToUpper(), _ll.LayerName);
                        }
                    }
                }
                #endregion

                //alle gesperrten Layer freigeben
                List<String> LockedLayers = ToolMain.mInitialize._db.dtLayerUnlockAll(trans);

                {
                    #region Alle BlockReferenzen durchgehen
                    // Visits every block table record, including the layouts and the block
                    // definitions, so entities inside definitions are moved as well. The layer
                    // names returned by dtLayerUnlockAll are passed back to dtLayerLock after the
                    // walk.
                    BlockTable bT = (BlockTable)trans.GetObject(ToolMain.mInitialize._db.BlockTableId, OpenMode.ForRead);

                    foreach (ObjectId oIBl in bT)
                    {
                        BlockTableRecord bTR = (BlockTableRecord)trans.GetObject(oIBl, OpenMode.ForRead);

                        foreach (ObjectId oiENT in bTR)
                        {
                            // Each entity is opened for write because its layer or its attributes
                            // may change.
                            Entity _Ent = (Entity)trans.GetObject(oiENT, OpenMode.ForWrite);

                            //an BlockReferenzen Attribute ggf ändern
                            if (_Ent.GetType() == typeof(BlockReference))
                            {
                                // Only objects whose exact type is BlockReference get here;
                                // instances of derived classes fail the GetType comparison.
                                AttributeCollection _At = ((BlockReference)_Ent).AttributeCollection;

                                foreach (ObjectId si in _At)
                                {
                                    AttributeReference _sAtt = (AttributeReference)trans.GetObject(si, OpenMode.ForWrite);
                                    // For an attribute whose tag matches LTGNR, ignoring case, a
                                    // text equal to an old name in the map is replaced by the new
                                    // name, so the label follows the renamed layer.
                                    if (_LTGNR_prop.ToUpper() == _sAtt.Tag.ToUpper())
                                    {
                                        if (_ChangedLayers.ContainsKey(_sAtt.TextString.ToUpper()))
                                        {
                                            _sAtt.TextString = _ChangedLayers[_sAtt.TextString.ToUpper()];
                                        }
                                    }
                                    _sAtt.Close();
                                }
                            }

                            //Entity mit Referenz auf geänderte Layer ändern
                            if (_ChangedLayers.ContainsKey(_Ent.Layer.ToUpper()))
                            {
                                // dtGetLayerTableRecord is called with the new name and true
                                // before the assignment, since Entity.Layer only accepts a name
                                // already in the layer table.
                                ToolMain.mInitialize._db.dtGetLayerTableRecord(trans, _ChangedLayers[_Ent.Layer.ToUpper()], true);
                                _Ent.Layer = _ChangedLayers[_Ent.Layer.ToUpper()];
                            }

                            _Ent.Close();
                        }

                        bTR.Close();
                    }
                    bT.Close();
                    #endregion

                    //alle Layer wieder Sperren
                    ToolMain.mInitialize._db.dtLayerLock(trans, LockedLayers);

                    #region Entsprechende Layer schreiben
                    // The dictionary is emptied and refilled, so entries missing from the new list
                    // disappear. Each entry is stored under its number as text (12 under "12"),
                    // which is the form GetLayerSettingsFromDrawing parses back.
                    ObjectId NOD_Id = ToolMain.mInitialize._db.dtGetOrCreateDictionary(trans, DictKey);
                    DBDictionary NOD = (DBDictionary)trans.GetObject(NOD_Id, OpenMode.ForWrite);

                    NOD.dtRemoveAll();

                    //neue Einträge schreiben
                    foreach (clLeitungLayer _lln in _LeitungLayers)
                    {
                        Xrecord _Record = AcObjectExtensions.Helper.MakeXRecord(_lln.LayerName, _lln.Color, _lln.LayerDescription);

                        NOD.SetAt(_lln.PXLeitungNummer.ToString(), _Record);

                        _Record.Close();
                    }

                    NOD.Close();
                    #endregion

                    #region Commit
                    // Any exception from Commit is caught and dropped; the transaction is then
                    // disposed uncommitted, which discards the entity changes and the new entries.
                    try
                    {
                        trans.Commit();
                    }
                    catch
                    {
                    }
                    #endregion
                }
            }
        }
        /// <summary>
        /// Same three stages as the numbered version (map renamed layers, move entities, rewrite
        /// the dictionary), but no attributes are edited and each Xrecord holds only the name and
        /// the color.
        /// </summary>
        public static void SetBasicLayerSettingsToDrawing(List<clBasicLayer> _LeitungLayers, string DictKey)
        {
            _myInit();

            using (Transaction trans = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            {
                ObjectId NOD_Id = ToolMain.mInitialize._db.dtGetOrCreateDictionary(trans, DictKey);
                DBDictionary NOD = (DBDictionary)trans.GetObject(NOD_Id, OpenMode.ForWrite);

                #region Referenz auf geänderte Layer machen durch Löschen
                Dictionary<string, string> _ChangedLayers = new Dictionary<string, string>();

                clBasicLayersCollection _sLeitungLayers = new clBasicLayersCollection(true);

                foreach (clBasicLayer _ll in _LeitungLayers)
                {
                    if (_sLeitungLayers.Contains(_ll.PXVerwendung))
                    {
                        // Because Contains was checked first, GetLeitungLayer only looks up the
                        // entry here and never appends or saves.
                        clBasicLayer _l = _sLeitungLayers.GetLeitungLayer(_ll.PXVerwendung, _ll.LayerName);
                        if (_l.LayerName.ToUpper() != _ll.LayerName.ToUpper())
                        {
                            _ChangedLayers.Add(_l.LayerName.ToUpper(), _ll.LayerName);
                        }
                    }
                }
                #endregion

                //alle gesperrten Layer freigeben
                List<String> LockedLayers = ToolMain.mInitialize._db.dtLayerUnlockAll(trans);

                {
                    BlockTable bT = (BlockTable)trans.GetObject(ToolMain.mInitialize._db.BlockTableId, OpenMode.ForRead);

                    foreach (ObjectId oIBl in bT)
                    {
                        BlockTableRecord bTR = (BlockTableRecord)trans.GetObject(oIBl, OpenMode.ForRead);

                        foreach (ObjectId oiENT in bTR)
                        {
                            Entity _Ent = (Entity)trans.GetObject(oiENT, OpenMode.ForWrite);

                            #region geänderte Layer ändern
                            if (_ChangedLayers.ContainsKey(_Ent.Layer.ToUpper()))
                            {
                                ToolMain.mInitialize._db.dtGetLayerTableRecord(trans, _ChangedLayers[_Ent.Layer.ToUpper()], true);
                                _Ent.Layer = _ChangedLayers[_Ent.Layer.ToUpper()];
                            }
                            #endregion

                            _Ent.Close();
                        }

                        bTR.Close();
                    }
                    bT.Close();

                    //alle Layer wieder Sperren
                    ToolMain.mInitialize._db.dtLayerLock(trans, LockedLayers);

                    #region Entsprechende Layer schreiben

                    NOD.dtRemoveAll();

                    //neue Einträge schreiben
                    foreach (clBasicLayer _lln in _LeitungLayers)
                    {
                        Xrecord _Record = AcObjectExtensions.Helper.MakeXRecord(_lln.LayerName, _lln.Color);

                        // The key is written exactly as PXVerwendung, and
                        // GetBasicLayerSettingsFromDrawing returns it unchanged as the usage text.
                        NOD.SetAt(_lln.PXVerwendung.ToString(), _Record);

                        _Record.Close();
                    }

                    NOD.Close();
                    #endregion

                    #region Commit
                    try
                    {
                        trans.Commit();
                    }
                    catch
                    {
                    }
                    #endregion


                }
            }
        }
        #endregion 

        /// <summary>
        /// Each call reads the dictionary again through a new collection, so the result reflects
        /// the drawing at call time.
        /// </summary>
        public static clLeitungLayer cmdGetLayer(int _SearchedNummer, string _NewLayerNameIfDoesntExist)
        {
            _myInit();

            clLeitungLayersCollection _sLeitungLayers = new clLeitungLayersCollection(true);
            return _sLeitungLayers.GetLeitungLayer(_SearchedNummer, _NewLayerNameIfDoesntExist);
        }
        public static clLeitungLayer cmdGetLayer(string _NewLayerNameIfDoesntExist)
        {
            _myInit();

            clLeitungLayersCollection _sLeitungLayers = new clLeitungLayersCollection(true);
            return _sLeitungLayers.GetLeitungLayer(_NewLayerNameIfDoesntExist);
        }

        /// <summary>
        /// A missing key is created with color 7 and saved at once when a fallback name is given,
        /// as clBasicLayersCollection.GetLeitungLayer does.
        /// </summary>
        public static clBasicLayer cmdGetBasicLayer(string _LayerKey, string _NewLayerNameIfDoesntExist)
        {
            _myInit();

            clBasicLayersCollection _sLeitungLayers = new clBasicLayersCollection(true);
            return _sLeitungLayers.GetLeitungLayer(_LayerKey, _NewLayerNameIfDoesntExist);
        }

        //Layer Config

        public static void cmdLayerConfig(string _pipeVersion)
        {
            _myInit();

            using (Transaction trans = ToolMain.mInitialize._db.TransactionManager.StartTransaction())
            {
                // The layer map is read inside this transaction, the modal dialog runs while the
                // transaction is still open, and the commit happens only after the dialog closes.
                Dictionary<string, ObjectId> _layers = ToolMain.mInitialize._db.dtGetLayers(trans, true);
                pxLayerNamenZuordnung _frm = new pxLayerNamenZuordnung(_layers, _pipeVersion);
                _frm.ShowDialog();

                trans.Commit();
            }
        }

        //Abfrage an den Benutzer was für eine Leitung mit Verlegeart gezeichnet werden soll
        public static string cmdGetSetLeitungLay()
        {
            return cmdGetSetLeitungLay("");
        }
        /// <summary>
        /// The default number comes from the entry found for the layer name; it only becomes the
        /// prompt default if it is above zero.
        /// </summary>
        public static string cmdGetSetLeitungLay(string _DefaultLayerName)
        {
            return cmdGetSetLeitungLay(cmdGetLayer(_DefaultLayerName).PXLeitungNummer);
        }
        /// <summary>
        /// Lists every PXLEITUNGLAYERS entry on the command line, offers each as an upper-cased
        /// keyword, asks for a positive whole number, and returns the layer name stored for that
        /// number. Cancelling, picking a keyword or any other non-OK result returns null.
        /// </summary>
        public static string cmdGetSetLeitungLay(int _DefaultValue)
        {
            _myInit();

            PromptIntegerOptions _opt = new PromptIntegerOptions("\nLeitungsnummer:");
            _opt.AllowNegative = false;
            _opt.AllowNone = false;
            _opt.AllowZero = false;

            List<clLeitungLayer> _LayerGroups = GetLayerSettingsFromDrawing("PXLEITUNGLAYERS");
            foreach (clLeitungLayer _grp in _LayerGroups)
            {
                if (_grp.LayerDescription != "")
                {
                    ToolMain.mInitialize._ed.WriteMessage("\n" + _grp.PXLeitungNummer.ToString() + "\t" + _grp.LayerName + "(" + _grp.LayerDescription + ")");
                    // Keyword text is the number, the name and, if present, the description,
                    // upper-cased: entry 12 with layer "Heat" and description "Flow" gives "12
                    // HEAT -- FLOW".
                    _opt.Keywords.Add((_grp.PXLeitungNummer.ToString() + " " + _grp.LayerName + " -- " + _grp.LayerDescription).ToUpper());
                }
                else
                {
                    ToolMain.mInitialize._ed.WriteMessage("\n" + _grp.PXLeitungNummer.ToString() + "\t" + _grp.LayerName);
                    _opt.Keywords.Add((_grp.PXLeitungNummer.ToString() + " " + _grp.LayerName).ToUpper());
                }
            }

            // Zero and negative defaults are left out because AllowZero and AllowNegative reject
            // them as input anyway.
            if (_DefaultValue > 0)
                _opt.DefaultValue = _DefaultValue;

            _opt.AppendKeywordsToMessage = true;

            PromptIntegerResult _res = ToolMain.mInitialize._ed.GetInteger(_opt);

            if (_res.Status == PromptStatus.Keyword)
            {
                ToolMain.mInitialize._ed.WriteMessage(_res.StringResult + " -- ");
            }

            if (_res.Status != PromptStatus.OK)
            {
                return null;
            }

            // The entered number is looked up in a freshly read collection with an empty fallback
            // name.
            return cmdGetLayer(_res.Value, "").LayerName;
        }

        /// <summary>
        /// Names come in the dictionary's enumeration order and are upper-cased only when _toUpper
        /// is set.
        /// </summary>
        public static List<string> GetLeitungLayerNamen(bool _toUpper)
        {
            _myInit();

            List<string> _LayerGroupNames = new List<string>();

            List<clLeitungLayer> _LayerGroups = GetLayerSettingsFromDrawing("PXLEITUNGLAYERS");
            foreach (clLeitungLayer _grp in _LayerGroups)
            {
                _LayerGroupNames.Add(_toUpper ? _grp.LayerName.ToUpper() : _grp.LayerName);
            }

            return _LayerGroupNames;
        }

        /// <summary>
        /// Same listing and prompt as cmdGetSetLeitungLay(int), but returns the number itself, or
        /// -1 for a keyword, a cancel or any other non-OK status.
        /// </summary>
        public static int GetLeitungLayer(int _DefaultValue)
        {
            _myInit();

            PromptIntegerOptions _opt = new PromptIntegerOptions("\nLeitungsnummer:");
            _opt.AllowNegative = false;
            _opt.AllowNone = false;
            _opt.AllowZero = false;

            List<clLeitungLayer> _LayerGroups = GetLayerSettingsFromDrawing("PXLEITUNGLAYERS");
            foreach (clLeitungLayer _grp in _LayerGroups)
            {
                if (_grp.LayerDescription != "")
                {
                    ToolMain.mInitialize._ed.WriteMessage("\n" + _grp.PXLeitungNummer.ToString() + "\t" + _grp.LayerName + "(" + _grp.LayerDescription + ")");
                    _opt.Keywords.Add((_grp.PXLeitungNummer.ToString() + " " + _grp.LayerName + " -- " + _grp.LayerDescription).ToUpper());
                }
                else
                {
                    ToolMain.mInitialize._ed.WriteMessage("\n" + _grp.PXLeitungNummer.ToString() + "\t" + _grp.LayerName);
                    _opt.Keywords.Add((_grp.PXLeitungNummer.ToString() + " " + _grp.LayerName).ToUpper());
                }
            }

            if (_DefaultValue > 0)
                _opt.DefaultValue = _DefaultValue;

            _opt.AppendKeywordsToMessage = true;

            PromptIntegerResult _res = ToolMain.mInitialize._ed.GetInteger(_opt);

            if (_res.Status == PromptStatus.Keyword)
            {
                ToolMain.mInitialize._ed.WriteMessage(_res.StringResult + " -- ");
            }

            if (_res.Status != PromptStatus.OK)
            {
                return -1;
            }

            return _res.Value;
        }


        #region LayerPalette

        //wrapper zur anzeige der Layerpalette
        public static void cmdLayerPalette(string _pipeVersion)
        {
            // _pipeVersion is used only when the palette is built the first time; later calls just
            // toggle its visibility.
            OpenClosePalette(_pipeVersion);
        }

        //Anzeige von Dockable Palette Window; toogle-mechanismus, je nach dem ob vorhanden oder nicht
        static void OpenClosePalette(string _pipeVersion)
        {
            //Palette wird angezeigt
            if (mySet == null)
            {
                // The fixed GUID lets AutoCAD keep the palette's docking state between sessions;
                // the set stays hidden until the control has been added.
                mySet = new PaletteSet("pxLeitungLayerPalette", new Guid("8390792F-CAD0-4FA4-8448-0B8865C97EBF"));
                mySet.Visible = false;

                _control = new ucLayerLeitungSelect(_pipeVersion);
                _control.cmd_LayerLeitungLegende.Click += new EventHandler(cmd_LayerLeitungLegende_Click);
                mySet.Add(_PanelTitle, _control);

                mySet.Visible = true;

                // Subscribed only on first creation, so the handler is attached once and refreshes
                // the palette whenever another drawing becomes active.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(DocumentManager_DocumentActivated);
            }
            else
            {
                mySet.Visible = !mySet.Visible;
            }
        }

        //Legende einfügen
        static void cmd_LayerLeitungLegende_Click(object sender, EventArgs e)
        {
            // The legend uses the registry object held by ToolMain.mInitialize, not one built for
            // the palette's pipe version.
            LayerTool.InsertLegende(ToolMain.mInitialize._regObject);
        }

        //Palette beim Dokumentwechsel aktualisieren
        static void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            if (mySet != null)
            {
                // A refresh needs both an activated document and a palette control; otherwise the
                // event is ignored.
                if (e.Document != null && _control != null)
                {
                    _control.Refresh();
                }
            }
        }
        #endregion
    }
}
