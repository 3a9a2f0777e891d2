using System.Reflection;

namespace meldaNix.AssemblyInfo
{
    /// <summary>Angaben der Assembly (Titel, Version, Firma, Ort).</summary>
    public class AssemblyInfo
    {
        public string Title { get; private set; }
        public string Version { get; private set; }
        public string Company { get; private set; }
        public string Location { get; private set; }

        public AssemblyInfo()
        {
            Assembly _ass = typeof(AssemblyInfo).Assembly;
            Title = _ass.GetCustomAttribute<AssemblyTitleAttribute>().Title;
            Company = _ass.GetCustomAttribute<AssemblyCompanyAttribute>().Company;
            Version = _ass.GetName().Version.ToString();
            Location = _ass.Location;
        }
    }
}
