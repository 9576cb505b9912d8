using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Selenium;

namespace Branonor.RemoteLaunch.Engines.Selenium1
{
    /// <summary>
    /// Represents a .NET Selenium client wrapper
    /// </summary>
    /// <remarks>
    /// Supports Selenium C# 1.0+
    /// </remarks>
    public class SeleniumClient
    {
        public SeleniumClient()
        {

        }

        /// <summary>
        /// Used for enterprise logging
        /// </summary>
        public EventLog ApplicationLog
        {
            get;
            set;
        }

        /// <summary>
        /// Used to execute an array of Selenium commands
        /// </summary>
        /// <param name="commands">List of commands</param>
        /// <returns>Overall status of execution</returns>
        /// <exception cref="Exception">If there are issues fetching the commands</exception>
        public SeleniumCommand.CommandExecutionStatus ExecuteTest(List<SeleniumCommand> commands)
        {
            //Get the basic connection settings
            string serverHost = Properties.Settings.Default.ServerHost;
            // Settings are read on each call, so values saved from the panel take effect on the
            // next run.
            int serverPort = Properties.Settings.Default.ServerPort;
            string browserString = Properties.Settings.Default.BrowserString;
            string browserURL = Properties.Settings.Default.BrowserURL;

            //Used for User Extensions - if not needed use 'DefaultSelenium'
            DefaultSelenium sel;
            //Uses Selenium User Extensions
            if (Properties.Settings.Default.EnableUserExtensions)
            {
                HttpCommandProcessor proc = new HttpCommandProcessor(serverHost, serverPort, browserString, browserURL);
                sel = new DefaultSelenium(proc);
            }
            else
            {
                sel = new DefaultSelenium(serverHost, serverPort, browserString, browserURL);
            }

            // The finally stops the browser session whether the commands finish, a command throws,
            // or starting fails.
            try
            {
                //Start the selenium session
                sel.Start();

                // Starts as OK and switches to Failure on the first failed command; it never
                // switches back.
                SeleniumCommand.CommandExecutionStatus overallStatus = SeleniumCommand.CommandExecutionStatus.OK;

                //We want to get the result of the command
                foreach (SeleniumCommand command in commands)
                {
                    // Only SeleniumException is caught per command, so one failing step doesn't
                    // stop the rest; any other exception ends the whole run.
                    try
                    {
                        //Prepare the parameters
                        List<string> parameters = new List<string>();
                        // A blank target or value is left out, so with a blank target the value is
                        // sent as the first argument.
                        if (!string.IsNullOrWhiteSpace(command.Target))
                        {
                            parameters.Add(command.Target);
                        }
                        if (!string.IsNullOrWhiteSpace(command.Value))
                        {
                            parameters.Add(command.Value);
                        }
                        command.Result = sel.Processor.DoCommand(command.Command, parameters.ToArray());
                        command.Status = SeleniumCommand.CommandExecutionStatus.OK;
                    }
                    catch (SeleniumException se)
                    {
                        command.Result = se.Message;
                        command.Status = SeleniumCommand.CommandExecutionStatus.Failure;
                        overallStatus = SeleniumCommand.CommandExecutionStatus.Failure;
                    }
                }

                return overallStatus;
            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                //Finish the selenium session
                sel.Stop();
            }
        }
    }
}
