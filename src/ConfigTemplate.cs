/*
 * Stores a configuration as an XML file through the Serialize and Deserialize helpers. The
 * standard file lives in the directory of the running assembly. SelectConfig reads the last used
 * path from the application settings, asks whether to reuse it or lets the user pick another XML
 * file, saves that choice and then calls Load. If a file is missing, Load writes a new standard
 * configuration, shows an alert and returns null. Callers treat null as a signal to stop the
 * command.
 */
using System;
using System.IO;
using System.Reflection;

using AcDocument = Autodesk.AutoCAD.ApplicationServices.Document;
using AcMain;

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using AcObjectExtensions;
using frmsExtensions;
using meldaNix.Interop;

namespace meldaNix
{
    public class ConfigTemplate
    {
        /// <summary>
        /// Appended to the assembly directory by StandardConfigFullName.
        /// </summary>
        private const string _FileName = "meldaNix_config.xml";

        /// <summary>
        /// Target of Save; it is set by InitializeNew and by Load.
        /// </summary>
        private string _CurrentFileName;
        internal string CurrentFileName
        {
            get { return _CurrentFileName; }
            set { _CurrentFileName = value; }
        }


        #region Eigenschaften, Variabeln
        /// <summary>
        /// Static settings shared by all calls; SelectConfig assigns them before it uses them.
        /// </summary>
        static meldaNix.Properties.Settings _Settings;

        #endregion


        public static string StandardConfigFullName
        {
            // GetAssemblyPath always ends in a separator, so plain concatenation works; for
            // example "C:\Plugins\" becomes "C:\Plugins\meldaNix_config.xml".
            get { return GetAssemblyPath() + _FileName;  }
        }



        #region Konstruktor, Destruktor
        /// <summary>
        /// Initialisiert eine neue Standardkonfiguration.
        /// <para>
        /// Der Name der Standardkonfiguratoin wird mit 
        /// <see cref="ConfigTemplate.StandardConfigFullName"/>
        /// festgelegt.</para>
        /// </summary>
        public ConfigTemplate()
        {
        }

        /// <summary>
        /// Initialisiert eine neue Konfiguration.
        /// <para>Der kann ein Mal eine Standardkonfiguration erzeugt werden.</para>
        /// </summary>
        /// <param name="_CreateStandard">
        /// Wenn <c>True</c>, dann wird die Standardkonfiguration initialisiert
        /// und gespeichert, wenn das nicht bereits erfolgt ist.
        /// <para>
        /// Der Name der Standardkonfiguratoin wird mit 
        /// <see cref="ConfigTemplate.StandardConfigFullName"/>
        /// festgelegt.</para>
        /// </param>
        public ConfigTemplate(bool _CreateStandard)
        {
            // InitializeNew does not read the flag, so the standard file is written whether it is
            // true or false.
            this.InitializeNew(_CreateStandard, StandardConfigFullName);
        }

        /// <summary>
        /// Initialisiert eine neue Standardkonfiguration.
        /// </summary>
        /// <param name="_CreateStandard">
        /// Wenn <c>True</c>, dann wird die Standardkonfiguration initialisiert.
        /// <para>Wenn die Datei bereits besteht, wird sie überschrieben.</para>
        /// </param>
        /// <param name="_CurrentFileName">
        /// Speicherort und Name der Konfiguration.
        /// </param>
        public ConfigTemplate(bool _CreateStandard, string _CurrentFileName)
        {
            InitializeNew(_CreateStandard, _CurrentFileName);
        }
        #endregion


        /// <summary>
        /// The path is stored before serializing, so CurrentFileName names the file just written.
        /// </summary>
        private void InitializeNew(bool _CreateStandard, string _cFileName)
        {
            this._CurrentFileName = _cFileName;
            Serialize.ToXMLfile(this, this._CurrentFileName);
        }


        /// <summary>
        /// Writes back to the file the instance was created with or loaded from.
        /// </summary>
        public void Save()
        {
            this.SaveAs(this.CurrentFileName);
        }
        /// <summary>
        /// Writes a copy without changing CurrentFileName, so a later Save still targets the old
        /// file.
        /// </summary>
        public void SaveAs(string _SaveAsFileName)
        {
            Serialize.ToXMLfile(this, _SaveAsFileName);
        }


