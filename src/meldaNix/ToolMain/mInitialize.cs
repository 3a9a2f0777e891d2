/*
 * The host calls Initialize when the extension loads and Terminate when it shuts down. Initialize
 * sets a default version, registers demand loading, starts the license worker, reads registry
 * settings when a version is detected, builds the command list and prints it as a banner, and adds
 * the tool folders to TRUSTEDPATHS. It also hooks the document and options-dialog events,
 * registers a custom object snap, defers ribbon creation to the first Idle event, and loads the
 * three data tables. The static fields are shared with the derived class, and the volatile license
 * flags are read across threads. LoadToolLisp waits until _LizenzInProgress is false before it
 * sends the LISP and menu load commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.AcInfoCenterConn;

using Autodesk.AutoCAD.GraphicsInterface;

using AcObjectExtensions;

using meldaNix.pxRegistry;
using meldaNix.pxHelper;

using meldaNix.Properties;
using meldaNix.FlanschSVData;
using meldaNix.ScheibeData;
using meldaNix.SVdata;
using meldaNix.PipeOptions;

namespace meldaNix.ToolMain
{
    public class mInitialize : IExtensionApplication
    {
        protected const string _Company = "Vendor Engineering AG";
        protected const string _ApplicationNameDisplayed = "pipeXPRESS - 3D-Anlagenbau";
        public const string _ToolName = "pipeXPRESS";

        private const string _RibbonTabName = "CALVEREX-Tools";
        private const string _RibbonPanelName = "ProgrammKategorie";

        protected static string ApplicationName = "";
        protected static string ApplicationLocation = "";
        protected static string ApplicationFilenBaseName = "";

        /// <summary>
        /// These three lists are passed unchanged to CreateDemandLoadingEntries.
        /// </summary>
        protected static List<string> CommandsGlobal = new List<string>();
        protected static List<string> CommandsLocal = new List<string>();
        protected static List<string> CommandGroups = new List<string>();

        /// <summary>
        /// This list is static and is only ever appended to, so each Initialize call adds its lines
        /// again.
        /// </summary>
        private static List<string> _CommandsDisplayed = new List<string>();

        /// <summary>
        /// Filled by Initialize and read later by Application_Idle to decide which ribbon buttons
        /// to create.
        /// </summary>
        private List<CommandInfo> _commands = new List<CommandInfo>();
        /// <summary>
        /// Starts at 1 until the license code replaces it; volatile because it is read from other
        /// threads.
        /// </summary>
        protected static volatile int _ToolLizenzId = 1;

        protected const string _Kennung = "PX_";

        public const bool IsFreeware = false;

        public const string _ToolVersion = "7";

        public static string _pipeVersion = null;
        public static meldaNix.pxRegistry.PX_RegistryRead _regObject = null;

        public const bool _ShowTestLizenzDialogs = true;

        public static string _ToLoadLisp = "";
        public static string _ToLoadMenuFile = "";

        /// <summary>
        /// Empty until Initialize sets its default or DoLicenseHandling derives the real value.
        /// </summary>
        public static volatile string _AutoCADVersion = "";
        /// <summary>
        /// LoadToolLisp polls this flag and blocks for as long as it is true.
        /// </summary>
        public static volatile bool _LizenzInProgress = false;
        public static volatile bool _IsLizensiert = false;
        
        /// <summary>
        /// The version passed to the options control when it is first created.
        /// </summary>
        private static string _ucPipeVersion = ""; 

        //----
        protected static Database _db = null;
        protected static Document _doc = null;
        protected static Editor _ed = null;

        public static bool Draw3dAsSimple = false;

        public static Flansch_SV_Datas _SVFlanschdatas = null;
        public static Scheibe_Datas _SCEdatas = null;
        public static Schraubverbindung_Datas _SVdatas = null;

        /// <summary>
        /// The options page control is cached across dialog openings and cleared when the dialog is
        /// cancelled.
        /// </summary>
        private static PipeOptions.pipeOptionsControl _uc = null;

        public void Initialize()
        {
            // The default applies only when nothing has set the version yet, so a value derived
            // earlier is kept.
            if (_AutoCADVersion == "")
            {
                _AutoCADVersion = "R20.000";
            }

            LanguageHandling.SetCurrentLanguageRessources();

            meldaNix.AssemblyInfo.AssemblyInfo ass = new meldaNix.AssemblyInfo.AssemblyInfo();

            RegistryUpdate.CreateDemandLoadingEntries(ApplicationName, ApplicationLocation + ApplicationFilenBaseName + ".dll",
                CommandsGlobal, CommandsLocal, CommandGroups, 2, true);

            meldaNix.PrisaLor.LicenseWorker _licprov = new meldaNix.PrisaLor.LicenseWorker(new InfoCenterManager());
            // The flag is set before the license worker is shown, so LoadToolLisp waits until
            // licensing has finished.
            _LizenzInProgress = true;

            _licprov.Show();

            _commands = new List<CommandInfo>();

            // When no version is detected, _regObject stays null, no options tab is added, and the
            // data loads at the end receive null.
            if (PipeHelperClass.GetPipeVersion(ref _pipeVersion))
            {
                _regObject = new PX_RegistryRead(_pipeVersion);

                Draw3dAsSimple = (_regObject.DRAW3DASSIMPLE == "1") ? true : false;

                Autodesk.AutoCAD.ApplicationServices.Application.DisplayingOptionDialog += Application_DisplayingOptionDialog;

                _ucPipeVersion = _pipeVersion;

                // Entries with an empty command only add a line to the banner; they get no ribbon
                // button.
                _commands.Add(new CommandInfo("", "Einstellungen über AutoCAD-Optionen", false));
            }
            else
            {
                _commands.Add(new CommandInfo("", "pipeXPRESS - unbekannte AutoCAD-Version!?!?", false));
            }

            _commands.Add(new CommandInfo(commands.cmdpxTORRINOR, commands.cmdpxTORRINOR_Description, true, Properties.Resources.cmdIcon));
            _commands.Add(new CommandInfo(commands.cmdpxTORRINORBatch, commands.cmdpxTORRINORBatch_Description, true, Properties.Resources.cmdIcon));
            _commands.Add(new CommandInfo(commands.cmdpxTORRINORStandardConfig, commands.cmdpxTORRINORStandardConfig_Description, false));
            _commands.Add(new CommandInfo("LizenzInfo-pipeXPRESS", "Lizenzinformationen anzeigen", false));
            _commands.Add(new CommandInfo(commands.cmdpxTORRINORUnregister, commands.cmdpxTORRINORUnregister_Description, false));

            // The banner lists every command's load message, followed by a separator line.
            foreach (CommandInfo item in _commands)
            {
                _CommandsDisplayed.Add(item.LoadMessage);
            }
            _CommandsDisplayed.Add("-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");

            Database _db = HostApplicationServices.WorkingDatabase;
            string _pathEntry, _trustedPaths;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                Editor ed = doc.Editor;

                ed.WriteMessage("\n-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");
                ed.WriteMessage("\n" + _Company);
                ed.WriteMessage("\n" + _ApplicationNameDisplayed);

                foreach (string message in _CommandsDisplayed)
                {
                    ed.WriteMessage("\n" + message);
                }
                ed.WriteMessage("\n-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");
            }

            // The tool folders are added to TRUSTEDPATHS so the host loads files from them.
            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("TRUSTEDPATHS") != null)
            {
                List<string> _trustedDirs = new List<string>() { "Tool", "BTLSP", "MNU", "2015" };
                string[] _CommandDirParts = ApplicationLocation.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

                string _ApplicationBasePath = "";
                // The last path segment is dropped to get the parent folder, e.g. "C:\P\Bin\"
                // splits into [C:, P, Bin] and gives "C:\P\".
                for (int i = 0; i < _CommandDirParts.Length - 1; i++)
                {
                    _ApplicationBasePath = _ApplicationBasePath + _CommandDirParts[i] + "\\";
                }
                _ApplicationBasePath += (_ApplicationBasePath.EndsWith("\\") ? "" : "\\");

                _ToLoadLisp = _ApplicationBasePath + "Tool\\pipeXPRESS_2015.vlx";
                _ToLoadMenuFile = _ApplicationBasePath + "MNU\\pipexpress.cuix";

                _trustedDirs = _trustedDirs.ConvertAll(_part => _ApplicationBasePath + _part + "\\").ToList();

                string _actTrustedPaths = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("TRUSTEDPATHS").ToString();
                string[] _actPaths = _actTrustedPaths.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                List<string> _newPaths = new List<string>();
                foreach (string _path in _actPaths)
                {
                    // Existing entries get a trailing backslash and are stored upper-case, so the
                    // comparison below ignores case.
                    _pathEntry = (_path.EndsWith("\\") ? _path : _path + "\\").ToUpper();
                    _newPaths.Add(_pathEntry.ToUpper());
                }

                foreach (string _dir in _trustedDirs)
                {
                    // Tool folders that are missing are appended in their original case; folders
                    // already present are not duplicated.
                    if (!_newPaths.Contains(_dir.ToUpper()))
                    {
                        _newPaths.Add(_dir);
                    }
                }

                _trustedPaths = "";
                foreach (string _path in _newPaths)
                {
                    // Every entry, including the last one, is followed by a semicolon.
                    _trustedPaths = _trustedPaths + _path + ";";
                }

                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("TRUSTEDPATHS", _trustedPaths);
            }

            // One handler serves document creation, activation and becoming current, so
            // LAYOUTREGENCTL is re-evaluated on each of these.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentCreated += (DocumentManager_DocumentActivated);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(DocumentManager_DocumentActivated);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentBecameCurrent += new DocumentCollectionEventHandler(DocumentManager_DocumentActivated);

            // The snap mode supplies snap points for block references and lines through _pxInfo
            // and draws them with _pxGlyph.
            _pxMode = new CustomObjectSnapMode("pxOsnap", "pxOsnap", "pipeXPRESS-BauteilPunktFang", _pxGlyph);
            _pxMode.ApplyToEntityType(RXObject.GetClass(typeof(BlockReference)),
               new AddObjectSnapInfo(_pxInfo.SnapInfoBlockReference));
            _pxMode.ApplyToEntityType(RXObject.GetClass(typeof(Line)),
               new AddObjectSnapInfo(_pxInfo.SnapInfoLine));

            // The delegate is kept in a field so Application_Idle can detach this same instance.
            _Application_Idle = new EventHandler(Application_Idle);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += _Application_Idle;

            _SVFlanschdatas = meldaNix.FlanschSVData.Flansch_SV_Datas.Load(_regObject);
            _SCEdatas = meldaNix.ScheibeData.Scheibe_Datas.Load(_regObject);
            _SVdatas = meldaNix.SVdata.Schraubverbindung_Datas.Load(_regObject);
        }

        /// <summary>
        /// Polls every two seconds on the calling thread until licensing clears the flag, so the
        /// calling thread blocks during that time.
        /// </summary>
        public static void LoadToolLisp()
        {
            while (_LizenzInProgress)
            {
                System.Threading.Thread.Sleep(2000);
            }
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                // Backslashes are doubled so the paths stay valid inside LISP string literals,
                // e.g. C:\P\Tool becomes C:\\P\\Tool.
                doc.SendStringToExecute("(load (findfile \"" + _ToLoadLisp.Replace("\\", "\\\\") + "\"))" + 
                "(_loadCUIX (findfile \"" + _ToLoadMenuFile.Replace("\\", "\\\\") + "\")) ", true, false, false);
            }
            // After this, each new document reloads the LISP file but not the menu; every call to
            // this method adds one more subscription.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentCreated += (DocumentManager_DocumentCreated);
        }

        static void DocumentManager_DocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
            // The LISP is sent to the active document, not to the document named in the event
            // arguments.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.SendStringToExecute("(load (findfile \"" + _ToLoadLisp.Replace("\\", "\\\\") + "\")) ", true, false, false);
            }        
        }


        void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            int _SystVarWert = 1;
            // With no document in the event, LAYOUTREGENCTL is left unchanged.
            if (e.Document != null)
            {
                Database _db = e.Document.Database;
                // Überprüft ob in der aktuellen Zeichnung Layer vorhanden sind, die mit BG_ anfangen
                // Ist dies zutreffend so wird LAYOUTREGENCTL auf 0 gesetzt, andernfalls auf 1
                using (Transaction _tr = _db.TransactionManager.StartTransaction())
                {
                    LayerTable _lt = (LayerTable)_tr.GetObject(_db.LayerTableId, OpenMode.ForRead);
                    foreach (ObjectId _objID in _lt)
                    {
                        bool _backgroundlayer = false;
                        LayerTableRecord _ltr = (LayerTableRecord)_tr.GetObject(_objID, OpenMode.ForRead);
                        // The prefix match is case-sensitive, and the loop stops at the first
                        // matching layer.
                        _backgroundlayer = _ltr.Name.StartsWith("BG_");
                        _ltr.Close();
                        if (_backgroundlayer)
                        {
                            _SystVarWert = 0;
                            break;
                        }
                    }
                    _lt.Close();
                }
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("LAYOUTREGENCTL", _SystVarWert);
            }
        }

        static void Application_DisplayingOptionDialog(object sender, TabbedDialogEventArgs e)
        {
            // The control is built only once and is reused until Cancel clears it, but a new tab
            // extension is created each time the dialog opens.
            if (_uc == null)
                {_uc = new pipeOptionsControl(_ucPipeVersion); }
            TabbedDialogExtension _tde = new TabbedDialogExtension(_uc, new TabbedDialogAction(OnOK), new TabbedDialogAction(OnCancel), new TabbedDialogAction(OnHelp), new TabbedDialogAction(OnApply) );
 
            e.AddTab(_ToolName, _tde);

        }

        /// <summary>
        /// OK saves the settings in the same way as Apply.
        /// </summary>
        private static void OnOK()
        { OnApply(); }
        /// <summary>
        /// Discarding the control makes the next dialog opening rebuild it from the stored
        /// settings.
        /// </summary>
        private static void OnCancel()
        { _uc = null; }
        private static void OnHelp()
        { }
        /// <summary>
        /// Saves the settings object shown in the control to the registry, then rereads _regObject
        /// so later reads see the saved values.
        /// </summary>
        private static void OnApply()
        {
            ((PX_RegistryRead)_uc.Einstellungen.SelectedObject).SaveSettingsToRegistry();
            _regObject = new PX_RegistryRead(_pipeVersion);
        }



        /// <summary>
        /// Field initializers run before the constructor, so both objects exist by the time
        /// Initialize registers the snap mode.
        /// </summary>
        private pxBlockRefOsnapInfo _pxInfo = new pxBlockRefOsnapInfo();
        private pxBlockRefGlyph _pxGlyph = new pxBlockRefGlyph();

        #region interne methoden

        /// <summary>
        /// Runs on Idle events until it succeeds: it returns early while no document is active, and
        /// it detaches itself only after every flagged command has its ribbon button.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            Document _doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (_doc == null) return;
            Editor _ed = _doc.Editor;

            _ed.WriteMessage("\n-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");

            Assembly _assembly = Assembly.GetExecutingAssembly();
            try
            {

                foreach (CommandInfo com in _commands)
                {
                   // Only commands created with the ribbon flag set get a button, here the two
                   // with icons.
                   if (com.CreateRibbonButton)
                   {
                       _Ribbon.dtAddRibbonButton(
                                           _assembly,
                                       _RibbonTabName,
                                       _RibbonPanelName,
                                       com.Name,
                                       com.Command,
                                       com.Description,
                                       com.ImageData);

                       _ed.WriteMessage("\nRibbon-Button erzeugt für: " + com.Name);
                   }
                }
                _ed.WriteMessage("\n-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+");
                // If an exception is thrown before this line, the catch swallows it and the
                // handler stays attached, so creation is tried again on the next Idle event.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle -= _Application_Idle;
            }
            catch { }

        }

        #endregion

        public void Terminate()
        {
            // Releases license usage for the id and version reached during startup.
            meldaNix.PrisaLor.License.terminateLicenseUsage(_ToolLizenzId, _ToolName, _AutoCADVersion);
        }

        private System.EventHandler _Application_Idle = null;

        public static Point3d _ByMouseComputedPoint;
        private CustomObjectSnapMode _pxMode;

        public mInitialize()
        {
        }
    }
}
