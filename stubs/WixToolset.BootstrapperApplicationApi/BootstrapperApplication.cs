// Stand-in for the WiX Burn engine's managed BA API: the base class of a bootstrapper application.
// The engine stand-in (Engine) raises the events through the On... methods, as Burn does.
using System;

namespace WixToolset.BootstrapperApplicationApi
{
    public interface IDefaultBootstrapperApplication
    {
    }

    public abstract class BootstrapperApplication : IDefaultBootstrapperApplication
    {
        protected IEngine engine;

        public event EventHandler<DetectMsiFeatureEventArgs> DetectMsiFeature;
        public event EventHandler<DetectRelatedBundlePackageEventArgs> DetectRelatedBundlePackage;
        public event EventHandler<DetectCompleteEventArgs> DetectComplete;
        public event EventHandler<PlanMsiPackageEventArgs> PlanMsiPackage;
        public event EventHandler<PlanMsiFeatureEventArgs> PlanMsiFeature;
        public event EventHandler<PlanCompleteEventArgs> PlanComplete;
        public event EventHandler<ApplyBeginEventArgs> ApplyBegin;
        public event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;
        public event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;
        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<ExecuteMsiMessageEventArgs> ExecuteMsiMessage;
        public event EventHandler<ExecuteProcessCancelEventArgs> ExecuteProcessCancel;
        public event EventHandler<ExecutePackageCompleteEventArgs> ExecutePackageComplete;
        public event EventHandler<RollbackMsiTransactionBeginEventArgs> RollbackMsiTransactionBegin;
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
        public event EventHandler<DestroyEventArgs> Destroy;
        public event EventHandler<ErrorEventArgs> Error;

        protected internal abstract void Run();

        protected internal virtual void OnCreate(CreateEventArgs args)
        {
            engine = args.Engine;
        }

        /// <summary>
        /// The body is empty and this stub declares no Shutdown event, unlike WiX, whose OnShutdown
        /// raises one for subscribers; here only an override that sets args.Action can ask for a
        /// restart, and ManagedBootstrapperApplication.Run then only logs it.
        /// </summary>
        protected internal virtual void OnShutdown(ShutdownEventArgs args)
        {
        }

        protected internal virtual void OnError(ErrorEventArgs args) => Error?.Invoke(this, args);

        protected internal virtual void OnDestroy(DestroyEventArgs args) => Destroy?.Invoke(this, args);

        protected internal virtual void OnDetectMsiFeature(DetectMsiFeatureEventArgs args) => DetectMsiFeature?.Invoke(this, args);

        protected internal virtual void OnDetectRelatedBundlePackage(DetectRelatedBundlePackageEventArgs args) => DetectRelatedBundlePackage?.Invoke(this, args);

        protected internal virtual void OnDetectComplete(DetectCompleteEventArgs args) => DetectComplete?.Invoke(this, args);

        protected internal virtual void OnPlanMsiPackage(PlanMsiPackageEventArgs args) => PlanMsiPackage?.Invoke(this, args);

        protected internal virtual void OnPlanMsiFeature(PlanMsiFeatureEventArgs args) => PlanMsiFeature?.Invoke(this, args);

        protected internal virtual void OnPlanComplete(PlanCompleteEventArgs args) => PlanComplete?.Invoke(this, args);

        protected internal virtual void OnApplyBegin(ApplyBeginEventArgs args) => ApplyBegin?.Invoke(this, args);

        protected internal virtual void OnExecutePackageBegin(ExecutePackageBeginEventArgs args) => ExecutePackageBegin?.Invoke(this, args);

        protected internal virtual void OnExecuteProgress(ExecuteProgressEventArgs args) => ExecuteProgress?.Invoke(this, args);

        protected internal virtual void OnProgress(ProgressEventArgs args) => Progress?.Invoke(this, args);

        protected internal virtual void OnExecuteMsiMessage(ExecuteMsiMessageEventArgs args) => ExecuteMsiMessage?.Invoke(this, args);

        protected internal virtual void OnExecuteProcessCancel(ExecuteProcessCancelEventArgs args) => ExecuteProcessCancel?.Invoke(this, args);

        protected internal virtual void OnExecutePackageComplete(ExecutePackageCompleteEventArgs args) => ExecutePackageComplete?.Invoke(this, args);

        protected internal virtual void OnRollbackMsiTransactionBegin(RollbackMsiTransactionBeginEventArgs args) => RollbackMsiTransactionBegin?.Invoke(this, args);

        protected internal virtual void OnApplyComplete(ApplyCompleteEventArgs args) => ApplyComplete?.Invoke(this, args);
    }
}
