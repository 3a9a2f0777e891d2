// Stand-in for AutoCAD's multiline text and multileaders (not Autodesk's code): contents, position, height, leader vertices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Host;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class MText : Entity
    {
        public string Contents { get; set; } = "";
        public Point3d Location { get; set; }
        public double TextHeight { get; set; } = 2.5;
        public bool BackgroundFill { get; set; }

        /// <summary>The contents without format codes; paragraphs (\P) become line breaks.</summary>
        public string Text
        {
            get
            {
                var sb = new StringBuilder();
                string c = Contents ?? "";
                for (int i = 0; i < c.Length; i++)
                {
                    char ch = c[i];
                    if (ch == '{' || ch == '}') continue;
                    if (ch != '\\' || i + 1 >= c.Length) { sb.Append(ch); continue; }
                    char code = c[++i];
                    if (code == 'P') sb.Append("\r\n");
                    else if (code == '~') sb.Append(' ');
                    else if (code == '\\' || code == '{' || code == '}') sb.Append(code);
                    else if (code == 'S') { int end = c.IndexOf(';', i); sb.Append(c.Substring(i + 1, (end < 0 ? c.Length : end) - i - 1).Replace('^', '/').Replace('#', '/')); i = end < 0 ? c.Length : end; }
                    else if ("fFHWCcTQAp".IndexOf(code) >= 0) { int end = c.IndexOf(';', i); i = end < 0 ? c.Length : end; }
                }
                return sb.ToString();
            }
        }

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            var lines = Text.Replace("\r", "").Split('\n');
            // Extents are an estimate: each character is 0.8 text heights wide and lines are 1.667
            // heights apart, while AutoCAD measures the glyphs of the style's font. For example,
            // two lines with the longest 5 characters long at height 2.5 give w = 5 × 2.5 × 0.8 =
            // 10 and h = 2.5 × (2 × 1.667 − 0.667) ≈ 6.67.
            double w = lines.Max(l => l.Length) * TextHeight * 0.8, h = TextHeight * (lines.Length * 1.667 - 0.667);
            yield return Location; yield return Location + new Vector3d(w, -h, 0);
        }
        internal override void Transform(Matrix3d m) { TextHeight *= GeomUtil.Scale(m); Location = Location.TransformBy(m); }
        internal override string DumpGeometry() => "\"" + Contents + "\" at " + Dump.P(Location) + " h=" + Dump.N(TextHeight);
    }

    public enum LeaderType { InVisibleLeader = 0, StraightLeader = 1, SplineLeader = 2 }
    public enum ContentType { NoneContent = 0, BlockContent = 1, MTextContent = 2 }
    public enum TextAttachmentType { AttachmentTopOfTop = 0, AttachmentMiddleOfTop = 1, AttachmentMiddle = 2, AttachmentMiddleOfBottom = 3, AttachmentBottomOfBottom = 4 }

    /// <summary>Leaders (indices from AddLeader) with their leader lines (indices from AddLeaderLine), each a list of vertices, and an MText content.</summary>
    public partial class MLeader : Entity
    {
        // Vertex arrays are replaced, never changed in place, so clones and undo states do not share them.
        internal List<Point3d[]> _lines = new List<Point3d[]>();
        internal List<int> _lineLeader = new List<int>();
        int _leaders;
        string _contents;
        Point3d _textLocation;
        double _textHeight = 2.5;
        bool _background;

        public LeaderType LeaderLineType { get; set; } = LeaderType.StraightLeader;
        public TextAttachmentType TextAttachmentType { get; set; } = TextAttachmentType.AttachmentMiddle;
        public ContentType ContentType { get; set; } = ContentType.NoneContent;
        public bool EnableFrameText { get; set; }
        public double TextHeight { get => _textHeight; set { Changing(); _textHeight = value; } }
        public Point3d TextLocation { get => _textLocation; set { Changing(); _textLocation = value; } }

        /// <summary>A copy of the text content; setting it copies the given MText's contents, location, height and background.</summary>
        public MText MText
        {
            get => _contents == null ? null : new MText { Contents = _contents, Location = _textLocation, TextHeight = _textHeight, BackgroundFill = _background };
            set
            {
                Changing();
                _contents = value?.Contents; _background = value != null && value.BackgroundFill;
                if (value != null) { _textLocation = value.Location; _textHeight = value.TextHeight; }
            }
        }

        public int AddLeader() { Changing(); return _leaders++; }
        public int AddLeaderLine(int leaderIndex)
        {
            if (leaderIndex < 0 || leaderIndex >= _leaders) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidIndex);
            Changing();
            _lines.Add(new Point3d[0]); _lineLeader.Add(leaderIndex);
            return _lines.Count - 1;
        }
        public void AddFirstVertex(int leaderLineIndex, Point3d point) { Changing(); _lines[leaderLineIndex] = new[] { point }.Concat(_lines[leaderLineIndex]).ToArray(); }
        public void AddLastVertex(int leaderLineIndex, Point3d point) { Changing(); _lines[leaderLineIndex] = _lines[leaderLineIndex].Concat(new[] { point }).ToArray(); }

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            var pts = _lines.SelectMany(l => l).ToList();
            if (_contents != null) pts.AddRange(MText.ExtentPoints());
            return pts;
        }
        internal override void Transform(Matrix3d m)
        {
            for (int i = 0; i < _lines.Count; i++) _lines[i] = _lines[i].Select(p => p.TransformBy(m)).ToArray();
            _textLocation = _textLocation.TransformBy(m); _textHeight *= GeomUtil.Scale(m);
        }
        internal override string DumpGeometry() => "\"" + _contents + "\" at " + Dump.P(_textLocation) + " h=" + Dump.N(_textHeight)
            + string.Concat(_lines.Select(l => " leader=" + string.Join("-", l.Select(Dump.P))));
    }
}
