using System;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using meldaNix.Interop;

namespace meldaNix.lorviRo.Bauteile
{
    /// <summary>
    /// Draws a filled red arrow between the base point and the cursor while a point is acquired.
    /// </summary>
    public class AufstiegAusRichtung_Jigg : DrawJig
    {
        private string _Message;
        private Editor _ed;
        private Point3d _BasePoint;
        private Point3d _ActualPoint;
        public Point3d Position
        {
            get { return _ActualPoint; }
        }

        // Constructor
        public AufstiegAusRichtung_Jigg(Point3d _cBasePoint, Editor _editor, string _PromptMessage)
        {
            _Message = _PromptMessage;
            _BasePoint = _cBasePoint;
            _ed = _editor;
        }

        // The sampler acquires the points responsible for the jig
        // display based on the instructions from the user.
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions prOpts = new JigPromptPointOptions();
            prOpts.BasePoint = _BasePoint;
            prOpts.UseBasePoint = true;
            // Allows typed 3D coordinates, including Z.
            prOpts.UserInputControls = UserInputControls.Accept3dCoordinates;
            prOpts.Message = _Message;
            // Acquire the point itself using the options
            // specified
            PromptPointResult res = prompts.AcquirePoint(prOpts);

            // Check if the prompt status is Cancel
            if (res.Status == PromptStatus.Cancel)
                // That returns the jig sampler status to Cancel as well
                return SamplerStatus.Cancel;

            // Check whether the new point is different from the old point
            if (_ActualPoint == res.Value)
                // If it's the same then there is nothing to do
                return SamplerStatus.NoChange;

            // Otherwise we set the value and tell the sampler that
            // things went ok
            _ActualPoint = res.Value;

            return SamplerStatus.OK;
        }

        // The worker method does the jig-specific work. In this case
        // it draws a filled arrow from the base point towards the sampled point
        protected override bool WorldDraw(WorldDraw draw)
        {
            WorldGeometry geo = draw.Geometry;
            if (geo != null)
            {
                // Two transforms are pushed here. Both must be popped before returning, or later
                // drawing inherits them.
                geo.PushOrientationTransform(OrientationBehavior.World);

                geo.PushPositionTransform(PositionBehavior.World, new Point3d(0, 0, 0));
                int hh = 10;
                using (Autodesk.AutoCAD.DatabaseServices.ViewTableRecord v = _ed.GetCurrentView())
                {
                    // dh is drawing units per pixel of the primary screen, so hh is about 30
                    // pixels in drawing units and the arrow keeps its on-screen size when zooming.
                    // Example: view height 540, screen 1080 px gives dh 0.5 and hh 15. hh is
                    // rounded to an integer, so it becomes 0 once dh*30 falls below 0.5.
                    double dh = v.Height / System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                    hh = Convert.ToInt32(dh*30);
                }
                // The previous color and fill are saved and restored below, so later drawing is
                // not red and filled.
                short alt_col = draw.SubEntityTraits.Color;
                FillType alt_fill = draw.SubEntityTraits.FillType;
                draw.SubEntityTraits.Color = 1;
                draw.SubEntityTraits.FillType = FillType.FillAlways;
                Vector3d richtung = _BasePoint.GetVectorTo(_ActualPoint).GetNormal();
                Vector3d senkrecht = richtung.GetPerpendicularVector();
                // Closed outline with its tip at the base point. For hh 10 the head is 30 long and
                // 30 wide, and the shaft runs from 30 to 70 along the direction with width 10. The
                // last point repeats the first.
                Point3dCollection punkte = new Point3dCollection();
                punkte.Add(_BasePoint);
                punkte.Add(_BasePoint.Add(richtung.MultiplyBy(3*hh)).Add(senkrecht.MultiplyBy(1.5*hh)));
                punkte.Add(_BasePoint.Add(richtung.MultiplyBy(3*hh)).Add(senkrecht.MultiplyBy(0.5*hh)));
                punkte.Add(_BasePoint.Add(richtung.MultiplyBy(7*hh)).Add(senkrecht.MultiplyBy(0.5*hh)));
                punkte.Add(_BasePoint.Add(richtung.MultiplyBy(7*hh)).Add(senkrecht.MultiplyBy(-0.5*hh)));
                punkte.Add(_BasePoint.Add(richtung.MultiplyBy(3*hh)).Add(senkrecht.MultiplyBy(-0.5*hh)));
                punkte.Add(_BasePoint.Add(richtung.MultiplyBy(3*hh)).Add(senkrecht.MultiplyBy(-1.5*hh)));
                punkte.Add(_BasePoint);
                geo.Polygon(punkte);
                draw.SubEntityTraits.Color = alt_col;
                draw.SubEntityTraits.FillType = alt_fill;
                geo.PopModelTransform();
                geo.PopModelTransform();
            }
            return true;
        }
    }
}
