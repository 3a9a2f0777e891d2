/*
 * True when the two values differ by at most the tolerance.
 */
namespace csExtensions
{
    internal static class _Double
    {
        internal static bool dtEqual(double _d1, double _d2, double _Toleranz)
        {
            return System.Math.Abs(_d1 - _d2) <= _Toleranz;
        }
    }
}
