/*
 * Drives InstallerUIWindowViewModel through install, update, uninstall, quiet and passive, cancel,
 * failure, extraction and language-switch runs, with TestBootstrapper standing in for the WPF
 * host. Each run starts with Start, which builds a new bootstrapper and engine from command-line
 * values, then the view model, and then calls Detect. The command-line values, such as
 * WixBundleInstalled or StandInApplyStatus, decide which path the run takes. View changes are
 * awaited by polling with WaitFor rather than checked straight after a call. Test parallelization
 * is off because tr.Instance and the current culture are static.
 */
using MelnoTec.Common;
using RalroRex.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using WixToolset.BootstrapperApplicationApi;
using Xunit;
using ViewType = RalroRex.Models.InstallerUIWindowViewModel.ViewType;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalroRex.Tests
{
    /// <summary>
    /// WPF does not run here: the UI thread's part runs inline, and closing the UI is recorded.
    /// </summary>
    internal class TestBootstrapper : InstallerUIBootstrapper
    {
        /// <summary>
        /// Set by CloseUIAndExit; the quiet and passive tests wait on it.
        /// </summary>
        public bool Closed;

        public override void RunOnUIThread(Action body)
        {
            // The lock makes bodies posted from different threads run one at a time, as they would
            // on a single UI thread.
            lock (this)
            {
                body();
            }
        }

        public override void CloseUIAndExit()
        {
            Closed = true;
        }

        public override IntPtr GetMainWindowHandle()
        {
            return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Each job through the real view model and bootstrapper, driven by the stand-in engine.
    /// </summary>
    public class WizardTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, and
        /// Dispose deletes it together with everything written there.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "RalroRexTests_" + Guid.NewGuid().ToString("N"));
        private TestBootstrapper bootstrapper;

        public WizardTests()
        {
            Directory.CreateDirectory(folder);
            // As the start does, before any view model is created.
            tr.Instance = TranslationInstance.Instance;
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private InstallerUIWindowViewModel Start(params string[] commandLine)
        {
            // A new bootstrapper for each run, so Closed and event handlers from an earlier run in
            // the same test do not carry over.
            bootstrapper = new TestBootstrapper();
            var engine = ManagedBootstrapperApplication.Create(bootstrapper,
                commandLine.Append("WixBundleLog=" + Path.Combine(folder, "bundle.log")).ToArray());
            var viewModel = new InstallerUIWindowViewModel(bootstrapper, engine);
            // Detect is called only after the view model exists, so it is already attached when
            // detection results arrive.
            engine.Detect();
            return viewModel;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms for up to 20 seconds, then asserts once more, so a condition that
            // is never met fails the test instead of hanging it.
            var end = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Mode page, licence, install folder, then the progress step that plans and applies.
        /// </summary>
        private void RunInstall(InstallerUIWindowViewModel viewModel)
        {
            WaitFor(() => viewModel.View == ViewType.ModeSelection);
            viewModel.InstallCommand.Execute(null);
            Assert.Equal(ViewType.Eula, viewModel.View);
            Assert.Equal(206, viewModel.EulaVersion);
            viewModel.MoveNextCommand.Execute(null);
            Assert.Equal(ViewType.InstallFolder, viewModel.View);
            // This folder does not exist yet, which the path check accepts.
            viewModel.InstallFolder = Path.Combine(folder, "Client");
            Assert.Equal(PathState.PathOk, viewModel.InstallPathState);
            // The progress step then plans and applies without further input.
            viewModel.MoveNextCommand.Execute(null);
        }

        [Fact]
        public void FreshInstallEndsOnTheSummary()
        {
            var viewModel = Start();
            var packages = new List<string>();
            // CurrentPackage changes during apply, so every value is recorded rather than only the
            // last one.
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CurrentPackage") packages.Add(viewModel.CurrentPackage);
            };
            RunInstall(viewModel);
            WaitFor(() => viewModel.View == ViewType.FinishInstall);
            Assert.Contains("Paket: RenlarelDMS Client", packages);
            Assert.Equal(100, viewModel.GlobalProgress);
        }

        [Fact]
        public void UpdateOfAnOlderBundleEndsOnTheUpdateSummary()
        {
            // A related bundle older than this one leads to the update mode page.
            var viewModel = Start("StandInRelatedBundleVersion=0.9.0.0");
            WaitFor(() => viewModel.View == ViewType.UpdateModeSelection);
            viewModel.UpdateCommand.Execute(null);
            Assert.Equal(ViewType.Eula, viewModel.View);
            // An update goes from the licence straight to progress, with no folder page.
            viewModel.MoveNextCommand.Execute(null);
            WaitFor(() => viewModel.View == ViewType.FinishUpdate);
        }

        [Fact]
        public void UninstallOfARegisteredBundleEndsOnTheUninstallSummary()
        {
            // The bundle counts as installed, so the uninstall mode page is shown.
            var viewModel = Start("WixBundleInstalled=1");
            WaitFor(() => viewModel.View == ViewType.UninstallModeSelection);
            viewModel.UninstallCommand.Execute(null);
            // Uninstall skips the licence and goes straight to Progress.
            Assert.Equal(ViewType.Progress, viewModel.View);
            WaitFor(() => viewModel.View == ViewType.FinishUninstall);
        }

        [Fact]
        public void NewerInstalledBundleShowsOnlyTheNewerVersionPage()
        {
            // A newer related bundle shows only its own page, with a single step in the step list.
            var viewModel = Start("StandInRelatedBundleVersion=2.0.0.0");
            WaitFor(() => viewModel.View == ViewType.NewerVersion);
            Assert.Single(viewModel.InstallationSteps);
        }

        [Fact]
        public void QuietAndPassiveRunsPlanByThemselvesAndClose()
        {
            // A quiet run goes through no pages: the view stays on Progress until the bootstrapper
            // is closed.
            var viewModel = Start("-quiet");
            WaitFor(() => bootstrapper.Closed);
            Assert.Equal(ViewType.Progress, viewModel.View);
            Assert.Equal(100, viewModel.GlobalProgress);

            viewModel = Start("-passive", "-uninstall", "WixBundleInstalled=1");
            WaitFor(() => bootstrapper.Closed);
            // The main action text stays German, because German is the active culture.
            Assert.Equal("Der RenlarelDMS Client wird deinstalliert...", viewModel.ProgressMainAction);
            Assert.Equal(100, viewModel.GlobalProgress);
        }

        [Fact]
        public void CancelAndFailureShowTheirPages()
        {
            var viewModel = Start();
            // Cancelling from ExecutePackageBegin cancels while a package is being applied.
            bootstrapper.ExecutePackageBegin += (s, e) => viewModel.CancelCommand.Execute(null);
            RunInstall(viewModel);
            WaitFor(() => viewModel.View == ViewType.UserCancel);

            // The apply step fails with this status; the error page shows the code and offers the
            // log.
            viewModel = Start("StandInApplyStatus=0x80070643");
            RunInstall(viewModel);
            WaitFor(() => viewModel.View == ViewType.ErrorInstall);
            Assert.Contains("0x80070643", viewModel.ErrorMessage);
            Assert.True(viewModel.ShowShowLogButton);

            viewModel = Start("StandInPlanStatus=0x80070643");
            RunInstall(viewModel);
            WaitFor(() => viewModel.View == ViewType.ErrorInstall);
            Assert.Contains("0x80070643", viewModel.ErrorMessage);
            // A quiet run that fails during planning still closes the bootstrapper without a page
            // to wait on.
            viewModel = Start("-quiet", "StandInPlanStatus=0x80070643");
            WaitFor(() => bootstrapper.Closed);
        }

        /// <summary>
        /// Writes a setup file: filler bytes, then the marker and the archive when given.
        /// </summary>
        private string WriteSetup(string name, string filler, string marker, bool withZip)
        {
            var path = Path.Combine(folder, name);
            var archive = new MemoryStream();
            if (withZip)
            {
                using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, true))
                {
                    using (var writer = new StreamWriter(zip.CreateEntry("RenlarelDMS.exe").Open()))
                    {
                        writer.Write("client");
                    }
                }
            }
            // The filler and marker are ASCII, and the archive bytes follow directly; when withZip
            // is false, nothing follows the marker.
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(filler + marker).Concat(archive.ToArray()).ToArray());
            return path;
        }

        [Fact]
        public void ExtractionScanFindsTheArchiveOrShowsTheErrorPage()
        {
            // The marker crosses the first 4096-byte window and follows a '+', its own first byte.
            var setup = WriteSetup("setup.exe", new string('x', 4090) + "+", "+=CK_SETUP_ZIP_MARKER=-", true);
            // The extraction scan reads the file given as WixBundleSourceProcessPath.
            var viewModel = Start("WixBundleSourceProcessPath=" + setup);
            WaitFor(() => viewModel.View == ViewType.ModeSelection);
            viewModel.ExtractCommand.Execute(null);
            WaitFor(() => viewModel.View == ViewType.ExtractionFolder);
            // The suggested extraction folder is RenlarelDMS beside the setup file.
            Assert.Equal(Path.Combine(folder, "RenlarelDMS"), viewModel.ExtractFolder);
            Assert.Equal(PathState.PathOk, viewModel.ExtractPathState);

            // One file has no marker and one has a marker but no archive; both lead to the same
            // error page and message.
            foreach (var broken in new[] { WriteSetup("nomarker.exe", "setup", "", false), WriteSetup("nozip.exe", "setup", "+=CK_SETUP_ZIP_MARKER=-", false) })
            {
                viewModel = Start("WixBundleSourceProcessPath=" + broken);
                WaitFor(() => viewModel.View == ViewType.ModeSelection);
                viewModel.ExtractCommand.Execute(null);
                WaitFor(() => viewModel.View == ViewType.ErrorExtract);
                Assert.Equal("Fehlerhaftes Installationspaket.", viewModel.ErrorMessage);
            }
        }

        [Fact]
        public void LanguageSwitchRenamesTheSteps()
        {
            var viewModel = Start();
            WaitFor(() => viewModel.View == ViewType.ModeSelection);
            try
            {
                viewModel.CurrentLanguage = viewModel.LanguageDisplays.Single(c => c.Name == "en");
                // Two steps are both named Mode in English.
                Assert.Equal(new[] { "Mode", "Mode", "Choose folder", "Setup", "Summary" }, viewModel.InstallationSteps.Select(s => s.InfoName));
            }
            finally
            {
                // Switches back to the first listed language, because the culture is shared with
                // every later test.
                viewModel.CurrentLanguage = viewModel.LanguageDisplays[0];
            }
        }
    }
}
