using System;
using WixToolset.BootstrapperApplicationApi;

namespace RalroRex
{
    public static class Program
    {
        [STAThread]
        public static int Main()
        {
            ManagedBootstrapperApplication.Run(new InstallerUIBootstrapper());
            return 0;
        }
    }
}
