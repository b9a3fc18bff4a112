// Stand-in for WixToolset.BootstrapperApplicationApi's ManagedBootstrapperApplication (no registry
// here serves the package): where Burn would host the bootstrapper application, it hands it the
// stand-in engine of StandInEngine.cs.
using System;
using System.Linq;

namespace WixToolset.BootstrapperApplicationApi
{
    public static class ManagedBootstrapperApplication
    {
        /// <summary>
        /// Creates the application with the program's command line, then runs it.
        /// </summary>
        public static void Run(BootstrapperApplication application)
        {
            Create(application, Environment.GetCommandLineArgs().Skip(1).ToArray());
            application.RunApplication();
        }

        /// <summary>
        /// Builds the stand-in engine and the command from a command line as Burn reads it, and
        /// hands both to the application's OnCreate.
        /// </summary>
        public static IEngine Create(BootstrapperApplication application, params string[] commandLine)
        {
            var engine = new StandInEngine(application, commandLine);
            application.Create(new CreateEventArgs(engine, engine));
            return engine;
        }
    }
}
