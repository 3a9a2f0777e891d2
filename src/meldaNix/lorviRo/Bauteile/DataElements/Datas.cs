/*
 * Holds the four definition lists and persists them as one XML file through the interop Serialize
 * and Deserialize helpers. Load reads the file at a given path, by default a fixed name beside the
 * executing assembly. If that file is missing, Load writes a default configuration there, alerts
 * the user and returns null. The non-default constructors build one standard entry per list and
 * write the file immediately. CurrentFileName remembers where Save writes.
 */
using System;
using System.Collections.Generic;
using meldaNix.Interop;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace meldaNix.lorviRo.Bauteile.DataElements
{
    public class Datas
    {
        private const string _FileName = "pxLeiterTreppe_Datas.xml";

        private string _MyName;
        private string _CurrentFileName;
        private List<LeiterData> _LeiterDefinitions;
        private List<TreppeData> _TreppeDefinitions;
        private List<LaufstegData> _LaufStegDefinitions;
        private List<GeländerData> _GeländerDefinitions;

        /// <summary>
        /// Internal, so the XML serializer does not write it; Load and InitializeNew set it
        /// instead.
        /// </summary>
        internal string CurrentFileName
        {
            get { return _CurrentFileName; }
            set { _CurrentFileName = value; }
        }

        public List<LeiterData> LeiterDefinitions
        {
            get
            {
                return _LeiterDefinitions;
            }
            set
            {
                _LeiterDefinitions = value;
            }
        }

        public List<TreppeData> TreppeDefinitions
        {
            get
            {
                return _TreppeDefinitions;
            }
            set
            {
                _TreppeDefinitions = value;
            }
        }

        public List<LaufstegData> LaufStegDefinitions
        {
            get
            {
                return _LaufStegDefinitions;
            }
            set
            {
                _LaufStegDefinitions = value;
            }
        }

        public List<GeländerData> GeländerDefinitions
        {
            get
            {
                return _GeländerDefinitions;
            }
            set
            {
                _GeländerDefinitions = value;
            }
        }

        /// <summary>
        /// GetAssemblyPath already ends with a backslash, so the file name is appended directly.
        /// </summary>
        public static string StandardConfigFullName
        {
            get
            {
                return Datas.GetAssemblyPath() + _FileName;
            }
        }

        /// <summary>
        /// Used by the XML deserializer; it leaves every list null until the file fills them.
        /// </summary>
        public Datas()
        {
        }

        /// <summary>
        /// Builds the defaults and writes them to StandardConfigFullName at once, whatever the flag
        /// says.
        /// </summary>
        public Datas(bool _CreateStandard)
        {
            InitializeNew(true, Datas.StandardConfigFullName);
        }

        public Datas(bool _CreateStandard, string _CurrentFileName)
        {
            InitializeNew(_CreateStandard, _CurrentFileName);
        }

        /// <summary>
        /// Each list starts with exactly one standard entry. Their constructors read
        /// BindingObject.ResDic, so it must be loaded first. The file is written before the
        /// constructor returns.
        /// </summary>
        private void InitializeNew(bool _CreateStandard, string _cFileName)
        {
            this._CurrentFileName = _cFileName;
            this.LeiterDefinitions = new List<LeiterData>();
            this.LeiterDefinitions.Add(new LeiterData(true));

            this.TreppeDefinitions = new List<TreppeData>();
            this.TreppeDefinitions.Add(new TreppeData(true));

            this.LaufStegDefinitions = new List<LaufstegData>();
            this.LaufStegDefinitions.Add(new LaufstegData(true));

            this.GeländerDefinitions = new List<GeländerData>();
            this.GeländerDefinitions.Add(new GeländerData(true));

            Serialize.ToXMLfile(this, _CurrentFileName);
        }

        public void Save()
        {
            this.SaveAs(this.CurrentFileName);
        }

        /// <summary>
        /// Does not change CurrentFileName, so a later Save still writes to the earlier path.
        /// </summary>
        public void SaveAs(string _SaveAsFileName)
        {
            Serialize.ToXMLfile(this, _SaveAsFileName);
        }

        /// <summary>
        /// Matches the exact runtime type, so subclasses and unrelated types are ignored without
        /// error. A null argument throws on GetType.
        /// </summary>
        public void Add(object _bo)
        {
            if (_bo.GetType() == typeof(TreppeData))
                this.TreppeDefinitions.Add((TreppeData)_bo);
            if (_bo.GetType() == typeof(GeländerData))
                this.GeländerDefinitions.Add((GeländerData)_bo);
            if (_bo.GetType() == typeof(LaufstegData))
                this.LaufStegDefinitions.Add((LaufstegData)_bo);
            if (_bo.GetType() == typeof(LeiterData))
                this.LeiterDefinitions.Add((LeiterData)_bo);
        }

        /// <summary>
        /// List.Remove drops the first entry equal to the argument. No class here overrides Equals,
        /// so that means the same instance.
        /// </summary>
        public void Remove(object _bo)
        {
            if (_bo.GetType() == typeof(TreppeData))
                this.TreppeDefinitions.Remove((TreppeData)_bo);
            if (_bo.GetType() == typeof(GeländerData))
                this.GeländerDefinitions.Remove((GeländerData)_bo);
            if (_bo.GetType() == typeof(LaufstegData))
                this.LaufStegDefinitions.Remove((LaufstegData)_bo);
            if (_bo.GetType() == typeof(LeiterData))
                this.LeiterDefinitions.Remove((LeiterData)_bo);
        }

        public static Datas Load()
        {
            return Datas.Load(Datas.StandardConfigFullName);
        }

        /// <summary>
        /// When the file is missing, Load creates it with defaults and tells the user to adjust it
        /// and rerun the command. It then returns null, so callers must check for null. A found
        /// file is deserialized and its path is restored into CurrentFileName.
        /// </summary>
        public static Datas Load(string _cFileName)
        {
            if (File.Exists(_cFileName))
            {
                Datas loadedDatas = (Datas)Deserialize.FromXMLfile(typeof(Datas), _cFileName);
                loadedDatas.CurrentFileName = _cFileName;
                return loadedDatas;
            }
            else
            {
                new Datas(true, _cFileName);
                Application.ShowAlertDialog("Die Konfiguration wurde nicht gefunden!\n\nDie Konfiguration wurde unter Verwendung von Standardwerten erzeugt:\n" + _cFileName + "\n\nPassen Sie Konfiguration an, und starten den Befehl erneut!");
                return null;
            }
        }

        /// <summary>
        /// Uses the directory of the executing assembly and guarantees a trailing backslash.
        /// </summary>
        private static string GetAssemblyPath()
        {
            // Get the path and filename of the current executing assembly
            Assembly _myAssembly = Assembly.GetExecutingAssembly();

            // Create a new FileInfo object
            FileInfo assemblyInfo = new FileInfo(_myAssembly.Location);

            // return the assembly path if it has a separator, otherwise add it
            return assemblyInfo.DirectoryName.EndsWith(@"\") ? assemblyInfo.DirectoryName : assemblyInfo.DirectoryName + @"\";
        }
    }
}
