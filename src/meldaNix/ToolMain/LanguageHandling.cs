/*
 * Chooses German or English from AutoCAD's LOCALE system variable and applies that culture to the
 * UI thread and two resource classes. CurrentCulture stays null until this runs, and the parts
 * panel reads it.
 */
using System.Globalization;
using System.Threading;

namespace meldaNix.ToolMain
{
    /// <summary>Sprache der Ressourcen nach der Sprache von AutoCAD (Systemvariable LOCALE).</summary>
    public static class LanguageHandling
    {
        public static CultureInfo CurrentCulture { get; private set; }

        public static void SetCurrentLanguageRessources()
        {
            object _locale = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("LOCALE");
            // Any other value, including one that is not a string, gives en-US.
            CurrentCulture = (_locale as string) == "DEU" ? new CultureInfo("de-DE") : new CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = CurrentCulture;
            commands.Culture = CurrentCulture;
            meldaNix.Lizenz.CommonRes.Culture = CurrentCulture;
        }
    }
}
