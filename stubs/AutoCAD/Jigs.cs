// Stand-in for AutoCAD's jigs, drag, point monitor and editor events (not Autodesk's code): one script answer line is one
// cursor sample; the custom object snap is applied to it, the point monitor is raised and the drag ends with that sample.
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Host;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum SamplerStatus { OK = 0, NoChange = 1, Cancel = 2 }

    [Flags]
    public enum UserInputControls { NoZeroResponseAccepted = 2, Accept3dCoordinates = 128, AcceptMouseUpAsPoint = 256 }

    public enum CursorType { NoSpecialCursor = 0, Crosshair = 1, RubberBand = 6 }

    public abstract partial class JigPromptOptions : PromptOptions
    {
        protected JigPromptOptions() : base("") { }
        public UserInputControls UserInputControls { get; set; }
        public CursorType Cursor { get; set; }
    }

    public abstract partial class JigPromptGeometryOptions : JigPromptOptions
    {
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public partial class JigPromptPointOptions : JigPromptGeometryOptions { public JigPromptPointOptions() { } public JigPromptPointOptions(string message) { Message = message; } }
    public partial class JigPromptAngleOptions : JigPromptGeometryOptions { public JigPromptAngleOptions() { } public JigPromptAngleOptions(string message) { Message = message; } }
    public partial class JigPromptDistanceOptions : JigPromptGeometryOptions { }

    /// <summary>What a jig's Sampler asks for; each Acquire takes the next script line. The last result ends the drag.</summary>
    public partial class JigPrompts
    {
        readonly Editor _ed;
        internal JigPrompts(Editor ed) { _ed = ed; }
        internal PromptResult Result;
        public PromptPointResult AcquirePoint(JigPromptPointOptions options) => (PromptPointResult)(Result = _ed.JigPoint(options));
        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions options) => (PromptDoubleResult)(Result = _ed.JigReal(options, true));
        public PromptDoubleResult AcquireDistance(JigPromptDistanceOptions options) => (PromptDoubleResult)(Result = _ed.JigReal(options, false));
    }

    public abstract partial class Jig
    {
        protected abstract SamplerStatus Sampler(JigPrompts prompts);
        internal SamplerStatus Sample(JigPrompts prompts) => Sampler(prompts);
        internal abstract void Apply();
    }

    public abstract partial class EntityJig : Jig
    {
        protected EntityJig(Entity entity) { Entity = entity; }
        protected Entity Entity { get; }
        protected abstract bool Update();
        internal override void Apply() => Update();
    }

    public abstract partial class DrawJig : Jig
    {
        protected abstract bool WorldDraw(GraphicsInterface.WorldDraw draw);
        /// <summary>Draws the jig once; the host prints what it draws.</summary>
        internal override void Apply()
        {
            var wd = new GraphicsInterface.WorldDraw();
            WorldDraw(wd);
            foreach (var line in wd.Output) Session.WriteLine("  jig: " + line);
        }
    }

    public partial class InputPointContext
    {
        internal InputPointContext(Point3d raw, Point3d computed, Point3d last) { RawPoint = raw; ComputedPoint = computed; LastPoint = last; }
        public Point3d RawPoint { get; }
        public Point3d ComputedPoint { get; }
        public Point3d LastPoint { get; }
    }

    public partial class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext context) { Context = context; }
        public InputPointContext Context { get; }
    }

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    public partial class DraggingEventArgs : EventArgs { }
    public partial class PromptPointOptionsEventArgs : EventArgs { }

    public partial class Editor
    {
        public event PointMonitorEventHandler PointMonitor;

        /// <summary>Runs the jig on one sample: the Sampler acquires the next answer line, then Update (EntityJig) or WorldDraw (DrawJig).</summary>
        public PromptResult Drag(Jig jig)
        {
            var prompts = new JigPrompts(this);
            SamplerStatus s;
            IsDragging = true;
            try { s = jig.Sample(prompts); }
            finally { IsDragging = false; }
            var r = prompts.Result ?? new PromptResult(PromptStatus.OK, "");
            if (s == SamplerStatus.Cancel || r.Status == PromptStatus.Cancel) return r.Status == PromptStatus.Cancel ? r : new PromptResult(PromptStatus.Cancel, "");
            if (s == SamplerStatus.OK && r.Status == PromptStatus.OK) jig.Apply();
            return r;
        }

        /// <summary>One answer: a point (the cursor, snapped), a number when allowed, a keyword, Enter or Esc.</summary>
        PromptStatus JigInput(JigPromptOptions o, bool number, out string keyword, out Point3d? point, out double value)
        {
            while (true)
            {
                string a = Ask(o.FullMessage, out PromptStatus st);
                keyword = ""; point = null; value = 0;
                if (st != PromptStatus.OK) return st;
                if (a == "") return PromptStatus.None;
                if (TryKeyword(o, a, out PromptResult kr)) { keyword = kr.StringResult; return PromptStatus.Keyword; }
                if (TryParsePoint(a, out Point3d p)) { point = Cursor(p); return PromptStatus.OK; }
                if (number && TryParseDouble(a, out value)) return PromptStatus.OK;
                Session.WriteLine(number ? "Zahl, Punkt oder Option erforderlich." : "Punkt oder Option erforderlich.");
            }
        }

        internal PromptPointResult JigPoint(JigPromptPointOptions o)
        {
            var st = JigInput(o, false, out string k, out Point3d? p, out double v);
            if (p.HasValue) Session.Current.LastPoint = p.Value;
            return new PromptPointResult(st, k, p ?? Point3d.Origin);
        }

        /// <summary>An angle (typed in degrees, or towards the cursor) or a distance (typed, or to the cursor), from the base point or else the last point.</summary>
        internal PromptDoubleResult JigReal(JigPromptGeometryOptions o, bool angle)
        {
            while (true)
            {
                var b = o.UseBasePoint ? o.BasePoint : Session.Current.LastPoint;
                var st = JigInput(o, true, out string k, out Point3d? p, out double v);
                if (st != PromptStatus.OK) return new PromptDoubleResult(st, k, 0);
                var d = p.HasValue ? b.GetVectorTo(p.Value) : new Vector3d();
                if (p.HasValue) v = angle ? new Vector2d(d.X, d.Y).Angle : d.Length;
                else if (angle) v = v * Math.PI / 180;
                if (v != 0 || (o.UserInputControls & UserInputControls.NoZeroResponseAccepted) == 0) return new PromptDoubleResult(PromptStatus.OK, "", v);
                Session.WriteLine("Wert muss ungleich Null sein.");
            }
        }

        /// <summary>The cursor at a typed point: the active custom object snaps of the entities within APERTURE (seen from above)
        /// give snap points; the one nearest the cursor is the computed point. Raises PointMonitor.</summary>
        Point3d Cursor(Point3d raw)
        {
            double aperture = Convert.ToDouble(ApplicationServices.Core.Application.GetSystemVariable("APERTURE") ?? 10), best = double.MaxValue;
            var last = Session.Current.LastPoint;
            var computed = raw;
            CustomObjectSnapMode snapMode = null;
            var modes = CustomObjectSnapMode.All.Where(m => m.Active).ToList();
            foreach (var e in modes.Count == 0 ? new Entity[0] : SpaceEntities().ToArray())
            {
                var calls = modes.SelectMany(m => m.Callbacks.Where(c => c.Key.IsInstanceOfType(e)).Select(c => new { m, c.Value })).ToList();
                if (calls.Count == 0 || Gap(e, raw) > aperture) continue;
                foreach (var call in calls)
                {
                    var info = new ObjectSnapInfo();
                    call.Value(new ObjectSnapContext(e, raw, last), info);
                    foreach (Point3d sp in info.SnapPoints)
                        if (sp.DistanceTo(raw) < best) { best = sp.DistanceTo(raw); computed = sp; snapMode = call.m; }
                }
            }
            if (snapMode?.Glyph != null)
            {
                snapMode.Glyph.SetLocation(computed);
                foreach (var line in snapMode.Glyph.ViewportDraw()) Session.WriteLine("  snap " + snapMode.GlobalModeString + ": " + line);
            }
            PointMonitor?.Invoke(this, new PointMonitorEventArgs(new InputPointContext(raw, computed, last)));
            return computed;
        }

        /// <summary>Distance in the XY plane from the point to the entity (a curve's nearest point, else its extents).</summary>
        static double Gap(Entity e, Point3d p)
        {
            try
            {
                if (e is Curve c) { var q = c.GetClosestPointTo(p, false); return new Vector2d(q.X - p.X, q.Y - p.Y).Length; }
                var x = e.GeometricExtents;
                double dx = Math.Max(0, Math.Max(x.MinPoint.X - p.X, p.X - x.MaxPoint.X)), dy = Math.Max(0, Math.Max(x.MinPoint.Y - p.Y, p.Y - x.MaxPoint.Y));
                return Math.Sqrt(dx * dx + dy * dy);
            }
            catch (Runtime.Exception) { return double.MaxValue; }
        }
    }
}
