// Stand-in for the WiX Burn engine's managed BA API: the event arguments the setup reads or sets.
using System;
using System.Collections.Generic;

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

    public class ShutdownEventArgs : EventArgs
    {
        public BOOTSTRAPPER_SHUTDOWN_ACTION Action { get; set; }
    }

    public class DestroyEventArgs : EventArgs
    {
        public bool Reload { get; internal set; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public string ErrorMessage { get; internal set; }

        public int ErrorCode { get; internal set; }

        public string ErrorType { get; internal set; }
    }

    public class DetectMsiFeatureEventArgs : EventArgs
    {
        public string PackageId { get; internal set; }

        public string FeatureId { get; internal set; }

        public FeatureState State { get; internal set; }
    }

    public class DetectRelatedBundlePackageEventArgs : EventArgs
    {
        public string PackageId { get; internal set; }

        public string Version { get; internal set; }

        public string RelationType { get; internal set; }
    }

    public class DetectCompleteEventArgs : EventArgs
    {
        public int Status { get; internal set; }
    }

    public class PlanMsiPackageEventArgs : EventArgs
    {
        public string PackageId { get; internal set; }

        public LaunchAction Action { get; internal set; }

        public string ActionMsiProperty { get; internal set; }
    }

    /// <summary>
    /// WiX also gives the engine's RecommendedState and a Cancel flag here; in this stub a handler
    /// sees only the State it may set.
    /// </summary>
    public class PlanMsiFeatureEventArgs : EventArgs
    {
        public string PackageId { get; internal set; }

        public string FeatureId { get; internal set; }

        public FeatureState State { get; set; }
    }

    public class PlanCompleteEventArgs : EventArgs
    {
        public int Status { get; internal set; }
    }

    public class ApplyBeginEventArgs : EventArgs
    {
        public int PhaseCount { get; internal set; }
    }

    /// <summary>
    /// Only the package id is carried; WiX's version also has a Cancel flag a handler can set to
    /// stop the package, which this stub lacks.
    /// </summary>
    public class ExecutePackageBeginEventArgs : EventArgs
    {
        public string PackageId { get; internal set; }
    }

    public class ExecuteProgressEventArgs : EventArgs
    {
        public string PackageId { get; internal set; }

        public int ProgressPercentage { get; internal set; }

        public int OverallPercentage { get; internal set; }

        public bool Cancel { get; set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public int ProgressPercentage { get; internal set; }

        public int OverallPercentage { get; internal set; }

        public bool Cancel { get; set; }
    }

    public class ExecuteMsiMessageEventArgs : EventArgs
    {
        public string PackageId { get; internal set; }

        public InstallMessage MessageType { get; internal set; }

        public string Message { get; internal set; }

        public IList<string> Data { get; internal set; }

        public Result Result { get; set; }
    }

    public class ExecuteProcessCancelEventArgs : EventArgs
    {
        public string PackageId { get; internal set; }
    }

    public class ExecutePackageCompleteEventArgs : EventArgs
    {
        public string PackageId { get; internal set; }
    }

    public class RollbackMsiTransactionBeginEventArgs : EventArgs
    {
        public string TransactionId { get; internal set; }
    }

    public class ApplyCompleteEventArgs : EventArgs
    {
        public int Status { get; internal set; }

        public ApplyRestart Restart { get; internal set; }
    }
}
