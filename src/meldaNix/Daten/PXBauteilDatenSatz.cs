/*
 * Abstract base for one component data record: the constructor splits one bracketed,
 * space-separated text row into values and assigns them by position to nineteen properties, from
 * Benennung to e, and derived classes turn the record into AutoCAD entities through Draw. Custom
 * attributes on the properties drive the other helpers. BlockName positions build an
 * underscore-joined block name, and UseForAttribut tags map properties to attribute names looked
 * up through mInitialize._regObject. The four clBasicLayer properties must be assigned before the
 * SetLayer helpers are called, or entities fall back to layer "0" with their colour unchanged.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using meldaNix.pxLayer;
using meldaNix.ToolMain;
using meldaNix.pxRegistry;
using System.Reflection;

namespace meldaNix.Daten
{
    /// <summary>
    /// Derived part classes inherit the parsing constructor and must implement Draw. The helpers
    /// reflect over GetType(), so they see derived properties too, but the constructor looks
    /// properties up on this base type only.
    /// </summary>
    abstract class PXBauteilDatenSatz : acMain.acMain
    {
        /// <summary>
        /// Backing fields for the public properties. _Kurzzeichen and _MKL come from the
        /// constructor arguments, _Benennung through _e come from row positions 0 to 18, and _Frei2
        /// to _Frei9 are never set by the constructor.
        /// </summary>
        private string _Kurzzeichen;
        private string _MKL;
        private string _Benennung;
        private double _DN1;
        private double _DN2;
        private double _s1;
        private double _DA1;
        private double _DA2;
        private string _Norm;
        private double _Länge1;
        private string _PN;
        private string _Hersteller;
        private string _Werkstoff;
        private string _BestellNr;
        private double _Gewicht;
        private double _s2;
        private double _Länge2;
        private string _Frei1;
        private double _c;
        private double _d3;
        private double _e;
        private string _Frei2;
        private string _Frei3;
        private string _Frei4;
        private string _Frei5;
        private string _Frei6;
        private string _Frei7;
        private string _Frei8;
        private string _Frei9;

                
        /// <summary>
        /// Stays false when the trimmed row is empty, because the constructor returns before it
        /// sets this to true.
        /// </summary>
        private bool _IsValid;
        
        
        /// <summary>
        /// Orientation vectors and insertion points are plain storage here; nothing in this class
        /// reads them or their Vector and Position attributes.
        /// </summary>
        private Vector3d _lineLine_X;
        private Vector3d _lineLine_Y;
        private Vector3d _lineLine_Z;
        private Vector3d _line_X;
        private Vector3d _line_Y;
        private Vector3d _line_Z;
        private Vector3d _block_X;
        private Vector3d _block_Y;
        private Vector3d _block_Z;
        private Point3d _LineLinePosition;
        private Point3d _BasePoint;
        /// <summary>
        /// Layer settings read by SetBasicLayer; a null entry sends the entity to layer "0".
        /// </summary>
        private clBasicLayer _ISOLinien;
        private clBasicLayer _Hilfspunkte;
        private clBasicLayer _3DGeometrie;
        private clBasicLayer _ISOKreise;


        /// <summary>
        /// Set from the _kz constructor argument, not from the row; BlockName(1) makes it the
        /// second block-name part.
        /// </summary>
        [LispParameterPosition(1)]
        [BlockName(1)]
        public string Kurzzeichen { get { return _Kurzzeichen; } set { _Kurzzeichen = value; } }

        /// <summary>
        /// Set from the _mkl constructor argument; BlockName(0) makes it the first block-name part.
        /// </summary>
        [BlockName(0)]
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.MKL)]
        public string MKL { get { return _MKL; } set { _MKL = value; } }

        /// <summary>
        /// Row position 0; a quoted value with spaces, such as "Rohr DN 100", arrives here as one
        /// string without quotes.
        /// </summary>
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.BENENNUNG)]
        public string Benennung { get { return _Benennung; } set { _Benennung = value; } }

        /// <summary>
        /// Row position 1, parsed with the invariant culture; BlockName(2) makes it the third
        /// block-name part.
        /// </summary>
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.DN)]
        [LispParameterPosition(2)]
        [Filter(0, "\nNennweite des Bogens mit Muffen?", true)]
        [BlockName(2)]
        public double DN1 { get { return _DN1; } set { _DN1 = value; } }

        /// <summary>
        /// Row positions 2 to 14 follow in the order of the _Positions table in the constructor,
        /// not in the order the fields are declared.
        /// </summary>
        [UseForAttribut(UseForAttributAttribute.UseForAttributName.DN2)]
        public double DN2 { get { return _DN2; } set { _DN2 = value; } }

        [UseForAttribut(UseForAttributAttribute.UseForAttributName.S1)]
        public double s1 { get { return _s1; } set { _s1 = value; } }

        [UseForAttribut(UseForAttributAttribute.UseForAttributName.DA1)]
        public double DA1 { get { return _DA1; } set { _DA1 = value; } }

        [UseForAttribut(UseForAttributAttribute.UseForAttributName.DA2)]
        public double DA2 { get { return _DA2; } set { _DA2 = value; } }

        [UseForAttribut(UseForAttributAttribute.UseForAttributName.NORM)]
        public string Norm { get { return _Norm; } set { _Norm = value; } }

        [UseForAttribut(UseForAttributAttribute.UseForAttributName.LAENGE)]
        public double Länge1 { get { return _Länge1; } set { _Länge1 = value; } }

        [UseForAttribut(UseForAttributAttribute.UseForAttributName.PN)]
        public string PN { get { return _PN; } set { _PN = value; } }

        [UseForAttribut(UseForAttributAttribute.UseForAttributName.HERSTELLER)]
        public string Hersteller { get { return _Hersteller; } set { _Hersteller = value; } }

        [UseForAttribut(UseForAttributAttribute.UseForAttributName.WERKSTOFF)]
        public string Werkstoff { get { return _Werkstoff; } set { _Werkstoff = value; } }

        [UseForAttribut(UseForAttributAttribute.UseForAttributName.BESTELLNR)]
        public string BestellNr { get { return _BestellNr; } set { _BestellNr = value; } }

        [UseForAttribut(UseForAttributAttribute.UseForAttributName.GEWICHT)]
        public double Gewicht { get { return _Gewicht; } set { _Gewicht = value; } }

        [UseForAttribut(UseForAttributAttribute.UseForAttributName.S2)]
        public double s2 { get { return _s2; } set { _s2 = value; } }

        [UseForAttribut(UseForAttributAttribute.UseForAttributName.LAENGE2)]
        public double Länge2 { get { return _Länge2; } set { _Länge2 = value; } }

        [UseForAttribut(UseForAttributAttribute.UseForAttributName.FREI1)]
        public string Frei1 { get { return _Frei1; } set { _Frei1 = value; } }

        /// <summary>
        /// Row positions 16 to 18 carry no UseForAttribut tag, so GetAttributValues never returns
        /// them.
        /// </summary>
        public double c { get { return _c; } set { _c = value; } }

        public double d3 { get { return _d3; } set { _d3 = value; } }

        public double e { get { return _e; } set { _e = value; } }

        /// <summary>
        /// Frei2 to Frei9 are not in the row table and carry no attributes, so only code that sets
        /// them directly gives them a value.
        /// </summary>
        public string Frei2 { get { return _Frei2; } set { _Frei2 = value; } }

        public string Frei3 { get { return _Frei3; } set { _Frei3 = value; } }

        public string Frei4 { get { return _Frei4; } set { _Frei4 = value; } }

        public string Frei5 { get { return _Frei5; } set { _Frei5 = value; } }

        public string Frei6 { get { return _Frei6; } set { _Frei6 = value; } }

        public string Frei7 { get { return _Frei7; } set { _Frei7 = value; } }

        public string Frei8 { get { return _Frei8; } set { _Frei8 = value; } }

        public string Frei9 { get { return _Frei9; } set { _Frei9 = value; } }
        
        /// <summary>
        /// True after a non-empty row has been parsed, unless a property lookup failed during
        /// assignment.
        /// </summary>
        public bool IsValid { get { return _IsValid; } set { _IsValid = value; } }
        
        [Vector(Vector.VectorFor.LineLine_X)]
        public Vector3d LineLine_X { get { return _lineLine_X; } set { _lineLine_X = value; } }

        [Vector(Vector.VectorFor.LineLine_Y)]
        public Vector3d LineLine_Y { get { return _lineLine_Y; } set { _lineLine_Y = value; } }

        [Vector(Vector.VectorFor.LineLine_Z)]
        public Vector3d LineLine_Z { get { return _lineLine_Z; } set { _lineLine_Z = value; } }

        [Vector(Vector.VectorFor.Line_X)]
        public Vector3d Line_X { get { return _line_X; } set { _line_X = value; } }

        [Vector(Vector.VectorFor.Line_Y)]
        public Vector3d Line_Y { get { return _line_Y; } set { _line_Y = value; } }

        [Vector(Vector.VectorFor.Line_Z)]
        public Vector3d Line_Z { get { return _line_Z; } set { _line_Z = value; } }
        

        [Vector(Vector.VectorFor.Block_X)]
        public Vector3d Block_X { get { return _block_X; } set { _block_X = value; } }

        [Vector(Vector.VectorFor.Block_Y)]
        public Vector3d Block_Y { get { return _block_Y; } set { _block_Y = value; } }

        [Vector(Vector.VectorFor.Block_Z)]
        public Vector3d Block_Z { get { return _block_Z; } set { _block_Z = value; } }	


        [Position(Position.PositionFor.LineLine)]
        public Point3d LineLinePosition { get { return _LineLinePosition; } set { _LineLinePosition = value; } }
        
        [Position(Position.PositionFor.Block)]
        public Point3d BasePoint { get { return _BasePoint; } set { _BasePoint = value; } }

        /// <summary>
        /// Layer settings for ISO lines, auxiliary points, 3D solids and ISO circles; the SetLayer
        /// helpers pass them on to SetBasicLayer.
        /// </summary>
        public clBasicLayer ISOLinien { get { return _ISOLinien; } set { _ISOLinien = value; } }

        public clBasicLayer Hilfspunkte { get { return _Hilfspunkte; } set { _Hilfspunkte = value; } }

        public clBasicLayer Geometrie3D { get { return _3DGeometrie; } set { _3DGeometrie = value; } }

        public clBasicLayer ISOKreise { get { return _ISOKreise; } set { _ISOKreise = value; } }

                
        /// <summary>
        /// In abgeleiteten Klassen muss diese Funktion überschrieben werden. 
        /// Neue Funktionen können formuliert werden, 
        /// die abgeleiteten Bauteil-Klassen (PXBau_Flansch, PXBau_Rohr, PXBau_Bogen, usw.) 
        /// zeichnen immer über diese Funktion.
        /// </summary>
        public abstract List<Entity> Draw();


        /// <summary>
        /// In Klassen-Konstruktor werden aus den übergebenen Parametern das Kurzzeichen und der Wert aus MKL übernommen.
        /// Die Werte aus der Zeile (_zeile) werden der Reihe nach den Properties von Benennung bis e zugewiesen.
        /// </summary>
        /// <param name="_kz"></param>
        /// <param name="_mkl"></param>
        /// <param name="_zeile"></param>
        public PXBauteilDatenSatz(string _kz, string _mkl, string _zeile)
        {

            // Both identifiers are stored before any check, so they are kept even when the row
            // turns out to be empty.
            _Kurzzeichen = _kz;
            _MKL = _mkl;

            // Strips brackets, spaces and single quotes from both ends only. For example, '("Rohr
            // DN 100" 100 0 3.6) becomes "Rohr DN 100" 100 0 3.6, and any inner brackets stay.
            _zeile = _zeile.Trim(new char[] { '(', ')', ' ', Convert.ToChar("'") });
            // An empty row leaves every row property at its default (null or 0.0) and IsValid
            // false.
            if (_zeile.Length == 0) return;
            char[] identifikator1 = new char[] { Convert.ToChar("\"") };
            
            // The tab delimiter is replaced at once, so only single spaces split. With
            // StringSplitOptions.None, two adjacent spaces outside quotes yield an empty value
            // that shifts every later position by one.
            string[] _delimiter = new string[] { "\t" };
            _delimiter = new string[]{" "};
            string[] _zeilenArray = _zeile.Split(_delimiter, StringSplitOptions.None);
            // Maps each value index to the property name it fills; index 0 is the first value
            // after quote joining, not the first raw token.
            Dictionary<int, string> _Positions = new Dictionary<int,string>();
            _Positions.Add(0, "Benennung");
            _Positions.Add(1, "DN1");
            _Positions.Add(2, "DN2");
            _Positions.Add(3, "s1");
            _Positions.Add(4, "DA1");
            _Positions.Add(5, "DA2");
            _Positions.Add(6, "Norm");
            _Positions.Add(7, "Länge1");
            _Positions.Add(8, "PN");
            _Positions.Add(9, "Hersteller");
            _Positions.Add(10, "Werkstoff");
            _Positions.Add(11, "BestellNr");
            _Positions.Add(12, "Gewicht");
            _Positions.Add(13, "s2");
            _Positions.Add(14, "Länge2");
            _Positions.Add(15, "Frei1");
            _Positions.Add(16, "c");
            _Positions.Add(17, "d3");
            _Positions.Add(18, "e");

            int i = 0; // Zähler

            List<string> _Daten = new List<string>();
            // _StringEnthalten is true while a quoted value spans several tokens, and _newString
            // collects those tokens rejoined with single spaces.
            bool _StringEnthalten = false;
            string _newString = "";
            foreach (string _str in _zeilenArray)
            {
                // A token that opens a quote without closing it starts a multi-token value. For
                // example, the tokens "Rohr, DN and 100" end up as the single value Rohr DN 100.
                if (_str.StartsWith("\"") && !_str.EndsWith("\""))
                {
                    _newString = _str;
                    _StringEnthalten = true;
                }
                else if (_str.StartsWith("\"") && _str.EndsWith("\""))
                {
                    // A fully quoted single token loses its quotes, and a token that is only a
                    // quote character gives an empty string.
                    _Daten.Add(_str.Trim(identifikator1));
                }
                else if (_StringEnthalten && !_str.EndsWith("\""))
                {
                    // Inside a quote, empty tokens from double spaces are appended too, so the
                    // spacing inside quotes is kept.
                    _newString = _newString + " " + _str;
                }
                else if (_StringEnthalten && _str.EndsWith("\""))
                {
                    // The closing token ends the value, and Trim removes the quote characters at
                    // both ends only.
                    _newString = _newString + " " + _str;
                    _StringEnthalten = false;
                    _Daten.Add(_newString.Trim(identifikator1));
                    _newString = "";

                }
                else
                {
                    // Unquoted tokens, including empty ones, are taken as they are.
                    _Daten.Add(_str);
                }
                
            }




            // Set to true before assignment and reset only by the outer catch. If the row ends
            // inside an open quote, the collected text never reaches _Daten and all later values
            // are lost.
            _IsValid = true;
            foreach (string _item  in _Daten)
            {
                // Values beyond index 18 are skipped while i still counts them; rows with fewer
                // values leave the remaining properties at their defaults.
                if (_Positions.Count  > i)
                {
                    try
                    {

                        
                        // A name missing from the base type makes GetProperty return null; the
                        // PropertyType access that follows then throws, and the outer catch turns
                        // this into IsValid false.
                        PropertyInfo _p = typeof(PXBauteilDatenSatz).GetProperty(_Positions[i]);
                        object _v = null;
                        if (_p.PropertyType == typeof(string))
                        {
                            _v = _item;
                        }
                        else if (_p.PropertyType == typeof(double))
                        {
                            try
                            {
                                // The invariant culture needs a decimal point. "3.6" gives 3.6,
                                // while "3,6" reads the comma as a group separator and gives 36.
                                _v = Convert.ToDouble(_item, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                // Text that is not a number, such as "-", becomes 0.0 and does not
                                // affect IsValid.
                                _v = 0.0;
                            }
                        }
                        try
                        {
                            // A failing SetValue is swallowed and leaves IsValid unchanged.
                            _p.SetValue(this, _v, null);
                        }
                        catch
                        {
                        }

                    }
                    catch
                    {
                        _IsValid = false;
                    }
                }
                i++;
            }
        }


        /// <summary>
        /// Spezial-Methode für die Rückgabe des Zeichnungsnamens,
        /// die Werte der mit BlockName gekennzeichneten Properties werden in der Reihenfolge ihrer Position mit "_" verbunden.
        /// </summary>
        /// <returns></returns>
        public string GetBlockName()
        {
            // Example: MKL "R01", Kurzzeichen "BO" and DN1 100 build "_R01_BO_100", and cutting
            // the leading underscore returns "R01_BO_100".
            string _BlockName = "";
            Dictionary<int, PropertyInfo> _pi = new Dictionary<int, PropertyInfo>();
            // GetCustomAttributes(true) includes inherited attributes, and the exact type
            // comparison ignores subclasses of BlockNameAttribute.
            foreach (PropertyInfo _p in this.GetType().GetProperties())
            {
                object[] _oAttributes = _p.GetCustomAttributes(true);
                if (_oAttributes.Length > 0)
                {
                    foreach (object _ob in _oAttributes)
                    {
                        if (_ob.GetType() == typeof(BlockNameAttribute))
                        {
                            int _pos = ((BlockNameAttribute)_ob).Position;
                            // Two properties with the same position make Add throw
                            // ArgumentException.
                            _pi.Add(_pos, _p);
                        }
                    }
                }
            }
            int _positionbyattribute = 0;
            // Walks positions upward from 0 and removes each one it finds, so gaps such as 0, 2, 5
            // are skipped and the loop ends at the highest tagged position.
            while (_pi.Count > 0)
            {
                if (_pi.ContainsKey(_positionbyattribute))
                {
                    PropertyInfo _p = _pi[_positionbyattribute];
                    object _o = _p.GetValue(this, null);
                    // A null value adds no part and no underscore, but an empty string still adds
                    // "_". Doubles use the current culture, so 100.5 may appear as 100,5.
                    if (_o != null)
                    {
                        _BlockName = _BlockName + "_" + _o.ToString();
                    }
                    _pi.Remove(_positionbyattribute);
                }
                _positionbyattribute++;
            }
            // With no tagged properties, or only null values, the name stays empty and
            // Substring(1) throws ArgumentOutOfRangeException.
            return _BlockName.Substring(1);
        }


        /// <summary>
        /// Für die Rückgabe der Attributnamen der Klasse.
        /// Die Objekte in der Klasse müssen hierfür mit dem Attribute UseForAttribute gekennzeichnet werden.
        /// </summary>
        /// <returns></returns>
        public string GetAttributName(UseForAttributAttribute _UseForAttribute)
        {
            // The name comes from mInitialize._regObject; GetAttributValues treats a null result
            // as no attribute and skips the property.
            return mInitialize._regObject.GetAttributNameValue(_UseForAttribute);
        }

        /// <summary>
        /// Wie in GetAttributName aber Parameter wird mit Wert zurückgegeben.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetAttributValues()
        {
            // Keys are attribute names from GetAttributName, and values are the property contents
            // as text.
            Dictionary<string, string> _values = new Dictionary<string, string>();
            
            foreach (PropertyInfo _p in this.GetType().GetProperties())
            {
                object[] _oAttributes = _p.GetCustomAttributes(true);
                if (_oAttributes.Length > 0)
                {
                    foreach (object _ob in _oAttributes)
                    {
                        if (_ob.GetType() == typeof(UseForAttributAttribute))
                        {
                            string _getAttributName = GetAttributName((UseForAttributAttribute)_ob);
                            // When two properties map to the same name, only the first one met is
                            // kept. GetProperties does not promise an order, so this code does not
                            // fix which one wins.
                            if (_getAttributName != null && !_values.ContainsKey(_getAttributName))
                            {
                                // Convert.ToString turns a null string into "" and a double into
                                // current-culture text.
                                _values.Add(_getAttributName, Convert.ToString(_p.GetValue(this, null)));
                            }
                        }
                    }
                }


            }

            return _values;
        }




        /// <summary>
        /// Setzt den Layer für Hilfspunkte.
        /// </summary>
        /// <param name="_dbp"></param>
        public void SetLayerHilfspunkt(DBPoint _dbp)
        {
            SetBasicLayer(_dbp, Hilfspunkte);
        }


        /// <summary>
        /// Setzt den Layer für ISO-Kreise.
        /// </summary>
        /// <param name="_Circle"></param>
        public void SetLayerIsoKreise(Circle _Circle)
        {
            SetBasicLayer(_Circle, ISOKreise);
        }


        /// <summary>
        /// Setzt den Layer für ISO-Linien.
        /// </summary>
        /// <param name="_line"></param>
        public void SetLayerIsoLine(Line _line)
        {
            SetBasicLayer(_line, ISOLinien);
        }

        /// <summary>
        /// Each typed helper only picks which of the four layer properties applies; SetBasicLayer
        /// does the work.
        /// </summary>
        public void SetLayer3DGeometrie(Solid3d _Solid)
        {
            SetBasicLayer(_Solid, Geometrie3D);
        }

        public void SetBasicLayer(Entity _ent, clBasicLayer _bl)
        {
            // With a layer given, both its name and its colour are applied, and the colour is
            // converted by dtConvertToAcColor.
            if (_bl != null)
            {
                _ent.Layer = _bl.LayerName;
                _ent.Color = AcObjectExtensions._Color.dtConvertToAcColor(_bl.Color);
                return;
            }
            // Without a layer, the entity goes to layer "0" and keeps whatever colour it already
            // had.
            _ent.Layer = "0";
        }






    }
}
