/*
 * Holds steel section data read from an XML data file and turns it into named profiles grouped by
 * type. Profiles keeps one list per section family. Its Profils method copies each element's
 * serialized TypName and HM1–HM4 into the Typ and _Hauptmass fields of the Profil base class,
 * which are XmlIgnore. Typs, loadElements, GetProfilesListe and getName all depend on those copied
 * fields, so each of them reaches the data through Profils, either directly or through one of the
 * others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml.Serialization;
using System.IO;

using System.Xml.Schema;


using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
namespace meldaNix.pxStahlbauprofile
{
    /// <summary>
    /// Type key for a profile. It has no Equals or GetHashCode override, so two instances with the
    /// same Kurzbezeichnung are still different dictionary keys; the shown code compares types by
    /// the Kurzbezeichnung string.
    /// </summary>
    public class Typ
    {
        private string _Kurzbezeichnung = "";
        public string Kurzbezeichnung
        {
            get { return _Kurzbezeichnung; }
            set { _Kurzbezeichnung = value; }
        }
        public Typ(string _typname)
        {
            _Kurzbezeichnung = _typname;
        }
    }
    /// <summary>
    /// Base class for all sections. Its XmlIgnore members are not written to or read from XML; they
    /// are filled only when Profiles.Profils runs.
    /// </summary>
    public class Profil
    {
        private long _id = 0;
        /// <summary>
        /// Set from the current time's ticks in the constructor, and not taken from the XML.
        /// </summary>
        [XmlIgnore]
        public long id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// Is null until Profils assigns it, and getName dereferences it, so naming a profile
        /// before Profils has run throws a NullReferenceException.
        /// </summary>
        [XmlIgnore]
        public Typ Typ;
        [XmlIgnore]
        public string _Hauptmass1 = "";
        [XmlIgnore]
        public string _Hauptmass2 = "";
        [XmlIgnore]
        public string _Hauptmass3 = "";
        [XmlIgnore]
        public string _Hauptmass4 = "";
        public Profil()
        {
            _id = DateTime.Now.Ticks;
        }
        /// <summary>
        /// Calls Profils again, which rebuilds the whole list and assigns a new Typ to every
        /// element, then keeps the profiles whose Kurzbezeichnung equals that of _t.
        /// </summary>
        public static List<Profil> loadElements(acProfileData.Profiles _profiles, Typ _t)
        {
            return acProfileData.Profiles.Profils(_profiles)
                .Where<Profil>(p => p.Typ.Kurzbezeichnung == _t.Kurzbezeichnung)
                .ToList<Profil>();
        }
        /// <summary>
        /// Has the Comparison&lt;Profil&gt; shape, so it can be passed to List.Sort. It compares
        /// the generated names as strings, not by size, so "HEA 1000" sorts before "HEA 200"
        /// because '1' comes before '2'.
        /// </summary>
        public static int sortProfils(Profil _p1, Profil _p2)
        {
            return _p1.getName().CompareTo(_p2.getName());
        }
        /// <summary>
        /// Returns one entry per distinct type, in first-seen order. The keys are the Typ objects
        /// returned by Typs, and the later calls to Profils give each profile a new Typ, so a
        /// profile's own Typ does not find its entry; look entries up through the dictionary's
        /// keys.
        /// </summary>
        public static Dictionary<Typ, List<Profil>> GetProfilesListe(acProfileData.Profiles _sbp, bool _loadAll)
        {
            // This assignment makes the branch below always run, whatever the caller passed.
            _loadAll = true;
            Dictionary<Typ, List<Profil>> _liste = new Dictionary<Typ, List<Profil>>();
            List<Typ> _alleTypen = acProfileData.Profiles.Typs(_sbp);
            foreach (Typ _t in _alleTypen)
            {
                _liste.Add(_t, new List<Profil>());
            }
            if (_loadAll == true)
            {
                // Loops over a copy of the keys, so writing values into _liste does not change the
                // collection being enumerated.
                foreach (Typ _t in _liste.Keys.ToList<Typ>())
                {
                    _liste[_t] = Profil.loadElements(_sbp, _t);
                }
            }
            return _liste;
        }
        /// <summary>
        /// Counts null, the empty string and the literal "0" as missing. "0.0" or " " still count
        /// as valid.
        /// </summary>
        private bool isHauptmassValid(string _hm)
        {
            return (_hm != null && _hm != "" &&  _hm != "0");
        }
        /// <summary>
        /// Joins the type name with up to four dimensions, stopping at the first missing one. For
        /// example, type "L" with HM1 "50", HM2 "5", HM3 "0" and HM4 "8" gives "L 50 X 5", and the
        /// 8 is dropped. If HM1 is missing, the result is the type name plus a trailing space.
        /// </summary>
        public virtual string getName()
        {
            string _cProfilName = this.Typ.Kurzbezeichnung + " ";

            if( isHauptmassValid(_Hauptmass1))
            {
                _cProfilName += _Hauptmass1;
                if( isHauptmassValid(_Hauptmass2))
                {
                    _cProfilName += " X " + _Hauptmass2;
                    if (isHauptmassValid(_Hauptmass3))
                    {
                        _cProfilName += " X " + _Hauptmass3;
                        if (isHauptmassValid(_Hauptmass4))
                        {
                            _cProfilName += " X " + _Hauptmass4;
                        }
                    }
                }
            }
            return _cProfilName;
        }
    }
    public class acProfileData
    {
        /// <summary>
        /// Each nested section class keeps TypName and HM1–HM4 as public fields so they come from
        /// the XML. Profils copies them into the base class, and the double fields hold the section
        /// dimensions.
        /// </summary>
        public class acU : Profil
        {
            public string TypName;
            public string HM1, HM2, HM3, HM4;
            public double H;
            public double B;
            public double Ts;
            public double Tg;
            public double R1;
            public double R2;

            /// <summary>
            /// XmlSerializer needs a public parameterless constructor; this one leaves every field
            /// at its default.
            /// </summary>
            public acU()
            {
            }

            public acU(
                double _UPh,
                double _UPb,
                double _UPts,
                double _UPtg,
                double _UPr1,
                double _UPr2)
            {
                H = _UPh;
                B = _UPb;
                Ts = _UPts;
                Tg = _UPtg;
                R1 = _UPr1;
                R2 = _UPr2;
            }

        }
        public class acUPE : Profil
        {
            public string TypName;
            public string HM1, HM2, HM3, HM4;
            public double H;
            public double B;
            public double Ts;
            public double Tg;
            public double R;

            public acUPE()
            {
            }

            public acUPE(
                double _UPEH,
                double _UPEB,
                double _UPEts,
                double _UPETg,
                double _UPER)
            {
                H = _UPEH;
                B = _UPEB;
                Ts = _UPEts;
                Tg = _UPETg;
                R = _UPER;
            }

        }
        public class acHP : Profil
        {
            public string TypName;
            public string HM1, HM2, HM3, HM4;
            public double H;
            public double B;
            public double S;
            public double Ri;

            public acHP()
            {
            }

            public acHP(
                double _HPH,
                double _HPB,
                double _HPS)
            {
                H = _HPH;
                B = _HPB;
                S = _HPS;
                // Ri is given the same value as the thickness argument S.
                Ri = _HPS;
            }

        }
        public class acI : Profil
        {
            public string TypName;
            public string HM1, HM2, HM3, HM4;
            public double H;
            public double B;
            public double Ts;
            public double Tg;
            public double R2;
            public double R1;

            public acI()
            {
            }

            public acI(
                double _iPh,
                double _iPb,
                double _iPts,
                double _iPtg,
                double _iPr)
            {
                H = _iPh;
                B = _iPb;
                Ts = _iPts;
                Tg = _iPtg;
                // R2 is taken from the web thickness argument and R1 from the radius argument, so
                // this constructor sets six fields from five parameters.
                R2 = _iPts;
                R1 = _iPr;
            }
        }
        public class acIPE : Profil
        {
            public string TypName;
            public string HM1, HM2, HM3, HM4;
            public double H;
            public double B;
            public double Ts;
            public double Tg;
            public double R1;

            public acIPE()
            {
            }

            public acIPE(
                double _iPh,
                double _iPb,
                double _iPts,
                double _iPtg,
                double _iPr)
            {
                H = _iPh;
                B = _iPb;
                Ts = _iPts;
                Tg = _iPtg;
                R1 = _iPr;
            }
        }
        public class acL : Profil
        {
            public string TypName;
            public string HM1, HM2, HM3, HM4;
            public double H;
            public double B;
            public double Ts;
            public double R1;
            public double R2;
            public acL()
            {
            }

            public acL(
                double _LPa,
                double _LPb,
                double _LPs,
                double _LPr1,
                double _LPr2)
            {
                H = _LPa;
                B = _LPb;
                Ts = _LPs;
                R1 = _LPr1;
                R2 = _LPr2;
            }
        }
        public class acR : Profil
        {
            public string TypName;
            public string HM1, HM2, HM3, HM4;
            public double Da;
            public double S;

            public acR()
            {
            }

            public acR(
                double _RPda,
                double _RPs)
            {
                Da = _RPda;
                S = _RPs;
            }
        }
        public class acZ : Profil
        {
            public string TypName;
            public string HM1, HM2, HM3, HM4;
            public double H;
            public double B;
            public double Ts;
            public double Tg;
            public double R1;
            public double R2;
            public double G;

            public acZ()
            {
            }

            public acZ(
                double _ZH,
                double _ZB,
                double _ZTs,
                double _ZTg,
                double _ZR2,
                double _ZG)
            {
                H = _ZH;
                B = _ZB;
                Ts = _ZTs;
                Tg = _ZTg;
                // R1 is set from the Tg argument and R2 from its own argument.
                R1 = _ZTg;
                R2 = _ZR2;
                G = _ZG;
            }
        }

        /// <summary>
        /// Root object of the data file. Only the seven lists below feed Profils, so sections of
        /// the other nested classes never appear in the results of Profils, Typs or
        /// GetProfilesListe.
        /// </summary>
        public class Profiles
        {
            private List<acIPE> _hea = new List<acIPE>();
            public List<acIPE> Hea
            {
                get { return _hea; }
                set { _hea = value; }
            }
            private List<acIPE> _heb = new List<acIPE>();
            public List<acIPE> Heb
            {
                get { return _heb; }
                set { _heb = value; }
            }
            private List<acIPE> _hem = new List<acIPE>();
            public List<acIPE> Hem
            {
                get { return _hem; }
                set { _hem = value; }
            }
            private List<acIPE> _ipe = new List<acIPE>();
            public List<acIPE> Ipe
            {
                get { return _ipe; }
                set { _ipe = value; }
            }
            private List<acL> _l = new List<acL>();
            public List<acL> L
            {
                get { return _l; }
                set { _l = value; }
            }
            private List<acR> _r = new List<acR>();
            public List<acR> R
            {
                get { return _r; }
                set { _r = value; }
            }
            private List<acU> _u = new List<acU>();
            public List<acU> U
            {
                get { return _u; }
                set { _u = value; }
            }

            public Profiles()
            {
            }

            /// <summary>
            /// Stores the passed list references directly. Later changes to those lists are seen
            /// here, and a null argument makes Profils throw when it enumerates that list.
            /// </summary>
            public Profiles(
                List<acIPE> _chea,
                List<acIPE> _cheb,
                List<acIPE> _chem,
                List<acIPE> _cipe,
                List<acL> _cl,
                List<acR> _cr,
                List<acU> _cu)
            {
                _hea = _chea;
                _heb = _cheb;
                _hem = _chem;
                _ipe = _cipe;
                _l = _cl;
                _r = _cr;
                _u = _cu;
            }

            /// <summary>
            /// Returns null after showing an alert when the file does not exist, so callers must
            /// check for null before passing the result to Profils or Typs. The object returned has
            /// Typ and _Hauptmass not yet filled.
            /// </summary>
            public static Profiles Load(string _cFileName)
            {
                if (File.Exists(_cFileName))
                {
                    Profiles _sbp = (Profiles)Interop.Deserialize.FromXMLfile(typeof(Profiles), _cFileName);
                    return _sbp;
                }
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Die Stahlbauprofile - Datendatei wurde nicht gefunden!\n\nABBRUCH!");
                return null;
            }

            /// <summary>
            /// Keeps the first Typ seen for each Kurzbezeichnung, in the order Profils produces:
            /// HEA, HEB, HEM, IPE, L, R, U. Each candidate is checked against every type already
            /// kept, so the work grows with profiles times distinct types.
            /// </summary>
            public static List<Typ> Typs(acProfileData.Profiles _Profils)
            {
                List<Profil> _profiles = acProfileData.Profiles.Profils(_Profils);
                List<Typ> _allTypen = new List<Typ>();
                // ConvertAll already returns a new list, so this loop works on a snapshot of the
                // types.
                foreach (Typ _t in _profiles.ConvertAll<Typ>(_p => _p.Typ).ToList<Typ>())
                {
                    if (_allTypen.Where<Typ>(tt => tt.Kurzbezeichnung == _t.Kurzbezeichnung)
                        .Count<Typ>() == 0)
                    {
                        _allTypen.Add(_t);
                    }
                }
                return _allTypen;
            }
            /// <summary>
            /// Changes the stored objects themselves: on every call it overwrites _Hauptmass1–4
            /// from HM1–HM4 and replaces Typ with a new instance built from TypName. The returned
            /// list holds those same objects, not copies.
            /// </summary>
            public static List<Profil> Profils(acProfileData.Profiles _profs)
            {
                List<Profil> _liste = new List<Profil>();
                foreach (acIPE _hea in _profs._hea)
                {
                    _hea._Hauptmass1 = _hea.HM1; _hea._Hauptmass2 = _hea.HM2;
                    _hea._Hauptmass3 = _hea.HM3; _hea._Hauptmass4 = _hea.HM4;
                    _hea.Typ = new Typ(_hea.TypName);
                }
                // The order of these AddRange calls fixes the order of the combined list, which
                // Typs and loadElements pass on.
                _liste.AddRange(_profs._hea);
                foreach (acIPE _heb in _profs._heb)
                {
                    _heb._Hauptmass1 = _heb.HM1; _heb._Hauptmass2 = _heb.HM2;
                    _heb._Hauptmass3 = _heb.HM3; _heb._Hauptmass4 = _heb.HM4;
                    _heb.Typ = new Typ(_heb.TypName);
                }
                _liste.AddRange(_profs._heb);
                foreach (acIPE _hem in _profs._hem)
                {
                    _hem._Hauptmass1 = _hem.HM1; _hem._Hauptmass2 = _hem.HM2;
                    _hem._Hauptmass3 = _hem.HM3; _hem._Hauptmass4 = _hem.HM4;
                    _hem.Typ = new Typ(_hem.TypName);
                }
                _liste.AddRange(_profs._hem);
                foreach (acIPE _ipe in _profs._ipe)
                {
                    _ipe._Hauptmass1 = _ipe.HM1; _ipe._Hauptmass2 = _ipe.HM2;
                    _ipe._Hauptmass3 = _ipe.HM3; _ipe._Hauptmass4 = _ipe.HM4;
                    _ipe.Typ = new Typ(_ipe.TypName);
                }
                _liste.AddRange(_profs._ipe);
                foreach (acL _l in _profs._l)
                {
                    _l._Hauptmass1 = _l.HM1; _l._Hauptmass2 = _l.HM2;
                    _l._Hauptmass3 = _l.HM3; _l._Hauptmass4 = _l.HM4;
                    _l.Typ = new Typ(_l.TypName);
                }
                // acL, acR and acU add to the same Profil list through their base class, so their
                // specific dimension fields are reachable only after a cast.
                _liste.AddRange(_profs._l);
                foreach (acR _r in _profs._r)
                {
                    _r._Hauptmass1 = _r.HM1; _r._Hauptmass2 = _r.HM2;
                    _r._Hauptmass3 = _r.HM3; _r._Hauptmass4 = _r.HM4;
                    _r.Typ = new Typ(_r.TypName);
                }
                _liste.AddRange(_profs._r);
                foreach (acU _u in _profs._u)
                {
                    _u._Hauptmass1 = _u.HM1; _u._Hauptmass2 = _u.HM2;
                    _u._Hauptmass3 = _u.HM3; _u._Hauptmass4 = _u.HM4;
                    _u.Typ = new Typ(_u.TypName);
                }
                _liste.AddRange(_profs._u);
                return _liste;
            }
        }
    }

}
