/*
 * Drives a WiX bootstrapper setup window as a step wizard. It can install, update or uninstall the
 * bundle through the engine, or unpack a ZIP embedded in the setup executable into a portable
 * folder. Detection events set a work mode and build a first list of InstallStep entries, and user
 * commands swap the steps tagged "install" for the ones each path needs. Selecting a step switches
 * View and runs its enter action, which for progress steps starts engine planning or extraction.
 * At the end, ApplyComplete or the background extraction retypes the last step as a finish, cancel
 * or error view and selects it. Settings such as the install folder and the accepted licence
 * version live in engine variables rather than in fields.
 */
using MelnoTec.Common;
using DevExpress.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using WixToolset.BootstrapperApplicationApi;

namespace RalroRex.Models
{
    /// <summary>
    /// BindableBase supplies the GetProperty/SetProperty and GetValue/SetValue storage. SetProperty
    /// reports whether the value actually changed, and the SelectedStep setter relies on that.
    /// </summary>
    public class InstallerUIWindowViewModel : BindableBase
    {
        /// <summary>
        /// Views the window can show, picked by a step's Type. Waiting also serves as a placeholder
        /// type for steps whose real view is set later, and the error, finish and cancel types are
        /// assigned to the last step at the end of a run.
        /// </summary>
        public enum ViewType
        {
            Waiting,
            Initial,
            ModeSelection, //Modi: Install/Extract
            Eula, //EulaVersion anpassen
            Progress, //LocalProgress und GlobalProgress anzeigen
            InstallFolder, //Install folder wählen
            ExtractionFolder, //Extraction folder wählen
            FinishInstall,
            FinishExtraction,
            ErrorExtract,
            ErrorInstall,
            ErrorUpdate,
            ErrorUninstall,
            FinishUninstall,
            FinishUpdate,
            NewerVersion,
            UninstallModeSelection,
            UpdateModeSelection,
            UserCancel,
        }

        /// <summary>
        /// Derived during detection: DetectBegin picks Uninstall for a full registration and
        /// Install otherwise, and DetectRelatedBundle may turn it into Downgrade or Update. It
        /// chooses the first steps and which error or finish view a completed apply shows;
        /// Downgrade falls into the Install cases there.
        /// </summary>
        public enum WorkMode
        {
            Uninstall,
            Install,
            Update,
            Downgrade
        }

        /// <summary>
        /// One entry of the wizard's step list. The name comes from a generator so it can be
        /// rebuilt in another language, and Type can change after creation so the last step can
        /// become an error or finish view. The SelectedStep setter runs the leave and enter
        /// actions, and Tag "install" marks steps that the mode commands remove and rebuild.
        /// </summary>
        public class InstallStep : BindableBase
        {
            public InstallStep(Func<string> nameGen, ViewType type, Action enterAction = null, Action leaveAction = null)
            {
                // Defaults are the info area shown and language selection hidden; callers override
                // them with object initialisers, as the licence and mode-selection steps do.
                ShowInfo = true;
                ShowLanguageSelection = false;
                Type = type;
                EnterAction = enterAction;
                LeaveAction = leaveAction;
                m_nameGen = nameGen;
                // Computed once here; a language change calls UpdateInfoName again for every step.
                UpdateInfoName();
            }

            /// <summary>
            /// A fixed name is wrapped in a constant generator, so it stays the same after a
            /// language change.
            /// </summary>
            public InstallStep(string name, ViewType type, Action enterAction = null, Action leaveAction = null) : this(() => name, type, enterAction, leaveAction)
            {
                // nop
            }

            public bool ShowInfo
            {
                get;
                set;
            }

            public bool ShowLanguageSelection
            {
                get;
                set;
            }

            public string InfoName
            {
                get;
                set;
            }

            public ViewType Type
            {
                get;
                set;
            }

            public Action EnterAction
            {
                get;
                set;
            }

            public Action LeaveAction
            {
                get;
                set;
            }

            public object Tag
            {
                get;
                set;
            }

            private Func<string> m_nameGen;
            public void UpdateInfoName()
            {
                // With a null generator InfoName becomes null.
                InfoName = m_nameGen?.Invoke();
                // InfoName is a plain auto-property that raises nothing itself, so the change is
                // announced here for bindings.
                RaisePropertyChanged("InfoName");
            }
        }

        /// <summary>
        /// Licence version this setup asks for. It is compared with the version stored as accepted,
        /// and any lower stored value, including the 0 default when nothing is stored, adds the
        /// licence step. Entering that step writes this value to the EulaVersion engine variable.
        /// </summary>
        private const int CurrentEulaVersion = 206;

        /// <summary>
        /// Source of the engine events and of the command-line options Command.Display and
        /// Command.Action; the same object is also the interaction service.
        /// </summary>
        private InstallerUIBootstrapper bootstrapper;
        public IEngine Engine { get; private set; }

