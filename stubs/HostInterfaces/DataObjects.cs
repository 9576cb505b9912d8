// Stand-in for the host program's interfaces: the host that loads automation engines hands these in.
using System;
using System.Collections.Generic;

namespace Branonor.RemoteLaunch.Interfaces.DataObjects
{
    public class TestRun
    {
        public enum TestStatusEnum
        {
            Passed,
            Failed
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public TestStatusEnum ExecutionStatus { get; set; }
    }

    public class TestRunParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class AutomatedTestRun : TestRun
    {
        public enum AttachmentType
        {
            File,
            URL
        }

        public AttachmentType Type { get; set; }
        public string FilenameOrUrl { get; set; }
        public byte[] TestScript { get; set; }
        public List<TestRunParameter> Parameters { get; set; }
        public string RunnerName { get; set; }
        public string RunnerTestName { get; set; }
        public string RunnerMessage { get; set; }
        public string RunnerStackTrace { get; set; }
    }
}
