/*
 * Holds one record made of a name, a whole-number size, two diameters, a thickness and a standard
 * code. Each value sits in a private field behind a plain get/set property, with no validation or
 * derived values.
 */
using System;
using System.Xml.Serialization;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace meldaNix.ScheibeData
{
    public class Scheibe_Data
    {
        public const String Kurzzeichen = "SCE";

        // https://de.wikipedia.org/wiki/Unterlegscheibe
        private string _Name;           //  => M12
        private int _DN1;               
        private double _DA;             //  => 20
        private double _DI;             //  => 12.5
        private double _Dicke;
        /// <summary>
        /// The standard code is kept as text, so a value such as 125 is stored as a string and
        /// never parsed here.
        /// </summary>
        private string _DIN;            //  => 125

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public int DN1
        {
            get { return _DN1; }
            set { _DN1 = value; }
        }

        public double DA
        {
            get { return _DA; }
            set { _DA = value; }
        }
        public double DI
        {
            get { return _DI; }
            set { _DI = value; }
        }
        public double Dicke
        {
            get { return _Dicke; }
            set { _Dicke = value; }
        }
        public string DIN
        {
            get { return _DIN; }
            set { _DIN = value; }
        }

        /// <summary>
        /// Until the setters run, the strings stay null and the numbers stay zero.
        /// </summary>
        public Scheibe_Data() { }
        /// <summary>
        /// Arguments map one to one onto the fields in declaration order. Nothing checks that DA
        /// exceeds DI or that any value is positive.
        /// </summary>
        public Scheibe_Data(string _n, int _d, double _da, double _di, double _dick, string _din)
        {
            _Name = _n;
            _DN1 = _d;
            _DA = _da;
            _DI = _di;
            _Dicke = _dick;
            _DIN = _din;
        }

    }
}
