using System.IO;

namespace meldaNix.pxGAEB.GAEB_StlWriter
{
    /// <summary>
    /// GAEB-Vorlagen (GAEBVORLAGE, GEAB_Item), als Dateien in die Assembly eingebettet ("meldaNix.pxGAEB.&lt;Name&gt;").
    /// GAEB_Writer liest sie über Resources.ResourceManager.GetObject(name) als byte[].
    /// </summary>
    internal static class Resources
    {
        internal static readonly GAEB_Ressourcen ResourceManager = new GAEB_Ressourcen();
    }

    internal class GAEB_Ressourcen
    {
        public object GetObject(string _name)
        {
            using (Stream _s = typeof(GAEB_Ressourcen).Assembly.GetManifestResourceStream("meldaNix.pxGAEB." + _name))
            {
                if (_s == null) return null;
                MemoryStream _ms = new MemoryStream();
                _s.CopyTo(_ms);
                return _ms.ToArray();
            }
        }
    }
}
