using System;

namespace Branonor.RemoteLaunch.Engines.Selenium1
{
    /// <summary>
    /// Represents a single Selenium command (command, target, value) and the result of executing it
    /// </summary>
    public class SeleniumCommand
    {
        /// <summary>
        /// The outcome of executing a command
        /// </summary>
        public enum CommandExecutionStatus
        {
            OK,
            Failure
        }

        public string Command
        {
            get;
            set;
        }

        public string Target
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        /// <summary>
        /// The reply from the server, or the message of the SeleniumException
        /// </summary>
        public string Result
        {
            get;
            set;
        }

        public CommandExecutionStatus Status
        {
            get;
            set;
        }

        /// <summary>
        /// One line of the run's stack trace
        /// </summary>
        public override string ToString()
        {
            return Command + "|" + Target + "|" + Value + " - " + Status + ": " + Result;
        }
    }
}
