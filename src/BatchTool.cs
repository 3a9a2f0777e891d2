/*
 * Runs one tool over every drawing in a user-chosen set of folders and writes one log line per
 * drawing. It either reads each DWG into a side database or opens it as a document. Both entry
 * points take the DwgFiles list from frmsExtensions.DirectorySelector and pass every path to
 * SD_AddItem before any work starts. They then process the paths in order, calling SD_PerformStep
 * once per path with that drawing's error flag. The static _LogEntry is shared: it is reset to the
 * drawing path for each drawing, error messages are appended to it, and it is written once the
 * drawing is finished.
 */
namespace meldaNix
{
    using System;
    using System.Collections.Generic;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using System.Reflection;
    using System.Windows.Forms;
    using System.IO;
    using Autodesk.AutoCAD.Runtime;

    class BatchTool : AcObjectExtensions.StatusDialogByLisp
    {
        /// <summary>
        /// Starts as the drawing path and collects tab-separated "*ERROR*[code]: message" suffixes,
        /// so a drawing that fails to read logs as "a.dwg", a tab, "*ERROR*[001]: " and the
        /// exception message.
        /// </summary>
        internal static string _LogEntry = "";
        internal static Properties.Settings _Settings;
        /// <summary>
        /// _SAVEDRAWING sets the share mode used for reading and decides whether each successfully
        /// read drawing is saved back over its own file.
        /// </summary>
        public static void RunToolBatch(bool _SAVEDRAWING = false)
        {
            _Settings = Properties.Settings.Default;

            frmsExtensions.DirectorySelector _dwgDirs = new frmsExtensions.DirectorySelector();
            if (_dwgDirs.ShowDialog() == DialogResult.OK)
            {
                //path settings
                string _DllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The log goes next to the executing assembly. Dots and colons are stripped from
                // the culture-formatted date and time, giving pipeXPRESS_LOG_<date>_<time>.txt.
                string _logPath = _DllPath + Path.DirectorySeparatorChar + @"pipeXPRESS_LOG_" + DateTime.Now.ToLongDateString().Replace(".", "") + "_" + DateTime.Now.ToLongTimeString().Replace(":", "") + ".txt";
                StreamWriter _logWriter = new StreamWriter(_logPath);

                List<string> _dwgFullPaths = _dwgDirs.DwgFiles;

                SD_Initialize(_ToolName, "Was wird gemacht", "Zeichnungen");
                foreach (string _dwgFullPath in _dwgFullPaths)
                { SD_AddItem(_dwgFullPath); }


                foreach (string _dwgFullPath in _dwgFullPaths)
                {
                    _LogEntry = _dwgFullPath;
                    // Side database with no default drawing content; only ReadDwgFile fills it,
                    // and it is never shown as a document.
                    Database _dbDemand = new Database(false, false);
                    bool _sdError = false;
                    bool _gelesen = false;
                    try
                    {
                        // Sharing widens to ReadWrite when the file will be saved back; the last
                        // two arguments allow code-page conversion and pass an empty password.
                        _dbDemand.ReadDwgFile(_dwgFullPath, _SAVEDRAWING ? FileShare.ReadWrite : FileShare.Read, true, "");
                        // Set only after a successful read, so the finally block never saves a
                        // database that failed to load.
                        _gelesen = true;
                        try
                        {
                            _sdError = BatchWork(_dbDemand, _dwgFullPath);
                        }
                        catch (System.Exception Ex)
                        { _LogEntry += "\t*ERROR*[002]: " + Ex.Message; _sdError = true; }
                    }
                    catch (System.Exception Ex) { _LogEntry += "\t*ERROR*[001]: " + Ex.Message; _sdError = true; }
                    finally
                    {

                        // Runs even after a processing error, so a drawing that was read is still
                        // saved when saving is on; save failures are logged as [003].
                        if (_SAVEDRAWING && _gelesen)
                        {
                            try
                            {
                                _dbDemand.SaveAs(_dwgFullPath, DwgVersion.AC1027);
                            }
                            catch (System.Exception Ex) { _LogEntry += "\t*ERROR*[003]: " + Ex.Message; _sdError = true; }
                        }

                        // The input file is released and the database disposed for every drawing,
                        // whatever errors occurred, before its log line is written.
                        _dbDemand.CloseInput(true);
                        _dbDemand.Dispose();

                        _logWriter.WriteLine(_LogEntry);
                    }
                    SD_PerformStep(_sdError);
                }
                SD_Close(true);
                _logWriter.Close();
                _logWriter.Dispose();
            }
        }

        

