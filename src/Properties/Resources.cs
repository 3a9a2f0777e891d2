namespace meldaNix.Properties
{
    /// <summary>Bilder und Vorlagen des Programms, als Dateien in die Assembly eingebettet.</summary>
    internal class Resources
    {
        private static global::System.IO.Stream Datei(string _name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("meldaNix.Properties." + _name);
        }

        internal static System.Drawing.Bitmap cmdIcon
        {
            get { return new System.Drawing.Bitmap(Datei("cmdIcon.png")); }
        }
    }
}
