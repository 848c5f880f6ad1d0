using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("CalroVik")]
[assembly: AssemblyProduct("CalroVik")]
[assembly: AssemblyCopyright("Copyright © 2026 CalroVik")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("CalroVik.Tests")]
[assembly: log4net.Config.XmlConfigurator]
