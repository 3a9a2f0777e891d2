// Stand-in for AutoCAD's drawing files (not Autodesk's code, no DWG codec): SaveAs writes the database as plain XML,
// one element an object with its fields; ReadDwgFile reads that format back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class DwgFile
    {
        static readonly string[] Roots = { "BlockTableId", "LayerTableId", "TextStyleTableId", "LinetypeTableId", "RegAppTableId", "DimStyleTableId",
            "ViewTableId", "ViewportTableId", "UcsTableId", "NamedObjectsDictionaryId", "LayoutDictionaryId", "CurrentSpaceId", "Clayer", "Textstyle", "Celtype" };

        internal static void Save(Database db, string fileName)
        {
            var root = new XElement("drawing");
            foreach (var r in Roots)
                root.SetAttributeValue(r, ((ObjectId)typeof(Database).GetProperty(r).GetValue(db)).Handle.Value);
            root.Add(new XElement("insbase", Write(db.Insbase)));
            foreach (var o in db.AllObjects.Where(o => !o.IsErased).OrderBy(o => o._handle))
            {
                var e = new XElement("object", new XAttribute("type", o.GetType().AssemblyQualifiedName), new XAttribute("handle", o._handle));
                foreach (var f in Database.FieldsOf(o.GetType()).Where(f => f.Name != "_db" && f.Name != "_handle"))
                    e.Add(new XElement("f", new XAttribute("n", f.DeclaringType.Name + "." + f.Name), Write(f.GetValue(o))));
                root.Add(e);
            }
            root.Save(fileName);
            db.Filename = fileName;
        }

        static object Write(object v)
        {
            switch (v)
            {
                case null: return new XElement("null");
                case string s: return new XElement("s", s);
                case ObjectId id: return new XElement("id", id.IsNull ? "0" : id.Handle.Value.ToString());
                case DBObject o: return new XElement("ref", o._handle);
                case Enum en: return new XElement("v", new XAttribute("t", v.GetType().AssemblyQualifiedName), Convert.ToInt64(en).ToString(CultureInfo.InvariantCulture));
                case IConvertible c when v.GetType().IsPrimitive || v is decimal:
                    return new XElement("v", new XAttribute("t", v.GetType().FullName), Convert.ToString(c, CultureInfo.InvariantCulture));
                case Array a: return new XElement("array", new XAttribute("t", v.GetType().AssemblyQualifiedName), a.Cast<object>().Select(Write));
                case ResultBuffer rb: return new XElement("rb", rb.AsArray().Select(tv => new XElement("tv", new XAttribute("code", tv.TypeCode), Write(tv.Value))));
                case IList l: return new XElement("list", new XAttribute("t", v.GetType().AssemblyQualifiedName), l.Cast<object>().Select(Write));
                case IDictionary d:
                    return new XElement("dict", new XAttribute("t", v.GetType().AssemblyQualifiedName), d.Keys.Cast<object>().Select(k => new XElement("e", Write(k), Write(d[k]))));
                default:
                    var t = v.GetType();
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
                        return new XElement("kv", new XAttribute("t", t.AssemblyQualifiedName), Write(t.GetProperty("Key").GetValue(v)), Write(t.GetProperty("Value").GetValue(v)));
                    return new XElement("o", new XAttribute("t", t.AssemblyQualifiedName),
                        Database.FieldsOf(t).Select(f => new XElement("f", new XAttribute("n", f.DeclaringType.Name + "." + f.Name), Write(f.GetValue(v)))));
            }
        }

        internal static void Read(Database db, string fileName)
        {
            if (!System.IO.File.Exists(fileName)) throw new Runtime.Exception(Runtime.ErrorStatus.FileNotFound, fileName);
            XElement root;
            try { root = XElement.Load(fileName); }
            catch (System.Xml.XmlException) { throw new Runtime.Exception(Runtime.ErrorStatus.BadDwgFile, fileName); }
            var objects = new Dictionary<long, DBObject>();
            foreach (var e in root.Elements("object"))
            {
                var o = (DBObject)FormatterServices.GetUninitializedObject(Type.GetType((string)e.Attribute("type"), true));
                objects[(long)e.Attribute("handle")] = o;
            }
            foreach (var e in root.Elements("object"))
            {
                var o = objects[(long)e.Attribute("handle")];
                SetFields(o, e, objects, db);
                o._db = db;
                o._handle = (long)e.Attribute("handle");
            }
            db.Load(objects);
            if (root.Element("insbase") is XElement ib) db.Insbase = (Geometry.Point3d)ReadValue(ib.Elements().First(), objects, db);
            foreach (var r in Roots)
            {
                long h = (long?)root.Attribute(r) ?? 0;
                typeof(Database).GetProperty(r).SetValue(db, h != 0 && objects.TryGetValue(h, out DBObject x) ? x.ObjectId : ObjectId.Null);
            }
            db.Filename = fileName;
        }

        static void SetFields(object target, XElement e, Dictionary<long, DBObject> objects, Database db)
        {
            var fields = Database.FieldsOf(target.GetType()).ToDictionary(f => f.DeclaringType.Name + "." + f.Name);
            foreach (var fe in e.Elements("f"))
                if (fields.TryGetValue((string)fe.Attribute("n"), out FieldInfo f))
                    f.SetValue(target, ReadValue(fe.Elements().First(), objects, db));
        }

        static object ReadValue(XElement v, Dictionary<long, DBObject> objects, Database db)
        {
            switch (v.Name.LocalName)
            {
                case "null": return null;
                case "s": return v.Value;
                case "id": long h = long.Parse(v.Value); return h != 0 && objects.TryGetValue(h, out DBObject o) ? new ObjectId(o) : ObjectId.Null;
                case "ref": return objects[long.Parse(v.Value)];
                case "v":
                    var t = Type.GetType((string)v.Attribute("t"), true);
                    return t.IsEnum ? Enum.ToObject(t, long.Parse(v.Value, CultureInfo.InvariantCulture)) : Convert.ChangeType(v.Value, t, CultureInfo.InvariantCulture);
                case "array":
                    var at = Type.GetType((string)v.Attribute("t"), true);
                    var items = v.Elements().Select(x => ReadValue(x, objects, db)).ToArray();
                    var arr = Array.CreateInstance(at.GetElementType(), items.Length);
                    for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                    return arr;
                case "rb":
                    return new ResultBuffer(v.Elements("tv").Select(x => new TypedValue((int)x.Attribute("code"), ReadValue(x.Elements().First(), objects, db))).ToArray());
                case "list":
                    var list = (IList)Activator.CreateInstance(Type.GetType((string)v.Attribute("t"), true));
                    foreach (var x in v.Elements()) list.Add(ReadValue(x, objects, db));
                    return list;
                case "dict":
                    var dict = (IDictionary)Activator.CreateInstance(Type.GetType((string)v.Attribute("t"), true));
                    foreach (var x in v.Elements("e")) dict[ReadValue(x.Elements().First(), objects, db)] = ReadValue(x.Elements().Last(), objects, db);
                    return dict;
                case "kv":
                    return Activator.CreateInstance(Type.GetType((string)v.Attribute("t"), true), ReadValue(v.Elements().First(), objects, db), ReadValue(v.Elements().Last(), objects, db));
                default:
                    var obj = FormatterServices.GetUninitializedObject(Type.GetType((string)v.Attribute("t"), true));
                    SetFields(obj, v, objects, db);
                    return obj;
            }
        }
    }

    public partial class Database
    {
        internal void Load(Dictionary<long, DBObject> objects)
        {
            _objects.Clear();
            foreach (var p in objects) _objects[p.Key] = p.Value;
            // The next handle is one past the highest handle read, so a handle whose object was
            // erased before saving can be handed out again; a DWG file keeps its handle seed in
            // the header, so AutoCAD does not reuse such handles.
            _nextHandle = objects.Count == 0 ? 1 : objects.Keys.Max() + 1;
        }
    }
}
