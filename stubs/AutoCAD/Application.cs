// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices (not Autodesk's code): one host session with its documents,
// system variables and events; alerts are printed, Windows Forms dialogs are shown for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static partial class Application
    {
        internal static readonly Dictionary<string, object> SystemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "TRUSTEDPATHS", "" }, { "LAYOUTREGENCTL", 2 }, { "APERTURE", (short)10 }, { "CLAYER", "0" }, { "OSMODE", 0 },
            { "CMDECHO", (short)1 }, { "FILEDIA", (short)1 }, { "CVPORT", (short)2 }, { "TILEMODE", (short)1 },
            { "LOCALE", "DEU" }, { "ACADVER", "20.0s (LMS Tech)" }, { "DWGPREFIX", "" }, { "DWGNAME", "Drawing1.dwg" },
            { "INSUNITS", (short)4 }, { "PDMODE", 0 }, { "PDSIZE", 0.0 }, { "USERI1", 0 }, { "VIEWDIR", new Geometry.Point3d(0, 0, 1) },
            { "CTAB", "Model" }, { "VIEWSIZE", 210.0 }, { "SCREENSIZE", new Geometry.Point2d(1600, 900) } // the host's drawing area: 210 units high, 1600 x 900 pixels
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>CTAB, TILEMODE, CVPORT and VIEWSIZE come from the active drawing's current layout and viewport; the others are stored here.</summary>
        public static object GetSystemVariable(string name)
        {
            var db = DocumentManager.MdiActiveDocument?.Database;
            switch (db == null ? "" : name.ToUpperInvariant())
            {
                case "CTAB": return db.CurrentLayoutName;
                case "TILEMODE": return (short)(db.TileMode ? 1 : 0);
                case "CVPORT": return db.CurrentViewportNumber;
                case "VIEWSIZE": if (db._activeViewport.IsValid) return ((Viewport)db._activeViewport.Target).ViewHeight; break;
            }
            // An unknown name gives null here, whereas AutoCAD throws; the SetSystemVariable below
            // does throw for unknown names.
            return SystemVariables.TryGetValue(name, out object v) ? v : null;
        }

        /// <summary>Setting CTAB or TILEMODE switches the current layout and space, CVPORT the current viewport of the layout.</summary>
        public static void SetSystemVariable(string name, object value)
        {
            if (!SystemVariables.ContainsKey(name)) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "Unknown system variable " + name);
            var db = DocumentManager.MdiActiveDocument?.Database;
            switch (db == null ? "" : name.ToUpperInvariant())
            {
                case "CTAB": db.SetCurrentLayout((string)value); return;
                case "TILEMODE": db.SetTileMode(Convert.ToInt32(value) != 0); return;
                case "CVPORT": db.CurrentViewportNumber = Convert.ToInt16(value); return;
            }
            // Every known name is stored as given here, including ACADVER, LOCALE and DWGNAME,
            // which AutoCAD treats as read-only and refuses to set.
            SystemVariables[name] = value;
        }

        /// <summary>The COM application object, as far as the plug-in reads it: Preferences.Files.TempFilePath.</summary>
        public static object AcadApplication { get; } = new AcadApplicationObject();
        internal partial class AcadApplicationObject
        {
            public PreferencesObject Preferences { get; } = new PreferencesObject();
            internal partial class PreferencesObject { public FilesObject Files { get; } = new FilesObject(); }
            internal partial class FilesObject { public string TempFilePath => System.IO.Path.GetTempPath(); }
        }

        public static void ShowAlertDialog(string message) => Console.WriteLine("** " + message);

        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form formToShow) => formToShow.ShowDialog();
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form formToShow) => formToShow.ShowDialog(owner);
        /// <summary>
        /// The persist flag is ignored here; AutoCAD uses it to keep the dialog's size and
        /// position.
        /// </summary>
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form formToShow, bool persist) => formToShow.ShowDialog(owner);
        public static void ShowModelessDialog(System.Windows.Forms.Form formToShow) => formToShow.Show();
        /// <summary>
        /// Always null here, whereas AutoCAD returns its main window.
        /// </summary>
        public static System.Windows.Forms.IWin32Window MainWindow => null;
        /// <summary>
        /// Fixed at 20.0 regardless of the running host.
        /// </summary>
        public static Version Version => new Version(20, 0);

        public static event EventHandler Idle;
        public static event EventHandler<TabbedDialogEventArgs> DisplayingOptionDialog;
        public static event EventHandler QuitWillStart;

        internal static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);
        internal static TabbedDialogEventArgs RaiseDisplayingOptionDialog()
        {
            var e = new TabbedDialogEventArgs();
            DisplayingOptionDialog?.Invoke(null, e);
            return e;
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static partial class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);
        public static void ShowAlertDialog(string message) => Core.Application.ShowAlertDialog(message);
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form formToShow) => Core.Application.ShowModalDialog(formToShow);
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form formToShow) => Core.Application.ShowModalDialog(owner, formToShow);
        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form formToShow, bool persist) => Core.Application.ShowModalDialog(owner, formToShow, persist);
        public static System.Windows.Forms.IWin32Window MainWindow => null;
        public static object AcadApplication => Core.Application.AcadApplication;
        public static event EventHandler Idle { add => Core.Application.Idle += value; remove => Core.Application.Idle -= value; }
        public static event EventHandler<TabbedDialogEventArgs> DisplayingOptionDialog
        {
            add => Core.Application.DisplayingOptionDialog += value;
            remove => Core.Application.DisplayingOptionDialog -= value;
        }
    }

    public delegate void TabbedDialogAction();

    public partial class TabbedDialogExtension
    {
        public TabbedDialogExtension(System.Windows.Forms.Control control, TabbedDialogAction onOk) : this(control, onOk, null, null, null) { }
        public TabbedDialogExtension(System.Windows.Forms.Control control, TabbedDialogAction onOk, TabbedDialogAction onCancel, TabbedDialogAction onHelp, TabbedDialogAction onApply)
        { Control = control; OnOk = onOk; OnCancel = onCancel; OnHelp = onHelp; OnApply = onApply; }
        public System.Windows.Forms.Control Control { get; }
        public TabbedDialogAction OnOk { get; }
        public TabbedDialogAction OnCancel { get; }
        public TabbedDialogAction OnHelp { get; }
        public TabbedDialogAction OnApply { get; }
    }

    public partial class TabbedDialogEventArgs : EventArgs
    {
        internal readonly List<KeyValuePair<string, TabbedDialogExtension>> Extensions = new List<KeyValuePair<string, TabbedDialogExtension>>();
        public void AddTab(string name, TabbedDialogExtension tabbedDialogExtension)
        {
            Extensions.Add(new KeyValuePair<string, TabbedDialogExtension>(name, tabbedDialogExtension));
        }
    }

    public enum DocumentLockMode { NotLocked = 0, AutoWrite = 1, NotLockedAutoWrite = 2, Read = 4, ProtectedAutoWrite = 8, Write = 16, ExclusiveWrite = 32 }

    /// <summary>Holds the document locked until it is disposed.</summary>
    public partial class DocumentLock : IDisposable
    {
        Document _doc;
        internal DocumentLock(Document doc) { _doc = doc; doc._locks++; }
        public void Dispose() { if (_doc != null) _doc._locks--; _doc = null; }
    }

    public partial class Document
    {
        internal Document(Database db, string name)
        {
            Database = db;
            Name = name;
            Editor = new Editor(this);
        }
        public Database Database { get; internal set; }
        public Editor Editor { get; }
        public string Name { get; internal set; }
        /// <summary>
        /// Always false here, even for a drawing opened with forReadOnly, whereas AutoCAD reports
        /// read-only documents.
        /// </summary>
        public bool IsReadOnly => false;
        public bool IsActive => Core.Application.DocumentManager.MdiActiveDocument == this;
        public TransactionManager TransactionManager => Database.TransactionManager;
        public string CommandInProgress { get; internal set; } = "";
        public Hashtable UserData { get; } = new Hashtable();
        internal int _locks;
        public DocumentLock LockDocument() => new DocumentLock(this);
        /// <summary>
        /// The mode, command names and promptIfFails are ignored here, and every call just adds one
        /// lock, whereas AutoCAD applies the requested lock mode.
        /// </summary>
        public DocumentLock LockDocument(DocumentLockMode lockMode, string globalCommandName, string localCommandName, bool promptIfFails) => new DocumentLock(this);
        /// <summary>
        /// Only the command text is queued here; the activate, wrap-up and echo flags are ignored,
        /// unlike in AutoCAD.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) => Host.Session.Queue(this, command);
        /// <summary>
        /// Empty here; in AutoCAD these calls save and restore the DBMOD modified flag.
        /// </summary>
        public void PushDbmod() { }
        public void PopDbmod() { }
        public void CloseAndDiscard() => Core.Application.DocumentManager.Close(this);
        public void CloseAndSave(string fileName) { Database.SaveAs(fileName, DwgVersion.Current); Core.Application.DocumentManager.Close(this); }

        public event EventHandler CommandWillStart;
        public event EventHandler CommandEnded;
        internal void RaiseCommandWillStart() => CommandWillStart?.Invoke(this, EventArgs.Empty);
        internal void RaiseCommandEnded() => CommandEnded?.Invoke(this, EventArgs.Empty);
    }

    public partial class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public partial class DocumentCollection : IEnumerable
    {
        readonly List<Document> _documents = new List<Document>();
        public Document MdiActiveDocument { get; set; }
        public Document CurrentDocument => MdiActiveDocument;
        public int Count => _documents.Count;
        public bool IsApplicationContext { get; internal set; }

        /// <summary>In the application context (a palette's or modeless dialog's event) a drawing is opened for write only while its document is locked.</summary>
        internal void CheckLock(Database db)
        {
            if (IsApplicationContext && _documents.Any(d => d.Database == db && d._locks == 0))
                throw new Runtime.Exception(Runtime.ErrorStatus.LockViolation);
        }

        public IEnumerator GetEnumerator() => _documents.ToList().GetEnumerator();

        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentBecameCurrent;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        internal Document Add(Database db, string name)
        {
            var doc = new Document(db, name);
            _documents.Add(doc);
            MdiActiveDocument = doc;
            HostApplicationServices.WorkingDatabase = db;
            Host.Session.Current?.OnDocumentAdded(doc);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs(doc));
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            return doc;
        }

        public Document Open(string fileName) => Open(fileName, false);
        public Document Open(string fileName, bool forReadOnly)
        {
            // forReadOnly is not used here and the drawing opens like any other, whereas AutoCAD
            // opens it read-only.
            var db = new Database(false, true);
            db.ReadDwgFile(fileName, System.IO.FileShare.Read, true, "");
            return Add(db, fileName);
        }
        /// <summary>
        /// The template file name is ignored here and a default new database is used, whereas
        /// AutoCAD builds the drawing from the template.
        /// </summary>
        public Document Add(string templateFileName) => Add(new Database(true, false), "Drawing" + (_documents.Count + 1) + ".dwg");

        internal void RaiseActivated(Document doc)
        {
            DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs(doc));
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(doc));
        }

        internal void Close(Document doc)
        {
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
            _documents.Remove(doc);
            MdiActiveDocument = _documents.LastOrDefault();
            HostApplicationServices.WorkingDatabase = MdiActiveDocument?.Database;
        }
    }
}
