using System.Reflection;
[assembly: AssemblyVersion("2.5.4912.0")]
[assembly: AssemblyFileVersion("2.5.4912.0")]
