/*
 * Writes an object to an XML file with XmlSerializer and reads one back. Writing uses the object's
 * runtime type and reading uses the type passed in, so a file must be read with the type it was
 * written as.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace meldaNix.Interop
{
    /// <summary>Schreibt Objekte als XML-Datei (XmlSerializer).</summary>
    public static class Serialize
    {
        public static void ToXMLfile(object _obj, string _file)
        {
            string _dir = Path.GetDirectoryName(_file);
            // A bare file name has no folder part, so nothing is created and the file goes to the
            // current folder.
            if (_dir != "" && !Directory.Exists(_dir)) Directory.CreateDirectory(_dir);
            XmlSerializer _xs = new XmlSerializer(_obj.GetType());
            // StreamWriter replaces any existing file of that name.
            using (StreamWriter _sw = new StreamWriter(_file))
            {
                _xs.Serialize(_sw, _obj);
            }
        }
    }

    /// <summary>Liest Objekte aus einer XML-Datei (XmlSerializer).</summary>
    public static class Deserialize
    {
        public static object FromXMLfile(Type _type, string _file)
        {
            XmlSerializer _xs = new XmlSerializer(_type);
            using (StreamReader _sr = new StreamReader(_file))
            {
                return _xs.Deserialize(_sr);
            }
        }
    }
}
