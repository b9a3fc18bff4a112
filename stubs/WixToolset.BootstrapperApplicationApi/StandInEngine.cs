// Stand-in for the Burn engine, a host program that can't be had here. It reads the command line as
// Burn does, keeps the variables, and raises the detect, plan and apply events on a thread of its
// own, without installing anything. Its own variables:
//   StandInRelatedBundleVersion=V  detect finds a related bundle of version V
//   StandInPlanStatus=0x80070643   plan ends with this failure status
//   StandInApplyStatus=0x80070643  apply ends with this failure status
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace WixToolset.BootstrapperApplicationApi
{
    internal class StandInEngine : IEngine, IBootstrapperCommand
    {
        /// <summary>
        /// Burn's status for an apply the user cancelled (ERROR_INSTALL_USEREXIT).
        /// </summary>
        private const int UserCancelStatus = unchecked((int)0x80070642);

        private readonly BootstrapperApplication application;
        private readonly ConcurrentDictionary<string, string> variables = new ConcurrentDictionary<string, string>();
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly object logLock = new object();

        public StandInEngine(BootstrapperApplication application, string[] commandLine)
        {
            this.application = application;
            Action = LaunchAction.Install;
            Display = Display.Full;
            foreach (var argument in commandLine)
            {
                var option = argument.TrimStart('-', '/').ToLowerInvariant();
                var equals = argument.IndexOf('=');
                if (option == "uninstall")
                    Action = LaunchAction.Uninstall;
                else if (option == "quiet" || option == "silent")
                    Display = Display.None;
                else if (option == "passive")
                    Display = Display.Passive;
                else if (equals > 0)
                    variables[argument.Substring(0, equals)] = argument.Substring(equals + 1);
            }
            variables.TryAdd("WixBundleSourceProcessPath", Environment.ProcessPath);
            variables.TryAdd("WixBundleSourceProcessFolder", Path.GetDirectoryName(variables["WixBundleSourceProcessPath"]));
            variables.TryAdd("WixBundleVersion", "1.0.0.0");
            variables.TryAdd("WixBundleLog", Path.Combine(Path.GetTempPath(), "RalroRex_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".log"));
            variables.TryAdd("WixBundleElevated", "0");

            new Thread(() =>
            {
                foreach (var action in work.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true, Name = "Burn stand-in" }.Start();
        }

        public LaunchAction Action { get; }
        public Display Display { get; }

        public bool ContainsVariable(string name) => variables.ContainsKey(name);

        public string GetVariableString(string name) => variables.TryGetValue(name, out var value) ? value : string.Empty;

        public long GetVariableNumeric(string name) => long.TryParse(GetVariableString(name), out var value) ? value : 0;

        public string GetVariableVersion(string name) => GetVariableString(name);

        public void SetVariableString(string name, string value, bool formatted) => variables[name] = value;

        public string FormatString(string format) => Regex.Replace(format ?? string.Empty, @"\[([^\[\]]+)\]", m => GetVariableString(m.Groups[1].Value));

        public int CompareVersions(string version1, string version2) => Version.Parse(version1).CompareTo(Version.Parse(version2));

        public void Log(LogLevel level, string message)
        {
            lock (logLock)
            {
                File.AppendAllText(GetVariableString("WixBundleLog"), DateTime.Now.ToString("s") + " " + level + ": " + message + Environment.NewLine);
            }
        }

        public void CloseSplashScreen()
        {
        }

        public void Detect() => work.Add(() =>
        {
            var registration = GetVariableString("WixBundleInstalled") == "1" ? RegistrationType.Full : RegistrationType.None;
            application.OnDetectBegin(new DetectBeginEventArgs { RegistrationType = registration });
            if (ContainsVariable("StandInRelatedBundleVersion"))
            {
                application.OnDetectRelatedBundle(new DetectRelatedBundleEventArgs { Version = GetVariableString("StandInRelatedBundleVersion") });
            }
            application.OnDetectComplete(new DetectCompleteEventArgs());
        });

        public void Plan(LaunchAction action, BundleScope plannedScope) => work.Add(() =>
        {
            Log(LogLevel.Standard, "Plan " + action);
            application.OnPlanComplete(new PlanCompleteEventArgs { Status = GetStatusVariable("StandInPlanStatus") });
        });

        /// <summary>
        /// Reads a status variable, hexadecimal with 0x or decimal; 0 when it is not set.
        /// </summary>
        private int GetStatusVariable(string name)
        {
            var statusText = GetVariableString(name);
            if (statusText.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return unchecked((int)uint.Parse(statusText.Substring(2), NumberStyles.HexNumber));
            return statusText.Length > 0 ? int.Parse(statusText) : 0;
        }

        /// <summary>
        /// Runs each package of the bundle in four progress steps; a handler that sets Cancel ends
        /// the package and the apply with the user-cancel status.
        /// </summary>
        public void Apply(IntPtr hwndParent) => work.Add(() =>
        {
            var status = GetStatusVariable("StandInApplyStatus");
            application.OnApplyBegin(new ApplyBeginEventArgs());
            var packages = new BootstrapperApplicationData().Bundle.Packages.Keys;
            var done = 0;
            foreach (var packageId in packages)
            {
                application.OnExecutePackageBegin(new ExecutePackageBeginEventArgs { PackageId = packageId });
                var packageStatus = 0;
                for (var percentage = 25; percentage <= 100 && packageStatus == 0; percentage += 25)
                {
                    Thread.Sleep(50);
                    var progress = new ExecuteProgressEventArgs { PackageId = packageId, ProgressPercentage = percentage, OverallPercentage = (done * 100 + percentage) / packages.Count };
                    application.OnExecuteProgress(progress);
                    packageStatus = progress.Cancel ? UserCancelStatus : 0;
                }
                application.OnExecutePackageComplete(new ExecutePackageCompleteEventArgs { PackageId = packageId, Status = packageStatus });
                done++;
                if (packageStatus != 0)
                {
                    status = packageStatus;
                    break;
                }
            }
            application.OnApplyComplete(new ApplyCompleteEventArgs { HResult = status, Status = status });
        });

        /// <summary>
        /// Ends the engine's thread once the work queued before has run.
        /// </summary>
        public void Quit(int exitCode)
        {
            Environment.ExitCode = exitCode;
            work.CompleteAdding();
        }
    }
}
