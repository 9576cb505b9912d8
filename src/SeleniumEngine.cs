using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

using Branonor.RemoteLaunch.Interfaces;
using Branonor.RemoteLaunch.Interfaces.DataObjects;

namespace Branonor.RemoteLaunch.Engines.Selenium1
{
    /// <summary>
    /// Represents a .NET-based Selenium automation engine that uses the Selenium-RC server to execute manual tests that use the
    /// Selenium command syntax
    /// </summary>
    public class SeleniumEngine : AutomationEngine, IAutomationEngine
    {
        private const string CLASS_NAME = "SeleniumEngine";

        #region Private Constants
        private const string AUTOMATION_ENGINE_TOKEN = "Selenium1";
        private const string AUTOMATION_ENGINE_VERSION = "3.0.0";
        #endregion

        //Debugging / Trace Settings
        private bool TRACE_LOGGING_ENABLED = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public SeleniumEngine()
        {
            this.status = EngineStatus.Ready;
        }

        #region IAutomationEngine Members

        #region Extension Properties

        /// <summary>
        /// The name of the author of the automation engine
        /// </summary>
        public override string ExtensionAuthor
        {
            get
            {
                return "Branonor Corporation";
            }
        }

        /// <summary>
        /// The unique GUID of the extension
        /// </summary>
        public override Guid ExtensionID
        {
            get
            {
                return new Guid("{2559A34B-88EE-48D1-8CB5-9202B1D0DAAF}");
            }
        }

        /// <summary>
        /// The name of the extension
        /// </summary>
        public override string ExtensionName
        {
            get
            {
                return "Selenium-RC 1.0 Automation Engine";
            }
        }

        /// <summary>
        /// The short name/token we can use for this extension for identification purposes
        /// </summary>
        public override string ExtensionToken
        {
            get
            {
                return AUTOMATION_ENGINE_TOKEN;
            }
        }

        /// <summary>
        /// The version number of the automation engine
        /// </summary>
        public override string ExtensionVersion
        {
            get
            {
                return AUTOMATION_ENGINE_VERSION;
            }
        }

        /// <summary>
        /// An (optional) settings panel that is displayed to the user
        /// </summary>
        public override UIElement SettingsPanel
        {
            get
            {
                // Each read builds a new panel filled from the stored settings, so unsaved edits
                // on an earlier panel are not carried over.
                return new SeleniumSettings();
            }
            set
            {
                // Only the SeleniumSettings panel handed out by the getter is accepted; any other
                // element makes this cast throw InvalidCastException.
                SeleniumSettings panel = (SeleniumSettings)value;
                panel.SaveSettings();
            }
        }

        #endregion

