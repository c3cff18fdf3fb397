using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Text;

namespace SOLRIFEN.Drivers.TaskManager
{
	internal class CallbackPipeData
	{
		public NamedPipeServerStream PipeServer { get; set; }
		public string Data { get; set; }

		public string PipeName { get; set; }
	}

	public static class Utils
	{
		private static int MaxTries = 30;
		private static int MaxTriesRemoveNonLogFiles = 15;
		/// <summary>
		/// Resolves to the parent of the per-user app data folder, so the copy's location does not
		/// move with the product version segment of that path.
		/// </summary>
		public static string GetTempPath(string destPath)
		{
			return Path.Combine(Path.GetFullPath(Path.Combine(System.Windows.Forms.Application.LocalUserAppDataPath, @"..")), destPath);
		}

		/// <summary>
		/// Deletes every entry in the folder except files whose extension matches the current user
		/// name. Entries that are in use are retried once a second, up to 15 times.
		/// </summary>
		private static void CleanDirectory(string directory)
		{
			if (!Directory.Exists(directory))
			{
				return;
			}

			SOLRIFENEndpoints.Log.Instance.WriteWithMethodName(string.Format("Removing old files/folders from directory: {0}", directory));
			foreach (var entry in Directory.EnumerateFileSystemEntries(directory))
			{
				for (var i = 0; i < MaxTriesRemoveNonLogFiles; i++)
				{
					try
					{
						if (File.Exists(entry))
						{
							var extension = Path.GetExtension(entry);
							if (extension != null)
							{
								var user = extension.Replace(".", "");
								if (!string.IsNullOrWhiteSpace(user) && string.Compare(user, Environment.UserName,
                                        StringComparison.OrdinalIgnoreCase) == 0)
								{
									//This file was a recursive log written since the last restart
									break;
								}
							}

							SOLRIFENEndpoints.Log.Instance.WriteWithMethodName(string.Format("Removing file: {0}", entry));
							File.Delete(entry);
							break;
						}
						Directory.Delete(entry, true);
						SOLRIFENEndpoints.Log.Instance.WriteWithMethodName(string.Format("Removing folder: {0}", entry));
						break;
					}
					catch (IOException ex)
					{
						//Access denied to file so let's wait a second and try again
						if (ex.HResult == -2147024864)
						{
							Thread.Sleep(1000);
						}
						else
						{
							SOLRIFENEndpoints.Log.Instance.WriteWithMethodName(string.Format("Failed to remove: {0}, exception:{1}", entry, ex.Message));
							break;
						}
					}
					catch (Exception ex)
					{
						SOLRIFENEndpoints.Log.Instance.WriteWithMethodName(string.Format("Failed to remove: {0}, exception:{1}", entry, ex.Message));
						break;
					}
				}
			}
		}

