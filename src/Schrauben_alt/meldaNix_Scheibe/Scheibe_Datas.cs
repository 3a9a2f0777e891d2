/*
 * Holds a list of Scheibe_Data entries and keeps it in the XML file named by SCHEIBENDATAFILE.
 * Load reads that file if it exists; otherwise the filling constructor builds the eight built-in
 * entries and writes them, and GetBy_Name picks an entry by Name.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices.Core;

using meldaNix.pxRegistry;
using meldaNix.ScheibeData;

namespace meldaNix.ScheibeData
{
    public class Scheibe_Datas     : List<Scheibe_Data>    {

        public Scheibe_Datas() { }
        public Scheibe_Datas(bool _CreateStandard, PX_RegistryRead _reg)
        {
            // https://www.fasteners-france.fr/tableaux_de_conversion.asp
            // https://woerthsolutions.de/din-normen/maschinenbau/schraubenbefestigung/nutmuttern-und-sicherungsbleche
            // https://www.schraubenkoenig.de/pdf/120_ansichten.pdf
            // https://www.schraubenkoenig.de/pdf/130_inhaltsverzeichnis.pdf
            // http://www.muttern-onlinekatalog.de/fileadmin/Redakteur/Dokumente/pdf_C-20_IS_Muttern.pdf
            // http://www.schrauben-monitor.de/vornorm.htm    Vornormen die auslaufen / werden ungültig
            // 
            // Muster siehe: https://woerthsolutions.de/din-normen
            // https://woerthsolutions.de/din-normen/maschinenbau/schraubenbefestigung
            // (https://woerthsolutions.de/din-normen/maschinenbau/schraubenbefestigung/nutmuttern-und-sicherungsbleche)

            this.Add(new Scheibe_Data("M12", 12, 24, 13, 2.5, "DIN 125 Form A"));
            // The first arguments run M12, M16, M20, M24, M27, M30, M33, M36, exactly the set of
            // strings the flange table uses as second argument.
            this.Add(new Scheibe_Data("M16", 16, 30, 17, 3, "DIN 125 Form A"));
            this.Add(new Scheibe_Data("M20", 20, 37, 21, 3, "DIN 125 Form A"));
            this.Add(new Scheibe_Data("M24", 24, 44,  25, 4, "DIN 125 Form A"));
            this.Add(new Scheibe_Data("M27", 27, 50,  28, 4, "DIN 125 Form A"));
            this.Add(new Scheibe_Data("M30", 30, 56,  31, 4, "DIN 125 Form A"));
            this.Add(new Scheibe_Data("M33", 33, 60,  34, 5, "DIN 125 Form A"));
            this.Add(new Scheibe_Data("M36", 36, 66,  37, 5, "DIN 125 Form A"));

            // Overwrites the file on every call; an exception from writing is caught by Load,
            // which then alerts and returns null.
            Interop.Serialize.ToXMLfile(this, (_reg.SCHEIBENDATAFILE));
        }

        public static Scheibe_Datas Load(PX_RegistryRead _reg)
        {
            var _fname = _reg.SCHEIBENDATAFILE;
            if(System.IO.File.Exists(_fname))
            {
                // Read and cast errors from an existing file are not caught and reach the caller.
                return (Scheibe_Datas)Interop.Deserialize.FromXMLfile(typeof(Scheibe_Datas), _fname);
            }
            else
            {
                try {
                    return new Scheibe_Datas(true, _reg);
                }
                catch {
                    Application.ShowAlertDialog("Die Scheiben - Datendatei wurde nicht gefunden!\n\nABBRUCH!");
                    return null;
                }
            }
        }

        /// <summary>
        /// Uses string ==, which is ordinal and case-sensitive, so "m12" finds nothing; returns the
        /// first match or the default value.
        /// </summary>
        public Scheibe_Data GetBy_Name(string _n)
        {
            return this.Where(d => d.Name == _n)
                       .FirstOrDefault();
        }
    }
}
