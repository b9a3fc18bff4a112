// Stand-in for WixToolset.BootstrapperApplicationApi's BootstrapperApplication (no registry here
// serves the package): the events RalroRex subscribes to, raised by the stand-in engine.
using System;

namespace WixToolset.BootstrapperApplicationApi
{
    public abstract class BootstrapperApplication
    {
        public event EventHandler<DetectBeginEventArgs> DetectBegin;
        public event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;
        public event EventHandler<DetectCompleteEventArgs> DetectComplete;
        public event EventHandler<PlanCompleteEventArgs> PlanComplete;
        public event EventHandler<ApplyBeginEventArgs> ApplyBegin;
        public event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;
        public event EventHandler<ExecutePackageCompleteEventArgs> ExecutePackageComplete;
        public event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;

        /// <summary>
        /// Called once with the engine and the command, before Run.
        /// </summary>
        protected virtual void OnCreate(CreateEventArgs args)
        {
        }

        /// <summary>
        /// Runs the bootstrapper application until it quits the engine.
        /// </summary>
        protected abstract void Run();

        internal void Create(CreateEventArgs args) => OnCreate(args);
        internal void RunApplication() => Run();

        internal void OnDetectBegin(DetectBeginEventArgs args) => DetectBegin?.Invoke(this, args);
        internal void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args) => DetectRelatedBundle?.Invoke(this, args);
        internal void OnDetectComplete(DetectCompleteEventArgs args) => DetectComplete?.Invoke(this, args);
        internal void OnPlanComplete(PlanCompleteEventArgs args) => PlanComplete?.Invoke(this, args);
        internal void OnApplyBegin(ApplyBeginEventArgs args) => ApplyBegin?.Invoke(this, args);
        internal void OnExecutePackageBegin(ExecutePackageBeginEventArgs args) => ExecutePackageBegin?.Invoke(this, args);
        internal void OnExecutePackageComplete(ExecutePackageCompleteEventArgs args) => ExecutePackageComplete?.Invoke(this, args);
        internal void OnExecuteProgress(ExecuteProgressEventArgs args) => ExecuteProgress?.Invoke(this, args);
        internal void OnApplyComplete(ApplyCompleteEventArgs args) => ApplyComplete?.Invoke(this, args);
    }
}
