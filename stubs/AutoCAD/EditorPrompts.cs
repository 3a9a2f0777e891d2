// Stand-in for AutoCAD's Editor (not Autodesk's code): prompts answered by the host's script lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Host;

namespace Autodesk.AutoCAD.EditorInput
{
    public partial class SelectionFilter
    {
        readonly TypedValue[] _values;
        public SelectionFilter(TypedValue[] value) { _values = value; }
        public TypedValue[] GetFilter() => _values;
    }

    public partial class Editor
    {
        readonly Document _doc;
        internal Editor(Document doc) { _doc = doc; }
        public Document Document => _doc;
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;
        /// <summary>
        /// This stub always gives true. AutoCAD gives false while a command or prompt is in
        /// progress.
        /// </summary>
        public bool IsQuiescent => true;
        public bool IsDragging { get; private set; }
        public bool UseCommandLineInterface => true;

        public void WriteMessage(string message) => Session.Write(message);
        public void WriteMessage(string message, params object[] parameter) => Session.Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));
        public void Regen() => Session.Current.Regen(_doc);
        /// <summary>
        /// This call does nothing in this stub. The same holds for SwitchToPaperSpace, the
        /// tiled-viewport updates, SetImpliedSelection and the forced-pick calls below. AutoCAD
        /// redraws the screen, switches to a paper space layout, syncs the tiled viewports, sets
        /// the pick-first selection and turns forced pick on or off.
        /// </summary>
        public void UpdateScreen() { }
        public void SwitchToModelSpace() { _doc.Database.TileMode = true; }
        public void SwitchToPaperSpace() { }
        public void UpdateTiledViewportsFromDatabase() { }
        public void UpdateTiledViewportsInDatabase() { }
        public void SetImpliedSelection(ObjectId[] selectedObjects) { }
        /// <summary>
        /// This stub always gives Error with no set. AutoCAD returns the objects selected before
        /// the command (the pick-first set) when there are any.
        /// </summary>
        public PromptSelectionResult SelectImplied() => new PromptSelectionResult(PromptStatus.Error, null);
        public void TurnForcedPickOn() { }
        public void TurnForcedPickOff() { }

        static string Ask(string message, out PromptStatus status)
        {
            Session.Write(message);
            string line = Session.Current.NextAnswer();
            Session.WriteLine(line ?? "*Cancel*");
            status = line == null || line.Trim().Equals("*CANCEL*", StringComparison.OrdinalIgnoreCase) ? PromptStatus.Cancel : PromptStatus.OK;
            return line?.Trim();
        }

        static bool TryKeyword(PromptOptions o, string answer, out PromptResult result)
        {
            var k = o.Keywords.Match(answer);
            result = k == null ? null : new PromptResult(PromptStatus.Keyword, k.GlobalName);
            return k != null;
        }

        internal static double ParseDouble(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        internal static bool TryParseDouble(string s, out double d) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);

        internal static bool TryParsePoint(string s, out Point3d p)
        {
            p = Point3d.Origin;
            var parts = s.Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            var v = new double[3];
            for (int i = 0; i < parts.Length; i++) if (!TryParseDouble(parts[i].Trim(), out v[i])) return false;
            p = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        public PromptResult GetString(string message) => GetString(new PromptStringOptions(message));
        public PromptResult GetString(PromptStringOptions options)
        {
            // AllowSpaces is ignored: the whole trimmed script line is the answer, spaces
            // included. In AutoCAD a space ends the input unless AllowSpaces is true.
            string a = Ask(options.FullMessage, out PromptStatus st);
            if (st != PromptStatus.OK) return new PromptResult(st, "");
            if (a == "" && options.UseDefaultValue) return new PromptResult(PromptStatus.OK, options.DefaultValue);
            if (TryKeyword(options, a, out PromptResult kr)) return kr;
            return new PromptResult(PromptStatus.OK, a);
        }

        public PromptResult GetKeywords(string message, params string[] globalKeywords)
        {
            var o = new PromptKeywordOptions(message);
            foreach (var k in globalKeywords) o.Keywords.Add(k);
            return GetKeywords(o);
        }
        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                string a = Ask(options.FullMessage, out PromptStatus st);
                if (st != PromptStatus.OK) return new PromptResult(st, "");
                if (a == "")
                {
                    if (options.Keywords.Default != null) return new PromptResult(PromptStatus.OK, options.Keywords.Default);
                    if (options.AllowNone) return new PromptResult(PromptStatus.None, "");
                }
                var k = options.Keywords.Match(a);
                if (k != null) return new PromptResult(PromptStatus.OK, k.GlobalName);
                if (options.AllowArbitraryInput) return new PromptResult(PromptStatus.OK, a);
                Session.WriteLine("Ungültige Option.");
            }
        }

        public PromptIntegerResult GetInteger(string message) => GetInteger(new PromptIntegerOptions(message));
        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            while (true)
            {
                string a = Ask(options.FullMessage, out PromptStatus st);
                if (st != PromptStatus.OK) return new PromptIntegerResult(st, "", 0);
                if (a == "")
                {
                    if (options.UseDefaultValue) return new PromptIntegerResult(PromptStatus.OK, "", options.DefaultValue);
                    return new PromptIntegerResult(PromptStatus.None, "", 0);
                }
                if (int.TryParse(a, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) && v >= options.LowerLimit && v <= options.UpperLimit
                    && (options.AllowZero || v != 0) && (options.AllowNegative || v >= 0))
                    return new PromptIntegerResult(PromptStatus.OK, "", v);
                if (TryKeyword(options, a, out PromptResult kr)) return new PromptIntegerResult(PromptStatus.Keyword, kr.StringResult, 0);
                Session.WriteLine("Eine ganze Zahl ist erforderlich.");
            }
        }

        PromptDoubleResult GetReal(PromptDoubleOptions options, bool angle, Point3d? basePoint)
        {
            while (true)
            {
                string a = Ask(options.FullMessage, out PromptStatus st);
                if (st != PromptStatus.OK) return new PromptDoubleResult(st, "", 0);
                if (a == "")
                {
                    if (options.UseDefaultValue) return new PromptDoubleResult(PromptStatus.OK, "", options.DefaultValue);
                    return new PromptDoubleResult(PromptStatus.None, "", 0);
                }
                if (TryKeyword(options, a, out PromptResult kr)) return new PromptDoubleResult(PromptStatus.Keyword, kr.StringResult, 0);
                if (TryParseDouble(a, out double v) && (options.AllowZero || v != 0) && (options.AllowNegative || v >= 0))
                    return new PromptDoubleResult(PromptStatus.OK, "", angle ? v * Math.PI / 180 : v);
                if (basePoint.HasValue && TryParsePoint(a, out Point3d p))
                {
                    var d = basePoint.Value.GetVectorTo(p);
                    return new PromptDoubleResult(PromptStatus.OK, "", angle ? new Vector2d(d.X, d.Y).Angle : d.Length);
                }
                Session.WriteLine("Eine Zahl ist erforderlich.");
            }
        }

        public PromptDoubleResult GetDouble(string message) => GetDouble(new PromptDoubleOptions(message));
        public PromptDoubleResult GetDouble(PromptDoubleOptions options) => GetReal(options, false, null);
        public PromptDoubleResult GetDistance(string message) => GetDistance(new PromptDistanceOptions(message));
        public PromptDoubleResult GetDistance(PromptDistanceOptions options) => GetReal(options, false, options.UseBasePoint ? options.BasePoint : (Point3d?)null);
        public PromptDoubleResult GetAngle(string message) => GetAngle(new PromptAngleOptions(message));
        public PromptDoubleResult GetAngle(PromptAngleOptions options) => GetReal(options, true, options.UseBasePoint ? options.BasePoint : (Point3d?)null);

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                string a = Ask(options.FullMessage, out PromptStatus st);
                if (st != PromptStatus.OK) return new PromptPointResult(st, "", Point3d.Origin);
                if (a == "") return new PromptPointResult(PromptStatus.None, "", Point3d.Origin);
                if (TryKeyword(options, a, out PromptResult kr)) return new PromptPointResult(PromptStatus.Keyword, kr.StringResult, Point3d.Origin);
                if (TryParsePoint(a, out Point3d p))
                {
                    Session.Current.LastPoint = p;
                    return new PromptPointResult(PromptStatus.OK, "", p);
                }
                if (options.AllowArbitraryInput) return new PromptPointResult(PromptStatus.Other, a, Point3d.Origin);
                Session.WriteLine("Punkt oder Option erforderlich.");
            }
        }
        public PromptPointResult GetCorner(string message, Point3d basePoint) => GetPoint(new PromptCornerOptions(message, basePoint));
        public PromptPointResult GetCorner(PromptCornerOptions options) => GetPoint(options);

        internal static DBObject ByHandle(Database db, string text)
        {
            string h = text.Trim().Trim('<', '>');
            if (long.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long v) && db.TryGetObjectId(new Handle(v), out ObjectId id) && !id.IsErased)
                return id.Target;
            return null;
        }

        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string a = Ask(options.FullMessage, out PromptStatus st);
                if (st != PromptStatus.OK) return new PromptEntityResult(st, "", ObjectId.Null, Point3d.Origin);
                if (a == "") return new PromptEntityResult(PromptStatus.None, "", ObjectId.Null, Point3d.Origin);
                if (TryKeyword(options, a, out PromptResult kr)) return new PromptEntityResult(PromptStatus.Keyword, kr.StringResult, ObjectId.Null, Point3d.Origin);
                var o = ByHandle(_doc.Database, a.Split(' ')[0]);
                if (o is Entity e && options.Allows(o))
                    return new PromptEntityResult(PromptStatus.OK, "", o.ObjectId, PickPoint(e, a));
                Session.WriteLine(o == null ? "Kein Objekt gefunden." : options.RejectMessage);
            }
        }

        /// <summary>The picked point: typed after the handle ("handle x,y,z"), else a point of the entity.</summary>
        static Point3d PickPoint(Entity e, string answer)
        {
            var parts = answer.Split(new[] { ' ' }, 2);
            if (parts.Length == 2 && TryParsePoint(parts[1], out Point3d p)) return p;
            switch (e)
            {
                case Curve c: return c.GetPointAtParameter((c.StartParam + c.EndParam) / 2);
                case BlockReference b: return b.Position;
                case DBPoint d: return d.Position;
                default: try { var x = e.GeometricExtents; return x.MinPoint + (x.MaxPoint - x.MinPoint) / 2; } catch (Runtime.Exception) { return Point3d.Origin; }
            }
        }

        public PromptNestedEntityResult GetNestedEntity(string message) => GetNestedEntity(new PromptNestedEntityOptions(message));
        public PromptNestedEntityResult GetNestedEntity(PromptNestedEntityOptions options)
        {
            // "handle" of an entity in the drawing, or "containerHandle/.../entityHandle" for an entity inside block references.
            while (true)
            {
                string a = Ask(options.FullMessage, out PromptStatus st);
                if (st != PromptStatus.OK) return new PromptNestedEntityResult(st, "", ObjectId.Null, Point3d.Origin, new ObjectId[0], Matrix3d.Identity);
                if (a == "") return new PromptNestedEntityResult(PromptStatus.None, "", ObjectId.Null, Point3d.Origin, new ObjectId[0], Matrix3d.Identity);
                var path = a.Split(' ')[0].Split('/').Select(h => ByHandle(_doc.Database, h)).ToList();
                if (path.All(o => o is Entity))
                {
                    var m = Matrix3d.Identity;
                    foreach (var br in path.Take(path.Count - 1).Cast<BlockReference>()) m = m * br.BlockTransform;
                    var containers = path.Take(path.Count - 1).Reverse().Select(o => o.ObjectId).ToArray();
                    var leaf = (Entity)path.Last();
                    return new PromptNestedEntityResult(PromptStatus.OK, "", leaf.ObjectId, PickPoint(leaf, a).TransformBy(m), containers, m);
                }
                Session.WriteLine("Kein Objekt gefunden.");
            }
        }

        public PromptSelectionResult GetSelection() => GetSelection(new PromptSelectionOptions(), null);
        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);
        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            // RejectObjectsOnLockedLayers, RejectObjectsFromNonCurrentSpace, AllowDuplicates and
            // the option keywords play no part in this stub. AutoCAD applies them while the user
            // picks.
            string a = Ask(string.IsNullOrEmpty(options.MessageForAdding) ? "\nObjekte wählen: " : options.MessageForAdding, out PromptStatus st);
            if (st != PromptStatus.OK) return new PromptSelectionResult(st, null);
            if (a == "") return new PromptSelectionResult(PromptStatus.Error, null);
            IEnumerable<ObjectId> ids = a.Equals("ALL", StringComparison.OrdinalIgnoreCase)
                ? SpaceEntities().Select(e => e.ObjectId)
                : a.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(h => ByHandle(_doc.Database, h)).OfType<Entity>().Select(e => e.ObjectId);
            var list = Filters.Apply(ids, filter).ToList();
            if (options.SingleOnly) list = list.Take(1).ToList();
            return list.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(list));
        }

        IEnumerable<Entity> SpaceEntities()
        {
            var space = (BlockTableRecord)Session.CurrentSpace(_doc.Database).Target;
            return space._entities.Where(e => !e.IsErased);
        }

        public PromptSelectionResult SelectAll() => SelectAll(null);
        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            var db = _doc.Database;
            var ids = db.AllObjects.OfType<Entity>().Where(e => !e.IsErased && e.OwnerId.Target is BlockTableRecord b && b.IsLayout).Select(e => e.ObjectId);
            var list = Filters.Apply(ids, filter).ToList();
            return list.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(list));
        }

        /// <summary>
        /// This stub tests the extents of every entity in the current space, whatever the view
        /// shows. AutoCAD's window and crossing selection only finds objects visible on screen.
        /// </summary>
        PromptSelectionResult SelectBox(Point3d p1, Point3d p2, SelectionFilter filter, bool crossing)
        {
            double x1 = Math.Min(p1.X, p2.X), x2 = Math.Max(p1.X, p2.X), y1 = Math.Min(p1.Y, p2.Y), y2 = Math.Max(p1.Y, p2.Y);
            var ids = new List<ObjectId>();
            foreach (var e in SpaceEntities())
            {
                Extents3d x;
                try { x = e.GeometricExtents; } catch (Runtime.Exception) { continue; }
                bool inside = x.MinPoint.X >= x1 && x.MaxPoint.X <= x2 && x.MinPoint.Y >= y1 && x.MaxPoint.Y <= y2;
                bool touches = x.MaxPoint.X >= x1 && x.MinPoint.X <= x2 && x.MaxPoint.Y >= y1 && x.MinPoint.Y <= y2;
                if (inside || (crossing && touches)) ids.Add(e.ObjectId);
            }
            var list = Filters.Apply(ids, filter).ToList();
            return list.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(list));
        }
        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2) => SelectBox(pt1, pt2, null, false);
        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2, SelectionFilter filter) => SelectBox(pt1, pt2, filter, false);
        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2) => SelectBox(pt1, pt2, null, true);
        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2, SelectionFilter filter) => SelectBox(pt1, pt2, filter, true);
    }

    internal static class Filters
    {
        /// <summary>Applies the DXF-code filter: entity type (0), layer (8), block name (2), colour (62), with wildcard patterns.</summary>
        internal static IEnumerable<ObjectId> Apply(IEnumerable<ObjectId> ids, SelectionFilter filter)
        {
            if (filter == null) return ids;
            return ids.Where(id => filter.GetFilter().All(tv => Matches((Entity)id.Target, tv)));
        }

        static bool Matches(Entity e, TypedValue tv)
        {
            switch (tv.TypeCode)
            {
                case 0: return Internal.Utils.WcMatchEx(Host.Dump.DxfName(e), tv.Value.ToString(), true);
                case 8: return Internal.Utils.WcMatchEx(e.Layer, tv.Value.ToString(), true);
                case 2: return e is BlockReference br && Internal.Utils.WcMatchEx(br.Name, tv.Value.ToString(), true);
                case 62: return e.ColorIndex == Convert.ToInt32(tv.Value);
                // Any other group code is taken as a match here, including the -4 operators that
                // AutoCAD uses to group conditions with AND, OR and NOT. AutoCAD filters on those
                // codes.
                default: return true;
            }
        }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public static partial class Utils
    {
        public static bool WcMatch(string str, string pattern) => WcMatchEx(str, pattern, true);

        /// <summary>AutoCAD wildcards: * ? # @ . [..] ~ and comma-separated alternatives.</summary>
        public static bool WcMatchEx(string str, string pattern, bool ignoreCase)
        {
            foreach (var alt in pattern.Split(','))
            {
                var rx = new System.Text.StringBuilder("^");
                bool not = false;
                string p = alt;
                if (p.StartsWith("~")) { not = true; p = p.Substring(1); }
                for (int i = 0; i < p.Length; i++)
                {
                    char c = p[i];
                    switch (c)
                    {
                        case '*': rx.Append(".*"); break;
                        case '?': rx.Append('.'); break;
                        case '#': rx.Append("[0-9]"); break;
                        case '@': rx.Append("[A-Za-z]"); break;
                        case '.': rx.Append("[^A-Za-z0-9]"); break;
                        case '`': if (i + 1 < p.Length) rx.Append(System.Text.RegularExpressions.Regex.Escape(p[++i].ToString())); break;
                        case '[':
                            int j = p.IndexOf(']', i);
                            if (j < 0) { rx.Append("\\["); break; }
                            string set = p.Substring(i + 1, j - i - 1);
                            rx.Append(set.StartsWith("~") ? "[^" + set.Substring(1) + "]" : "[" + set + "]");
                            i = j; break;
                        default: rx.Append(System.Text.RegularExpressions.Regex.Escape(c.ToString())); break;
                    }
                }
                rx.Append('$');
                bool m = System.Text.RegularExpressions.Regex.IsMatch(str ?? "", rx.ToString(), ignoreCase ? System.Text.RegularExpressions.RegexOptions.IgnoreCase : 0);
                if (m != not) return true;
            }
            return false;
        }
    }
}
