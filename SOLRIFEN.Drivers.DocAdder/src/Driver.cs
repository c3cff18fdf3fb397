/*
 * Collects documents described by a stream of commands and opens an upload window for the first
 * one that has a file. DocAdder builds Document objects through ProcessCommand. On FINISH it runs
 * a DocForm on its own STA thread until the window closes, then deletes the file. DocForm cleans
 * the name and shows a login panel or a WebView2 page, depending on the stored token. The page
 * calls SOLRIFENScriptingHelper, which sets the name and container on the form and uploads the
 * file as .xps.
 */
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Markup;
using SOLRIFEN.Drivers.DocAdder;
using SOLRIFENEndpoints;

namespace SOLRIFEN.Drivers.DocAdder
{
	/// <summary>
	/// Exposed to page script; every method forwards to the window passed to the constructor.
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public class SOLRIFENScriptingHelper : IDMSScriptingHelper
	{
		private readonly IDocForm _mExternalWpf;

		public SOLRIFENScriptingHelper(IDocForm w)
		{
			_mExternalWpf = w;
		}

		public string GetDefaultDocumentName()
		{
			return _mExternalWpf.browser_getFilename();
		}

		public string ReadPreviouslySelectedClientId()
		{
			var prefs = new UserPreferencesFile();
			return prefs.PreviouslySelectedClientId;
		}
		
		public void WritePreviouslySelectedClientId(string clientId)
		{
			var prefs = new UserPreferencesFile();
			prefs.PreviouslySelectedClientId = clientId;
		}

		/// <summary>
		/// Name, container id and container type are stored on the form first because Upload reads
		/// them from there. As an async void method, it reports its outcome to the page only
		/// through the onSuccess and onError callbacks.
		/// </summary>
		public async void UploadAndClose(string filename, string containerId, string containerType, string replaceExistingId = null,
			object onSuccess = null, object onError = null)
		{
			_mExternalWpf.browser_setFilename(filename);
			_mExternalWpf.SetContainerId(containerId);
			_mExternalWpf.SetContainerType(containerType);

			try
			{
				await _mExternalWpf.Upload(replaceExistingId);
				// The window closes only when a success callback was supplied; without one, a
				// successful upload leaves it open.
				if (onSuccess != null)
				{
					await new JSCallback(onSuccess).ExecuteAsync(true);
					_mExternalWpf.DisposeBrowserAndClose();
				}
			}
			catch (Exception e)
			{
				if (onError != null)
				{
					await new JSCallback(onError).ExecuteAsync(e.Message);
				}
				else
				{
					// With no error callback the exception is rethrown out of this async void
					// method, not returned to the script.
					throw;
				}
			}
		}

		public void CloseWindow()
		{
			_mExternalWpf.DisposeBrowserAndClose();
		}

		public void OnAuthError()
		{
			_mExternalWpf.CheckAuthorization();
		}
	}

