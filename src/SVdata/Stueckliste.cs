/*
 * Keeps a parts list of washers, nuts and bolts built from designation strings of the form count x
 * type x length. Each Add looks up washer data and screw-connection data by the type part in the
 * lookup tables held on mInitialize. It then creates any entry not already listed and adds the
 * parsed count to the washer, the nut and the bolt alike. Entries are matched by exact runtime
 * type and name, and bolts also by length, so one bolt type in two lengths gives two rows.
 */
namespace meldaNix.SVdata
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    public class stkDS
    {
        private string _DIN;
        private string _Name;
        private int _anzahl;
        private string _TypeName;

        public string DIN
        {
            get { return _DIN; }
            set { _DIN = value; }
        }
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        public int Anzahl
        {
            get { return _anzahl; }
            set { _anzahl = value; }
        }
        public string TypeName
        {
            get { return _TypeName; }
            set { _TypeName = value; }
        }

        /// <summary>
        /// Anzahl starts at 0 here; SV_Stückliste raises it through the Add*Anzahl methods.
        /// </summary>
        public stkDS(string _name, string _din, string _Tname)
        {
            _DIN = _din;
            _Name = _name;
            _TypeName = _Tname;
        }
    }

    public class stkScheibe : stkDS
    {
        public stkScheibe(ScheibeData.Scheibe_Data _sd)
            : base(_sd.Name, _sd.DIN, "Scheibe") { }
    }

    public class stkMutter : stkDS
    {
        public stkMutter(Schraubverbindung_Data _sd)
            : base(_sd.Name, _sd.DIN_Mutter, "Mutter") { }
    }

    /// <summary>
    /// Length is part of a bolt's identity, unlike washers and nuts, which are keyed by name alone.
    /// </summary>
    public class stkSchraube : stkDS
    {
        private double _length;
        public double Länge
        {
            get { return _length; }
            set { _length = value; }
        }
        public stkSchraube(Schraubverbindung_Data _sd, double _länge)
            : base(_sd.Name, _sd.DIN_Schraube, "Schraube")
        {
            _length = _länge;
        }
    }

    public class SV_Stückliste : List<stkDS>
    {
        public SV_Stückliste() : base() { }

        /// <summary>
        /// For "4xA40x25", the parts are _A = 4, _Typ = "A40" and _L = 25.0, so one washer, one nut
        /// and one 25-long bolt each gain 4.
        /// </summary>
        public void Add(string _bezeichnung)
        {
            // Fewer than three parts throws IndexOutOfRangeException when they are indexed below,
            // and any part after the third is ignored.
            string[] _SVBEzeichnung = _bezeichnung.Split('x');

            string _strA = _SVBEzeichnung[0];
            // A failed parse leaves 0, so the entries are still created but their counts do not
            // change.
            int _A = 0;        int.TryParse(_strA, out _A);

            string _Typ = _SVBEzeichnung[1];

            string _strL = _SVBEzeichnung[2];
            // double.TryParse uses the current culture, so the decimal separator follows the
            // machine settings.
            double _L = 0;     double.TryParse(_strL, out _L);

            meldaNix.ScheibeData.Scheibe_Data  _SD  = meldaNix.ToolMain.mInitialize._SCEdatas.GetBy_Name(_Typ);
            meldaNix.SVdata.Schraubverbindung_Data _SVD = meldaNix.ToolMain.mInitialize._SVdatas.GetBy_Name(_Typ);
            
            // Creating missing entries first matters because the Add*Anzahl calls use First(),
            // which throws InvalidOperationException when nothing matches.
            if (!ContainsScheibe(_SD.Name))
                base.Add(new stkScheibe(_SD));

            if (!ContainsMutter(_SVD.Name))
                base.Add(new stkMutter(_SVD));

            if (!ContainsSchraube(_SVD.Name, _L))
                base.Add(new stkSchraube(_SVD, _L));

            AddScheibenAnzahl(_SD.Name, _A);
            AddMutternAnzahl(_SVD.Name, _A);
            AddSchraubenAnzahl(_SVD.Name, _L, _A);
        }

        public bool ContainsScheibe(string _strName)
        {
            // GetType() == typeof matches the exact class only, so instances of derived types are
            // not counted.
            return this.Where(ds => ds.GetType() == typeof(stkScheibe) && ds.Name == _strName).Count() > 0;
        }
        public bool ContainsMutter (string _strName)
        {
            return this.Where(ds => ds.GetType() == typeof(stkMutter) && ds.Name == _strName).Count() > 0;
        }
        public bool ContainsSchraube(string _strName, double _l)
        {
            // Lengths are compared with exact double equality, so 40 and 40.0000001 are separate
            // rows.
            return this.Where(ds => ds.GetType() == typeof(stkSchraube) && ds.Name == _strName && ((stkSchraube)ds).Länge == _l).Count() > 0;
        }
        public void AddScheibenAnzahl(string _strName, int _ToAddCount)
        {
            this.Where(ds => ds.GetType() == typeof(stkScheibe) && ds.Name == _strName).First().Anzahl += _ToAddCount;
        }
        public void AddMutternAnzahl(string _strName, int _ToAddCount)
        {
            this.Where(ds => ds.GetType() == typeof(stkMutter) && ds.Name == _strName).First().Anzahl += _ToAddCount;
        }
        public void AddSchraubenAnzahl(string _strName, double _l, int _ToAddCount)
        {
            this.Where(ds => ds.GetType() == typeof(stkSchraube) && ds.Name == _strName && ((stkSchraube)ds).Länge == _l).First().Anzahl += _ToAddCount;
        }
    }
}
