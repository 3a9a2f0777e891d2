namespace meldaNix.ToolMain
{
    /// <summary>Typcodes der LISP-Rückgabewerte (wie Autodesk.AutoCAD.Runtime.LispDataType).</summary>
    internal static class AcTorrinorDataType
    {
        internal const int Text = 5005;
        internal const int ListBegin = 5016;
        internal const int ListEnd = 5017;
        /// <summary>Punkt eines gepunkteten Paares.</summary>
        internal const int T_UInt32 = 5018;
        /// <summary>nil</summary>
        internal const int LRes = 5019;
    }
}
