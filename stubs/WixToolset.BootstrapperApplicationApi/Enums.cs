// Stand-in for WixToolset.BootstrapperApplicationApi's enums (no registry here serves the package):
// only the members RalroRex uses.
namespace WixToolset.BootstrapperApplicationApi
{
    public enum LaunchAction
    {
        Unknown,
        Uninstall,
        Install,
    }

    public enum BundleScope
    {
        Default,
    }

    public enum LogLevel
    {
        None,
        Standard,
        Verbose,
        Debug,
        Error,
    }

    public enum RegistrationType
    {
        None,
        InProgress,
        Full,
    }

    public enum Display
    {
        Unknown,
        Embedded,
        None,
        Passive,
        Full,
    }
}