		/// <summary>
		/// Copies only when the destination is missing, has a different product version, or has no
		/// version and a different write time. The destination path is returned even when the copy
		/// failed.
		/// </summary>
		public static string CopyFile(string sourcePath, string destPath, bool removeOldVersion = false)
		{
			try
			{
				string destFileVersion;

				// Only copy if there's a file there to copy, and and the dest file doesn't exist, or is older than the source file
				bool copyFile = File.Exists(sourcePath);

				if (copyFile && File.Exists(destPath))
				{
					destFileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(destPath).ProductVersion;

					// If no version number, check the file date time stamps
					if (null == destFileVersion)
					{
						if (File.GetLastWriteTimeUtc(destPath) == File.GetLastWriteTimeUtc(sourcePath))
						{
							copyFile = false;
						}
					}
					// If version number, check version. Should be a bit faster than comparing file date time stamps
					else if (destFileVersion == System.Diagnostics.FileVersionInfo.GetVersionInfo(sourcePath).ProductVersion)
					{
						copyFile = false;
					}
				}

				if (copyFile)
				{
					SOLRIFENEndpoints.Log.Instance.WriteWithMethodName(string.Format("Copying {0} to {1} version [{2}]", sourcePath, destPath,
                        System.Diagnostics.FileVersionInfo.GetVersionInfo(sourcePath).ProductVersion));
					string destDir = Path.GetDirectoryName(destPath);

					if (!string.IsNullOrWhiteSpace(destDir) && !Directory.Exists(destDir))
					{
						SOLRIFENEndpoints.Log.Instance.WriteWithMethodName(string.Format("Creating directory {0}", destDir));
						Directory.CreateDirectory(destDir);
					}

					if (removeOldVersion)
					{
						Utils.CleanDirectory(destDir);
					}

					// A sharing violation is retried up to 30 times at one second intervals. After
					// that the loop ends quietly without copying.
					for (int i = 0; i < MaxTries; ++i)
					{
						try
						{
							File.Copy(sourcePath, destPath, true);

							break;
						}
						catch (IOException ex)
						{
							//Access denied to file so let's wait a second and try again
							if (ex.HResult == -2147024864)
							{
								Thread.Sleep(1000);
							}
							else
							{
								throw;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				SOLRIFENEndpoints.Log.Instance.WriteWithMethodName(string.Format("Failed to copy {0}, Exception occurred: {1}", sourcePath, ex.Message));
			}

			return destPath;
		}

		/// <summary>
		/// Starts the UI process with the pipe name, then serves the data on the pipe
		/// "&lt;pipename&gt;_&lt;pid&gt;". Returns true once the process has started, even if it
		/// never connects, and false when starting it or creating the pipe throws.
		/// </summary>
		public static bool DumpDataToUIProcess(string uiProcessToRun, string pipeName, string uiComponent, string data)
		{
			bool success = false;

			SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("Dumping data to uiprocess [" + uiProcessToRun + "]");

			if (!string.IsNullOrEmpty(uiProcessToRun))
			{
				var process = new System.Diagnostics.Process();
				

				try
				{
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.FileName = uiProcessToRun;
					process.StartInfo.CreateNoWindow = true;

					StringBuilder arguments = new StringBuilder("\"pipename:" + pipeName + "\"");

					if (!string.IsNullOrEmpty(uiComponent))
					{
						arguments.Append(" uicomponent:" + uiComponent);
					}

					var dictionary = new Dictionary<string, string>();
                    foreach (string key in ConfigurationManager.AppSettings.AllKeys)
                    {
                        dictionary[key] = ConfigurationManager.AppSettings[key];
                    }

                    // App settings go first as JSON, ending in a NUL, so the client can split them
                    // from the data.
                    string piped = (dictionary.Any() ? string.Format("AppSettings:{0}\0", Newtonsoft.Json.JsonConvert.SerializeObject(dictionary)) : string.Empty) + data;
					
					process.StartInfo.Arguments = arguments.ToString();

					SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("Starting process [" + process.StartInfo.FileName + " " + process.StartInfo.Arguments + "]");
					success = process.Start();

					if (success)
					{
						string callBackName = pipeName + "_" + process.Id;
						SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("Creating pipe [" + callBackName + "] to dump data to");

						using (NamedPipeServerStream pipeServer = new NamedPipeServerStream
												(callBackName, PipeDirection.InOut,
												1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
						{
							int timeElapsed = 0;
							CallbackPipeData pipeData = new CallbackPipeData
							{
								Data = piped,
								PipeName = callBackName,
								PipeServer = pipeServer
							};
							IAsyncResult result = pipeServer.BeginWaitForConnection(DumpDataToUIProcessCallBack, pipeData);

							// Just so process can finish in a timely manner
							while (timeElapsed < 5000)
							{
								if (!pipeServer.IsConnected && result.IsCompleted)
								{
									break;
								}
								Thread.Sleep(500);
								timeElapsed += 500;
							}

							if (!result.IsCompleted)
							{
								SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("ERROR - client process did not connect to pipe within 5 seconds");
							}
						}
					}
					else
					{
						SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("ERROR - Failed to start uiapplication [" + process.StartInfo.FileName + " " + process.StartInfo.Arguments + "]");
					}
				}
				catch (Exception ex)
				{
					SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("ERROR - Failed to hand data to uiapplication: " + ex.Message);
					success = false;
				}
				finally
				{
					process.Dispose();
				}
			}

			return success;
		}


		/// <summary>
		/// Answers exactly two 4-character requests: SIZE first, then DATA. Anything out of order
		/// is logged, and the request is not answered.
		/// </summary>
		public static void DumpDataToUIProcessCallBack(IAsyncResult iar)
		{
			CallbackPipeData pipeData = (CallbackPipeData)iar.AsyncState;

			try
			{
				pipeData.PipeServer.EndWaitForConnection(iar);
			}
			catch (ObjectDisposedException)
			{
				// Just means the pipe server has been closed.
				// The benefit of this is that the callback will not block the cancellation process
				return;
			}

			// Connection accepted, so now it's just a matter of sending what is requested.
			// For now we only have SIZE and DATA
			// Size will always be requested first, and DATA second
			try
			{
                using (StreamReader streamReader = new StreamReader(pipeData.PipeServer))
                {
                    StreamWriter streamWriter = new StreamWriter(pipeData.PipeServer)
                    {
                        AutoFlush = true
                    };

                    char[] cbuffer = new char[4];

                    // Just looping to make it a little more robust
                    for (int i = 0; i < 2; i++)
                    {
                        SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("Reading request from pipe [" + pipeData.PipeName + "]");
                        int bytesRead = streamReader.Read(cbuffer, 0, cbuffer.Length);

                        // Write the data length back to client
                        if (i == 0 && bytesRead == 4 && new string(cbuffer, 0, bytesRead) == "SIZE")
                        {
                            SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("SIZE requested from pipe, returning SIZE:" + pipeData.Data.Length.ToString());
                            // The size is a character count of the string, not a byte count.
                            streamWriter.Write("SIZE:" + pipeData.Data.Length.ToString());
                        }
                        // Now write the task manager data back to the client
                        else if (i == 1 && bytesRead == 4 && new string(cbuffer, 0, bytesRead) == "DATA")
                        {
                            SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("DATA requested from pipe, returning: " + pipeData.Data);
                            streamWriter.Write(pipeData.Data);
                        }
                        else
                        {
                            SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("ERROR - Invalid request [" + new String(cbuffer, 0, bytesRead) + "] from pipe");
                        }
                    }
                }
			}
			catch (IOException iex)
			{
				SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("ERROR - IOException thrown: " + iex.Message);
			}
			catch (Exception ex)
			{
				SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("ERROR - Exception thrown: " + ex.Message);
			}
		}

		public static bool IsVirtualOffice
		{
			get { return ConfigurationManager.AppSettings["IsVirtualOffice"] == "true"; }
		}

		// The values UpdateAvailable returns
		public enum UpdateAvailability
		{
			None = 0,
			Available = 1,
			Failed = 2
		}

		// Returns 0 when no update is available, 1 when a newer version exists and 2 when the check failed
		public static int UpdateAvailable()
		{
			try
			{
				if (IsVirtualOffice)
				{
					return (int)UpdateAvailability.None;
				}

				Version installedVersion = TaskManager.Instance.Version;
				SOLRIFENEndpoints.Log.Instance.WriteWithMethodName(string.Format("Checking for updates. Current installed version = {0}", installedVersion.ToString()));

				if (string.IsNullOrWhiteSpace(SOLRIFENEndpoints.AuthorizationSingleton.Instance.AuthorizationToken))
				{
					SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("Unable to retrieve information from print vertical - no authorization token");
					return (int)UpdateAvailability.None;
				}

				Version availableVersion = SOLRIFENEndpoints.SOLRIFEN.PrintEndpoints.GetVersion();
				if (null == availableVersion)
				{
					SOLRIFENEndpoints.Log.Instance.WriteWithMethodName("Unable to retrieve version information from print vertical, no updates to apply");
					return (int)UpdateAvailability.None;
				}

				if (availableVersion <= installedVersion)
				{
					SOLRIFENEndpoints.Log.Instance.WriteWithMethodName(string.Format("No newer version detected [{0}], skipping update", availableVersion.ToString()));
					return (int)UpdateAvailability.None;
				}

				SOLRIFENEndpoints.Log.Instance.WriteWithMethodName(string.Format("Newer version detected [{0}]", availableVersion.ToString()));
				return (int)UpdateAvailability.Available;
			}
			catch (Exception ex)
			{
				SOLRIFENEndpoints.Log.Instance.WriteWithMethodName(string.Format("Checking for updates failed with exception: {0}", ex.Message));
				return (int)UpdateAvailability.Failed;
			}
		}
	}
}