	[Guid("217168F3-2E0B-3EF1-A77B-CD09CB1CE723"), ComVisible(true)]
	public class DocAdder : IDocAdder
	{
		[DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
		private static extern IntPtr GetForegroundWindow();

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
		private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool BringWindowToTop(IntPtr hWnd);

		/// <summary>
		/// Input is attached to the foreground window's thread only around BringWindowToTop, so a
		/// window owned by another thread can come forward; the process ids are discarded.
		/// </summary>
		public void AllowFocus(IntPtr h)
		{
			var foregroundWindowThreadId = GetWindowThreadProcessId(GetForegroundWindow(), out _);
			var currentWindowThreadId = GetWindowThreadProcessId(h, out _);
			// check if both threads are same or not 
			if (foregroundWindowThreadId != currentWindowThreadId)
			{
				// Attach both threads together to so they 
				// can share the window focus.
				AttachThreadInput(foregroundWindowThreadId, currentWindowThreadId, true);
				// bring window to front and set focus
				BringWindowToTop(h);
				AttachThreadInput(foregroundWindowThreadId, currentWindowThreadId, false);
			}
			else
			{
				BringWindowToTop(h);
			}
		}

		/// <summary>
		/// Null until the first START, so any other command sent earlier throws. FILE calls Last()
		/// with no count check and needs a prior STARTDOC.
		/// </summary>
		private List<Document> _documents;

		public bool ProcessCommand(string command, string value)
		{
			switch (command)
			{
				case "START":
					if (_documents == null)
						_documents = new List<Document>();
					_documents.Clear();
					break;
				// Each STARTDOC appends a document; FOLDER, DRAWER and FILE then fill in whichever
				// document was added last.
				case "STARTDOC":
					_documents.Add(new Document());
					_documents.Last().Name = value;
					break;
				case "FOLDER":
					if (_documents.Count > 0)
						_documents.Last().Folder = value;
					break;
				case "DRAWER":
					if (_documents.Count > 0)
						_documents.Last().Drawer = value;
					break;
				case "FILE":
					_documents.Last().File = value;
					break;
				// Only the first document is shown, and only if its File is set, then the whole
				// list is cleared. For START, STARTDOC a, FILE x, STARTDOC b, FILE y, FINISH, a
				// window opens for a alone.
				case "FINISH":
					if (_documents.Count > 0)
					{
						var doc = _documents.First();
						if (!string.IsNullOrEmpty(doc.File))
						{
							// The window is created on this new thread, so it belongs to that
							// thread's dispatcher. Dispatcher.Run blocks until the Closed handler
							// calls InvokeShutdown.
							void MyThreadStart()
							{
								var df = new DocForm(doc) { Topmost = true };
								df.Show();
								AllowFocus(new WindowInteropHelper(df).Handle);
								df.Closed += (sender, e) =>
								{
									df.Dispatcher.InvokeShutdown();
									// doc is the same object the form edits, so if the upload
									// renamed the file to .xps, the renamed path is deleted. This
									// runs on every close, after upload or cancel.
									File.Delete(doc.File);
								};

								Dispatcher.Run();
							}
							var t = new Thread(MyThreadStart);
							t.SetApartmentState(ApartmentState.STA);
							t.Start();
						}
					}
					_documents.Clear();

					break;
			}

			// Unknown commands fall through the switch and still report true.
			return true;
		}
	}

	public partial class DocForm : Window, IDocForm
	{
		private enum DisplayPanels
		{
			Web,
			Login,
			Print1
		}

		private readonly Document _doc;

		private string _selectedFolderId;
		public string WindowTitle
		{
			get => (string)GetValue(WindowTitleProperty);
			set => SetValue(WindowTitleProperty, value);
		}
		public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register("WindowTitle", typeof(string), typeof(DocForm), new UIPropertyMetadata(null));

		private string CurrentSite { get; set; }
		private const string _loc = "/#/link-print";
		private const string _authCookieKey = "UDSLongToken";

		/// <summary>
		/// Tried in order against the cleaned name by SetDocNameViaRegex, and the first match wins.
		/// Capture group 1 becomes the name: "Microsoft Word - Report.docx" cleans to "Microsoft
		/// Word - Report" and ends as "Report".
		/// </summary>
		private readonly List<string> _regExsList = new List<string>
		{
			"^Microsoft Outlook - (.*)$",
			"^Microsoft Office Outlook - (.*)$",
			"^outbind:",
			"^mhtml:mid:",
			"^Microsoft Word - (.*)$",
			"^.*\\.xls$",
			"^.*\\.xlsx$",
			"^Book\\d*$",
			"^Worksheet in .*$",
			"^Microsoft PowerPoint - (.*) \\[Compatibility Mode\\]$",
			"^Microsoft PowerPoint - (.*)$",
			"^(.*) - Notepad$",
			"^Microsoft Money Report$",
			"^Microsoft Money Graph$",
			".*\\.pdf$",
			@".*\\([^\\]*\.wpd)$",
			@"(.*\.wpd)$"
		};
		/// <summary>
		/// Read at index i - 2, so pattern 2 of _regExsList yields "Outlook" and pattern 3 "Outlook
		/// Express".
		/// </summary>
		private readonly List<string> _newNames = new List<string> { "Outlook", "Outlook Express" };
		/// <summary>
		/// Sent with the upload; stays "folders" unless the page calls SetContainerType.
		/// </summary>
		private string _contType = "folders";

