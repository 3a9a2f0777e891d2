using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;

namespace meldaNix.ToolMain
{
    public class pxBlockRefGlyph : Glyph
    {
        Point3d _pt;

        public override void SetLocation(Point3d point)
        {
            _pt = point;
        }

        protected override void SubViewportDraw(ViewportDraw vd)
        {
            // First we'll cache our current settings
            int nSize = CustomObjectSnapMode.GlyphSize;
            Point2d n = vd.Viewport.GetNumPixelsInUnitSquare(_pt);
            double dSize = nSize / n.Y * 1.2;
            Matrix3d eye2DcsXform = vd.Viewport.EyeToWorldTransform;
            Vector3d vec3dRot = Vector3d.XAxis.TransformBy(eye2DcsXform);
            Point3d _ptTransformed = _pt.TransformBy(eye2DcsXform);
            short oldColor = vd.SubEntityTraits.Color;
            LineWeight oldLW = vd.SubEntityTraits.LineWeight;
            // Now we'll set our color and lineweight
            vd.SubEntityTraits.Color = 1;
            vd.SubEntityTraits.LineWeight = LineWeight.LineWeight050;
            vd.Geometry.Circle(_ptTransformed, dSize, vd.Viewport.ViewDirection);
            // Next up, update our cached values to how they were
            // before we drew our grip
            vd.SubEntityTraits.Color = oldColor;
            vd.SubEntityTraits.LineWeight = oldLW;
        }
    }
}
