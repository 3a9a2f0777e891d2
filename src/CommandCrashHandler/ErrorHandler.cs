/*
 * Writes an exception's message to the command line of the active AutoCAD document, after a
 * newline and a fixed label.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using System;

namespace AcMain
{
    static class ErrorHandler
    {
        internal static void PrintError(System.Exception _error)
        {
            Autodesk.AutoCAD.ApplicationServices.Document d =
                Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.EditorInput.Editor e = d.Editor;
            // Only the exception's Message is shown, not its stack trace or inner exceptions.
            e.WriteMessage("\nABBRUCH: " + _error.Message);
        }
    }
}
