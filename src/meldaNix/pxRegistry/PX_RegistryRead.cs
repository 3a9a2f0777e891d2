/*
 * Holds the pipeXPRESS settings of one version as a case-insensitive map from name to value. The
 * constructor reads the registry value of each public writable string or int property, falls back
 * to a default derived by Vorgabe, and copies every MKL subkey into MKLausReg. The properties read
 * and write that map through Text, Zahl and Setze, keyed by their own names, and Text turns file
 * settings that are still unset into paths in the Daten folder. Nothing changes in the registry
 * until SaveSettingsToRegistry writes every setting property back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace meldaNix.pxRegistry
{
    /// <summary>
    /// Einstellungen von pipeXPRESS je Pipe-Version aus der Registry (HKCU\Software\VendorEng\pipeXPRESS\&lt;Version&gt;).
    /// Fehlt ein Wert, gilt die Vorgabe dieser Klasse; SaveSettingsToRegistry schreibt alle Werte zurück.
    /// </summary>
    public class PX_RegistryRead
    {
        public const string RegistryBasis = @"Software\VendorEng\pipeXPRESS\";

        private readonly string _pipeVersion;
        /// <summary>
        /// Current value of each setting under its property name, matched case-insensitively. The
        /// constructor fills it for every setting, so Text and Zahl always find their key.
        /// </summary>
        private readonly Dictionary<string, object> _Werte = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Datenordner neben der DLL.</summary>
        public static string DatenPfad
        {
            // Resolved from the assembly's file location on each call, not from the working
            // directory.
            get { return Path.Combine(Path.GetDirectoryName(typeof(PX_RegistryRead).Assembly.Location), "Daten"); }
        }

        public PX_RegistryRead(string pipeVersion)
        {
            _pipeVersion = pipeVersion;
            // OpenSubKey opens the key read-only and returns null when the version key does not
            // exist; every setting then gets its default and MKLausReg stays empty.
            using (RegistryKey _key = Registry.CurrentUser.OpenSubKey(RegistryBasis + _pipeVersion))
            {
                foreach (PropertyInfo _pi in Einstellungen)
                {
                    object _wert = _key == null ? null : _key.GetValue(_pi.Name);
                    // A stored value is converted to the property's type, so a DWORD read for a
                    // string setting becomes its decimal text. Text that is not a number in an int
                    // setting makes Convert.ChangeType throw, and the constructor fails.
                    _Werte[_pi.Name] = _wert == null ? Vorgabe(_pi) : Convert.ChangeType(_wert, _pi.PropertyType);
                }
                _MKLausReg = new Hashtable();
                using (RegistryKey _mkl = _key == null ? null : _key.OpenSubKey("MKL"))
                {
                    if (_mkl != null)
                        foreach (string _name in _mkl.GetSubKeyNames())
                            using (RegistryKey _k = _mkl.OpenSubKey(_name))
                            {
                                Hashtable _ht = new Hashtable();
                                foreach (string _v in _k.GetValueNames()) _ht[_v] = Convert.ToString(_k.GetValue(_v));
                                _MKLausReg[_name] = _ht;
                            }
                }
            }
        }

        private static IEnumerable<PropertyInfo> Einstellungen
        {
            get
            {
                // Only public properties that have a setter and are of type string or int count as
                // settings, which leaves out MKLausReg and RegLayers. A new setting needs just
                // such a property to be read, defaulted and saved.
                return typeof(PX_RegistryRead).GetProperties()
                    .Where(p => p.CanWrite && (p.PropertyType == typeof(string) || p.PropertyType == typeof(int)));
            }
        }

        private static object Vorgabe(PropertyInfo _pi)
        {
            // The name rules are checked on the upper-cased name before the Vorgaben table. COL01
            // to COL10 match the first rule, while ColINSERT, Col3D and the other Col settings do
            // not.
            string _n = _pi.Name.ToUpper();
            if (_n.StartsWith("COL0") || _n.StartsWith("COL1"))
                return System.Drawing.Color.FromArgb(255, LeitungsFarben[(int.Parse(_n.Substring(3)) - 1) % LeitungsFarben.Length]).ToArgb();
            // The suffix is taken as written: LTGLAYNAME05 gives "L-05", and LTGLAYDESCR05 gives
            // "Leitung 05".
            if (_n.StartsWith("LTGLAYNAME")) return "L-" + _n.Substring(10);
            if (_n.StartsWith("LTGLAYDESCR")) return "Leitung " + _n.Substring(11);
            object _v;
            // Vorgaben is matched case-sensitively against the property name. Without an entry, an
            // int setting defaults to 0 and a string setting to its own name (BENENNUNG defaults
            // to "BENENNUNG"), which Text relies on to recognise a file setting that is still
            // unset.
            return Vorgaben.TryGetValue(_pi.Name, out _v) ? _v : (_pi.PropertyType == typeof(int) ? (object)0 : _pi.Name);
        }

        private static readonly System.Drawing.Color[] LeitungsFarben =
        {
            System.Drawing.Color.Red, System.Drawing.Color.Yellow, System.Drawing.Color.Lime, System.Drawing.Color.Cyan, System.Drawing.Color.Blue,
            System.Drawing.Color.Magenta, System.Drawing.Color.Orange, System.Drawing.Color.Brown, System.Drawing.Color.Gray, System.Drawing.Color.Olive
        };

        /// <summary>
        /// Fixed defaults. The numbers here are ints so Zahl can unbox them, and each key must
        /// match its property name exactly, including case.
        /// </summary>
        private static readonly Dictionary<string, object> Vorgaben = new Dictionary<string, object>
        {
            { "PREFIX", "L-" }, { "DRAW3DASSIMPLE", "0" },
            { "INSERT_LAYER", "PX-Bloecke" }, { "MITTE_LAYER", "PX-Mittellinien" }, { "LINE_LAYER", "PX-ISO-Linien" },
            { "CIRCLE_LAYER", "PX-ISO-Kreise" }, { "D3_LAYER", "PX-3D-Geometrie" }, { "POINT_LAYER", "PX-Hilfspunkte" },
            { "ColINSERT", 7 }, { "ColMITTE", 4 }, { "ColLINE", 3 }, { "ColCIRCLE", 5 }, { "Col3D", 8 }, { "ColHelpPoint", 1 },
            { "LAENGE", "LAENGE1" }, { "ENUMMER", "E-NUMMER" }, { "STARTSPALTE", "1" }, { "STARTZEILE", "1" },
            { "CUI_TYP", "LOCAL" }, { "CUI_LOCAL", "" }, { "CUI_NETWORK", "" }, { "BMPPLOTT", "" }, { "MKL_LISP", "" },
            { "PARTS_STLBLOCK", "" }, { "PARTS_STLTITLE", "" }, { "PARTS_STLXLSVORLAGE", "" },
        };

        /// <summary>
        /// File settings and their file names inside DatenPfad; Text consults this only while the
        /// setting is unset.
        /// </summary>
        private static readonly Dictionary<string, string> Dateien = new Dictionary<string, string>
        {
            { "FLANSCHSVDATA", "Flansch_SV_Data.xml" }, { "SCHEIBENDATAFILE", "Scheibe_Data.xml" },
            { "SCHRAUBVERBINDUNGDATAFILE", "Schraubverbindung_Data.xml" }, { "STAHLBAUPROFILESDATAFILE", "Stahlbauprofile.xml" },
            { "TREPPEDATASFILE", "Treppen.xml" }, { "PARTS_ATTSATZ", "PX_ATTSATZ.dwg" }, { "LAYERLEGENDEITEMFILE", "PX_LAYERLEGENDE.dwg" },
            { "MKL_FILE", "MKL" }, { "PARTS_BAUTEILE", "Bauteile" },
        };

        private string Text(string _name)
        {
            string _datei;
            object _v = _Werte[_name];
            // A null value, or one equal to the setting's own name, counts as unset. For example,
            // TREPPEDATASFILE with no registry value holds "TREPPEDATASFILE" and reads as
            // DatenPfad combined with Treppen.xml. Names not in Dateien just return the stored
            // string.
            if ((_v == null || (string)_v == _name) && Dateien.TryGetValue(_name, out _datei)) return Path.Combine(DatenPfad, _datei);
            return (string)_v;
        }

        /// <summary>
        /// Unboxes directly, so the stored value must be a boxed int; the constructor and the int
        /// setters ensure that for the Col and COL settings.
        /// </summary>
        private int Zahl(string _name) { return (int)_Werte[_name]; }
        private void Setze(string _name, object _wert) { _Werte[_name] = _wert; }

        public void SaveSettingsToRegistry()
        {
            // CreateSubKey opens the key or creates it. Values come from the property getters, so
            // a file setting that was still unset is written as its resolved full path and is read
            // back as that path afterwards.
            using (RegistryKey _key = Registry.CurrentUser.CreateSubKey(RegistryBasis + _pipeVersion))
            {
                foreach (PropertyInfo _pi in Einstellungen)
                    _key.SetValue(_pi.Name, _pi.GetValue(this, null), _pi.PropertyType == typeof(int) ? RegistryValueKind.DWord : RegistryValueKind.String);
            }
        }

        public string GetAttributNameValue(UseForAttributAttribute _attribut) { return GetAttributNameValue(_attribut._UseFor); }

        /// <summary>Attributname (Tag) für eine Verwendung aus den Einstellungen.</summary>
        public string GetAttributNameValue(UseForAttributAttribute.UseForAttributName _fuer)
        {
            // DN is served by DN1 and ENummer by ENUMMER. Any other member looks up a property
            // with exactly the member's name and, if there is none, returns the member name itself
            // as the tag.
            switch (_fuer)
            {
                case UseForAttributAttribute.UseForAttributName.DN: return DN1;
                case UseForAttributAttribute.UseForAttributName.ENummer: return ENUMMER;
            }
            PropertyInfo _pi = typeof(PX_RegistryRead).GetProperty(_fuer.ToString());
            return _pi == null ? _fuer.ToString() : (string)_pi.GetValue(this, null);
        }

        public PX_RegLayers RegLayers
        {
            get
            {
                // A new list of ten entries is built on every read; changing it does not change
                // the settings held here.
                PX_RegLayers _layers = new PX_RegLayers();
                for (int i = 1; i <= 10; i++)
                {
                    // Two-digit suffix, so 1 gives "01" and 10 gives "10", matching the property
                    // names.
                    string _nr = i.ToString("00");
                    _layers.Add(new PX_RegLayer(i, Text("LTGLAYNAME" + _nr), Zahl("COL" + _nr), Text("LTGLAYDESCR" + _nr)));
                }
                return _layers;
            }
        }

        /// <summary>
        /// Filled once by the constructor and never saved by SaveSettingsToRegistry.
        /// </summary>
        private readonly Hashtable _MKLausReg;
        public Hashtable MKLausReg { get { return _MKLausReg; } }

        /// <summary>
        /// Each property stores its value under a key that must equal its own name, because the
        /// constructor and SaveSettingsToRegistry address values by property name.
        /// </summary>
        public string PREFIX { get { return Text("PREFIX"); } set { Setze("PREFIX", value); } }
        public string DRAW3DASSIMPLE { get { return Text("DRAW3DASSIMPLE"); } set { Setze("DRAW3DASSIMPLE", value); } }
        public string FLANSCHSVDATA { get { return Text("FLANSCHSVDATA"); } set { Setze("FLANSCHSVDATA", value); } }
        public string SCHEIBENDATAFILE { get { return Text("SCHEIBENDATAFILE"); } set { Setze("SCHEIBENDATAFILE", value); } }
        public string SCHRAUBVERBINDUNGDATAFILE { get { return Text("SCHRAUBVERBINDUNGDATAFILE"); } set { Setze("SCHRAUBVERBINDUNGDATAFILE", value); } }
        public string STAHLBAUPROFILESDATAFILE { get { return Text("STAHLBAUPROFILESDATAFILE"); } set { Setze("STAHLBAUPROFILESDATAFILE", value); } }
        public string TREPPEDATASFILE { get { return Text("TREPPEDATASFILE"); } set { Setze("TREPPEDATASFILE", value); } }
        public string LAYERLEGENDEITEMFILE { get { return Text("LAYERLEGENDEITEMFILE"); } set { Setze("LAYERLEGENDEITEMFILE", value); } }
        public string MKL_FILE { get { return Text("MKL_FILE"); } set { Setze("MKL_FILE", value); } }
        public string MKL_LISP { get { return Text("MKL_LISP"); } set { Setze("MKL_LISP", value); } }
        public string CUI_TYP { get { return Text("CUI_TYP"); } set { Setze("CUI_TYP", value); } }
        public string CUI_LOCAL { get { return Text("CUI_LOCAL"); } set { Setze("CUI_LOCAL", value); } }
        public string CUI_NETWORK { get { return Text("CUI_NETWORK"); } set { Setze("CUI_NETWORK", value); } }
        public string PARTS_BAUTEILE { get { return Text("PARTS_BAUTEILE"); } set { Setze("PARTS_BAUTEILE", value); } }
        public string PARTS_ATTSATZ { get { return Text("PARTS_ATTSATZ"); } set { Setze("PARTS_ATTSATZ", value); } }
        public string PARTS_STLBLOCK { get { return Text("PARTS_STLBLOCK"); } set { Setze("PARTS_STLBLOCK", value); } }
        public string PARTS_STLTITLE { get { return Text("PARTS_STLTITLE"); } set { Setze("PARTS_STLTITLE", value); } }
        public string PARTS_STLXLSVORLAGE { get { return Text("PARTS_STLXLSVORLAGE"); } set { Setze("PARTS_STLXLSVORLAGE", value); } }
        public string STARTSPALTE { get { return Text("STARTSPALTE"); } set { Setze("STARTSPALTE", value); } }
        public string STARTZEILE { get { return Text("STARTZEILE"); } set { Setze("STARTZEILE", value); } }
        public string BMPPLOTT { get { return Text("BMPPLOTT"); } set { Setze("BMPPLOTT", value); } }

        /// <summary>
        /// Attribute tag names. Apart from LAENGE and ENUMMER, which have entries in Vorgaben, each
        /// defaults to its own name.
        /// </summary>
        public string BENENNUNG { get { return Text("BENENNUNG"); } set { Setze("BENENNUNG", value); } }
        public string LAENGE { get { return Text("LAENGE"); } set { Setze("LAENGE", value); } }
        public string LTGNR { get { return Text("LTGNR"); } set { Setze("LTGNR", value); } }
        public string DN1 { get { return Text("DN1"); } set { Setze("DN1", value); } }
        public string DN2 { get { return Text("DN2"); } set { Setze("DN2", value); } }
        public string PN { get { return Text("PN"); } set { Setze("PN", value); } }
        public string NORM { get { return Text("NORM"); } set { Setze("NORM", value); } }
        public string WERKSTOFF { get { return Text("WERKSTOFF"); } set { Setze("WERKSTOFF", value); } }
        public string MKL { get { return Text("MKL"); } set { Setze("MKL", value); } }
        public string S1 { get { return Text("S1"); } set { Setze("S1", value); } }
        public string S2 { get { return Text("S2"); } set { Setze("S2", value); } }
        public string DA1 { get { return Text("DA1"); } set { Setze("DA1", value); } }
        public string DA2 { get { return Text("DA2"); } set { Setze("DA2", value); } }
        public string HERSTELLER { get { return Text("HERSTELLER"); } set { Setze("HERSTELLER", value); } }
        public string BESTELLNR { get { return Text("BESTELLNR"); } set { Setze("BESTELLNR", value); } }
        public string GEWICHT { get { return Text("GEWICHT"); } set { Setze("GEWICHT", value); } }
        public string FREI1 { get { return Text("FREI1"); } set { Setze("FREI1", value); } }
        public string ENUMMER { get { return Text("ENUMMER"); } set { Setze("ENUMMER", value); } }

        /// <summary>
        /// Block and geometry layer names with their Col colour settings; all take their defaults
        /// from Vorgaben.
        /// </summary>
        public string INSERT_LAYER { get { return Text("INSERT_LAYER"); } set { Setze("INSERT_LAYER", value); } }
        public string MITTE_LAYER { get { return Text("MITTE_LAYER"); } set { Setze("MITTE_LAYER", value); } }
        public string LINE_LAYER { get { return Text("LINE_LAYER"); } set { Setze("LINE_LAYER", value); } }
        public string CIRCLE_LAYER { get { return Text("CIRCLE_LAYER"); } set { Setze("CIRCLE_LAYER", value); } }
        public string D3_LAYER { get { return Text("D3_LAYER"); } set { Setze("D3_LAYER", value); } }
        public string POINT_LAYER { get { return Text("POINT_LAYER"); } set { Setze("POINT_LAYER", value); } }
        public int ColINSERT { get { return Zahl("ColINSERT"); } set { Setze("ColINSERT", value); } }
        public int ColMITTE { get { return Zahl("ColMITTE"); } set { Setze("ColMITTE", value); } }
        public int ColLINE { get { return Zahl("ColLINE"); } set { Setze("ColLINE", value); } }
        public int ColCIRCLE { get { return Zahl("ColCIRCLE"); } set { Setze("ColCIRCLE", value); } }
        public int Col3D { get { return Zahl("Col3D"); } set { Setze("Col3D", value); } }
        public int ColHelpPoint { get { return Zahl("ColHelpPoint"); } set { Setze("ColHelpPoint", value); } }

        /// <summary>
        /// Line colours, as ARGB ints taken from LeitungsFarben unless the registry holds a value.
        /// </summary>
        public int COL01 { get { return Zahl("COL01"); } set { Setze("COL01", value); } }
        public int COL02 { get { return Zahl("COL02"); } set { Setze("COL02", value); } }
        public int COL03 { get { return Zahl("COL03"); } set { Setze("COL03", value); } }
        public int COL04 { get { return Zahl("COL04"); } set { Setze("COL04", value); } }
        public int COL05 { get { return Zahl("COL05"); } set { Setze("COL05", value); } }
        public int COL06 { get { return Zahl("COL06"); } set { Setze("COL06", value); } }
        public int COL07 { get { return Zahl("COL07"); } set { Setze("COL07", value); } }
        public int COL08 { get { return Zahl("COL08"); } set { Setze("COL08", value); } }
        public int COL09 { get { return Zahl("COL09"); } set { Setze("COL09", value); } }
        public int COL10 { get { return Zahl("COL10"); } set { Setze("COL10", value); } }
        /// <summary>
        /// Defaults come from the LTGLAYNAME rule, giving "L-01" to "L-10".
        /// </summary>
        public string LTGLAYNAME01 { get { return Text("LTGLAYNAME01"); } set { Setze("LTGLAYNAME01", value); } }
        public string LTGLAYNAME02 { get { return Text("LTGLAYNAME02"); } set { Setze("LTGLAYNAME02", value); } }
        public string LTGLAYNAME03 { get { return Text("LTGLAYNAME03"); } set { Setze("LTGLAYNAME03", value); } }
        public string LTGLAYNAME04 { get { return Text("LTGLAYNAME04"); } set { Setze("LTGLAYNAME04", value); } }
        public string LTGLAYNAME05 { get { return Text("LTGLAYNAME05"); } set { Setze("LTGLAYNAME05", value); } }
        public string LTGLAYNAME06 { get { return Text("LTGLAYNAME06"); } set { Setze("LTGLAYNAME06", value); } }
        public string LTGLAYNAME07 { get { return Text("LTGLAYNAME07"); } set { Setze("LTGLAYNAME07", value); } }
        public string LTGLAYNAME08 { get { return Text("LTGLAYNAME08"); } set { Setze("LTGLAYNAME08", value); } }
        public string LTGLAYNAME09 { get { return Text("LTGLAYNAME09"); } set { Setze("LTGLAYNAME09", value); } }
        public string LTGLAYNAME10 { get { return Text("LTGLAYNAME10"); } set { Setze("LTGLAYNAME10", value); } }
        /// <summary>
        /// Defaults from the LTGLAYDESCR rule, giving "Leitung 01" to "Leitung 10".
        /// </summary>
        public string LTGLAYDESCR01 { get { return Text("LTGLAYDESCR01"); } set { Setze("LTGLAYDESCR01", value); } }
        public string LTGLAYDESCR02 { get { return Text("LTGLAYDESCR02"); } set { Setze("LTGLAYDESCR02", value); } }
        public string LTGLAYDESCR03 { get { return Text("LTGLAYDESCR03"); } set { Setze("LTGLAYDESCR03", value); } }
        public string LTGLAYDESCR04 { get { return Text("LTGLAYDESCR04"); } set { Setze("LTGLAYDESCR04", value); } }
        public string LTGLAYDESCR05 { get { return Text("LTGLAYDESCR05"); } set { Setze("LTGLAYDESCR05", value); } }
        public string LTGLAYDESCR06 { get { return Text("LTGLAYDESCR06"); } set { Setze("LTGLAYDESCR06", value); } }
        public string LTGLAYDESCR07 { get { return Text("LTGLAYDESCR07"); } set { Setze("LTGLAYDESCR07", value); } }
        public string LTGLAYDESCR08 { get { return Text("LTGLAYDESCR08"); } set { Setze("LTGLAYDESCR08", value); } }
        public string LTGLAYDESCR09 { get { return Text("LTGLAYDESCR09"); } set { Setze("LTGLAYDESCR09", value); } }
        public string LTGLAYDESCR10 { get { return Text("LTGLAYDESCR10"); } set { Setze("LTGLAYDESCR10", value); } }
    }
}
