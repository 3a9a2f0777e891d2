// Stand-in host (not Autodesk's code): the drawing listing (one line an object) and the regen of overrules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.Host
{
    public static partial class Dump
    {
        internal static string N(double d) => Math.Round(d, 4).ToString("0.####", CultureInfo.InvariantCulture);
        internal static string P(Point3d p) => "(" + N(p.X) + "," + N(p.Y) + "," + N(p.Z) + ")";
        internal static string V(Vector3d v) => "(" + N(v.X) + "," + N(v.Y) + "," + N(v.Z) + ")";

        /// <summary>
        /// Types other than the six listed fall back to their class name in upper case, so a
        /// DBDictionary gives "DBDICTIONARY" here, whereas AutoCAD reports the DXF name
        /// "DICTIONARY" through the object's RXClass.
        /// </summary>
        public static string DxfName(DBObject o)
        {
            switch (o)
            {
                case DBPoint _: return "POINT";
                case BlockReference _: return "INSERT";
                case AttributeDefinition _: return "ATTDEF";
                case AttributeReference _: return "ATTRIB";
                case DBText _: return "TEXT";
                case Polyline _: return "LWPOLYLINE";
                default: return o.GetType().Name.ToUpperInvariant();
            }
        }

        static string Colour(Colors.Color c) => c.IsByLayer ? "BYLAYER" : c.IsByBlock ? "BYBLOCK" : c.ColorNameForDisplay;

        /// <summary>One line describing an entity: handle, type, layer, colour and the geometry that defines it.</summary>
        public static string Entity(Entity e)
        {
            var sb = new StringBuilder();
            sb.Append(e.Handle).Append(' ').Append(e.GetType().Name).Append(" layer=").Append(e.Layer).Append(" colour=").Append(Colour(e.Color));
            sb.Append(' ').Append(Geometry(e));
            return sb.ToString();
        }

        internal static string Geometry(Entity e)
        {
            switch (e)
            {
                case Line l: return P(l.StartPoint) + "-" + P(l.EndPoint);
                case Arc a: return "centre=" + P(a.Center) + " r=" + N(a.Radius) + " angles=" + N(a.StartAngle * 180 / Math.PI) + ".." + N(a.EndAngle * 180 / Math.PI) + " normal=" + V(a.Normal);
                case Circle c: return "centre=" + P(c.Center) + " r=" + N(c.Radius) + " normal=" + V(c.Normal);
                case DBPoint p: return P(p.Position);
                case AttributeReference ar: return ar.Tag + "=" + ar.TextString + " at " + P(ar.Position);
                case AttributeDefinition ad: return ad.Tag + " default=" + ad.TextString + " at " + P(ad.Position) + " h=" + N(ad.Height);
                case DBText t: return "\"" + t.TextString + "\" at " + P(t.Position) + " h=" + N(t.Height);
                case BlockReference br:
                    var atts = br._atts.Where(x => !x.IsErased).Select(x => x.Tag + "=" + x.TextString);
                    return "block=" + br.Name + " at " + P(br.Position) + " rot=" + N(br.Rotation * 180 / Math.PI) + " scale=" + N(br.ScaleFactors.X) + "," + N(br.ScaleFactors.Y) + "," + N(br.ScaleFactors.Z)
                        + " normal=" + V(br.Normal) + (atts.Any() ? " " + string.Join(" ", atts) : "");
                default:
                    if (e.DumpGeometry() is string own) return own;
                    try { var x = e.GeometricExtents; return "extents=" + P(x.MinPoint) + "-" + P(x.MaxPoint); }
                    catch (Runtime.Exception) { return ""; }
            }
        }

        static string Value(TypedValue tv)
        {
            switch (tv.Value)
            {
                case double d: return N(d);
                case Point3d p: return P(p);
                case ObjectId id: return "<" + id.Handle + ">";
                case string s: return "\"" + s + "\"";
                default: return Convert.ToString(tv.Value, CultureInfo.InvariantCulture);
            }
        }

        public static string Of(Database db)
        {
            var sb = new StringBuilder();
            sb.AppendLine();
            sb.AppendLine("==== Drawing " + (AcadDoc(db)) + " ====");
            foreach (LayerTableRecord l in ((LayerTable)db.LayerTableId.Target)._records.Where(r => !r.IsErased))
                sb.AppendLine("Layer " + l.Name + " colour=" + Colour(l.Color) + (l.IsOff ? " off" : " on") + (l.IsFrozen ? " frozen" : "") + (l.IsLocked ? " locked" : "")
                    + (string.IsNullOrEmpty(l.Description) ? "" : " \"" + l.Description + "\""));
            var bt = (BlockTable)db.BlockTableId.Target;
            foreach (BlockTableRecord b in bt._records.Where(r => !r.IsErased))
            {
                bool layout = b.IsLayout;
                if (layout && !b._entities.Any(x => !x.IsErased) && b.Name != BlockTableRecord.ModelSpace) continue;
                sb.AppendLine((layout ? "Space " : "Block ") + b.Name + (b.Origin == Point3d.Origin ? "" : " origin=" + P(b.Origin)));
                foreach (var e in b._entities.Where(x => !x.IsErased))
                {
                    sb.AppendLine("  " + Entity(e));
                    if (e is BlockReference br)
                        foreach (var a in br._atts.Where(x => !x.IsErased)) sb.AppendLine("    " + Entity(a));
                }
            }
            DumpDictionary(sb, (DBDictionary)db.NamedObjectsDictionaryId.Target, "", db);
            return sb.ToString();
        }

        static string AcadDoc(Database db)
        {
            foreach (ApplicationServices.Document d in ApplicationServices.Core.Application.DocumentManager)
                if (d.Database == db) return d.Name;
            return db.Filename;
        }

        static void DumpDictionary(StringBuilder sb, DBDictionary dict, string path, Database db)
        {
            foreach (var e in dict.Live)
            {
                string name = path + e.Key;
                if (name == "ACAD_LAYOUT" || name.StartsWith("ACAD_")) continue;
                switch (e.Value)
                {
                    case DBDictionary d:
                        sb.AppendLine("Dictionary " + name);
                        DumpDictionary(sb, d, name + "/", db);
                        break;
                    case Xrecord x:
                        sb.AppendLine("  Xrecord " + name + " = " + (x.Data == null ? "" : string.Join(" ", x.Data.AsArray().Select(tv => "(" + tv.TypeCode + " " + Value(tv) + ")"))));
                        break;
                }
            }
        }

        /// <summary>Draws the current space: each entity with an applicable drawable overrule is drawn by the overrule.</summary>
        internal static IEnumerable<string> Regen(Database db)
        {
            var space = (BlockTableRecord)Session.CurrentSpace(db).Target;
            foreach (var e in space._entities.Where(x => !x.IsErased))
            {
                // With overruling off this yields nothing at all, and an entity with no applicable
                // drawable overrule yields nothing either, whereas an AutoCAD regen still draws
                // such entities with their own graphics.
                if (!Overrule.Overruling) yield break;
                // Every applicable registered overrule is called in turn and the bool that
                // WorldDraw returns is ignored; AutoCAD calls only the top of the overrule chain,
                // which reaches the next one through its base call, and falls back to ViewportDraw
                // when WorldDraw returns false.
                foreach (var p in Overrule.Registered.Where(r => r.Key.Type.IsInstanceOfType(e) && r.Value is DrawableOverrule).ToList())
                {
                    if (!p.Value.Applies(e)) continue;
                    var wd = new WorldDraw();
                    ((DrawableOverrule)p.Value).WorldDraw(e, wd);
                    foreach (var line in wd.Output) yield return "  regen " + e.Handle + ": " + line;
                }
            }
        }
    }
}
