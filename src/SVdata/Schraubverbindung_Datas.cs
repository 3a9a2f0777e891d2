/*
 * Holds Schraubverbindung_Data records looked up by Name and persists them as an XML file whose
 * path is the registry reader's SCHRAUBVERBINDUNGDATAFILE. Load deserializes that file when it
 * exists. Otherwise it builds eight defaults, M12 to M36, and writes them to the file before
 * returning them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace meldaNix.SVdata
{
public class Schraubverbindung_Datas : List<Schraubverbindung_Data>
{
    public Schraubverbindung_Datas()
        : base()
    {
    }
    /// <summary>
    /// _CreateStandard is never read. This overload always adds the eight defaults and overwrites
    /// the data file, so a write failure throws out of the constructor.
    /// </summary>
    public Schraubverbindung_Datas(bool _CreateStandard, meldaNix.pxRegistry.PX_RegistryRead _reg)
        : base()
    {
        Add(new Schraubverbindung_Data("M12", 12, 1.75, 8, 5, 190, "DIN 934", "DIN 934"));
        Add(new Schraubverbindung_Data("M16", 16, 2.0, 15, 5, 190, "DIN 934", "DIN 934"));
        Add(new Schraubverbindung_Data("M20", 20, 2.5, 16, 5, 190, "DIN 934", "DIN 934"));
        Add(new Schraubverbindung_Data("M24", 24, 3.0, 19, 10, 190, "DIN 934", "DIN 934"));
        Add(new Schraubverbindung_Data("M27", 27, 3.5, 22, 10, 190, "DIN 934", "DIN 934"));
        Add(new Schraubverbindung_Data("M30", 30, 3.5, 26, 10, 190, "DIN 934", "DIN 934"));
        Add(new Schraubverbindung_Data("M33", 33, 4.0, 29, 10, 190, "DIN 934", "DIN 934"));
        Add(new Schraubverbindung_Data("M36", 36, 4.0, 29, 10, 190, "DIN 934", "DIN 934"));

        Interop.Serialize.ToXMLfile(this, _reg.SCHRAUBVERBINDUNGDATAFILE);
    }

    public static Schraubverbindung_Datas Load(meldaNix.pxRegistry.PX_RegistryRead _reg)
    {
        string _file = _reg.SCHRAUBVERBINDUNGDATAFILE;
        if (File.Exists(_file))
        {
            // A read or parse failure here is not caught and propagates to the caller.
            return (Schraubverbindung_Datas)Interop.Deserialize.FromXMLfile(typeof(Schraubverbindung_Datas), _file);
        }
        else
        {
            try
            {
                return new Schraubverbindung_Datas(true, _reg);
            }
            catch
            {
                // Any failure while building or writing the defaults ends here with an alert and a
                // null result, so callers of Load must handle null.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Die Schraubenverbindungen - Datendatei wurde nicht gefunden!\n\nABBRUCH!");
                return null;
            }
        }
    }

    public Schraubverbindung_Data GetBy_Name(string _n)
    {
        // Exact, case-sensitive match; returns the first of any duplicates, or null when nothing
        // matches.
        return this.Where(d => d.Name == _n).FirstOrDefault();
    }
}}
