using MelnoTec.Common;
using RalroRex.Models;
using RalroRex.Views;
using System;
using System.Windows.Interop;
using System.Windows.Threading;
using WixToolset.BootstrapperApplicationApi;

namespace RalroRex
{
    /// <summary>
    /// The bootstrapper application that Burn starts: it builds the view model and the window, runs
    /// detection and keeps the WPF dispatcher running until the UI is closed.
    /// </summary>
    public class InstallerUIBootstrapper : BootstrapperApplication, IInteractionService
    {
        private IEngine m_engine;
        private InstallerUIWindow m_window;
        private IntPtr m_windowHandle;

        public IBootstrapperCommand Command { get; private set; }

        protected override void OnCreate(CreateEventArgs args)
        {
            m_engine = args.Engine;
            Command = args.Command;
        }

        protected override void Run()
        {
            // TranslationData listens only to the instance set when it is built, so this comes
            // before any view or view model.
            tr.Instance = TranslationInstance.Instance;
            var viewModel = new InstallerUIWindowViewModel(this, m_engine);
            m_window = new InstallerUIWindow(viewModel, m_engine);
            // Taken here, so GetMainWindowHandle can answer from the engine's thread.
            m_windowHandle = new WindowInteropHelper(m_window).EnsureHandle();
            if (Command.Display == Display.Full || Command.Display == Display.Passive)
            {
                m_window.Show();
            }
            m_engine.Detect();
            // Ends when the window closes and shuts its dispatcher down.
            Dispatcher.Run();
            m_engine.Quit(0);
        }

        /// <summary>
        /// Returns once the body has run, since callers rely on its effects right after.
        /// </summary>
        public virtual void RunOnUIThread(Action body)
        {
            m_window.Dispatcher.Invoke(body);
        }

        public virtual void CloseUIAndExit()
        {
            m_window.Dispatcher.Invoke(m_window.Close);
        }

        public virtual IntPtr GetMainWindowHandle()
        {
            return m_windowHandle;
        }
    }
}