        /// <summary>
        /// Bundle metadata, used to turn package ids from ExecutePackageBegin into display names.
        /// </summary>
        private readonly IBundleInfo _bundle;
        public InstallerUIWindowViewModel(InstallerUIBootstrapper bootstrapper, IEngine engine)
        {
            _bundle = new BootstrapperApplicationData().Bundle;

            this.bootstrapper = bootstrapper;
            Engine = engine;
            // The bootstrapper itself handles UI-thread dispatch, the main window handle and
            // closing the application.
            interactionService = bootstrapper;
            InstallationSteps = new ObservableCollection<InstallStep>();
            View = ViewType.Waiting;
            LanguageDisplays = TranslationInstance.Instance.LoadedCultures;
            CurrentLanguage = TranslationInstance.Instance.CurrentCulture;
            // With a null culture list the lifted comparison is false, so the selector only shows
            // with two or more languages.
            ShowLanguageSelection = LanguageDisplays?.Length > 1;

            // By default the portable copy goes into a RenlarelDMS subfolder next to the folder the
            // setup was started from.
            ExtractFolder = UtilityFunctions.PathCombine(engine.GetVariableString("WixBundleSourceProcessFolder"), "RenlarelDMS");

            // Install path. It drops the steps tagged "install" (placeholders from DetectComplete
            // or steps from an earlier choice), adds licence, folder, progress and summary steps,
            // then moves on from the mode-selection step to the licence step.
            InstallCommand = new DelegateCommand(() =>
            {
                foreach (var step in InstallationSteps.Where(s => s.Tag as string == "install").ToArray())
                {
                    InstallationSteps.Remove(step);
                }
                InstallationSteps.Add(new InstallStep(() => tr._("Modus"), ViewType.Eula, () => EulaVersion = CurrentEulaVersion) { ShowInfo = false, Tag = "install" });
                // Entering the folder step re-checks the current folder, so the path state shown
                // matches it before the user picks anything.
                InstallationSteps.Add(new InstallStep(() => tr._("Verzeichnis wählen"), ViewType.InstallFolder, () => UpdateInstallPathState()) { Tag = "install" });
                InstallationSteps.Add(new InstallStep(() => tr._("Einrichtung"), ViewType.Progress, () =>
                {
                    ProgressMainAction = tr._("Der RenlarelDMS Client wird installiert...");
                    IndeterminateProgress = true;
                    // Planning reports back through PlanComplete, which applies the plan or
                    // forwards the failure to the ApplyComplete handler.
                    engine.Plan(LaunchAction.Install, BundleScope.Default);
                }) { Tag = "install" });
                InstallationSteps.Add(new InstallStep(() => tr._("Zusammenfassung"), ViewType.FinishInstall) { Tag = "install" });

                MoveNextCommand.Execute(null);
            });

            // Update path: like InstallCommand but without the folder step, so the folder found
            // during detection is kept.
            UpdateCommand = new DelegateCommand(() =>
            {
                foreach (var step in InstallationSteps.Where(s => s.Tag as string == "install").ToArray())
                {
                    InstallationSteps.Remove(step);
                }
                // Compares with the version read during detection rather than EulaVersion, because
                // entering a licence step rewrites EulaVersion. Going back and choosing update
                // again would otherwise drop the step. Example: the ini stores 200, and 200 < 206
                // adds the step each time.
                if (m_lastEulaVersion < CurrentEulaVersion)
                {
                    InstallationSteps.Add(new InstallStep(() => tr._("Modus"), ViewType.Eula, () => EulaVersion = CurrentEulaVersion) { ShowInfo = false, Tag = "install" });
                }
                InstallationSteps.Add(new InstallStep(() => tr._("Einrichtung"), ViewType.Progress, () =>
                {
                    ProgressMainAction = tr._("Der RenlarelDMS Client wird aktualisiert...");
                    IndeterminateProgress = true;
                    engine.Plan(LaunchAction.Install, BundleScope.Default);
                }) { Tag = "install" });
                InstallationSteps.Add(new InstallStep(() => tr._("Zusammenfassung"), ViewType.FinishUpdate) { Tag = "install" });

                MoveNextCommand.Execute(null);
            });

            // Extract path. It finds the embedded ZIP (the search runs once per session), then
            // builds folder, progress and summary steps. The progress step's enter action is
            // PerformExtract, so selecting that step starts the extraction.
            ExtractCommand = new DelegateCommand(async () =>
            {
                // CheckPortableStatus restores the view it found, so Waiting is set first to keep
                // the waiting view up until the steps are rebuilt.
                this.View = ViewType.Waiting;
                await CheckPortableStatus();

                foreach (var step in InstallationSteps.Where(s => s.Tag as string == "install").ToArray())
                {
                    InstallationSteps.Remove(step);
                }
                InstallationSteps.Add(new InstallStep(() => tr._("Verzeichnis wählen"), ViewType.ExtractionFolder) { Tag = "install" });
                InstallationSteps.Add(new InstallStep(() => tr._("Einrichtung"), ViewType.Progress, PerformExtract) { Tag = "install" });
                InstallationSteps.Add(new InstallStep(() => tr._("Zusammenfassung"), ViewType.FinishExtraction) { Tag = "install" });
                // After the search the offset is never null: it is -1 without a usable ZIP,
                // otherwise the positive offset after the marker. Example: a marker ending at 4219
                // moves on to the folder step.
                if (!(m_portableZipPos <= 0))
                {
                    MoveNextCommand.Execute(null);
                }
                else
                {
                    // Without a ZIP the summary step becomes the extraction error view and is
                    // selected directly, skipping the folder and progress steps.
                    var stepLast = InstallationSteps.Last();
                    stepLast.Type = ViewType.ErrorExtract;
                    ErrorMessage = tr._("Fehlerhaftes Installationspaket.");
                    SelectedStep = stepLast;
                }
            });

            // Uninstall path from the uninstall mode step. That step's enter action has already
            // cut the list back to itself, so these two steps follow it directly, and
            // ApplyComplete replaces the summary type when the engine finishes.
            UninstallCommand = new DelegateCommand(() =>
            {
                InstallationSteps.Add(new InstallStep(() => tr._("Deinstallation"), ViewType.Progress, () =>
                {
                    IndeterminateProgress = true;
                    ProgressMainAction = tr._("Der RenlarelDMS Client wird deinstalliert...");
                    engine.Plan(LaunchAction.Uninstall, BundleScope.Default);
                }));
                InstallationSteps.Add(new InstallStep(() => tr._("Zusammenfassung"), ViewType.FinishInstall));

                MoveNextCommand.Execute(null);
            });

            // Only sets a flag. An engine run stops at the next ExecuteProgress event, which sets
            // Cancel on its arguments; an extraction stops before its next ZIP entry.
            CancelCommand = new DelegateCommand(() =>
            {
                IsCancelled = true;
            });

            CloseCommand = new DelegateCommand(() =>
            {
                interactionService.CloseUIAndExit();
            });

            // Starts the formatted LaunchTarget directly (UseShellExecute is false, so it must be
            // an executable file) and closes the setup once the process starts. If starting fails
            // the exception is swallowed and the window stays open.
            StartCommand = new DelegateCommand(() =>
            {
                if (UtilityFunctions.IsNotNullOrEmpty(engine, "LaunchTarget"))
                {
                    var value = engine.FormatString(engine.GetVariableString("LaunchTarget"));
                    if (System.IO.File.Exists(value))
                    {
                        try
                        {
                            var info = new ProcessStartInfo()
                            {
                                FileName = value,
                                Arguments = "",
                                UseShellExecute = false,
                                CreateNoWindow = false,
                                RedirectStandardOutput = false,
                            };
                            var process = new Process
                            {
                                StartInfo = info,
                            };
                            process.Start();
                            interactionService.CloseUIAndExit();
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }
            });

            // Opens the engine log through the shell, so the application registered for its file
            // type shows it; the setup window stays open.
            ShowLogCommand = new DelegateCommand(() =>
            {
                if (UtilityFunctions.IsNotNullOrEmpty(engine, "WixBundleLog"))
                {
                    var value = engine.FormatString(engine.GetVariableString("WixBundleLog"));
                    if (System.IO.File.Exists(value))
                    {
                        try
                        {
                            var info = new ProcessStartInfo()
                            {
                                FileName = value,
                                Arguments = "",
                                UseShellExecute = true,
                                CreateNoWindow = false,
                                RedirectStandardOutput = false,
                            };
                            var process = new Process
                            {
                                StartInfo = info,
                            };
                            process.Start();
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }
            });

            // Opens the extraction folder through the shell and then closes the setup. Nothing
            // happens if the folder does not exist or starting fails.
            OpenFolderCommand = new DelegateCommand(() =>
            {
                if (System.IO.Directory.Exists(ExtractFolder))
                {
                    try
                    {
                        var info = new ProcessStartInfo()
                        {
                            FileName = ExtractFolder,
                            Arguments = "",
                            UseShellExecute = true,
                            CreateNoWindow = false,
                            RedirectStandardOutput = false,
                        };
                        var process = new Process
                        {
                            StartInfo = info,
                        };
                        process.Start();
                        interactionService.CloseUIAndExit();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            });

            // Moves through InstallationSteps by list position. The can-execute check is false
            // when no step is selected or the last one is, and because selection goes through
            // SelectedStep, moving next can start planning or extraction.
            MoveNextCommand = new DelegateCommand(() =>
            {
                var indexCurrent = InstallationSteps.IndexOf(SelectedStep);
                if (indexCurrent < 0 || indexCurrent + 1 >= InstallationSteps.Count)
                {
                    return;
                }
                SelectedStep = InstallationSteps[indexCurrent + 1];
            }, () =>
            {
                var indexCurrent = InstallationSteps.IndexOf(SelectedStep);
                if (indexCurrent < 0)
                {
                    return false;
                }
                return indexCurrent + 1 < InstallationSteps.Count;
            });

            // Back one step, which cannot happen from the first step or with nothing selected.
            // PerformExtract uses this to return to the folder step when the user declines a
            // non-empty folder.
            MovePrevCommand = new DelegateCommand(() =>
            {
                var indexCurrent = InstallationSteps.IndexOf(SelectedStep);
                if (indexCurrent <= 0)
                {
                    return;
                }
                SelectedStep = InstallationSteps[indexCurrent - 1];
            }, () =>
            {
                var indexCurrent = InstallationSteps.IndexOf(SelectedStep);
                if (indexCurrent <= 0)
                {
                    return false;
                }
                return true;
            });

            // The dialog starts at the current install folder, and only OK stores the choice. It
            // goes into the engine variable through the InstallFolder setter, which also re-checks
            // the path state.
            PickFolderCommand = new DelegateCommand(() =>
            {
                var dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.SelectedPath = InstallFolder;
                if (dialog.ShowDialog(System.Windows.Forms.Control.FromHandle(GetMainWindowHandle())) == System.Windows.Forms.DialogResult.OK)
                {
                    InstallFolder = dialog.SelectedPath;
                }
            });
            // Same for the extraction folder; assigning it refreshes the extraction messages and
            // the path state.
            PickExtractionFolderCommand = new DelegateCommand(() =>
            {
                var dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.SelectedPath = ExtractFolder;
                if (dialog.ShowDialog(System.Windows.Forms.Control.FromHandle(GetMainWindowHandle())) == System.Windows.Forms.DialogResult.OK)
                {
                    ExtractFolder = dialog.SelectedPath;
                }
            });

            bootstrapper.DetectBegin += (d, ea) =>
            {
                LogEvent("DetectBegin", ea);
                // A full registration means this bundle is already installed, so the mode starts
                // as Uninstall; otherwise it starts as Install.
                CurrentAction = ea.RegistrationType == RegistrationType.Full ? tr._("Bereite Deinstallation vor") : tr._("Bereite Installation vor");
                m_workMode = ea.RegistrationType == RegistrationType.Full ? WorkMode.Uninstall : WorkMode.Install;
                interactionService.RunOnUIThread(() =>
                {
                    View = ViewType.Waiting;
                });
            };
            // Compares this bundle's version with each related bundle found. A newer installed
            // version gives Downgrade in any mode, and an older one gives Update unless detection
            // chose Uninstall; equal versions change nothing. Example: bundle 2.1 against
            // installed 2.0 compares above 0 and gives Update.
            bootstrapper.DetectRelatedBundle += (d, ea) =>
            {
                LogEvent("DetectRelatedBundle", ea);
                string bundleVersion = Engine.GetVariableVersion("WixBundleVersion");
                string detectedVersion = ea.Version;
                Engine.Log(LogLevel.Standard, "Vergleich BundleVersion " + bundleVersion + " mit installierter Version " + detectedVersion);
                if (Engine.CompareVersions(bundleVersion, detectedVersion) < 0)
                {
                    m_installedVersion = ea.Version;
                    m_workMode = WorkMode.Downgrade;
                }
                else if (Engine.CompareVersions(bundleVersion, detectedVersion) > 0)
                {
                    m_installedVersion = ea.Version;
                    if (m_workMode != WorkMode.Uninstall)
                        m_workMode = WorkMode.Update;
                }
            };
            // Reuses the folder of the existing installation when the InstalledFolder file exists.
            // The environment variable is the fallback. The accepted licence version is read from
            // RenlarelDMS.ini and defaults to 0 when the key is missing or not numeric.
            bootstrapper.DetectComplete += (s, ea) =>
            {
                // Reset first, so a value left in the EulaVersion engine variable does not count
                // as accepted when no ini value is found.
                EulaVersion = 0;
                if (UtilityFunctions.IsNotNullOrEmpty(engine, "InstalledFolder") && System.IO.File.Exists(engine.GetVariableString("InstalledFolder")))
                {
                    // The InstalledFolder variable holds a file path: it must exist as a file, and
                    // its directory becomes InstallFolder.
                    engine.SetVariableString("InstallFolder", System.IO.Path.GetDirectoryName(engine.GetVariableString("InstalledFolder")), false);
                    var iniPath = System.IO.Path.Combine(engine.GetVariableString("InstallFolder"), "RenlarelDMS.ini");
                    if (System.IO.File.Exists(iniPath))
                    {
                        var strBuilder = new StringBuilder(255);
                        // Reads EulaAccepted from the Global section with "0" as the default, into
                        // a 255-character buffer. Example: EulaAccepted=206 makes EulaVersion 206,
                        // so no licence step is added.
                        GetPrivateProfileString("Global", "EulaAccepted", "0", strBuilder, 255, iniPath);
                        if (int.TryParse(strBuilder.ToString(), out var eulaVersion))
                        {
                            EulaVersion = eulaVersion;
                        }
                    }
                }
                else if (!string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("TELNETEC_CLIENT_INSTALL_FOLDER")))
                {
                    engine.SetVariableString("InstallFolder", Environment.GetEnvironmentVariable("TELNETEC_CLIENT_INSTALL_FOLDER"), false);
                }
                // Kept apart from EulaVersion, which entering a licence step overwrites;
                // UpdateCommand decides on this value.
                m_lastEulaVersion = EulaVersion;

                LogEvent("DetectComplete");
                DetectComplete(s, ea);
            };
            // Declared before PlanComplete is subscribed so that handler can call the
            // ApplyComplete handler, which is stored in this variable where it is subscribed
            // further down.
            EventHandler<ApplyCompleteEventArgs> applyComplete = null;
            bootstrapper.PlanComplete += (d, ea) =>
            {
                LogEvent("PlanComplete", ea);
                // A negative status is a failed HRESULT. In that case the plan is not applied, so
                // the engine sends no ApplyComplete, and the failure ends the run as a failed
                // apply does.
                if (ea.Status >= 0)
                {
                    // The main window handle is passed to the engine as the parent window.
                    engine.Apply(interactionService.GetMainWindowHandle());
                }
                else
                {
                    // Status fills both fields, so the error view shows the failed plan status as
                    // result and as code.
                    applyComplete(d, new ApplyCompleteEventArgs { HResult = ea.Status, Status = ea.Status });
                }
            };

            // Progress stays indeterminate until the first package or progress event. Meanwhile a
            // background poll checks whether the engine runs elevated and then shows a
            // restore-point notice.
            bootstrapper.ApplyBegin += (d, ea) =>
            {
                LogEvent("ApplyBegin");
                interactionService.RunOnUIThread(() =>
                {
                    IndeterminateProgress = true;
                    Installing = true;
                });
                // Declared as null first so the lambda can queue itself again.
                Action checkElevated = null;
                checkElevated = () =>
                {
                    // Each round sleeps 200 ms and stops once progress is determinate. Otherwise
                    // it shows the notice when elevated, or queues another round, so polling ends
                    // after the notice or when progress starts.
                    System.Threading.Thread.Sleep(200);
                    if (IndeterminateProgress)
                    {
                        if (Engine.GetVariableNumeric("WixBundleElevated") == 1)
                        {
                            // Elevated
                            interactionService.RunOnUIThread(() =>
                            {
                                CurrentPackage = tr._("Erstelle Systemwiederherstellungspunkt");
                            });
                        }
                        else
                        {
                            Task.Run(checkElevated);
                        }
                    }
                };
                Task.Run(checkElevated);
            };

            bootstrapper.ExecutePackageBegin += (d, ea) =>
            {
                // The first package start ends the indeterminate phase, which also ends the
                // elevation poll started in ApplyBegin.
                IndeterminateProgress = false;
                LogEvent("ExecutePackageBegin", ea);
                CurrentAction = tr._("Installiere");
                var unknown = tr._("Unbekannt");
                interactionService.RunOnUIThread(() =>
                {
                    // Package ids missing from the bundle data show the translated unknown text.
                    if (_bundle.Packages.TryGetValue(ea.PackageId, out var package))
                    {
                        CurrentPackage = tr._("Paket: {0}", package.DisplayName);
                    }
                    else
                    {
                        CurrentPackage = tr._("Paket: {0}", unknown);
                    }
                });
            };

            bootstrapper.ExecutePackageComplete += (d, ea) =>
            {
                LogEvent("ExecutePackageComplete", ea);
                interactionService.RunOnUIThread(() =>
                {
                    CurrentPackage = string.Empty;
                });
            };

            bootstrapper.ExecuteProgress += (d, ea) =>
            {
                IndeterminateProgress = false;
                LogEvent("ExecuteProgress", ea);
                // This is where the cancel flag reaches the engine: Cancel is set on the event
                // arguments of the next progress event.
                if (IsCancelled)
                {
                    ea.Cancel = true;
                }
                // Example: an OverallPercentage of 42 gives the text with 42 followed by "%".
                Progress = tr._("Fortschritt: {0}{1}", ea.OverallPercentage, "%");
                interactionService.RunOnUIThread(() =>
                {
                    // ProgressPercentage tracks the current package and OverallPercentage the
                    // whole run.
                    LocalProgress = ea.ProgressPercentage;
                    GlobalProgress = ea.OverallPercentage;
                });
            };
            // Runs for real apply results and for failed plans forwarded from PlanComplete. A
            // non-full display closes at once, a cancel shows UserCancel, a failure shows the
            // mode's error view, and otherwise the mode's finish view is shown.
            bootstrapper.ApplyComplete += applyComplete = (d, ea) =>
            {
                LogEvent("ApplyComplete", ea);

                interactionService.RunOnUIThread(() =>
                {
                    // Passive or NoGUI together cover every display mode other than Full, so only
                    // the full UI stays open after a run.
                    if (bootstrapper.Command.Display == Display.Passive || NoGUI)
                    {
                        interactionService.CloseUIAndExit();
                        return;
                    }

                    if (IsCancelled)
                    {
                        var viewCancel = InstallationSteps.Last();
                        viewCancel.Type = ViewType.UserCancel;
                        SelectedStep = viewCancel;
                        return;
                    }
                    // Either -1 in HResult or any negative Status counts as failure; Downgrade
                    // uses the install error view.
                    if (ea.HResult == -1 || ea.Status < 0)
                    {
                        var viewError = InstallationSteps.Last();
                        switch (m_workMode)
                        {
                            case WorkMode.Uninstall:
                                viewError.Type = ViewType.ErrorUninstall;
                                break;
                            case WorkMode.Update:
                                viewError.Type = ViewType.ErrorUpdate;
                                break;
                            default:
                                viewError.Type = ViewType.ErrorInstall;
                                break;
                        }
                        // Status is printed as lowercase hex of the int, so -1 shows as ffffffff.
                        ErrorMessage = tr._("Ergebnis: {0}\nFehlercode: 0x{1:x}", ea.HResult.ToString(), ea.Status);
                        // The log button appears only when the log file exists.
                        if (UtilityFunctions.IsNotNullOrEmpty(engine, "WixBundleLog") && System.IO.File.Exists(engine.GetVariableString("WixBundleLog")))
                        {
                            ShowShowLogButton = true;
                        }
                        else
                        {
                            ShowShowLogButton = false;
                        }
                        SelectedStep = viewError;
                        return;
                    }

                    var viewSuccess = InstallationSteps.Last();
                    // Downgrade falls into the default branch and shows FinishInstall.
                    switch (m_workMode)
                    {
                        case WorkMode.Uninstall:
                            viewSuccess.Type = ViewType.FinishUninstall;
                            break;
                        case WorkMode.Update:
                            viewSuccess.Type = ViewType.FinishUpdate;
                            break;
                        default:
                            viewSuccess.Type = ViewType.FinishInstall;

                            break;
                    }
                    SelectedStep = viewSuccess;

                    // The start button appears only when the formatted LaunchTarget file exists;
                    // StartCommand checks again when clicked.
                    if (UtilityFunctions.IsNotNullOrEmpty(engine, "LaunchTarget") && System.IO.File.Exists(engine.FormatString(engine.GetVariableString("LaunchTarget"))))
                    {
                        ShowStartButton = true;
                    }
                });
            };
        }



        public System.Windows.Input.ICommand InstallCommand { get; set; }

        public System.Windows.Input.ICommand UpdateCommand { get; set; }

        public System.Windows.Input.ICommand UninstallCommand { get; set; }

        public System.Windows.Input.ICommand CancelCommand { get; set; }

        public System.Windows.Input.ICommand ExtractCommand { get; set; }

        public System.Windows.Input.ICommand CloseCommand { get; set; }

        public System.Windows.Input.ICommand StartCommand { get; set; }

        public System.Windows.Input.ICommand OpenFolderCommand { get; set; }

        public System.Windows.Input.ICommand ShowLogCommand { get; set; }

        public System.Windows.Input.ICommand MoveNextCommand { get; set; }

        public System.Windows.Input.ICommand MovePrevCommand { get; set; }

        public System.Windows.Input.ICommand PickFolderCommand { get; set; }
        public System.Windows.Input.ICommand PickExtractionFolderCommand { get; set; }

        /// <summary>
        /// Win32 INI reader, used for the accepted licence version; its return value is ignored.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);



        /// <summary>
        /// Set once in the constructor and never announced as changed.
        /// </summary>
        public bool ShowLanguageSelection { get; set; }
        public System.Globalization.CultureInfo[] LanguageDisplays { get; }
        public System.Globalization.CultureInfo CurrentLanguage
        {
            get => GetValue<System.Globalization.CultureInfo>();
            set
            {
                // SetValue calls OnCurrentLanguageChanged only when the culture actually changes.
                SetValue(value, OnCurrentLanguageChanged);
            }
        }

        /// <summary>
        /// Switches the translation culture, then re-runs every step's name generator and announces
        /// the two extraction messages, which are translated on each read.
        /// </summary>
        private void OnCurrentLanguageChanged()
        {
            TranslationInstance.Instance.SetCulture(CurrentLanguage);
            foreach (var step in this.InstallationSteps)
            {
                step.UpdateInfoName();
            }
            this.RaisePropertiesChanged("ExtractSuccessMessage", "ExtractErrorMessage");
        }

        public ObservableCollection<InstallStep> InstallationSteps
        {
            get { return GetProperty(() => InstallationSteps); }
            set { SetProperty(() => InstallationSteps, value); }
        }
        /// <summary>
        /// The setter runs the old step's leave action, then sets View from the new step's Type,
        /// then runs the new step's enter action. None of this happens when the same step is
        /// selected again, and Type is read only at selection. An enter action may itself set
        /// SelectedStep, as PerformExtract does through MovePrevCommand.
        /// </summary>
        public InstallStep SelectedStep
        {
            get { return GetProperty(() => SelectedStep); }
            set
            {
                var old = SelectedStep;
                var changed = SetProperty(() => SelectedStep, value);
                if (changed)
                {
                    old?.LeaveAction?.Invoke();
                    View = value.Type;
                    value.EnterAction?.Invoke();
                }
            }
        }
        /// <summary>
        /// Usually set through SelectedStep, but also set directly while waiting or extracting.
        /// </summary>
        public ViewType View
        {
            get { return GetProperty(() => View); }
            set { SetProperty(() => View, value); }
        }
        public bool ShowStartButton
        {
            get { return GetProperty(() => ShowStartButton); }
            set { SetProperty(() => ShowStartButton, value); }
        }
        public bool ShowShowLogButton
        {
            get { return GetProperty(() => ShowShowLogButton); }
            set { SetProperty(() => ShowShowLogButton, value); }
        }
        public string ErrorMessage
        {
            get { return GetProperty(() => ErrorMessage); }
            set { SetProperty(() => ErrorMessage, value); }
        }
        public bool IndeterminateProgress
        {
            get { return GetProperty(() => IndeterminateProgress); }
            set { SetProperty(() => IndeterminateProgress, value); }
        }
        public int LocalProgress
        {
            get { return GetProperty(() => LocalProgress); }
            set { SetProperty(() => LocalProgress, value); }
        }

        public int GlobalProgress
        {
            get { return GetProperty(() => GlobalProgress); }
            set { SetProperty(() => GlobalProgress, value); }
        }

        public string Progress
        {
            get { return GetProperty(() => Progress); }
            set { SetProperty(() => Progress, value); }
        }

        public string CurrentPackage
        {
            get { return GetProperty(() => CurrentPackage); }
            set { SetProperty(() => CurrentPackage, value); }
        }

        public string ProgressMainAction
        {
            get { return GetProperty(() => ProgressMainAction); }
            set { SetProperty(() => ProgressMainAction, value); }
        }

        public bool Installing
        {
            get { return GetProperty(() => Installing); }
            set { SetProperty(() => Installing, value); }
        }

        public bool IsCancelled
        {
            get { return GetProperty(() => IsCancelled); }
            set { SetProperty(() => IsCancelled, value); }
        }

        public string CurrentAction
        {
            get { return GetProperty(() => CurrentAction); }
            set { SetProperty(() => CurrentAction, value); }
        }

        /// <summary>
        /// Backed by the InstallFolder engine variable and read through FormatString, so variable
        /// references in it are expanded. The setter stores the text as given and re-checks the
        /// path state.
        /// </summary>
        public string InstallFolder
        {
            get
            {
                return Engine.FormatString(Engine.GetVariableString("InstallFolder"));
            }
            set
            {
                Engine.SetVariableString("InstallFolder", value, false);
                RaisePropertyChanged("InstallFolder");
                UpdateInstallPathState();
            }
        }
        /// <summary>
        /// Backed by the EulaVersion engine variable; a missing or non-numeric value reads as 0.
        /// </summary>
        public int EulaVersion
        {
            get
            {
                int eulaVersion;
                if (!UtilityFunctions.IsNotNullOrEmpty(Engine, "EulaVersion") || !int.TryParse(Engine.GetVariableString("EulaVersion"), out eulaVersion))
                {
                    eulaVersion = 0;
                }
                return eulaVersion;
            }
            set
            {
                Engine.SetVariableString("EulaVersion", value.ToString(), false);
                RaisePropertyChanged("EulaVersion");
            }
        }

        /// <summary>
        /// ExtractFolderChanged runs on each change, including the default set in the constructor.
        /// </summary>
        public string ExtractFolder
        {
            get { return GetValue<string>(); }
            set { SetValue(value, ExtractFolderChanged); }
        }

        /// <summary>
        /// Empty when no folder is set, otherwise translated on each read, which is why language
        /// and folder changes re-raise it. The text carries a LineBreak tag for the view.
        /// </summary>
        public string ExtractSuccessMessage
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ExtractFolder))
                {
                    return string.Empty;
                }
                return tr._("Die Software RenlarelDMS Client wurde in das<LineBreak/>Zielverzeichnis „{0}“ entpackt.", ExtractFolder);
            }
        }
        public string ExtractErrorMessage
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ExtractFolder))
                {
                    return string.Empty;
                }
                return tr._("Die Software RenlarelDMS Client konnte nicht in das Zielverzeichnis „{0}“ entpackt werden.", ExtractFolder);

            }
        }

        /// <summary>
        /// PathStateChecker results, refreshed when a folder changes and, for the install folder,
        /// also when its step is entered.
        /// </summary>
        public PathState InstallPathState { get { return GetValue<PathState>(); } set { SetValue(value); } }
        public PathState ExtractPathState { get { return GetValue<PathState>(); } set { SetValue(value); } }

        private void UpdateInstallPathState()
        {
            InstallPathState = m_pathStateChecker.CheckPath(InstallFolder);
        }
        private void UpdateExtractPathState()
        {
            ExtractPathState = m_pathStateChecker.CheckPath(ExtractFolder);
        }

        private void ExtractFolderChanged()
        {
            this.RaisePropertiesChanged("ExtractSuccessMessage", "ExtractErrorMessage");
            UpdateExtractPathState();
        }

        /// <summary>
        /// True for any display mode other than Full and Passive.
        /// </summary>
        public bool NoGUI => bootstrapper.Command.Display != Display.Full && bootstrapper.Command.Display != Display.Passive;

        public IntPtr GetMainWindowHandle()
        {
            return interactionService.GetMainWindowHandle();
        }

        private readonly IInteractionService interactionService;
        /// <summary>
        /// Null until the ZIP search has run, then the offset after the marker, or -1 when no
        /// usable ZIP was found.
        /// </summary>
        private long? m_portableZipPos = null;
        private string m_installedVersion = null;
        /// <summary>
        /// Accepted licence version as read during detection.
        /// </summary>
        private int m_lastEulaVersion;
        /// <summary>
        /// Runs after detection. It builds the first steps on the UI thread according to the work
        /// mode, then either starts an automatic run or shows the first step. Steps with view type
        /// Waiting are placeholders that the mode commands replace.
        /// </summary>
        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            interactionService.RunOnUIThread(() =>
            {
                View = ViewType.Waiting;
                if (m_workMode == WorkMode.Uninstall)
                {
                    // Entering this first step cuts the list back to it, so steps added after it
                    // do not pile up when the user returns.
                    InstallationSteps.Add(new InstallStep(() => tr._("Modus"), ViewType.UninstallModeSelection, () =>
                    {
                        while (InstallationSteps.Count >= 2)
                        {
                            InstallationSteps.RemoveAt(InstallationSteps.Count - 1);
                        }
                    }) { ShowLanguageSelection = true });
                }
                else if (m_workMode == WorkMode.Update)
                {
                    InstallationSteps.Add(new InstallStep(() => tr._("Modus"), ViewType.UpdateModeSelection) { ShowLanguageSelection = true });
                    // Same check as in UpdateCommand, here against the value just read from the
                    // ini.
                    if (EulaVersion < CurrentEulaVersion)
                    {
                        InstallationSteps.Add(new InstallStep(() => tr._("Modus"), ViewType.Eula, () => EulaVersion = CurrentEulaVersion) { ShowInfo = false, Tag = "install" });
                    }
                    InstallationSteps.Add(new InstallStep(() => tr._("Einrichtung"), ViewType.Waiting) { Tag = "install" });
                    InstallationSteps.Add(new InstallStep(() => tr._("Zusammenfassung"), ViewType.Waiting) { Tag = "install" });
                }
                else if (m_workMode == WorkMode.Downgrade)
                {
                    // A newer version is installed, so this is the only step and there is no way
                    // forward.
                    InstallationSteps.Add(new InstallStep(() => tr._("Neuere Version"), ViewType.NewerVersion) { ShowLanguageSelection = true, ShowInfo = false });
                }
                else
                {
                    // Fresh install: mode selection comes first, followed by placeholders that
                    // InstallCommand or ExtractCommand replace.
                    InstallationSteps.Add(new InstallStep(() => tr._("Modus"), ViewType.ModeSelection) { ShowLanguageSelection = true });
                    InstallationSteps.Add(new InstallStep(() => tr._("Modus"), ViewType.Eula, () => EulaVersion = CurrentEulaVersion) { ShowInfo = false, Tag = "install" });
                    InstallationSteps.Add(new InstallStep(() => tr._("Verzeichnis wählen"), ViewType.Waiting) { Tag = "install" });
                    InstallationSteps.Add(new InstallStep(() => tr._("Einrichtung"), ViewType.Waiting) { Tag = "install" });
                    InstallationSteps.Add(new InstallStep(() => tr._("Zusammenfassung"), ViewType.Waiting) { Tag = "install" });
                }
            });

            // An uninstall from the command line plans at once, without waiting for a choice, and
            // jumps straight to the progress step added behind the first steps.
            if (LaunchAction.Uninstall == bootstrapper.Command.Action)
            {
                Engine.Log(LogLevel.Verbose, "Invoking automatic plan for uninstall");
                Engine.Plan(LaunchAction.Uninstall, BundleScope.Default);

                interactionService.RunOnUIThread(() =>
                {
                    var stepUninstallProgress = new InstallStep(() => tr._("Deinstallation"), ViewType.Progress, () =>
                    {
                        ProgressMainAction = tr._("Der RenlarelDMS Client wird deinstalliert...");
                    });
                    InstallationSteps.Add(stepUninstallProgress);
                    InstallationSteps.Add(new InstallStep(() => tr._("Zusammenfassung"), ViewType.FinishUninstall));
                    SelectedStep = stepUninstallProgress;
                });
                return;
            }
            if (LaunchAction.Install == bootstrapper.Command.Action)
            {
                // With no one to choose, a passive or silent install exits in Downgrade or
                // Uninstall mode. Otherwise it builds the install steps and plans automatically.
                if (bootstrapper.Command.Display == Display.Passive || NoGUI)
                {
                    Engine.Log(LogLevel.Verbose, "Invoking automatic plan for install");
                    if (m_workMode == WorkMode.Downgrade || m_workMode == WorkMode.Uninstall)
                    {
                        interactionService.CloseUIAndExit();
                        return;
                    }

                    interactionService.RunOnUIThread(() =>
                    {
                        foreach (var step in InstallationSteps.Where(s => s.Tag as string == "install").ToArray())
                        {
                            InstallationSteps.Remove(step);
                        }
                        InstallationSteps.Add(new InstallStep(() => tr._("Verzeichnis wählen"), ViewType.InstallFolder) { Tag = "install" });
                        var stepInstallProgress = new InstallStep(() => tr._("Einrichtung"), ViewType.Progress, () =>
                        {
                            ProgressMainAction = m_workMode == WorkMode.Update ? tr._("Der RenlarelDMS Client wird aktualisiert...") : tr._("Der RenlarelDMS Client wird installiert...");
                        }) { Tag = "install" };
                        InstallationSteps.Add(stepInstallProgress);
                        InstallationSteps.Add(new InstallStep(() => tr._("Zusammenfassung"), ViewType.FinishInstall) { Tag = "install" });
                        // Selecting the progress step only sets its text; planning starts on the
                        // next line, so the apply runs without a click.
                        SelectedStep = stepInstallProgress;
                        Engine.Plan(LaunchAction.Install, BundleScope.Default);
                    });
                    return;
                }
            }
            // Reached when no automatic run started: without a UI the setup exits, otherwise the
            // first step is shown.
            if (NoGUI)
            {
                interactionService.CloseUIAndExit();
            }
            else
            {
                interactionService.RunOnUIThread(() =>
                {
                    SelectedStep = InstallationSteps.First();
                });
            }
        }

        /// <summary>
        /// Writes each engine event to the verbose log, with its arguments serialised to JSON when
        /// given.
        /// </summary>
        private void LogEvent(string eventName, EventArgs arguments = null)
        {
            Engine.Log(LogLevel.Verbose,
                arguments != null
                    ? string.Format("EVENT: {0} ({1})", eventName, Newtonsoft.Json.JsonConvert.SerializeObject(arguments))
                    : string.Format("EVENT: {0}", eventName));
        }

        /// <summary>
        /// Enter action of the extraction progress step. It creates the target folder, or asks
        /// before using a non-empty one, then hands the unpacking to a thread-pool thread. Any
        /// failure here turns the summary step into the extraction error view.
        /// </summary>
        private void PerformExtract()
        {
            try
            {
                // Without an offset the search has not run, and nothing is started.
                if (!m_portableZipPos.HasValue)
                {
                    return;
                }
                if (!System.IO.Directory.Exists(ExtractFolder))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(ExtractFolder);
                    }
                    catch (Exception ex)
                    {
                        var viewError = InstallationSteps.Last();
                        viewError.Type = ViewType.ErrorExtract;
                        ErrorMessage = tr._("Zielverzeichnis kann nicht angelegt werden: {0}", ex.Message);
                        ShowShowLogButton = false;
                        SelectedStep = viewError;
                        return;
                    }
                }
                else
                {
                    // Any file or subfolder makes the folder count as non-empty.
                    if (System.IO.Directory.EnumerateFileSystemEntries(ExtractFolder)?.FirstOrDefault() != null)
                    {
                        if (MessageBox.Show(tr._("Das angegebene Verzeichnis ist nicht leer. Möchten Sie den RenlarelDMS Client dennoch in dieses Verzeichnis entpacken?"), tr._("Bestätigung"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                        {
                            // Declining returns to the folder step, and no extraction starts.
                            MovePrevCommand.Execute(null);
                            return;
                        }
                    }

                }
                ProgressMainAction = tr._("Der RenlarelDMS Client wird entpackt...");
                CurrentAction = tr._("Entpacke Dateien");
                View = ViewType.Progress;
                // Runs in the background so the UI thread stays free to show progress; results
                // come back through RunOnUIThread.
                System.Threading.ThreadPool.QueueUserWorkItem(o => PerformExtractBg());
            }
            catch (Exception ex)
            {
                var viewError = InstallationSteps.Last();
                viewError.Type = ViewType.ErrorExtract;
                ErrorMessage = tr._("Fehler: {0}", ex.Message);
                ShowShowLogButton = false;
                SelectedStep = viewError;
                return;
            }
        }
        /// <summary>
        /// Reopens the file named by WixBundleSourceProcessPath and reads the ZIP at the stored
        /// offset. Every file entry is written under ExtractFolder, overwriting existing files, and
        /// sizes are summed first so progress counts bytes. Example: entries of 300 and 700 bytes
        /// show 0% before the first and 30% before the second.
        /// </summary>
        private void PerformExtractBg()
        {
            try
            {
                using (var fileStream = System.IO.File.OpenRead(Engine.GetVariableString("WixBundleSourceProcessPath")))
                {
                    using (var packageZip = new System.IO.Compression.ZipArchive(new LimitStream(fileStream, m_portableZipPos.Value, false), System.IO.Compression.ZipArchiveMode.Read))
                    {
                        if (!System.IO.Directory.Exists(ExtractFolder))
                        {
                            System.IO.Directory.CreateDirectory(ExtractFolder);
                        }
                        long totalSize = 0, totalExtracted = 0;
                        foreach (var zippedFile in packageZip.Entries)
                        {
                            // Entries ending in "/" are folders: they add no size and are not
                            // extracted, since folders are created from the file paths.
                            if (!zippedFile.FullName.EndsWith("/"))
                            {
                                totalSize += zippedFile.Length;
                            }
                        }
                        foreach (var zippedFile in packageZip.Entries)
                        {
                            // Cancel is checked between entries, so a file already being written
                            // is finished first.
                            if (IsCancelled)
                            {
                                break;
                            }
                            if (zippedFile.FullName.EndsWith("/"))
                            {
                                // nop
                            }
                            else
                            {
                                interactionService.RunOnUIThread(() =>
                                {
                                    CurrentPackage = tr._("Entpacke: {0}", zippedFile.FullName);
                                    GlobalProgress = (int)(totalExtracted * 100.0 / totalSize);
                                    Progress = tr._("Fortschritt: {0}%", GlobalProgress);
                                    LocalProgress = 0;
                                });
                                // Entry names are joined to the target folder as they stand,
                                // subfolders included, and missing folders are created.
                                var objPath = System.IO.Path.Combine(ExtractFolder, zippedFile.FullName);
                                var directory = System.IO.Path.GetDirectoryName(objPath);
                                if (!System.IO.Directory.Exists(directory))
                                {
                                    System.IO.Directory.CreateDirectory(directory);
                                }
                                zippedFile.ExtractToFile(objPath, true);
                                totalExtracted += zippedFile.Length;
                            }
                        }
                    }
                }
                // After a cancel the summary step becomes UserCancel; otherwise the summary step
                // is selected as its FinishExtraction view.
                interactionService.RunOnUIThread(() =>
                {
                    if (IsCancelled)
                    {
                        var viewCancel = InstallationSteps.Last();
                        viewCancel.Type = ViewType.UserCancel;
                        SelectedStep = viewCancel;
                        return;
                    }
                    SelectedStep = InstallationSteps.Last();
                });
            }
            catch (Exception ex)
            {
                interactionService.RunOnUIThread(() =>
                {
                    var viewError = InstallationSteps.Last();
                    viewError.Type = ViewType.ErrorExtract;
                    ErrorMessage = tr._("Fehler beim Entpacken: {0}", ex.Message);
                    ShowShowLogButton = false;
                    SelectedStep = viewError;
                });
            }
        }

        /// <summary>
        /// The search runs only once, since later calls return at once while the offset, found or
        /// -1, is kept. The current view becomes Waiting while the search runs off the UI thread,
        /// and the finally block puts it back even on failure.
        /// </summary>
        private async Task CheckPortableStatus()
        {
            if (m_portableZipPos.HasValue)
            {
                return;
            }
            var oldView = View;
            View = ViewType.Waiting;
            try
            {
                await Task.Run(CheckPortableStatusBg);
            }
            finally { View = oldView; }

        }
        private const string ZipMarker = "+=CK_SETUP_ZIP_MARKER=-";
        /// <summary>
        /// Finds where the portable ZIP embedded in the setup file begins, by searching the file
        /// for the ASCII bytes of ZipMarker. Sets m_portableZipPos to the offset of the first byte
        /// after the marker, or to -1 when no marker is found, no valid ZIP follows it or the file
        /// cannot be read.
        /// </summary>
        private void CheckPortableStatusBg()
        {
            try
            {
                var searchMarkerBytes = Encoding.ASCII.GetBytes(ZipMarker);
                using (var fileStream = System.IO.File.OpenRead(Engine.GetVariableString("WixBundleSourceProcessPath")))
                {
                    // The 8192-byte buffer holds two 4096-byte halves, and only start positions in
                    // the first half are tested. A marker starting near the end of that half
                    // therefore still lies fully in the buffer. Example: a marker starting at byte
                    // 100 of the second window (offset 4096), with its 23 bytes, gives 4096 + 100
                    // + 23 = 4219.
                    var buffer = new byte[8192];
                    long offset = 0;
                    var readBytesTotal = fileStream.Read(buffer, 0, buffer.Length);
                    var markerLength = searchMarkerBytes.Length;
                    long? markerPos = null;
                    do
                    {
                        // Near the end of the file fewer bytes remain, and this limit keeps every
                        // tested window inside the bytes read.
                        var searchMax = Math.Min(readBytesTotal - markerLength, 4096);
                        for (int i = 0; i < searchMax; i++)
                        {
                            int j;
                            for (j = 0; j < markerLength; j++)
                            {
                                if (buffer[i + j] != searchMarkerBytes[j])
                                {
                                    // The marker's first byte occurs nowhere else in it, so no
                                    // match starts inside the matched part. The mismatching byte
                                    // itself may start one, so it is tested next.
                                    i = i + Math.Max(j - 1, 0);
                                    break;
                                }
                            }
                            if (j == markerLength)
                            {
                                markerPos = offset + i + markerLength;
                                break;
                            }
                        }
                        if (markerPos.HasValue)
                        {
                            break;
                        }
                        // A window holding fewer than 4096 bytes is the end of the file, so the
                        // search stops there.
                        if (readBytesTotal < 4096)
                        {
                            break;
                        }

                        // The untested second half moves to the front, and the window's offset in
                        // the file grows by the same 4096.
                        Array.Copy(buffer, 4096, buffer, 0, 4096);
                        offset += 4096;
                        readBytesTotal -= 4096;
                        // Refills only the free tail; Read may return fewer bytes than asked, and
                        // the count reflects that.
                        readBytesTotal += fileStream.Read(buffer, readBytesTotal, buffer.Length - readBytesTotal);
                    } while (true);
                    if (!markerPos.HasValue)
                    {
                        m_portableZipPos = -1;
                        return;
                    }

                    try
                    {
                        // Opening the archive is the check: if ZipArchive throws on the
                        // LimitStream built from the marker end, the offset becomes -1. The
                        // archive is disposed at once, and PerformExtractBg opens it again.
                        var packageZip = new System.IO.Compression.ZipArchive(new LimitStream(fileStream, markerPos.Value, false), System.IO.Compression.ZipArchiveMode.Read);
                        m_portableZipPos = markerPos.Value;
                        packageZip.Dispose();
                    }
                    catch (Exception ex)
                    {
                        LogEvent("PortableCheckException: " + ex.Message, null);
                        m_portableZipPos = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("PortableCheckException: " + ex.Message, null);
                m_portableZipPos = -1;
            }
        }

        /// <summary>
        /// Install until detection says otherwise.
        /// </summary>
        private WorkMode m_workMode = WorkMode.Install;
        private PathStateChecker m_pathStateChecker = new PathStateChecker();
    }
}
