// Stand-in for the scan-head tools (JoeScan.Tooling): the running program's version
using System.Reflection;

namespace JoeScan.Tooling;

public static class AssemblyVersionHelper
{
    public static string Version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
}
