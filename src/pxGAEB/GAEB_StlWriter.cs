/*
 * Produces a GAEB file as text. Each GAEB_Item fills an embedded item template by replacing #...#
 * placeholders. GAEB_Items joins all item texts into an embedded document template, together with
 * a local timestamp and project, bill and client fields, and writes the result as UTF-8. Text
 * going into either template is XML-escaped, and each description line is wrapped in a span
 * followed by a line break. The shorter WriteTo overloads take their metadata from the application
 * settings. GAEB_Writer loads the resources and, when constructed, writes a fixed two-item list.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.GraphicsSystem;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using meldaNix.Properties;
using Line = Autodesk.AutoCAD.DatabaseServices.Line;


namespace meldaNix.pxGAEB.GAEB_StlWriter
{
    public class GAEB_Item
    {
        private static string _ZeilenUmbruch = "<br/>";
        private static string _ZeileText = "<span>TEXT</span>";

        public List<string> Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        private List<string> _Description;

        public string DescriptionShort
        {
            get { return _DescriptionShort; }
            set { _DescriptionShort = value; }
        }

        private string _DescriptionShort;

        public int Position
        {
            get { return _Position; }
            set { _Position = value; }
        }

        private int _Position;

        public int Anzahl
        {
            get { return _Anzahl; }
            set { _Anzahl = value; }
        }

        private int _Anzahl;


        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private int _id;
        private string _itemContent = "";



        /// <summary>
        /// Each item loads its own copy of the template. Position and Id stay 0 until the caller,
        /// or WriteTo with renumbering, sets them.
        /// </summary>
        public GAEB_Item(List<string> _d, string _ds, int _a)
        {
            _itemContent = GAEB_Writer.GetRessourceFileAsString("GEAB_Item");
            _Description = _d;
            _DescriptionShort= _ds;
            _Anzahl = _a;
            _Position = 0;
            _id = 0;
        }

        public GAEB_Item(List<string>_d, string _ds, int _a, int _p, int _i)
        {
            _itemContent = GAEB_Writer.GetRessourceFileAsString("GEAB_Item");
            _Description = _d;
            _DescriptionShort = _ds;
            _Anzahl = _a;
            _Position = _p;
            _id = _i;
        }

        public string AsText()
        {
            return GetGAEB_Item();
        }

        /// <summary>
        /// Replace substitutes every occurrence, so a placeholder that appears more than once in
        /// the template gets the same value each time.
        /// </summary>
        private string GetGAEB_Item()
        {
            string s = _itemContent;
            s = s.Replace("#NR#", _Position.ToString());
            s = s.Replace("#ID#", _id.ToString());
            s = s.Replace("#ANZAHL#", _Anzahl.ToString());
            s = s.Replace("#LANGTEXT#", GetGAEB_LangText(_Description));
            s = s.Replace("#KURZTEXT#", GetGAEB_KurzText(_DescriptionShort));
            return s;
        }
        private string GetGAEB_Item(List<string> _Description, string _DescriptionShort, int _Quantity, int _PosNummer, int _id)
        {
            string s = _itemContent;
            s = s.Replace("#NR#", _PosNummer.ToString());
            s = s.Replace("#ID#", _id.ToString());
            s = s.Replace("#ANZAHL#", _Quantity.ToString("0,000"));
            s = s.Replace("#LANGTEXT#", GetGAEB_LangText(_Description));
            s = s.Replace("#KURZTEXT#", GetGAEB_KurzText(_DescriptionShort));
            return s;
        }

        /// <summary>
        /// Each line becomes its own span and break, in list order. An empty list gives an empty
        /// string.
        /// </summary>
        public static string GetGAEB_LangText(List<string> _textlist)
        {
            string n = "";
            foreach (string t in _textlist)
            {
                n += GetGAEB_KurzText(t);
            }
            return n;
        }
        /// <summary>
        /// The text is escaped before it replaces the literal TEXT in the span fragment, so
        /// "DN&lt;100" becomes "&lt;span&gt;DN&amp;lt;100&lt;/span&gt;&lt;br/&gt;".
        /// </summary>
        public static string GetGAEB_KurzText(string _text)
        {
            return _ZeileText.Replace("TEXT", System.Security.SecurityElement.Escape(_text)) + _ZeilenUmbruch;

        }
    }

    public class GAEB_Items : List<GAEB_Item>
    {
        public GAEB_Items()
        {
        }

        /// <summary>
        /// Renumbering follows list order and happens before any text is generated.
        /// </summary>
        public void WriteTo(string _FileName, bool _AktualisiereIds, bool _AktualisierePositions)
        {
            if (_AktualisiereIds)
            {
                SetIDs();
            }
            if (_AktualisierePositions)
            {
                SetPositions();
            }
            WriteTo(_FileName);

        }

        /// <summary>
        /// Settings.Auftraggeber fills both the first metadata argument and the client argument.
        /// </summary>
        public void WriteTo(string _FileName)
        {
            meldaNix.Properties.Settings s = Settings.Default;
            WriteTo(_FileName,
                s.Auftraggeber,
                s.ProjektName,
                s.ProjektNummer,
                s.LVName,
                s.LVNummer,
                s.Auftraggeber,
                "unbekannt.dwg"
                );
        }

        public void WriteTo(string _FileName, string _DwgName)
        {
            meldaNix.Properties.Settings s = Settings.Default;
            WriteTo(_FileName,
                s.Auftraggeber,
                s.ProjektName,
                s.ProjektNummer,
                s.LVName,
                s.LVNummer,
                s.Auftraggeber,
                _DwgName
                );
        }



        /// <summary>
        /// The timestamp uses local time, with a four-digit year and two-digit month, day, hour,
        /// minute and second. Items are concatenated in list order into #ITEMLIST#.
        /// </summary>
        public void WriteTo(string _FileName, string _a, string _projBezeichnung, string _projNummer, string _lvBezeichnung, string _lvNummer, string _Auftraggeber, string _dwg)
        {
            string sFile = GAEB_Writer.GetRessourceFileAsString("GAEBVORLAGE");

            DateTime date = DateTime.Now;
            string year, month, day, hh, mm, ss, itemText;
            int maxLength;
            year = date.Year.ToString();
            month = date.Month.ToString("00");
            day = date.Day.ToString("00");
            hh = date.Hour.ToString("00");
            mm = date.Minute.ToString("00");
            ss = date.Second.ToString("00");

            itemText = "";

            foreach (GAEB_Item gi in this)
            {
                itemText += gi.AsText();
            }


            sFile = sFile.Replace("#JJJJ#", year);
            sFile = sFile.Replace("#MM#", month);
            sFile = sFile.Replace("#DD#", day);
            sFile = sFile.Replace("#HH#", hh);
            sFile = sFile.Replace("#MIN#", mm);
            sFile = sFile.Replace("#SS#", ss);
            sFile = sFile.Replace("#PROJEKTNR#", System.Security.SecurityElement.Escape(_projNummer));
            // The project description is cut to at most 60 characters, so a 75-character name
            // keeps its first 60.
            maxLength = _projBezeichnung.Length;
            if (maxLength > 60) { maxLength = 60; }
            sFile = sFile.Replace("#PROJEKTBEZEICHNUNG#", System.Security.SecurityElement.Escape(_projBezeichnung.Substring(0, maxLength)));
            maxLength = maxLength + _dwg.Length;
            if (maxLength>55)
            {
                maxLength = 55 - maxLength;
            }

            // The drawing name placeholder, together with its leading space and parentheses, is
            // replaced by an empty string.
            sFile = sFile.Replace(" (#DWGNAME#)", _dwg.Substring(0, 0));
            sFile = sFile.Replace("#LVNR#", System.Security.SecurityElement.Escape(_lvNummer));
            sFile = sFile.Replace("#LVBEZEICHNUNG#", System.Security.SecurityElement.Escape(_lvBezeichnung));
            // The client name is cut to at most 40 characters before escaping.
            maxLength = _Auftraggeber.Length;
            if (maxLength > 40) { maxLength = 40; }
            sFile = sFile.Replace("#AUFTRAGGEBER#", System.Security.SecurityElement.Escape(_Auftraggeber.Substring(0,maxLength)));

            sFile = sFile.Replace("#ITEMLIST#", itemText);

            Write(_FileName, sFile);

        }

        private void SetPositions()
        {
            // Positions start at 1.
            int i = 1;
            foreach(GAEB_Item item in this)
            {
                item.Position = i;
                i++;
            }

        }
        private void SetIDs()
        {
            // Ids start at 3 and increase by one per item.
            int i = 3;
            foreach (GAEB_Item item in this)
            {
                item.Id = i;
                i++;
            }

        }

        private void Write(string _FileName, string _fileContent)
        {
            // An empty file name redirects output to a fixed name in the temp folder. An existing
            // file is overwritten, not appended to.
            if (_FileName == "") { _FileName = Path.Combine(Path.GetTempPath(), "GeabTest.x81"); }
            StreamWriter _file = new StreamWriter(_FileName, false, Encoding.UTF8);
            _file.Write(_fileContent);
            _file.Close();
        }

    }


            public class GAEB_Writer
    {
        /// <summary>
        /// Constructing a GAEB_Writer immediately writes a file.
        /// </summary>
        public GAEB_Writer()

        {
            CreateFileContentByItems();
        }

        /// <summary>
        /// Two items with identical text, position 10 and ids 3 and 4 are written with the
        /// one-argument WriteTo, so no renumbering occurs, and the empty name sends output to the
        /// temp folder.
        /// </summary>
        public void CreateFileContentByItems()
        {
            GAEB_Items itemList = new GAEB_Items();

            itemList.Add(new GAEB_Item(new List<string> { "Rohr", "DN100","12345mm lang" }, "Rohr DN100, 12345mm", 1,10,3));
            itemList.Add(new GAEB_Item(new List<string> { "Rohr", "DN100", "12345mm lang" }, "Rohr DN100, 12345mm", 1,10,4));

            itemList.WriteTo(@"");

        }

        /// <summary>
        /// The resource must be stored as a byte array; its bytes are decoded as UTF-8.
        /// </summary>
        public static string GetRessourceFileAsString(string _RessourceName)
        {
            var _resManager = Resources.ResourceManager;
            var _objectResource = (byte[])_resManager.GetObject(_RessourceName);
            return Encoding.UTF8.GetString(_objectResource);
        }

    }
}