		/// <summary>
		/// The name is cleaned before the XAML loads. A successful login re-runs
		/// CheckAuthorization, and the final call chooses between the login and web panels.
		/// </summary>
		public DocForm(Document d)
		{
			_doc = d;
			SetDocNameViaRegex();
			InitializeComponent();
			SOLRIFENEndpoints.SOLRIFEN.Login.interfaces.ILoginViewModel loginViewModel = LoginControl.DataContext as SOLRIFENEndpoints.SOLRIFEN.Login.interfaces.ILoginViewModel;
			if (loginViewModel != null)
			{
				loginViewModel.LoginSuccessful += (object sender, SOLRIFENEndpoints.SOLRIFEN.Login.LoginEventArgs args) =>
				{
					CheckAuthorization();
				};
			}

			this.DataContext = new { threadId = System.Threading.Thread.CurrentThread.ManagedThreadId };
			WindowTitle = Properties.Resources.Title;

			CheckAuthorization();
		}

		private bool webView2Initialized;

		/// <summary>
		/// Called from both Loaded and IsVisibleChanged because the browser may be hidden when the
		/// window loads. Setup runs on the first call that finds the browser loaded and visible,
		/// and the flag then stops repeats.
		/// </summary>
		private async void InitializeWebviewerAsync()
		{
			if (!webView2Initialized && Browser.IsLoaded && Browser.IsVisible)
			{
				string baseDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\WebView2";
				var env = await CoreWebView2Environment.CreateAsync(null, baseDir);

				await Browser.EnsureCoreWebView2Async(env);

				Browser.CoreWebView2.AddHostObjectToScript("onvioLinkInterface", new SOLRIFENScriptingHelper(this));

				// Aliases the synchronous host-object proxy on window, so page calls into the
				// helper block until the C# method returns.
				await Browser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(@"window.onvioLinkInterface = window.chrome.webview.hostObjects.sync.onvioLinkInterface");

				Uri u = new Uri(CurrentSite);
				// The token cookie is scoped to the site's host with no path and marked secure, so
				// it travels only over HTTPS.
				var authcookie = Browser.CoreWebView2.CookieManager.CreateCookie(_authCookieKey, AuthorizationSingleton.Instance.AuthorizationToken, u.Host, null);
				authcookie.IsSecure = true;
				Browser.CoreWebView2.CookieManager.AddOrUpdateCookie(authcookie);

				Browser.CoreWebView2.Navigate(CurrentSite);

				var userPrefs = new UserPreferencesFile();
				if (userPrefs.ShowPrintAppDevTools)
				{
					Browser.CoreWebView2.OpenDevToolsWindow();
				}

				webView2Initialized = true;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			InitializeWebviewerAsync();
		}

		private void Browser_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			InitializeWebviewerAsync();
		}

		/// <summary>
		/// Uses Dispatcher.Invoke so it can run from await continuations. Width by height is
		/// 610x730 for Web, 588x350 for Login and 300x150 for Print1.
		/// </summary>
		private void DisplayPanel(DisplayPanels panel)
		{
			switch (panel)
			{
				case DisplayPanels.Web:
					Dispatcher.Invoke(() =>
					{
						pnlLogin.Visibility = Visibility.Hidden;
						pnlWebBrowser.Visibility = Visibility.Visible;
						pnlPrint1.Visibility = Visibility.Hidden;
						Height = 730;
						Width = 610;
					});
					break;
				case DisplayPanels.Login:
					Dispatcher.Invoke(() =>
					{
						pnlLogin.Visibility = Visibility.Visible;
						pnlWebBrowser.Visibility = Visibility.Hidden;
						pnlPrint1.Visibility = Visibility.Hidden;
						Height = 350;
						Width = 588;
					});
					break;
				case DisplayPanels.Print1:
					Dispatcher.Invoke(() =>
					{
						pnlWebBrowser.Visibility = Visibility.Hidden;
						pnlLogin.Visibility = Visibility.Hidden;
						pnlPrint1.Visibility = Visibility.Visible;
						Height = 150;
						Width = 300;
						pnlPrint1.HorizontalAlignment = HorizontalAlignment.Center;
					});
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(panel), panel, null);
			}
		}

		/// <summary>
		/// With a valid token, it builds the page address from the routing table plus _loc and
		/// shows the web panel. That visibility change can start InitializeWebviewerAsync. With an
		/// invalid token, it shows the login panel.
		/// </summary>
		public async void CheckAuthorization()
		{
			var result = await AuthorizationSingleton.Instance.IsTokenValid();
			if (!result)
			{
				DisplayPanel(DisplayPanels.Login);
				return;
			}
			CurrentSite = SessionManager.Route(RoutingTableTypes.PrintApp) + _loc;
			DisplayPanel(DisplayPanels.Web);
		}


