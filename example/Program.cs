// Does the host's part: loads the engine, hands it one test run and prints what the engine reports.
// Usage: dotnet run --project example -- <script file> [name=value ...]
using System;
using System.Collections.Generic;
using System.IO;
using Branonor.RemoteLaunch.Engines.Selenium1;
using Branonor.RemoteLaunch.Interfaces.DataObjects;

AutomatedTestRun run = new AutomatedTestRun { FilenameOrUrl = args[0], Parameters = new List<TestRunParameter>() };
if (args[0].EndsWith(".html") || args[0].EndsWith(".htm"))
{
    run.Type = AutomatedTestRun.AttachmentType.URL;
}
else
{
    run.TestScript = File.ReadAllBytes(args[0]);
}
for (int i = 1; i < args.Length; i++)
{
    string[] pair = args[i].Split('=', 2);
    run.Parameters.Add(new TestRunParameter { Name = pair[0], Value = pair[1] });
}
try
{
    run = new SeleniumEngine().StartExecution(run);
}
catch (Exception exception)
{
    Console.WriteLine(exception);
    return 1;
}
Console.WriteLine(run.ExecutionStatus);
Console.WriteLine(run.RunnerMessage);
Console.Write(run.RunnerStackTrace);
return 0;
