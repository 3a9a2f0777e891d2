/*
 * Holds a table of Flansch_SV_Data entries as a list and keeps it in an XML file whose path is the
 * FLANSCHSVDATA value of a PX_RegistryRead object. Load reads that file when it exists. Otherwise
 * the filling constructor builds the built-in table and writes it to the same path, so the next
 * Load reads the file instead. From then on, edits to the file take the place of the built-in
 * table. GetBy_DN_PN picks one entry by its DN1 and PN values.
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
using meldaNix.FlanschSVData;

namespace meldaNix.FlanschSVData
{
    /// <summary>
    /// Derives from List&lt;Flansch_SV_Data&gt;, so the table is the list itself and entries keep
    /// the order they were added in, which decides what GetBy_DN_PN returns first.
    /// </summary>
    public class Flansch_SV_Datas : List<Flansch_SV_Data>
    {

        /// <summary>
        /// Creates an empty table without touching the file system, unlike the other constructor.
        /// </summary>
        public Flansch_SV_Datas() { }
        /// <summary>
        /// Adds the built-in entries in six groups, marked by the PN comments and by the last
        /// argument 10, 16, 25, 40, 65 and 100, then writes the whole list to the file. Each call
        /// overwrites that file, and an exception from the write propagates out of the constructor.
        /// </summary>
        public Flansch_SV_Datas(bool _CreateStandard, PX_RegistryRead _reg)
        {
            // Muster siehe: https://woerthsolutions.de/din-normen
            // https://woerthsolutions.de/din-normen/maschinenbau/schraubenbefestigung
            // (https://woerthsolutions.de/din-normen/maschinenbau/schraubenbefestigung/nutmuttern-und-sicherungsbleche)


            // DN --------------------------->
            // LK ---------> Schraube --------------------------->
            // PN ---------> Anzahl der Schrauben / Muttern ->
            // Anzahl von unten: *.4 Schrauben, *.8 Schrauben, *.12 Schrauben, *.16 Schrauben , *.20 Schrauben , , ,

            //// 5.2 //////////////////////////////////// DN10 Schrauben
            // PN10
            this.Add(new Flansch_SV_Data(4, "M12", 10, 60, 10));
            // Within every group the third argument only rises and the first argument never falls,
            // so each pair of third and last argument occurs once in the whole table.
            this.Add(new Flansch_SV_Data(4, "M12", 15, 65, 10));
            this.Add(new Flansch_SV_Data(4, "M12", 20, 75, 10));
            this.Add(new Flansch_SV_Data(4, "M12", 25, 85, 10));
            this.Add(new Flansch_SV_Data(4, "M16", 32, 100, 10));
            this.Add(new Flansch_SV_Data(4, "M16", 40, 110, 10));
            this.Add(new Flansch_SV_Data(4, "M16", 50, 125, 10));
            this.Add(new Flansch_SV_Data(4, "M16", 65, 145, 10)); 
            // The first argument steps from 4 to 8 here and goes on in steps of 4 up to 32 for
            // this group's last entry.
            this.Add(new Flansch_SV_Data(8, "M16", 80, 160, 10)); 
            this.Add(new Flansch_SV_Data(8, "M16", 100, 180, 10)); 
            this.Add(new Flansch_SV_Data(8, "M16", 125, 210, 10));
            this.Add(new Flansch_SV_Data(8, "M20", 150, 240, 10));
            this.Add(new Flansch_SV_Data(8, "M20", 200, 295, 10));
            this.Add(new Flansch_SV_Data(12, "M20", 250, 350, 10));
            this.Add(new Flansch_SV_Data(12, "M20", 300, 400, 10));
            this.Add(new Flansch_SV_Data(16, "M20", 350, 460, 10));
            this.Add(new Flansch_SV_Data(16, "M24", 400, 515, 10));
            this.Add(new Flansch_SV_Data(20, "M24", 500, 620, 10));
            this.Add(new Flansch_SV_Data(20, "M27", 600, 725, 10));
            this.Add(new Flansch_SV_Data(24, "M27", 700, 840, 10));
            this.Add(new Flansch_SV_Data(24, "M30", 800, 950, 10));
            this.Add(new Flansch_SV_Data(28, "M30", 900, 1050, 10));
            this.Add(new Flansch_SV_Data(28, "M33", 1000, 1160, 10));     
            this.Add(new Flansch_SV_Data(32, "M36", 1200, 1380, 10));     

            // PN16
            this.Add(new Flansch_SV_Data(4, "M12",10, 60, 16));
            // Second group, 22 entries, ending at 900: it repeats the first group's third-argument
            // sequence, but from 200 on some other arguments differ, e.g. 250 has M24 and 355 here
            // against M20 and 350 above.
            this.Add(new Flansch_SV_Data(4, "M12",15, 65, 16));
            this.Add(new Flansch_SV_Data(4, "M12",20, 75, 16));
            this.Add(new Flansch_SV_Data(4, "M12",25, 85, 16));
            this.Add(new Flansch_SV_Data(4, "M16",32, 100, 16));
            this.Add(new Flansch_SV_Data(4, "M16",40, 110, 16));
            this.Add(new Flansch_SV_Data(4, "M16",50, 125, 16));
            this.Add(new Flansch_SV_Data(4, "M16",65, 145, 16));
            this.Add(new Flansch_SV_Data(8, "M16",80, 160, 16));
            this.Add(new Flansch_SV_Data(8, "M16",100, 180, 16));
            this.Add(new Flansch_SV_Data(8, "M16",125, 210, 16));
            this.Add(new Flansch_SV_Data(8, "M20",150, 240, 16));
            this.Add(new Flansch_SV_Data(12, "M20",200, 295, 16));
            this.Add(new Flansch_SV_Data(12, "M24",250, 355, 16));
            this.Add(new Flansch_SV_Data(12, "M24",300, 410, 16));
            this.Add(new Flansch_SV_Data(16, "M24",350, 470, 16));
            this.Add(new Flansch_SV_Data(16, "M27",400, 525, 16));
            this.Add(new Flansch_SV_Data(20, "M30",500, 650, 16));
            this.Add(new Flansch_SV_Data(20, "M33",600, 770, 16));
            this.Add(new Flansch_SV_Data(24, "M33",700, 840, 16));
            this.Add(new Flansch_SV_Data(24, "M36",800, 950, 16));
            this.Add(new Flansch_SV_Data(28, "M36",900, 1050, 16));

            // PN25
            this.Add(new Flansch_SV_Data(4, "M12",10, 60, 25));
            // Third group, 19 entries, ending at 600; unlike the second group, the first argument
            // already reaches 8 at 65.
            this.Add(new Flansch_SV_Data(4, "M12",15, 65, 25));
            this.Add(new Flansch_SV_Data(4, "M12",20, 75, 25));
            this.Add(new Flansch_SV_Data(4, "M12",25, 85, 25));
            this.Add(new Flansch_SV_Data(4, "M16",32, 100, 25));
            this.Add(new Flansch_SV_Data(4, "M16",40, 110, 25));
            this.Add(new Flansch_SV_Data(4, "M16",50, 125, 25));
            this.Add(new Flansch_SV_Data(8, "M16",65, 145, 25));
            this.Add(new Flansch_SV_Data(8, "M16",80, 160, 25));
            this.Add(new Flansch_SV_Data(8, "M20",100, 190, 25));
            this.Add(new Flansch_SV_Data(8, "M24",125, 220, 25));
            this.Add(new Flansch_SV_Data(8, "M24",150, 250, 25));
            this.Add(new Flansch_SV_Data(12, "M24",200, 310, 25));
            this.Add(new Flansch_SV_Data(12, "M27",250, 370, 25));
            this.Add(new Flansch_SV_Data(16, "M27",300, 430, 25));
            this.Add(new Flansch_SV_Data(16, "M30",350, 490, 25));
            this.Add(new Flansch_SV_Data(16, "M33",400, 550, 25));
            this.Add(new Flansch_SV_Data(20, "M33",500, 660, 25));
            this.Add(new Flansch_SV_Data(20, "M36",600, 770, 25));

            // PN40
            this.Add(new Flansch_SV_Data(4, "M12",10, 60, 40));
            // Fourth group, 17 entries: it equals the third group up to 150, differs from 200 on,
            // and ends at 400.
            this.Add(new Flansch_SV_Data(4, "M12",15, 65, 40));
            this.Add(new Flansch_SV_Data(4, "M12",20, 75, 40));
            this.Add(new Flansch_SV_Data(4, "M12",25, 85, 40));
            this.Add(new Flansch_SV_Data(4, "M16",32, 100, 40));
            this.Add(new Flansch_SV_Data(4, "M16",40, 110, 40));
            this.Add(new Flansch_SV_Data(4, "M16",50, 125, 40));
            this.Add(new Flansch_SV_Data(8, "M16",65, 145, 40));
            this.Add(new Flansch_SV_Data(8, "M16",80, 160, 40));
            this.Add(new Flansch_SV_Data(8, "M20",100, 190, 40));
            this.Add(new Flansch_SV_Data(8, "M24",125, 220, 40));
            this.Add(new Flansch_SV_Data(8, "M24",150, 250, 40));
            this.Add(new Flansch_SV_Data(12, "M27",200, 320, 40));
            this.Add(new Flansch_SV_Data(12, "M30",250, 385, 40));
            this.Add(new Flansch_SV_Data(16, "M30",300, 450, 40));
            this.Add(new Flansch_SV_Data(16, "M33",350, 510, 40));
            this.Add(new Flansch_SV_Data(16, "M36",400, 585, 40));

            // PN 65
            this.Add(new Flansch_SV_Data(4, "M12",10, 70, 65));
            // Fifth group, 14 entries: its third-argument sequence skips 20 and 32, which every
            // other group contains.
            this.Add(new Flansch_SV_Data(4, "M12",15, 75, 65));
            this.Add(new Flansch_SV_Data(4, "M16",25, 100, 65));
            this.Add(new Flansch_SV_Data(4, "M20",40, 125, 65));
            this.Add(new Flansch_SV_Data(4, "M20",50, 135, 65));
            this.Add(new Flansch_SV_Data(8, "M20",65, 160, 65));
            this.Add(new Flansch_SV_Data(8, "M20",80, 170, 65));
            this.Add(new Flansch_SV_Data(8, "M24",100, 200, 65));
            this.Add(new Flansch_SV_Data(8, "M27",125, 240, 65));
            this.Add(new Flansch_SV_Data(8, "M30",150, 280, 65));
            this.Add(new Flansch_SV_Data(12, "M33",200, 345, 65));
            this.Add(new Flansch_SV_Data(12, "M33",250, 400, 65));
            this.Add(new Flansch_SV_Data(16, "M33",300, 460, 65));
            this.Add(new Flansch_SV_Data(16, "M36",350, 525, 65));


            // PN 100
            this.Add(new Flansch_SV_Data(4, "M12",10, 70, 100));
            // Last group, 14 entries, ending at 250; after it the list holds 110 entries in all.
            this.Add(new Flansch_SV_Data(4, "M12",15, 75, 100));
            this.Add(new Flansch_SV_Data(4, "M16",20, 90, 100));
            this.Add(new Flansch_SV_Data(4, "M16",25, 100, 100));
            this.Add(new Flansch_SV_Data(4, "M20",32, 110, 100));
            this.Add(new Flansch_SV_Data(4, "M20",40, 125, 100));
            this.Add(new Flansch_SV_Data(4, "M24",50, 145, 100));
            this.Add(new Flansch_SV_Data(8, "M24",65, 170, 100));
            this.Add(new Flansch_SV_Data(8, "M24",80, 180, 100));
            this.Add(new Flansch_SV_Data(8, "M27",100, 210, 100));
            this.Add(new Flansch_SV_Data(8, "M30",125, 250, 100));
            this.Add(new Flansch_SV_Data(12, "M30",150, 290, 100));
            this.Add(new Flansch_SV_Data(12, "M33",200, 360, 100));
            this.Add(new Flansch_SV_Data(12, "M36",250, 430, 100));

            // Runs after the last Add so the file receives the full table; Load relies on this
            // write to create the file on first use.
            Interop.Serialize.ToXMLfile(this, (_reg.FLANSCHSVDATA));
        }

        /// <summary>
        /// Returns null only after showing an alert because building or saving the table failed, so
        /// callers must check for null.
        /// </summary>
        public static Flansch_SV_Datas Load(PX_RegistryRead _reg)
        {
            var _fname = _reg.FLANSCHSVDATA;
            if (System.IO.File.Exists(_fname))
            {
                // The cast assumes the file holds this list type; read or cast errors are not
                // caught here and reach the caller.
                return (Flansch_SV_Datas)Interop.Deserialize.FromXMLfile(typeof(Flansch_SV_Datas), _fname);
            }
            else
            {
                try
                {
                    // The catch covers any exception from building or writing the table.
                    return new Flansch_SV_Datas(true, _reg);
                }
                catch
                {
                    Application.ShowAlertDialog("Die Flansch_SV_Data - Datendatei wurde nicht gefunden!\n\nABBRUCH!");
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the first entry in insertion order whose DN1 and PN both match, or the default
        /// value when none does.
        /// </summary>
        public Flansch_SV_Data GetBy_DN_PN(int _dn, int _pn)
        {
            return this.Where(d => d.DN1 == _dn && d.PN == _pn)
                       .FirstOrDefault();
        }
    }
}