		public void browser_setFilename(string name)
		{
			_doc.Name = name;
		}

		public string browser_getFilename()
		{
			return _doc.Name;
		}

		public void SetContainerType(string type)
		{
			_contType = type;
		}

		public void SetContainerId(string id)
		{
			_selectedFolderId = id;
		}

		/// <summary>
		/// Close raises the Closed handler set in DocAdder, which ends this window's dispatcher and
		/// deletes the file.
		/// </summary>
		public async void DisposeBrowserAndClose()
		{
			Dispatcher.Invoke(() =>
			{
				Browser.Dispose();
				Close();
			});
		}

		[DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern bool InternetSetCookie(string lpszUrlName, string lpszCookieName, string lpszCookieData);

		/// <summary>
		/// A non-blank id replaces that document through PutDocument; null, empty or whitespace ids
		/// post a new one. Failures are wrapped with a localized message, so onError receives the
		/// wrapper's text.
		/// </summary>
		public async Task Upload(string replaceExistingDocumentId = null)
		{
			try
			{
				if (replaceExistingDocumentId != null && replaceExistingDocumentId.Trim() != "")
					await PutDocumentToContainer(replaceExistingDocumentId);
				else
					await PostDocumentToContainer();
			}
			catch (Exception e)
			{
				throw new Exception(string.Format(Properties.Resources.MelvabexSOLRIFENPrintDriverPostError, Properties.Resources.ApplicationName), e);
			}
		}

		/// <summary>
		/// Any extension but .xps, including none, makes the file be copied to an .xps path and the
		/// original deleted: C:\t\job.tmp becomes C:\t\job.xps. The uploaded name gains that
		/// extension, so Report becomes Report.xps. File.Copy throws if that .xps file already
		/// exists.
		/// </summary>
		private async Task PostDocumentToContainer()
		{
			var filename = _doc.File;

			//Give the file an .xps extension if necessary
			var extension = Path.GetExtension(filename);
			if (extension != null && !extension.ToLower().Equals(".xps"))
			{
				filename = Path.ChangeExtension(_doc.File, ".xps");
				File.Copy(_doc.File, filename);
				File.Delete(_doc.File);
				_doc.File = filename;
			}

			var d = new SOLRIFENEndpoints.Document { Drawer = _doc.Drawer, Folder = _doc.Folder, File = _doc.File };
			d.Name = _doc.Name + Path.GetExtension(d.File);

			await DocumentsEndpoints.PostDocument(_contType, _selectedFolderId, d, true);
		}

		private async Task PutDocumentToContainer(string docId)
		{
			var filename = _doc.File;

			//Give the file an .xps extension if necessary
			var extension = Path.GetExtension(filename);
			if (extension != null && !extension.ToLower().Equals(".xps"))
			{
				filename = Path.ChangeExtension(_doc.File, ".xps");
				File.Copy(_doc.File, filename);
				File.Delete(_doc.File);
				_doc.File = filename;
			}

			var d = new SOLRIFENEndpoints.Document { Drawer = _doc.Drawer, Folder = _doc.Folder, File = _doc.File };
			d.Name = _doc.Name + Path.GetExtension(d.File);

			await DocumentsEndpoints.PutDocument(_contType, _selectedFolderId, docId, d, true);
		}

		/// <summary>
		/// Replaces each character invalid in file names with '_', drops the last extension, then
		/// applies the first matching pattern; with no match the cleaned name stands.
		/// </summary>
		private void SetDocNameViaRegex()
		{
			var name = _doc.Name;

			//remove invalid chars: \ / : * ? " < > |
			foreach (var c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');

			//remove '.' extension
			name = Path.GetFileNameWithoutExtension(name);

			_doc.Name = name;

			for (int i = 0; i < _regExsList.Count; ++i)
			{
				var regExStr = _regExsList[i];
				var regEx = new Regex(regExStr, RegexOptions.IgnoreCase);
				Match m = regEx.Match(_doc.Name);
				if (!m.Success)
					continue;
				//special cases:
				if (regExStr == _regExsList[2] || regExStr == _regExsList[3])
				{
					name = _newNames[i - 2];
					break;
				}

				// A match with no capture group, such as Book1 against ^Book\d*$, keeps the
				// cleaned name.
				if (m.Groups.Count <= 1)
					break;

				name = m.Groups[1].Value;
				break;
			}

			_doc.Name = name;
		}
	}
}
