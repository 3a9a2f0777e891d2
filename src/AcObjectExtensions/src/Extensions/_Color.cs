/*
 * Turns int, short and System.Drawing colours into AutoCAD colours by ACI index. A short is
 * widened to int, a negative int goes through the System.Drawing overload, and that overload looks
 * up the nearest index.
 */
using Autodesk.AutoCAD.Colors;

namespace AcObjectExtensions
{
    internal static class _Color
    {
        /// <summary>AutoCAD-Farbe aus Farbindex (256 = VonLayer, 0 = VonBlock) oder, wenn negativ, aus ARGB-Wert.</summary>
        internal static Color dtConvertToAcColor(this int _col)
        {
            // A negative int is read as ARGB, e.g. -16777216 (0xFF000000) gives R=G=B=0.
            if (_col < 0) return System.Drawing.Color.FromArgb(_col).dtConvertToAcColor();
            return Color.FromColorIndex(ColorMethod.ByAci, (short)_col);
        }

        internal static Color dtConvertToAcColor(this short _col)
        {
            return ((int)_col).dtConvertToAcColor();
        }

        internal static Color dtConvertToAcColor(this System.Drawing.Color _col)
        {
            // LookUpAci picks the nearest ACI, so alpha is ignored and true colours are
            // approximated.
            return Color.FromColorIndex(ColorMethod.ByAci, EntityColor.LookUpAci(_col.R, _col.G, _col.B));
        }
    }
}
