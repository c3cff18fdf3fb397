using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;

namespace SOLRIFEN.Tests
{
    /// <summary>
    /// Starts TaskUIApp.exe from the build folder as TaskManager does and serves its pipe
    /// "&lt;name&gt;_&lt;pid&gt;" the way Utils.DumpDataToUIProcessCallBack does: SIZE, then DATA.
    /// </summary>
    public static class TaskUIAppRunner
    {
        public static string BuildFolder => Path.GetDirectoryName(typeof(TaskUIAppRunner).Assembly.Location);

        public static int Run(string arguments, string data, int timeoutMs = 60000)
        {
            using (var process = Process.Start(new ProcessStartInfo(Path.Combine(BuildFolder, "TaskUIApp.exe"), arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            }))
            {
                if (data != null)
                {
                    string pipeName = arguments.Split('"')[1].Substring("pipename:".Length) + "_" + process.Id;
                    using (var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        server.WaitForConnectionAsync().Wait(timeoutMs);
                        var reader = new StreamReader(server);
                        var writer = new StreamWriter(server) { AutoFlush = true };
                        var request = new char[4];
                        reader.Read(request, 0, 4);
                        writer.Write("SIZE:" + data.Length);
                        reader.Read(request, 0, 4);
                        writer.Write(data);
                        process.WaitForExit(timeoutMs);
                    }
                }

                if (!process.WaitForExit(timeoutMs))
                {
                    process.Kill();
                    throw new TimeoutException("TaskUIApp did not end");
                }
                return process.ExitCode;
            }
        }

        public static string PipeArguments(string component) => $"\"pipename:{Guid.NewGuid():N}\" uicomponent:{component}";
    }

    /// <summary>A UI component for TaskUIApp's tests: records each ProcessCommand call to the file
    /// named by the RECORD_FILE environment variable, which the test process hands on.</summary>
    public class RecordingComponent
    {
        public void ProcessCommand(string command, string value)
        {
            File.AppendAllText(Environment.GetEnvironmentVariable("RECORD_FILE"), command + "=" + (value ?? "<null>") + "\n");
        }
    }
}
