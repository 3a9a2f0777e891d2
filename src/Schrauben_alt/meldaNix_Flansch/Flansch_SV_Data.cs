/*
 * Holds one record of five values, each kept in a private field behind a plain get/set property
 * with no checks. An empty object can be filled through the setters, or all five values can be set
 * at once by the second constructor.
 */
using System;

namespace meldaNix.FlanschSVData
{
    public class Flansch_SV_Data
    {
        public const String Kurzzeichen = "FSVD";

        private string _Name;           //  => M12
        private int _DN1;
        private double _LockkreisDRM;
        private int _PN;
        private int _Anzahl;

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

        public double LockkreisDRM
        {
            get { return _LockkreisDRM; }
            set { _LockkreisDRM = value; }
        }

        public int PN
        {
            get { return _PN; }
            set { _PN = value; }
        }

        public int Anzahl
        {
            get { return _Anzahl; }
            set { _Anzahl = value; }
        }

        public Flansch_SV_Data() { }
        /// <summary>
        /// The parameters are not in field order: the count comes first. A call like (4, "M12",
        /// ...) sets Anzahl to 4, and the third argument goes to DN1.
        /// </summary>
        public Flansch_SV_Data(int _a, string _n, int _d, double _lkDrm, int _pn)
        {
            _Anzahl = _a;
            _Name = _n;
            _DN1 = _d;
            _LockkreisDRM = _lkDrm;
            _PN = _pn;
        }

    }
}
