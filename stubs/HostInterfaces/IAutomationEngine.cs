// Stand-in for the host program's interfaces: the host that loads automation engines hands these in.
using System;
using System.Diagnostics;
using System.Windows;
using Branonor.RemoteLaunch.Interfaces.DataObjects;

namespace Branonor.RemoteLaunch.Interfaces
{
    public enum EngineStatus
    {
        Ready,
        Busy,
        Error
    }

    /// <summary>
    /// What the host calls on an automation engine
    /// </summary>
    public interface IAutomationEngine
    {
        string ExtensionAuthor { get; }
        Guid ExtensionID { get; }
        string ExtensionName { get; }
        string ExtensionToken { get; }
        string ExtensionVersion { get; }
        UIElement SettingsPanel { get; set; }
        AutomatedTestRun StartExecution(AutomatedTestRun automatedTestRun);
        EngineStatus Status { get; }
    }

    /// <summary>
    /// Base class of the automation engines
    /// </summary>
    public abstract class AutomationEngine : IAutomationEngine
    {
        protected EngineStatus status;
        protected EventLog applicationLog;

        public abstract string ExtensionAuthor { get; }
        public abstract Guid ExtensionID { get; }
        public abstract string ExtensionName { get; }
        public abstract string ExtensionToken { get; }
        public abstract string ExtensionVersion { get; }
        public abstract UIElement SettingsPanel { get; set; }
        public abstract AutomatedTestRun StartExecution(AutomatedTestRun automatedTestRun);

        public EngineStatus Status
        {
            get { return this.status; }
        }

        /// <summary>
        /// Writes to the host's application log, or to standard error when the host set none
        /// </summary>
        public void LogEvent(string message, EventLogEntryType type)
        {
            if (this.applicationLog != null)
            {
                this.applicationLog.WriteEntry(message, type);
            }
            else
            {
                Console.Error.WriteLine(type + ": " + message);
            }
        }
    }
}
