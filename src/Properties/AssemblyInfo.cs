using System.Reflection;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;

[assembly: AssemblyTitle("meldaNix")]
[assembly: AssemblyDescription("pipeXPRESS - 3D-Anlagenbau")]
[assembly: AssemblyCompany("Vendor Engineering AG")]
[assembly: AssemblyProduct("pipeXPRESS")]
[assembly: AssemblyCopyright("Vendor Engineering AG")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("7.0.0.0")]
[assembly: AssemblyFileVersion("7.0.0.0")]

[assembly: ExtensionApplication(typeof(meldaNix.ToolMain.mInitialize))]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("meldaNix.Tests")]
