using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace meldaNix.Schraubverbindung
{
    /// <summary>Eine gespeicherte Schraubverbindung: Name, Blöcke und Textposition (Mitte der Blöcke).</summary>
    public class acSvData
    {
        public string Name { get; set; }
        public ObjectIdCollection Oids { get; set; }
        public Point3d TextPosition { get; set; }

        public acSvData(string _name, ObjectIdCollection _oids, Point3d _pos)
        {
            Name = _name; Oids = _oids; TextPosition = _pos;
        }
    }

    /// <summary>Die Schraubverbindungen der Zeichnung (Dictionary "pxSV").</summary>
    public class acSvDatas : List<acSvData> { }
}