        /// <summary>
        /// Wraps Tool.RunTool for one database, appends any exception message as [W01] and returns
        /// true on failure; the caller hands that flag to SD_PerformStep.
        /// </summary>
        private static bool BatchWork(Database _selectedDB, string _dwgFullPath)
        {
            bool _fail = false;
            try
            {
                Tool.RunTool(_selectedDB);
            }
            catch (System.Exception Ex)
            {
                _LogEntry += "\t*ERROR*[W01]: " + Ex.Message;
                _fail = true;
            }
            return _fail;
        }

        /// <summary>
        /// Opens each drawing as a real document and queues commands that close it, running QSAVE
        /// first when _SAVEDRAWING is set. The command running in the active document is captured
        /// first, and each opened document's CommandInProgress is compared against it.
        /// </summary>
        public static void RunToolBatchReallyOpenDocument(bool _SAVEDRAWING = false)
        {
            //dirty hack
            string _cmdInPro = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.CommandInProgress;

            frmsExtensions.DirectorySelector _dwgDirs = new frmsExtensions.DirectorySelector("Zeichnungsverzeichnis wählen", "Zeichnungen die bearbeitet werden sollen:");
            if (_dwgDirs.ShowDialog() == DialogResult.OK)
            {
                string _logDir = _dwgDirs.SelectedPath;
                // A backslash is appended only when missing, so the log is created inside the
                // selected folder.
                _logDir += _logDir.EndsWith("\\") ? "" : "\\";
                string _logPath = _logDir + "" + @"pipeXPRESS_LOG_" + DateTime.Now.ToLongDateString().Replace(".", "") + "_" + DateTime.Now.ToLongTimeString().Replace(":", "") + ".txt";
                StreamWriter _logWriter = new StreamWriter(_logPath);

                List<string> _dwgFullPaths = _dwgDirs.DwgFiles;

                SD_Initialize(_ToolName, "Was wird gemacht", "Zeichnungen");
                foreach (string _dwgFullPath in _dwgFullPaths)
                { SD_AddItem(_dwgFullPath); }


                // The handler is attached only while the loop runs. Removing it with a new
                // delegate works because delegates to the same static method compare equal.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentCreated += new Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventHandler(DocumentManager_DocumentCreated);

                foreach (string _dwgFullPath in _dwgFullPaths)
                {
                    bool _sdError = false;
                    try
                    {
                        _LogEntry = _dwgFullPath;
                        // The second argument false opens the drawing writable, so the queued
                        // QSAVE can write it.
                        Autodesk.AutoCAD.ApplicationServices.Document _dwgDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.Open(_dwgFullPath, false, "");

                        foreach (Autodesk.AutoCAD.ApplicationServices.Document _cDoc in Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager)
                        {
                            // Only the document just opened is touched, and only when its
                            // upper-cased current command differs from the one captured at the
                            // start.
                            if (_cDoc == _dwgDoc && _cDoc.CommandInProgress.ToUpper() != _cmdInPro)
                            {
                                _cDoc.PushDbmod();

                                // The commands are queued rather than run here, so save or close
                                // errors never reach this catch; only failures while opening
                                // produce [001].
                                if (_SAVEDRAWING)
                                { _cDoc.SendStringToExecute("(Command \"_.QSAVE\" \"_.CLOSE\") ", false, true, true); }
                                else
                                { _cDoc.SendStringToExecute("(Command \"_.CLOSE\") ", false, true, true); }
                            }
                        }
                    }
                    catch (System.Exception Ex)
                    {
                        _LogEntry += "\t*ERROR*[001]: " + Ex.Message;
                        _sdError = true;
                    }
                    _logWriter.WriteLine(_LogEntry);
                    SD_PerformStep(_sdError);
                }

                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentCreated -= new Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventHandler(DocumentManager_DocumentCreated);

                SD_Close(true);
                _logWriter.Close();
                _logWriter.Dispose();
            }
        }

        static void DocumentManager_DocumentCreated(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            // Calls TryGetDatabase on each document created while the batch runs.
            e.Document.TryGetDatabase();
        }
    }
}