        #region "static"
            public static ConfigTemplate Load()
            {
                return ConfigTemplate.Load(ConfigTemplate.StandardConfigFullName);
            }
            public static ConfigTemplate Load(string _cFileName)
            {

                if (File.Exists(_cFileName))
                {
                    ConfigTemplate conf = 
                        (ConfigTemplate)Deserialize.FromXMLfile
                        (typeof(ConfigTemplate), _cFileName);
                    // Records the source path on the loaded instance so that Save writes back to
                    // the same file.
                    conf.CurrentFileName = _cFileName;
                    return conf;
                }
                else
                {
                    // The new file always goes to the standard path, even when another file name
                    // was requested.
                    new ConfigTemplate(true);
                    Application.ShowAlertDialog("Die Konfiguration wurde nicht gefunden!\n\n" +
                        "Die Konfiguration wurde unter Verwendung von Standardwerten erzeugt:\n" +
                        StandardConfigFullName + "\n\n" +
                        "Passen Sie Konfiguration an, und starten den Befehl erneut!");
                    // Null tells the caller to stop; the user is expected to edit the new file and
                    // run the command again.
                    return null;
                }

            }

            /// <summary>
            /// Selektiert die zu verwendende Konfiguration <see cref="meldaNix.ConfigTemplate"/>.
            /// </summary>
            /// <param name="_ed">
            /// Aktueller Editor <see cref="Editor"/>.
            /// </param>
            /// <returns>
            /// <c>true</c>, wenn von der der Konfigurationswerte geladen wurden.<br></br>
            /// <c>false</c>, wenn nicht.
            /// </returns>
            public static ConfigTemplate SelectConfig(Editor _ed)
            {
                // Stays null on cancel, an invalid selection or a load error, and each of these
                // ends the command.
                ConfigTemplate result = null;

                ConfigTemplate._Settings = meldaNix.Properties.Settings.Default;
                // The reuse prompt appears only when a last file is recorded and still exists;
                // otherwise the else branch falls back to the standard file.
                if (ConfigTemplate._Settings.LastConfigFile != "" &&
                        File.Exists(ConfigTemplate._Settings.LastConfigFile))
                {
                    _ed.WriteMessage("\n" + ConfigTemplate._Settings.LastConfigFile);
                    PromptResult pr = _Editor.dtGetYesNo(_ed,
                            "Möchten Sie die zuletzt gewählte Konfiguration erneut verwenden?", true);
                    if (pr.Status != PromptStatus.OK) { return null; }

                    // Any answer other than "Ja" opens the file dialog, starting at the last used
                    // file.
                    if (pr.StringResult != "Ja")
                    {
                        #region "Konfiguration auswählen"
                                string filePath = StandardDialogs.dtOpenFileDialog(System.Reflection.Assembly.GetExecutingAssembly(),
                                    StandardFileExtensions.XMLDatei, ConfigTemplate._Settings.LastConfigFile);
                                // An empty or non-existent selection aborts. A valid one is saved
                                // to the settings before loading, so it is offered again next time
                                // even if loading fails.
                                if(filePath == "" || (filePath != "" && File.Exists(filePath) != true)) { return null; }
                                ConfigTemplate._Settings.LastConfigFile = filePath;
                                ConfigTemplate._Settings.Save();
                        #endregion
                        
                    }
                    // Load errors are caught here: an alert names the file and result stays null.
                    try
                    {
                        result = Load(ConfigTemplate._Settings.LastConfigFile);
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception es)
                    {
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Fehler (" +
                            es.Message + ") beim Laden der Konfiguration!\n\n" + ConfigTemplate._Settings.LastConfigFile +
                            "\n\nBitte prüfen Sie die Datei und starten den Befehl erneut!");
                    }
                    catch (System.Exception e)
                    {
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Fehler (" +
                            e.Message + ") beim Laden der Konfiguration!\n\n" + ConfigTemplate._Settings.LastConfigFile +
                            "\n\nBitte prüfen Sie die Datei und starten den Befehl erneut!");
                    }
                    if (result == null) { return null; }
                }
                else
                {
                    // The standard path is recorded as the last file. Load then creates that file
                    // if it is missing and returns null in that case.
                    ConfigTemplate._Settings.LastConfigFile = ConfigTemplate.StandardConfigFullName;
                    _Settings.Save();
                    result = Load();
                    if (result == null) { return null; }
                }
                return result;
            }
        #endregion


        #region Methoden
            private static string GetAssemblyPath()
            {
                Assembly ex = Assembly.GetExecutingAssembly();
                FileInfo info = new FileInfo(ex.Location);
                // A root directory such as "C:\" already ends with a backslash, so only other
                // paths get a separator appended.
                if(info.DirectoryName.EndsWith(@"\") != true)
                {
                    return info.DirectoryName + Path.DirectorySeparatorChar;
                } else { return info.DirectoryName; }
            }
        #endregion
    }    
}