        /// <summary>
        /// Starts the execution of the automated test script
        /// </summary>
        /// <param name="automatedTestRun">The test run to execute</param>
        /// <returns>The updated test run</returns>
        /// <exception cref="ApplicationException">If there are any problems executing the test script</exception>
        public override AutomatedTestRun StartExecution(AutomatedTestRun automatedTestRun)
        {
            // Busy is set before the try and the catch sets Error, so the status returns to Ready
            // only when the whole run completes.
            this.status = EngineStatus.Busy;

            try
            {
                SeleniumClient client = new SeleniumClient();
                if (TRACE_LOGGING_ENABLED)
                {
                    LogEvent("Starting test execution", EventLogEntryType.Information);
                }

                client.ApplicationLog = this.applicationLog;
                List<SeleniumCommand> commands = new List<SeleniumCommand>();

                // URL runs read an HTML table script from disk; every other type reads
                // pipe-separated lines from TestScript.
                if (automatedTestRun.Type == AutomatedTestRun.AttachmentType.URL)
                {
                    /* HTML */
                    //This is an HTML-based Selenium 'script'

                    string filename = automatedTestRun.FilenameOrUrl;
                    //DE-PARAMETERIZE THE FILENAME FIRST
                    filename = filename.Replace("[MyDocuments]", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                    filename = filename.Replace("[CommonDocuments]", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
                    filename = filename.Replace("[DesktopDirectory]", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                    filename = filename.Replace("[ProgramFiles]", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                    filename = filename.Replace("[ProgramFilesX86]", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));


                    // The existence check runs on the path after placeholder replacement, e.g.
                    // "[MyDocuments]\login.html" becomes the user's documents folder plus
                    // "\login.html". Placeholder matching is case-sensitive.
                    if (File.Exists(filename))
                    {
                        //First need to load the HTML file into an XMLDoc and strip out various elements
                        StreamReader sr = File.OpenText(filename);
                        SgmlReader sgmlReader = new SgmlReader();
                        sgmlReader.DocType = "HTML";
                        sgmlReader.WhitespaceHandling = WhitespaceHandling.All;
                        // Names are folded to lower case so the lower-case XPath expressions below
                        // match tags written in any case.
                        sgmlReader.CaseFolding = CaseFolding.ToLower;
                        sgmlReader.InputStream = sr;
                        // No DTD is fetched, and with the null XmlResolver below, loading does not
                        // pull in external resources.
                        sgmlReader.ResolveDtds = false;

                        XmlDocument htmlDoc = new XmlDocument();
                        htmlDoc.PreserveWhitespace = false;
                        htmlDoc.XmlResolver = null;
                        using (sr) htmlDoc.Load(sgmlReader);

                        //Need to strip any namespace or we get an issue due to some non-valid xml characters being present
                        if (htmlDoc.DocumentElement.NamespaceURI.Length > 0)
                        {
                            // Unprefixed XPath steps such as "//table/tr" only match elements in
                            // no namespace, so the default namespace is cleared and the document
                            // is reparsed from its text.
                            htmlDoc.DocumentElement.SetAttribute("xmlns", "");
                            XmlDocument d2 = new XmlDocument();

                            // XML of doc (you can only call this once)
                            d2.LoadXml(htmlDoc.OuterXml);

                            // Overwrite original
                            htmlDoc = d2;
                        }

                        if (TRACE_LOGGING_ENABLED)
                        {
                            LogEvent("XML Document loaded", EventLogEntryType.Information);
                            // While tracing is on, the whole parsed document is written to the log
                            // at Warning level on every run.
                            LogEvent(htmlDoc.OuterXml, EventLogEntryType.Warning);
                        }

                        //Then select out the TR elements
                        XmlNodeList rowNodes = htmlDoc.SelectNodes("//table/tr");
                        string baseUrl = "";

                        //First Get The base Href
                        XmlNode baseUrlNode = htmlDoc.SelectSingleNode("/html/head/link");
                        // Only the first link under head is checked, and its href is used only
                        // when that link has rel="selenium.base".
                        if (baseUrlNode != null && baseUrlNode.Attributes["rel"] != null &&
                            baseUrlNode.Attributes["rel"].InnerText == "selenium.base" &&
                            baseUrlNode.Attributes["href"] != null)
                        {
                            baseUrl = baseUrlNode.Attributes["href"].InnerText;
                        }

                        // Falls back to rows under tbody when no tr is a direct child of a table.
                        if (rowNodes == null || rowNodes.Count == 0)
                        {
                            //Try without the TR's
                            rowNodes = htmlDoc.SelectNodes("//table/tbody/tr");
                        }

                        if (rowNodes != null)
                        {
                            if (TRACE_LOGGING_ENABLED)
                            {
                                LogEvent("XML TR Nodes found (" + rowNodes.Count + ")", EventLogEntryType.Information);
                            }
                            foreach (XmlNode rowNode in rowNodes)
                            {
                                XmlNodeList columnNodes = rowNode.SelectNodes("td");
                                // Rows without td cells, such as header rows made of th cells, add
                                // no command.
                                if (columnNodes != null && columnNodes.Count > 0)
                                {
                                    //Populate the command object
                                    SeleniumCommand seleniumCommand = new SeleniumCommand();
                                    // In HTML scripts the command cell is never de-parameterized;
                                    // only non-blank target and value cells are.
                                    seleniumCommand.Command = columnNodes[0].InnerText.Trim().Replace("&nbsp;", "");

                                    //Target
                                    if (columnNodes.Count > 1 && !string.IsNullOrWhiteSpace(columnNodes[1].InnerText))
                                    {
                                        seleniumCommand.Target = columnNodes[1].InnerText.Trim().Replace("&nbsp;", "");
                                        //De-parameterize the value if specified
                                        if (automatedTestRun.Parameters != null)
                                        {
                                            foreach (TestRunParameter parameter in automatedTestRun.Parameters)
                                            {
                                                // Each "${name}" token is replaced in parameter
                                                // order, e.g. parameter user=bob turns "${user}"
                                                // into "bob". A token inside a replaced value is
                                                // only replaced if its parameter comes later in the
                                                // list.
                                                seleniumCommand.Target = seleniumCommand.Target.Replace(CreateParameterToken(parameter.Name), parameter.Value);
                                            }
                                        }
                                    }

                                    //Value
                                    if (columnNodes.Count > 2 && !string.IsNullOrWhiteSpace(columnNodes[2].InnerText))
                                    {
                                        seleniumCommand.Value = columnNodes[2].InnerText.Trim().Replace("&nbsp;", "");
                                        //De-parameterize the value if specified
                                        if (automatedTestRun.Parameters != null)
                                        {
                                            foreach (TestRunParameter parameter in automatedTestRun.Parameters)
                                            {
                                                seleniumCommand.Value = seleniumCommand.Value.Replace(CreateParameterToken(parameter.Name), parameter.Value);
                                            }
                                        }
                                    }

                                    //Need to de-parameterize the url command using the base URL if we have one (to allow relative paths)
                                    if (seleniumCommand.Command == "open" && !string.IsNullOrEmpty(baseUrl))
                                    {
                                        if (baseUrl[baseUrl.Length - 1] == '/' && seleniumCommand.Target.Length > 0 && seleniumCommand.Target[0] == '/')
                                        {
                                            seleniumCommand.Target = baseUrl + seleniumCommand.Target.Substring(1);
                                        }
                                        else
                                        {
                                            seleniumCommand.Target = baseUrl + seleniumCommand.Target;
                                        }
                                    }


                                    if (TRACE_LOGGING_ENABLED)
                                    {
                                        LogEvent("Executing command: " + seleniumCommand.Command +
                                            " with target=" + seleniumCommand.Target +
                                            " and value=" + seleniumCommand.Value, EventLogEntryType.Information);
                                    }

                                    //Add to the list of commands to execute
                                    commands.Add(seleniumCommand);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A missing script file ends the run through the catch below, which logs
                        // it and sets the engine to Error.
                        throw new FileNotFoundException("Unable to find a Selenium test at " + filename);
                    }
                }
                else
                {
                    /* TSV EXPORT */
                    //This is a Selenium TSV export
                    if (automatedTestRun.TestScript == null || automatedTestRun.TestScript.Length == 0)
                    {
                        // A null or empty script is rejected before any decoding or server session
                        // starts.
                        throw new ApplicationException("The provided test script is empty, aborting test execution");
                    }

                    //Next we need to go through the commands
                    string script = Encoding.UTF8.GetString(automatedTestRun.TestScript);

                    //Chop the script into separate lines
                    string[] scriptLines = Regex.Split(script, @"\n|\r");
                    // Splitting on either \r or \n leaves an empty entry between the two
                    // characters of a CRLF; the blank-line check below skips it along with truly
                    // empty lines.
                    foreach (string scriptLine in scriptLines)
                    {
                        //Each line consists of a command, target and value (separated by |)
                        string scriptLineModified = scriptLine;

                        if (!string.IsNullOrWhiteSpace(scriptLineModified))
                        {
                            if (TRACE_LOGGING_ENABLED)
                            {
                                LogEvent("Executing command string: " + scriptLineModified, EventLogEntryType.Information);
                            }
                            //De-parameterize first
                            if (automatedTestRun.Parameters != null)
                            {
                                foreach (TestRunParameter parameter in automatedTestRun.Parameters)
                                {
                                    // Tokens are replaced in the whole line before it is split, so
                                    // the command is de-parameterized too, and a value containing
                                    // "|" adds fields.
                                    scriptLineModified = scriptLineModified.Replace(CreateParameterToken(parameter.Name), parameter.Value);
                                }
                                if (TRACE_LOGGING_ENABLED)
                                {
                                    LogEvent("Executing de-parameterized command string: " + scriptLineModified, EventLogEntryType.Information);
                                }
                            }

                            SeleniumCommand command = new SeleniumCommand();

                            List<string> splitScriptLine = Split(scriptLineModified, '|', '\\').ToList(); //Used to see the 3 text items, handles the escape string
                            // The split always yields at least one item, so index 0 exists; items
                            // past the third are ignored.
                            command.Command = splitScriptLine[0];
                            if (splitScriptLine.Count > 1)
                            {
                                command.Target = splitScriptLine[1];
                            }
                            if (splitScriptLine.Count > 2)
                            {
                                command.Value = splitScriptLine[2];
                            }
                            if (TRACE_LOGGING_ENABLED)
                            {
                                LogEvent("Executing command: " + command.Command +
                                    " with target=" + command.Target +
                                    " and value=" + command.Value, EventLogEntryType.Information);
                            }

                            commands.Add(command);
                        }
                    }                  
                }

                //Now we run the commands
                DateTime startDate = DateTime.Now;
                // The timing covers the whole server session, including starting and stopping the
                // browser.
                SeleniumCommand.CommandExecutionStatus commandsStatus = client.ExecuteTest(commands);
                DateTime endDate = DateTime.Now;

                //Now we need to update the test run
                if (string.IsNullOrEmpty(automatedTestRun.RunnerName))
                {
                    // A runner name already supplied by the caller is kept.
                    automatedTestRun.RunnerName = this.ExtensionName;
                }
                // Uses the raw FilenameOrUrl, placeholders included, for both script types; e.g.
                // "[MyDocuments]\login.html" gives "login".
                automatedTestRun.RunnerTestName = Path.GetFileNameWithoutExtension(automatedTestRun.FilenameOrUrl);

                //Update the various properties
                TestRun.TestStatusEnum testStatus;
                // The run passes only when every command returned OK; a single failed command
                // fails the run.
                if (commandsStatus == SeleniumCommand.CommandExecutionStatus.OK)
                {
                    testStatus = TestRun.TestStatusEnum.Passed;
                }
                else
                {
                    testStatus = TestRun.TestStatusEnum.Failed;
                }

                //We create a 'stacktrace' containing details of each command
                StringBuilder stackTrace = new StringBuilder();
                int successCount = 0;
                int failureCount = 0;
                // Every parsed command is counted, since the client keeps executing after a
                // command fails.
                foreach (SeleniumCommand command in commands)
                {
                    stackTrace.AppendLine(command.ToString());
                    if (command.Status == SeleniumCommand.CommandExecutionStatus.OK)
                    {
                        successCount++;
                    }
                    else
                    {
                        failureCount++;
                    }
                }

                //Now update the test run
                automatedTestRun.StartDate = startDate;
                automatedTestRun.EndDate = endDate;
                automatedTestRun.ExecutionStatus = testStatus;
                automatedTestRun.RunnerMessage = "Tests completed with " + successCount + " successful commands and " + failureCount + " failures.";
                automatedTestRun.RunnerStackTrace = stackTrace.ToString();
                this.status = EngineStatus.Ready;

                return automatedTestRun;
            }
            catch (Exception exception)
            {
                // Logged here with the stack trace, then passed on to the caller with the status
                // left at Error.
                this.LogEvent(exception.Message + " (" + exception.StackTrace + ")", EventLogEntryType.Error);
                this.status = EngineStatus.Error;
                throw exception;
            }
        }
        #endregion               

        #region Helper Functions

        /// <summary>
        /// Converts the name of a parameter into the raw text token we search for
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public static string CreateParameterToken(string parameterName)
        {
            // E.g. "user" gives "${user}"; matching against the script text is exact and
            // case-sensitive.
            return "${" + parameterName + "}";
        }

        /// <summary>
        /// Splits an input string into an array of substrings using the specified separator character.
        /// Items can be escaped using the \ character
        /// </summary>
        /// <param name="input">The input string to be split</param>
        /// <param name="separator">The delimiter character</param>
        /// <param name="escapeCharacter">The escape character</param>
        /// <returns></returns>
        public static IEnumerable<string> Split(string input, char separator, char escapeCharacter)
        {
            // A piece ending in the escape character loses that character and is joined, with the
            // separator it escaped, to the piece after it instead of being yielded alone. A trailing separator gives an empty
            // last item, e.g. "open|/home|" yields "open", "/home" and "".
            string[] rawString = input.Split(separator);

            StringBuilder builder = null;


            foreach (string oneString in rawString)
            {
                if (oneString.EndsWith(escapeCharacter.ToString()))
                {
                    if (builder == null)
                        builder = new StringBuilder();

                    builder.Append(oneString, 0, oneString.Length - 1).Append(separator);
                    continue;
                }

                if (builder == null)
                    yield return oneString;

                else
                {
                    builder.Append(oneString);
                    yield return builder.ToString();
                    builder = null;
                }
            }

            // If the last piece ends in the escape character, what has been gathered is still
            // yielded, without a separator after it.
            if (builder != null)
                yield return builder.ToString(0, builder.Length - 1);
        }
        #endregion
    }
}
