// Stand-in for WixToolset.BootstrapperApplicationApi's engine and command interfaces (no registry
// here serves the package): only the members RalroRex calls.
using System;

namespace WixToolset.BootstrapperApplicationApi
{
    /// <summary>
    /// The Burn engine as the bootstrapper application sees it.
    /// </summary>
    public interface IEngine
    {
        bool ContainsVariable(string name);
        string GetVariableString(string name);
        long GetVariableNumeric(string name);
        string GetVariableVersion(string name);
        void SetVariableString(string name, string value, bool formatted);
        string FormatString(string format);
        int CompareVersions(string version1, string version2);
        void Log(LogLevel level, string message);
        void CloseSplashScreen();
        void Detect();
        void Plan(LaunchAction action, BundleScope plannedScope);
        void Apply(IntPtr hwndParent);
        void Quit(int exitCode);
    }

    /// <summary>
    /// What the command line asks of the bundle.
    /// </summary>
    public interface IBootstrapperCommand
    {
        LaunchAction Action { get; }
        Display Display { get; }
    }
}
