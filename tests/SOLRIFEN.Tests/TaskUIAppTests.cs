using System;
using System.IO;
using Xunit;

namespace SOLRIFEN.Tests
{
    public class TaskUIAppTests
    {
        /// <summary>
        /// "Type,Assembly" form, as TaskUIApp loads the component by name.
        /// </summary>
        private static readonly string Component = typeof(RecordingComponent).FullName + ",SOLRIFEN.Tests";

        private static string[] RunRecorded(string arguments, string data)
        {
            string record = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The record path goes through the environment. No file means the component was never
            // called.
            Environment.SetEnvironmentVariable("RECORD_FILE", record);
            TaskUIAppRunner.Run(arguments, data);
            return File.Exists(record) ? File.ReadAllLines(record) : new string[0];
        }

        [Fact]
        public void EachPairReachesTheComponentInOrderAndAppSettingsStaysBehind()
        {
            var calls = RunRecorded(TaskUIAppRunner.PipeArguments(Component),
                "AppSettings:{\"Language\":\"en-US\"}\0first:1\0flag\0second:a:b\0");

            Assert.Equal(new[] { "first=1", "flag=<null>", "second=a:b" }, calls);
        }

        [Fact]
        public void WithoutPipeNameNothingIsCalled()
        {
            Assert.Empty(RunRecorded("uicomponent:" + Component, null));
        }
    }
}
