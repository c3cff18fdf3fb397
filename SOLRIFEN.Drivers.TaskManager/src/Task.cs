/*
 * Serves one named pipe on a background task that the constructor starts. DoWork begins an
 * asynchronous wait for a client, then polls every 200 ms: it starts a new wait once the previous
 * client has gone, and closes the pipe when cancellation is requested. The callback handles each
 * connection by reading one message, passing it to ParseInput, writing a reply and disconnecting.
 * ParseInput collects the messages from START to FINISH in _data, which outlives single
 * connections, and on FINISH hands the joined text to Utils.DumpDataToUIProcess.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SOLRIFEN.Drivers.TaskManager
{
	internal class Task : SOLRIFENEndpoints.IWorker
    {
        #region SOLRIFENEndpoints.Task Methods
        public Task(CancellationToken token, string taskName, string pipeName, string uiProcess, string uiComponent)
        {
            PipeName = pipeName;
            UIPipeName = pipeName;
            TaskName = taskName;
            UiProcessToRun = uiProcess;
            UiComponent = uiComponent;
            CancelToken = token;
            // DoWork starts here, so every property must be set first. A token that is already
            // cancelled stops DoWork from running at all. Later cancellation is only seen by
            // DoWork's polling.
            _theTask = System.Threading.Tasks.Task.Run(() => DoWork(), CancelToken);
        }

        public void DoWork()
        {
            SOLRIFENEndpoints.Log.Instance.WriteWithMethodName($"Task ({TaskName}) started with PipeName: {PipeName}");

            // With one server instance allowed, clients are served one at a time.
            using (NamedPipeServerStream pipeListener = new NamedPipeServerStream
                (PipeName, PipeDirection.InOut,
                1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                IAsyncResult pipeConnectAsyncResult = pipeListener.BeginWaitForConnection(BeginWaitForConnectionAsyncCallback, pipeListener);
                while (true)
                {
                    if (!pipeListener.IsConnected)
                    {
                        if (CancelToken.IsCancellationRequested)
                        {
                            // Closing disposes the pipe, so a pending wait's callback gets
                            // ObjectDisposedException and returns at once.
                            pipeListener.Close();
                            break;
                        }
                        else if (pipeConnectAsyncResult.IsCompleted)
                        {
                            // A pending wait is not complete and is left alone. A new wait starts
                            // only after the callback has finished and disconnected.
                            pipeConnectAsyncResult = pipeListener.BeginWaitForConnection(BeginWaitForConnectionAsyncCallback, pipeListener);
                        }
                    }
                    Thread.Sleep(200);
                }
            }
            SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("Task (" + TaskName + ") ended");
        }

        public bool IsAlive
        {
            // False before the task exists, and once it has been cancelled, has finished or has
            // faulted.
            get { return _theTask != null && (!_theTask.IsCanceled && !_theTask.IsCompleted && !_theTask.IsFaulted); }
        }
        #endregion

        private string _tempFileName;
        private System.Threading.Tasks.Task _theTask { get; set; }
        private CancellationToken CancelToken { get; set; }

        // Set in constructor
        private string PipeName { get; set; }
        private string UIPipeName { get; set; }
        public string TaskName { get; private set; }
        private string UiProcessToRun { get; set; }
        private string UiComponent { get; set; }

        /// <summary>
        /// Holds the current START..FINISH sequence across separate connections; only a START
        /// message clears it.
        /// </summary>
        StringBuilder _data = new StringBuilder();

        private void BeginWaitForConnectionAsyncCallback(IAsyncResult iar)
        {
            NamedPipeServerStream pipeServer = (NamedPipeServerStream)iar.AsyncState;

            try
            {
                pipeServer.EndWaitForConnection(iar);
            }
            catch (ObjectDisposedException)
            {
                // Just means the pipe server has been closed.
                // The benefit of this is that the callback will not block the cancellation process
                return;
            }

            try
            {
                byte[] buffer = new byte[2048];
                SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("Reading data from pipe [" + PipeName + "]");
                // One Read call makes one message of at most 2048 bytes.
                int read = pipeServer.Read(buffer, 0, buffer.Length);

                if (read > 0)
                {
                    string receivedData = System.Text.Encoding.Default.GetString(buffer, 0, read);
                    if (receivedData.Length > 0)
                    {
                        SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("Data read from pipe [" + receivedData + "]");

                        // Cleared so that the reply is a file path only when this message was
                        // TEMPFILENAME.
                        _tempFileName = "";
                        string reply;
                        if (ParseInput(receivedData))
                        {
                            if (string.IsNullOrWhiteSpace(_tempFileName))
                            {
                                // For example, the 5-character START gets OK5. This is the
                                // OK-plus-length reply that the pipe writers in Program check for.
                                reply = "OK" + receivedData.Length.ToString();
                            }
                            else
                            {
                                reply = _tempFileName;
                            }

                        }
                        else
                        {
                            reply = "FAILED" + receivedData.Length.ToString();
                            SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("ERROR - Failed to parse input, writing [" + reply + "] to pipe");
                        }

                        byte[] buf = Encoding.ASCII.GetBytes(reply);
                        pipeServer.Write(buf, 0, buf.Length);
                        // Blocks until the client has read the reply, so the Disconnect below does
                        // not drop it.
                        pipeServer.WaitForPipeDrain();
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                // The client closed its end; the pipe is still disconnected below.
                SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("ERROR - pipe [" + PipeName + "] broke: " + ex.Message);
            }

            // Once disconnected, IsConnected is false, which lets DoWork's loop start the next
            // wait.
            if (pipeServer.IsConnected)
                pipeServer.Disconnect();
        }

        //  For processing we will always call the same function, but we need derived pipes to handle the output in their own way
        protected virtual bool ParseInput(string input)
        {
            // In record mode, the first thing that gets passed to the pipe is a request for the name of a temporary file
            // We have to send them this name and expect input in the named file
            if (input == "TEMPFILENAME")
            {
                // GetTempFileName creates an empty file and returns its path, which becomes the
                // reply.
                _tempFileName = System.IO.Path.GetTempFileName();
                return true;
            }
            else if (input == "START")
            {
                _data.Clear();
                _data.Append(input);
            }
            else
            {
                // For example, START, a, b and FINISH build START\0a\0b\0FINISH. Messages that
                // arrive before any START add to whatever _data still holds.
                _data.Append("\0" + input);

                if (input == "FINISH")
                {
                    // A false result makes the reply FAILED plus the length. _data is not cleared
                    // here.
                    return Utils.DumpDataToUIProcess(UiProcessToRun, UIPipeName, UiComponent, _data.ToString());
                }
            }
            return true;
        }
    }
}
