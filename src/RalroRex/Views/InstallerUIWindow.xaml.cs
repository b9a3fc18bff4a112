/*
 * Main installer window, bound to the given view model. Once it is loaded, it asks the engine to
 * close the splash screen. Pressing the left mouse button anywhere on the window drags it. Closing
 * the window shuts down its dispatcher. Hyperlinks are opened through the shell on a pool thread,
 * so the UI is not blocked.
 */
using RalroRex.Models;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WixToolset.BootstrapperApplicationApi;

namespace RalroRex.Views
{
    public partial class InstallerUIWindow : Window
    {
        public InstallerUIWindow(InstallerUIWindowViewModel viewModel, IEngine engine)
        {
            DataContext = viewModel;
            // These handlers are attached before InitializeComponent, so they are in place when
            // the window loads.
            Loaded += (sender, e) =>
            {
                engine.CloseSplashScreen();
            };
            Closed += (sender, e) =>
            {
                // Shutting down the dispatcher ends this thread's message loop, so closing the
                // window stops UI processing on it.
                Dispatcher.InvokeShutdown();
            };
            MouseLeftButtonDown += (sender, e) =>
            {
                DragMove();
            };

            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Launching on a pool thread keeps the UI responsive, and any failure to start the
            // process is swallowed.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                try
                {
                    Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                }
                catch (Exception)
                { }

            });
            e.Handled = true;
        }
    }
}
