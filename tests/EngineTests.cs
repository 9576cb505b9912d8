using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Branonor.RemoteLaunch.Engines.Selenium1;
using Branonor.RemoteLaunch.Interfaces;
using Branonor.RemoteLaunch.Interfaces.DataObjects;
using Selenium.Server;
using Xunit;

namespace Tests
{
    // Each test starts the stand-in RC server on the engine's default port, localhost:4444.
    public class EngineTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so the engine and its Status are shared
        /// only by the runs of one test, which AssertFailsWithError relies on.
        /// </summary>
        private readonly SeleniumEngine engine = new SeleniumEngine();

        private AutomatedTestRun Run(AutomatedTestRun run, bool withServer = true)
        {
            // Built even when withServer is false but then never started, so nothing from this
            // test answers on the port.
            SeleniumServer server = new SeleniumServer(4444);
            if (withServer)
            {
                server.Start();
            }
            try
            {
                return engine.StartExecution(run);
            }
            finally
            {
                // Stopping in finally frees the port for the next run even when the engine throws.
                if (withServer)
                {
                    server.Stop();
                }
            }
        }

        private static AutomatedTestRun PipeRun(string script, params TestRunParameter[] parameters)
        {
            // Type stays File, the enum's first value, and the script goes in as bytes; the test
            // name expected later is login, the file name without its extension.
            return new AutomatedTestRun { FilenameOrUrl = "login.txt", TestScript = Encoding.UTF8.GetBytes(script), Parameters = parameters.ToList() };
        }

        private AutomatedTestRun HtmlRun(string html, string user = "bob")
        {
            // A fresh name in the temp folder keeps runs from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
            File.WriteAllText(file, html);
            try
            {
                return Run(new AutomatedTestRun { Type = AutomatedTestRun.AttachmentType.URL, FilenameOrUrl = file, Parameters = new List<TestRunParameter> { new TestRunParameter { Name = "user", Value = user } } });
            }
            finally
            {
                // The engine must have closed the script: an exclusive open fails while it is held.
                using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                File.Delete(file);
            }
        }

        [Fact]
        public void PipeScriptRunsEveryLineAndFailsOnARefusedStep()
        {
            AutomatedTestRun run = Run(PipeRun("open|/login\r\ntype|id=user|${user}\n\ngetValue|id=user\nfrobnicate|x\ntype|id=q|a\\|b\ngetValue|id=q\ngetLocation",
                new TestRunParameter { Name = "user", Value = "bob" }));

            Assert.Equal(TestRun.TestStatusEnum.Failed, run.ExecutionStatus);
            Assert.Equal("Tests completed with 6 successful commands and 1 failures.", run.RunnerMessage);
            string[] lines = run.RunnerStackTrace.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(7, lines.Length);
            Assert.Contains("OK,bob", lines[2]);
            Assert.Contains("Failure", lines[3]);
            Assert.Contains("Unknown command: 'frobnicate'", lines[3]);
            Assert.Contains("OK,a|b", lines[5]);
            Assert.Contains("OK,http://www.google.com/login", lines[6]);
            Assert.Equal("Selenium-RC 1.0 Automation Engine", run.RunnerName);
            Assert.Equal("login", run.RunnerTestName);
            Assert.Equal(EngineStatus.Ready, engine.Status);
        }

        [Fact]
        public void SeleniumIdeHtmlScriptRunsAgainstItsBaseUrl()
        {
            // The title row in thead is not counted, leaving four commands from tbody.
            // selenium.base gives the URL that /login is resolved against, &amp; in a cell is
            // decoded, and the getLocation trace line ends right after the URL.
            AutomatedTestRun run = HtmlRun(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Strict//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd"">
<html xmlns=""http://www.w3.org/1999/xhtml"" xml:lang=""en"" lang=""en"">
<head>
<link rel=""selenium.base"" href=""http://localhost:8080/"" />
<title>login</title>
</head>
<body>
<table>
<thead><tr><td rowspan=""1"" colspan=""3"">login</td></tr></thead>
<tbody>
<tr><td>open</td><td>/login</td><td></td></tr>
<tr><td>type</td><td>id=user</td><td>${user} &amp; co</td></tr>
<tr><td>getValue</td><td>id=user</td><td>&nbsp;</td></tr>
<tr><td>getLocation</td><td></td><td></td></tr>
</tbody></table>
</body>
</html>");

            Assert.Equal(TestRun.TestStatusEnum.Passed, run.ExecutionStatus);
            Assert.Equal("Tests completed with 4 successful commands and 0 failures.", run.RunnerMessage);
            Assert.Contains("OK,bob & co", run.RunnerStackTrace);
            Assert.Contains("OK,http://localhost:8080/login" + Environment.NewLine, run.RunnerStackTrace);
        }

        [Fact]
        public void LooseHtmlScriptRunsItsRows()
        {
            // Capital tags with no end tags, unquoted and bare attributes, void META, LINK, BR and
            // INPUT, and a header row of TH cells. Three commands are expected, the base path /app
            // is kept when /start is added to it, and the three entities decode to café & A.
            AutomatedTestRun run = HtmlRun(@"<HTML><HEAD><TITLE>Loose</TITLE><META NAME=author CONTENT=me>
<LINK REL=selenium.base HREF=http://localhost:9090/app></HEAD>
<BODY><P>Hand-written<BR>
<TABLE BORDER=1>
<TR><TH>Command<TH>Target<TH>Value
<TR><TD>open<TD>/start
<TR><TD>type<TD>name=q<TD>caf&eacute; &#38; &#x41;
<TR><TD><INPUT TYPE=checkbox checked>getValue<TD>name=q
</TABLE>");

            Assert.Equal(TestRun.TestStatusEnum.Passed, run.ExecutionStatus);
            Assert.Equal("Tests completed with 3 successful commands and 0 failures.", run.RunnerMessage);
            Assert.Contains("open|http://localhost:9090/app/start|", run.RunnerStackTrace);
            Assert.Contains("OK,café & A", run.RunnerStackTrace);
        }

        /// <summary>
        /// A good run comes first, so the engine is Ready whatever an earlier call left. ThrowsAny
        /// also accepts subclasses of T, and the exception is returned for further checks.
        /// </summary>
        private T AssertFailsWithError<T>(Func<AutomatedTestRun> run) where T : Exception
        {
            Run(PipeRun("open|/"));
            Assert.Equal(EngineStatus.Ready, engine.Status);
            T exception = Assert.ThrowsAny<T>(() => run());
            Assert.Equal(EngineStatus.Error, engine.Status);
            return exception;
        }

        [Fact]
        public void FailedRunsLeaveTheEngineInError()
        {
            // In order: an empty script, a missing file, HTML cut off inside a quoted attribute
            // value, and a run with no server to answer.
            AssertFailsWithError<ApplicationException>(() => Run(PipeRun("")));
            AssertFailsWithError<FileNotFoundException>(() => Run(new AutomatedTestRun { Type = AutomatedTestRun.AttachmentType.URL, FilenameOrUrl = "/no/such/script.html" }));
            SgmlParseException cut = AssertFailsWithError<SgmlParseException>(() => HtmlRun("<html><body><table>\n<tr><td>open</td>\n<td class=\"x"));
            Assert.Contains("line 3", cut.EntityContext);
            AssertFailsWithError<Exception>(() => Run(PipeRun("open|/"), false));
        }
    }
}
