// Stand-in host (not Autodesk's code): reads LISP calls of the script into result buffers and prints results in LISP notation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Host
{
    internal static class Lisp
    {
        internal sealed class Symbol { public string Name; public override string ToString() => Name; }
        internal sealed class Dotted { public object Car, Cdr; }

        internal static int ExpressionEnd(string text)
        {
            int depth = 0; bool str = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (str) { if (c == '\\') i++; else if (c == '"') str = false; continue; }
                if (c == '"') str = true;
                else if (c == '(') depth++;
                else if (c == ')' && --depth == 0) return i + 1;
            }
            return text.Length;
        }

        /// <summary>Parses "(name arg ...)": the function name as a string, then the arguments.</summary>
        internal static List<object> Parse(string text)
        {
            int pos = 0;
            var list = ReadList(text, ref pos);
            if (list is List<object> l && l.Count > 0 && l[0] is Symbol s) l[0] = s.Name;
            return list as List<object> ?? new List<object>();
        }

        static void Skip(string t, ref int p) { while (p < t.Length && char.IsWhiteSpace(t[p])) p++; }

        static object ReadList(string t, ref int p)
        {
            Skip(t, ref p);
            if (p >= t.Length || t[p] != '(') return Read(t, ref p);
            p++;
            var items = new List<object>();
            while (true)
            {
                Skip(t, ref p);
                if (p >= t.Length) break;
                if (t[p] == ')') { p++; break; }
                if (t[p] == '.' && p + 1 < t.Length && char.IsWhiteSpace(t[p + 1]))
                {
                    p++;
                    var cdr = ReadList(t, ref p);
                    Skip(t, ref p);
                    if (p < t.Length && t[p] == ')') p++;
                    return new Dotted { Car = items.Count == 1 ? items[0] : items, Cdr = cdr };
                }
                items.Add(ReadList(t, ref p));
            }
            return items;
        }

        static object Read(string t, ref int p)
        {
            Skip(t, ref p);
            if (t[p] == '"')
            {
                var sb = new StringBuilder();
                p++;
                while (p < t.Length && t[p] != '"')
                {
                    if (t[p] == '\\' && p + 1 < t.Length) { p++; sb.Append(t[p] == 'n' ? '\n' : t[p]); }
                    else sb.Append(t[p]);
                    p++;
                }
                p++;
                return sb.ToString();
            }
            if (t[p] == '\'') { p++; return ReadList(t, ref p); }
            int start = p;
            while (p < t.Length && !char.IsWhiteSpace(t[p]) && t[p] != ')' && t[p] != '(') p++;
            string w = t.Substring(start, p - start);
            if (w.Equals("nil", StringComparison.OrdinalIgnoreCase)) return null;
            if (w.Equals("T", StringComparison.OrdinalIgnoreCase)) return true;
            if (w.StartsWith("<") && w.EndsWith(">")) return new Symbol { Name = w };
            if (!w.Contains(".") && !w.Contains("e") && long.TryParse(w, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
            if (double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            return new Symbol { Name = w };
        }

        internal static ResultBuffer ToResultBuffer(List<object> args, Database db)
        {
            if (args.Count == 0) return null;
            var rb = new ResultBuffer();
            foreach (var a in args) Add(rb, a, db);
            return rb;
        }

        static void Add(ResultBuffer rb, object a, Database db)
        {
            switch (a)
            {
                case null: rb.Add(new TypedValue((int)LispDataType.Nil)); break;
                case true: rb.Add(new TypedValue((int)LispDataType.T_atom)); break;
                case string s: rb.Add(new TypedValue((int)LispDataType.Text, s)); break;
                case long l when l >= short.MinValue && l <= short.MaxValue: rb.Add(new TypedValue((int)LispDataType.Int16, (short)l)); break;
                case long l: rb.Add(new TypedValue((int)LispDataType.Int32, (int)l)); break;
                case double d: rb.Add(new TypedValue((int)LispDataType.Double, d)); break;
                case Symbol sym when sym.Name.StartsWith("<"):
                    var o = EditorInput.Editor.ByHandle(db, sym.Name);
                    rb.Add(new TypedValue((int)LispDataType.ObjectId, o?.ObjectId ?? ObjectId.Null)); break;
                case Symbol sym: rb.Add(new TypedValue((int)LispDataType.Text, sym.Name)); break;
                case List<object> list when list.Count == 3 && list.All(x => x is long || x is double):
                    rb.Add(new TypedValue((int)LispDataType.Point3d, new Point3d(list.Select(Convert.ToDouble).ToArray()))); break;
                case List<object> list:
                    rb.Add(new TypedValue((int)LispDataType.ListBegin));
                    foreach (var x in list) Add(rb, x, db);
                    rb.Add(new TypedValue((int)LispDataType.ListEnd)); break;
                case Dotted dp:
                    rb.Add(new TypedValue((int)LispDataType.ListBegin));
                    if (dp.Car is List<object> cl) foreach (var x in cl) Add(rb, x, db); else Add(rb, dp.Car, db);
                    Add(rb, dp.Cdr, db);
                    rb.Add(new TypedValue((int)LispDataType.DottedPair)); break;
            }
        }

        /// <summary>
        /// Reals are printed with up to sixteen decimals here, while AutoLISP's own printer shows
        /// them rounded to about six significant digits, so printed values can be longer than
        /// AutoCAD would show.
        /// </summary>
        static string Num(double d) => d.ToString("0.0###############", CultureInfo.InvariantCulture);

        internal static string Atom(TypedValue tv)
        {
            switch ((LispDataType)tv.TypeCode)
            {
                case LispDataType.Nil: return "nil";
                case LispDataType.T_atom: return "T";
                case LispDataType.Void: return "";
                case LispDataType.Point3d: var p = (Point3d)tv.Value; return "(" + Num(p.X) + " " + Num(p.Y) + " " + Num(p.Z) + ")";
                case LispDataType.Point2d: var q = (Point2d)tv.Value; return "(" + Num(q.X) + " " + Num(q.Y) + ")";
                case LispDataType.ObjectId: return "<Entity name: " + ((ObjectId)tv.Value).Handle + ">";
                case LispDataType.Double: case LispDataType.Angle: case LispDataType.Orientation: return Num(Convert.ToDouble(tv.Value));
            }
            switch (tv.Value)
            {
                case string s: return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
                case double d: return Num(d);
                case null: return "nil";
                case ObjectId id: return "<Entity name: " + id.Handle + ">";
                default: return Convert.ToString(tv.Value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>A returned value in LISP notation: a result buffer becomes one value or a list.</summary>
        internal static string Format(object value)
        {
            switch (value)
            {
                case null: return "nil";
                case bool b: return b ? "T" : "nil";
                case string s: return Atom(new TypedValue((int)LispDataType.Text, s));
                case double d: return Num(d);
                case TypedValue tv: return Atom(tv);
                case ResultBuffer rb:
                    var values = rb.AsArray();
                    int pos = 0;
                    var items = new List<string>();
                    while (pos < values.Length) items.Add(Item(values, ref pos));
                    return items.Count == 1 ? items[0] : "(" + string.Join(" ", items) + ")";
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        static string Item(TypedValue[] v, ref int pos)
        {
            var tv = v[pos++];
            if (tv.TypeCode != (short)LispDataType.ListBegin) return Atom(tv);
            var items = new List<string>();
            bool dotted = false;
            while (pos < v.Length)
            {
                var c = v[pos];
                if (c.TypeCode == (short)LispDataType.ListEnd) { pos++; break; }
                if (c.TypeCode == (short)LispDataType.DottedPair)
                {
                    pos++;
                    if (items.Count >= 2) { dotted = true; break; }
                    dotted = true; continue;
                }
                items.Add(Item(v, ref pos));
            }
            if (dotted && items.Count == 2) return "(" + items[0] + " . " + items[1] + ")";
            return "(" + string.Join(" ", items) + ")";
        }
    }
}
