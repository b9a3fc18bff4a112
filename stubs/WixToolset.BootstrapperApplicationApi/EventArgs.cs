// Stand-in for WixToolset.BootstrapperApplicationApi's event arguments (no registry here serves the
// package): only the members RalroRex reads, set by the stand-in engine.
using System;

namespace WixToolset.BootstrapperApplicationApi
{
    public class CreateEventArgs : EventArgs
    {
        public CreateEventArgs(IEngine engine, IBootstrapperCommand command)
        {
            Engine = engine;
            Command = command;
        }

        public IEngine Engine { get; }
        public IBootstrapperCommand Command { get; }
    }

    public class DetectBeginEventArgs : EventArgs
    {
        public RegistrationType RegistrationType { get; set; }
    }

    public class DetectRelatedBundleEventArgs : EventArgs
    {
        public string Version { get; set; }
    }

    public class DetectCompleteEventArgs : EventArgs
    {
        public int Status { get; set; }
    }

    public class PlanCompleteEventArgs : EventArgs
    {
        public int Status { get; set; }
    }

    public class ApplyBeginEventArgs : EventArgs
    {
    }

    public class ExecutePackageBeginEventArgs : EventArgs
    {
        public string PackageId { get; set; }
    }

    public class ExecutePackageCompleteEventArgs : EventArgs
    {
        public string PackageId { get; set; }
        public int Status { get; set; }
    }

    public class ExecuteProgressEventArgs : EventArgs
    {
        public string PackageId { get; set; }
        public int ProgressPercentage { get; set; }
        public int OverallPercentage { get; set; }

        /// <summary>
        /// Set by a handler to stop the apply.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class ApplyCompleteEventArgs : EventArgs
    {
        public int HResult { get; set; }
        public int Status { get; set; }
    }
}
