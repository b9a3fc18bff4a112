using System;
using System.Windows;

namespace RalroRex
{
    #region dpi_aware
    /// <summary>
    /// States of the installer as tracked by the setup screens.
    /// </summary>
    public enum InstallationStatus
    {
        Initializing,
        DetectedAbsent,
        DetectedPresent,
        DetectedNewer,
        Applying,
        Applied,
        Failed,
    }

    /// <summary>
    /// The interface that provides the runtime some control over the UI's behavior and input
    /// </summary>
    public interface IInteractionService
    {
        /// <summary>
        /// Close the UI.
        /// </summary>
        void CloseUIAndExit();

        /// <summary>
        /// Ask the UI to run a given method on its thread.
        /// </summary>
        /// <param name="body">The code that must run on the UI thread.</param>
        void RunOnUIThread(Action body);

        /// <summary>
        /// Ask the UI for its window handle.
        /// </summary>
        /// <returns>The handle of the main window.</returns>
        IntPtr GetMainWindowHandle();
    }

    /// <summary>
    /// Values must match the native process DPI awareness constants.
    /// </summary>
    internal enum PROCESS_DPI_AWARENESS
    {
        PROCESS_DPI_UNAWARE = 0,
        PROCESS_SYSTEM_DPI_AWARE = 1,
        PROCESS_PER_MONITOR_DPI_AWARE = 2
    }

    internal enum MonitorOpts : uint
    {
        /// <summary>
        /// Numeric values match the native MonitorFromWindow flags.
        /// </summary>
        MONITOR_DEFAULTTONULL = 0x00000000,
        MONITOR_DEFAULTTOPRIMARY = 0x00000001,
        MONITOR_DEFAULTTONEAREST = 0x00000002

    }
    internal enum DeviceCaps : int
    {
        //http://pinvoke.net/default.aspx/gdi32/GetDeviceCaps.html
        VERTRES = 10,
        /// <summary>
        /// Comparing DESKTOPVERTRES with VERTRES gives the scale factor; for example, 1440 / 1080
        /// gives 1.33.
        /// </summary>
        DESKTOPVERTRES = 117
    }
    internal enum MonitorDpiType : int
    {
        /// <summary>
        /// Values must match the native monitor DPI type constants.
        /// </summary>
        MDT_EFFECTIVE_DPI = 0,
        MDT_ANGULAR_DPI = 1,
        MDT_RAW_DPI = 2,
    }

    internal enum ChangeWindowMessageFilterFlags : uint
    {
        //https://learn.microsoft.com/de-de/windows/win32/api/winuser/nf-winuser-changewindowmessagefilterex
        Add = 0x00000001,
        /// <summary>
        /// Values must match the native ChangeWindowMessageFilterEx action flags.
        /// </summary>
        Remove = 0x00000002
    }
    #endregion

}
