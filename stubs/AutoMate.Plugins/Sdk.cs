// Stand-in for AutoMate's plug-in SDK (AutoMate, the host, is not rebuilt): only the types and members
// that the Active Directory plug-in calls, plus what a host needs to run one step and read its results.
using System;
using System.Collections.Generic;

namespace AutoMate.Plugins
{
    public class AutoMateException : Exception
    {
        public AutoMateException(string message) : base(message) { }
    }

    public class ActivityException : AutoMateException
    {
        public Enum Code { get; }

        public ActivityException(Enum code, string format, params object[] args) : base(string.Format(format, args))
        {
            Code = code;
        }
    }

    public class PluginAttribute : Attribute
    {
        public Type DefinedBy { get; set; }
    }
}

namespace AutoMate.Plugins.Types
{
    public class DataSet : System.Data.DataTable { }
}

namespace AutoMate.Plugins.Runtime
{
    public class AmAbortException : Exception { }

    public class AmRuntime { }

    public class ActivityRuntimeAttribute : Attribute
    {
        public Type Executes { get; set; }
    }

    public class ExecuteArgs
    {
        public object Binder { get; set; }
    }

    public class EvaluateArgs : ExecuteArgs { }

    public abstract class ActivityRuntime
    {
        public List<string> LogLines { get; } = new List<string>();
        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>();
        public Dictionary<string, Types.DataSet> Datasets { get; } = new Dictionary<string, Types.DataSet>();
        public int Progress { get; set; }
        public bool IsTaskAborting { get; set; }

        /// <summary>The host runs the step with the binder that holds its settings.</summary>
        public virtual void Run(object binder)
        {
            ExecuteStep(new ExecuteArgs { Binder = binder });
        }

        protected virtual void ExecuteStep(ExecuteArgs args) { }

        protected void Log(string format, params object[] args)
        {
            LogLines.Add(string.Format(format, args));
        }

        /// <summary>The host keeps credentials encrypted; here they are stored as plain text.</summary>
        protected string GetCredentialValue(string value)
        {
            return value;
        }

        protected string ExpandAutoMateString(string value)
        {
            return value;
        }

        protected void UpdateVariable(string name, object value)
        {
            Variables[name] = value;
        }

        protected void CreateDataset(string name, Types.DataSet dataset)
        {
            Datasets[name] = dataset;
        }

        public void PumpMessages() { }
    }

    public abstract class ConditionalActivityRuntime : ActivityRuntime
    {
        public bool? Result { get; private set; }

        public override void Run(object binder)
        {
            Result = Evaluate(new EvaluateArgs { Binder = binder });
        }

        protected abstract bool Evaluate(EvaluateArgs args);
    }
}
