/*
 * Serves as the static hub of the desktop client, running startup, sound playback, registry-backed
 * settings, embedded-resource loading and crash reporting. Main sets shared globals, shows a
 * splash screen, plays the startup sound, then runs the main form and closes the splash when that
 * form loads. Per-event sound paths are read from registry values, and a missing file under
 * "Resources/" is first extracted from the assembly's embedded resources next to the executable
 * and then played through winmm. Log and the crash report both read the static main form, which
 * Main assigns before Application.Run and clears afterwards.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Galvirel.Applications.PowerBlog.BlogObjects;
using LogLevel = Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel;
using LogEventSeverity = Galvirel.Applications.PowerBlog.BlogObjects.Util.LogEventSeverity;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{

	public class App
	{
		/// <summary>
		/// Explicit integer values let each event be stored or compared as a plain int;
		/// PlayEventSound maps each member to one of the registry-backed sound properties below.
		/// </summary>
		public enum SoundEvent : int
		{
			BlogPublishSuccess = 0,
			BlogPublishSemiSuccess = 1,
			BlogPublishFail = 2,
			ArticlePublishSuccess = 3,
			ArticlePublishSemiSuccess = 4,
			ArticlePublishFail = 5,
			ImportComplete = 6,
			Startup = 7
		}

		internal static int NewArticleCount = 0;
		public static bool DebugMode = false;
		/// <summary>
		/// Assigned in Main before the message loop starts and reset to null after it ends; Log
		/// dereferences it without a check, so logging is only valid while the main form exists.
		/// </summary>
		internal static MainForm fMainForm = null;
		static SplashScreen fSplash = null;
		public static Galvirel.Applications.PowerBlog.PersonalClient.ViewConfig UserViewSettings = new Galvirel.Applications.PowerBlog.PersonalClient.ViewConfig();
		private static ArticleEditorCollection EditorWin = null;
		private static string sUserDir = "";
		private static bool bAutoSaveBlogs = CBln(GetRegSetting("Settings", "AutoSaveBlogs", "True"));
		/// <summary>
		/// Lazily built lookup from lower-case file extension to a category code, used by
		/// GetEmbeddedResource to decide what object to build from a resource stream.
		/// </summary>
		private static Hashtable hashTypes = null;

		public const string ProjectShortName = "PowerBlog";
		public const string FullName = "PowerBlog Personal Client";
		public const string Subtitle = "Personal Client";
		public const string Slogan = "The Essential Weblog Publishing Client";
		public const string AppKey = "XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX";
		public const string AppPackageName = "PowerBlog.PersonalClient.2";

		public Hashtable BlogDelegates = new Hashtable();
		public Hashtable ArticleDelegates = new Hashtable();
		public static System.Drawing.FontFamily[] SystemFonts;
		public static string[] StartupArgs;

		[System.Runtime.InteropServices.DllImport("winmm.dll")]
		private static extern int sndPlaySoundA(string lpszSoundName, int uFlags);

		[System.Runtime.InteropServices.DllImport("winmm.dll")]
		internal static extern int PlaySound(Byte[] pszSound, IntPtr hMod, int fdwSound);

		[System.Runtime.InteropServices.DllImport("kernel32")]
		private static extern int GetWindowsDirectoryA(System.Text.StringBuilder lpBuffer, int nSize);

		[System.Runtime.InteropServices.DllImport("kernel32")]
		private static extern int GetSystemDirectoryA(System.Text.StringBuilder lpBuffer, int nSize);

		internal static Assembly Assembly
		{
			get
			{
				return ClassType.Assembly;
			}
		}

		internal static Type ClassType
		{
			get
			{
				return typeof(App);
			}
		}

		[STAThread]
		public static void Main(string[] args)
		{
			// The message box only informs the user; execution continues into normal startup
			// either way.
			System.DateTime d = System.DateTime.Parse("November 30, 2003");
			if (System.DateTime.Now > d)
			{
				MessageBox.Show("This pre-release software has expired. " +
					"Please visit http://www.blogclient.example/ to obtain an update.", 
					"PowerBlog Personal Client has expired");
			}

			// These globals are set before any form is created so shared code sees the license key
			// and user data path from the start.
			Globals.LicenseKey = App.AppKey;
			Globals.AppUserPath = UserDir;
			App.StartupArgs = args;

			fSplash = new SplashScreen();

			// The handler is attached before the splash and main form exist, so failures during
			// their construction are also reported.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppUnhandledException);

			fSplash.ShowingAbout = false;
			fSplash.Show();
			fSplash.Refresh();

			if (CBln(App.GetRegSetting("Settings", "PlayStartupSound", "true")))
			{
				PlayEventSound(SoundEvent.Startup);
			}

			// MainForm is built while the splash is visible; its LoadStatusUpdate events are
			// forwarded to the splash so startup progress is shown.
			fMainForm = new MainForm();

			fMainForm.LoadStatusUpdate += new LoadStatusUpdateEventHandler(fSplash.UpdateLoadStatus);
			RegistryKey k = App.RegKey;
			
			// The splash stays open until the main form raises Load, at which point
			// fMainForm_OnLoad closes it.
			fMainForm.Load += new EventHandler(fMainForm_OnLoad);
			
			try
			{
				Application.Run(fMainForm);
			}

			catch (Exception e)
			{
				// An exception escaping the message loop is routed to the same handler with
				// IsTerminating set to true, so the user is offered the error report.
				AppUnhandledException(fMainForm, new UnhandledExceptionEventArgs(e, true));
			}

			fMainForm = null;
		}

		private static void fMainForm_OnLoad(object sender, EventArgs e)
		{
			fSplash.Close();
		}

		public static void OpenExternalBrowser(string URL)
		{
			// Starts explorer.exe with a "url:" prefix, leaving it to the shell to open the
			// address in the registered handler.
			System.Diagnostics.Process.Start("explorer.exe", "url:" + URL);
		}

		public static void OpenExternalBrowser()
		{
			OpenExternalBrowser("http://www.blogclient.example/");
		}

		public static void Log(string Text)
		{
			Log(Text, LogLevel.Normal, LogEventSeverity.None);
		}

		public static void Log(string Text, LogLevel Level)
		{
			Log(Text, Level, LogEventSeverity.None);
		}

		/// <summary>
		/// Delegates the actual output to the main form's log.
		/// </summary>
		public static void Log(string Text, LogLevel Level, LogEventSeverity Severity)
		{
			fMainForm.Log(Text, Level, Severity);

			switch (Severity)
			{
				case LogEventSeverity.None:
					break;
				case LogEventSeverity.Error:
					Text = "Error: " + Text;
					break;
				case LogEventSeverity.MajorError:
					Text = "Major Error: " + Text;
					break;
				case LogEventSeverity.CriticalError:
					Text = "CRITICAL ERROR: " + Text;
					break;
			}
		}

		public static void Beep()
		{
			Microsoft.VisualBasic.Interaction.Beep();
		}

		internal static RegistryKey RegKey
		{
			get
			{
				// CreateSubKey opens each level or creates it when absent, so every read or write
				// through this property makes sure the fixed path under HKEY_CURRENT_USER\Software
				// exists.
				RegistryKey k = Registry.CurrentUser.CreateSubKey("Software");
				k = k.CreateSubKey("JD Solutions");
				k = k.CreateSubKey("PowerBlog 2");

				return k;
			}
		}

		/// <summary>
		/// Returns Default when the section key or the value is missing; otherwise returns the
		/// stored value as text. For example, with no "Sounds" key, GetRegSetting("Sounds",
		/// "Startup", x) returns x.
		/// </summary>
		internal static string GetRegSetting(string Section, string KeyValue, string Default)
		{
			if (RegKey.OpenSubKey(Section) == null)
			{
				return Default;
			}
			else
			{
				object o = RegKey.CreateSubKey(Section).GetValue(KeyValue);
				if (o == null)
				{
					return Default;
				}
				else
				{
					return o.ToString();
				}
			}
		}

		/// <summary>
		/// Creates the section key if needed and stores the value as a string, replacing any
		/// earlier value.
		/// </summary>
		internal static void SaveRegSetting(string Section, string ValueName, string NewValue)
		{
			RegistryKey k = RegKey.CreateSubKey(Section);
			k.SetValue(ValueName, NewValue);
		}

		/// <summary>
		/// Created lazily on first read so callers never receive null unless one was explicitly
		/// assigned through the setter.
		/// </summary>
		public static ArticleEditorCollection EditorWindows
		{
			get
			{
				if (EditorWin == null)
				{
					EditorWin = new ArticleEditorCollection();
				}

				return EditorWin;
			}

			set
			{
				EditorWin = value;
			}
		}

		/// <summary>
		/// Resolves the event's sound path from the registry; an empty path plays nothing. A path
		/// that is not a file on disk but starts with "Resources/" is extracted once from the
		/// embedded resources. For example, "Resources/Sounds/Fail.wav" becomes
		/// AppDir\Resources\Sounds\Fail.wav, and the resource is looked up as the class namespace
		/// plus ".Resources.Sounds.Fail.wav".
		/// </summary>
		public static void PlayEventSound(SoundEvent context)
		{
			string Wav = "";

			switch (context)
			{
				case SoundEvent.Startup:
					Wav = StartupSound;
					break;
				case SoundEvent.BlogPublishSuccess:
					Wav = BlogPublishSuccessSound;
					break;
				case SoundEvent.BlogPublishSemiSuccess:
					Wav = BlogPublishSemiSuccessSound;
					break;
				case SoundEvent.BlogPublishFail:
					Wav = BlogPublishFailSound;
					break;
				case SoundEvent.ArticlePublishSuccess:
					Wav = ArticlePublishSuccessSound;
					break;
				case SoundEvent.ArticlePublishSemiSuccess:
					Wav = ArticlePublishSemiSuccessSound;
					break;
				case SoundEvent.ImportComplete:
					Wav = ImportSuccessSound;
					break;
				case SoundEvent.ArticlePublishFail:
					Wav = ArticlePublishFailSound;
					break;
			}

			// A path that is neither an existing file nor a "Resources/" path is skipped without
			// any sound.
			if (Wav != "")
			{
				if (File.Exists(Wav))
				{
					PlaySound(Wav, false, true);
				}
				else if (Wav.IndexOf("Resources/") == 0)
				{
					string TempFile = App.AppDir + "\\" + Wav.Replace("/", "\\");
					// Creates the target folder before writing the extracted file.
					if (! Directory.Exists(MiscUtil.GetFileDir(TempFile)))
					{
						MiscUtil.CreatePath(MiscUtil.GetFileDir(TempFile));
					}

					// Extraction happens only when the file is absent, so later calls reuse the
					// copy on disk.
					if (! File.Exists(TempFile))
					{
						// A ".wav" extension is not in the type table, so GetEmbeddedResource
						// returns the raw Stream for it, which makes this cast valid; a missing
						// resource yields null and the method returns silently.
						Stream fs = (Stream)GetEmbeddedResource(Wav);
						if (fs == null)
						{
							return;
						}
						BinaryReader br = new BinaryReader(fs);
						Byte[] sData = br.ReadBytes((int)br.BaseStream.Length);
						br.Close();
						// An empty resource writes no file, yet playback is still attempted on the
						// path.
						if (sData != null && sData.Length > 0)
						{
							FileStream f = File.Create(TempFile);
							f.Write(sData, 0, sData.Length);
							f.Close();
						}
					}
					
					PlaySound(TempFile, false, true);
				}
			}
		}

		internal static int PlaySound(Byte[] audio, bool bSynchronous, bool bIgnoreErrors)
		{
			return PlaySound(audio, bSynchronous, bIgnoreErrors, 
				false, false, false);
		}

		/// <summary>
		/// Builds winmm PlaySound flags starting from SND_MEMORY (0x4), since the bytes are the
		/// sound itself, and adds SND_ASYNC 0x1, SND_NODEFAULT 0x2, SND_LOOP 0x8 and SND_NOSTOP
		/// 0x10 as requested. For example, asynchronous with no other options gives 0x4 + 0x1 =
		/// 0x5.
		/// </summary>
		internal static int PlaySound(Byte[] audio, bool bSynchronous, bool bIgnoreErrors,
			bool bNoDefault, bool bLoop, bool bNoStop)
		{
			int sndFlags = 0x4;

			if (!bSynchronous) 
			{
				sndFlags = sndFlags + 0x1;
			}
			
			if (bNoDefault) 
			{ 
				sndFlags = sndFlags + 0x2;
			}
			
			if (bLoop) 
			{ 
				sndFlags = sndFlags + 0x8;
			}
			
			if (bNoStop) 
			{ 
				sndFlags = sndFlags + 0x10;
			}

			try 
			{
				return PlaySound(audio, IntPtr.Zero, sndFlags);
			} 
			catch (Exception ex) 
			{
				// With bIgnoreErrors set, any failure of the native call is reported as a return
				// value of 0 instead of an exception.
				if (!bIgnoreErrors) 
				{
					throw ex;
				}
				else
				{
					return (0);
				}
			}
		}

		internal static int PlaySound(string sSoundFile, bool bSynchronous, bool bIgnoreErrors)
		{
			return PlaySound(sSoundFile, bSynchronous, bIgnoreErrors, 
				false, false, false);
		}

		/// <summary>
		/// Resolves a bare name before playing: first as given, then under the startup folder, then
		/// under the Windows media folder, then the same with ".wav" appended. For example,
		/// "chimes" can resolve to C:\Windows\media\chimes.wav.
		/// </summary>
		internal static int PlaySound(string sSoundFile, bool bSynchronous, bool bIgnoreErrors,
			bool bNoDefault, bool bLoop, bool bNoStop)
		{
			if (! File.Exists(sSoundFile))
			{
				// The Windows directory, e.g. C:\Windows\ ("" where there is none).
				string winDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
				// Makes sure the Windows directory ends with a backslash so the "media\" suffix
				// joins correctly; an empty result is left empty.
				if (winDir != "" && winDir.Substring(winDir.Length - 1, 1) != @"\") { winDir = winDir + @"\"; }

				if (File.Exists(Application.StartupPath + @"\" + sSoundFile)) 
				{
					sSoundFile = Application.StartupPath + @"\" + sSoundFile;
				}
				else if (File.Exists(winDir + @"media\" + sSoundFile)) 
				{
					sSoundFile = winDir + @"media\" + sSoundFile;
				}
				else if (File.Exists(winDir + @"media\" + sSoundFile + ".wav")) 
				{
					sSoundFile = winDir + @"media\" + sSoundFile + ".wav";
				}
				else if (! bIgnoreErrors)
				{
					throw new FileNotFoundException("Sound file doesn't exist.");
				}
			}

			// The same flag bits as the byte-array overload but without SND_MEMORY, because here
			// the argument names a file.
			int sndFlags = 0;
			if (!bSynchronous) { sndFlags = sndFlags + 0x1; }
			if (bNoDefault) { sndFlags = sndFlags + 0x2; }
			if (bLoop) { sndFlags = sndFlags + 0x8; }
			if (bNoStop) { sndFlags = sndFlags + 0x10; }

			try 
			{
				return sndPlaySoundA(sSoundFile, sndFlags);
			} 
			catch (Exception ex) 
			{
				if (!bIgnoreErrors) 
				{
					throw ex;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// The startup sound defaults to an embedded resource path, which PlayEventSound extracts
		/// on first use.
		/// </summary>
		public static string StartupSound
		{
			get
			{
				return GetRegSetting("Sounds", "Startup", @"Resources/Sounds/thunder.wav");
			}

			set
			{
				SaveRegSetting("Sounds", "Startup", value);
			}
		}

		/// <summary>
		/// No SoundEvent maps to this setting, so PlayEventSound never plays it; its default is
		/// empty.
		/// </summary>
		public static string BeginPublishSound
		{
			get
			{
				return GetRegSetting("Sounds", "BeginPublish", "");
			}

			set
			{
				SaveRegSetting("Sounds", "BeginPublish", value);
			}
		}

		public static string ArticlePublishSuccessSound
		{
			get
			{
				return GetRegSetting("Sounds", "ArticlePublishSuccess", 
					@"Resources/Sounds/Success.wav");
			}

			set
			{
				SaveRegSetting("Sounds", "ArticlePublishSuccess", value);
			}
		}

		public static string ArticlePublishSemiSuccessSound
		{
			get
			{
				return GetRegSetting("Sounds", "ArticlePublishSemiSuccess", 
					@"Resources/Sounds/BackgroundDing.wav");
			}

			set
			{
				SaveRegSetting("Sounds", "ArticlePublishSemiSuccess", value);
			}
		}

		public static string ArticlePublishFailSound
		{
			get
			{
				return GetRegSetting("Sounds", "ArticlePublishFail", 
					@"Resources/Sounds/Fail.wav");
			}

			set
			{
				SaveRegSetting("Sounds", "ArticlePublishFail", value);
			}
		}

		public static string BlogPublishSuccessSound
		{
			get
			{
				return GetRegSetting("Sounds", "BlogPublishSuccess", @"Resources/Sounds/Success.wav");
			}

			set
			{
				SaveRegSetting("Sounds", "BlogPublishSuccess", value);
			}
		}

		public static string BlogPublishSemiSuccessSound
		{
			get
			{
				return GetRegSetting("Sounds", "BlogPublishSemiSuccess", 
					@"Resources/Sounds/BackgroundDing.wav");
			}

			set
			{
				SaveRegSetting("Sounds", "BlogPublishSemiSuccess", value);
			}
		}

		public static string BlogPublishFailSound
		{
			get
			{
				return GetRegSetting("Sounds", "BlogPublishFail", @"Resources/Sounds/Fail.wav");
			}

			set
			{
				SaveRegSetting("Sounds", "BlogPublishFail", value);
			}
		}

		public static string ImportSuccessSound
		{
			get
			{
				return GetRegSetting("Sounds", "ImportSuccess", @"Resources/Sounds/SomethingNew.wav");
			}

			set
			{
				SaveRegSetting("Sounds", "ImportSuccess", value);
			}
		}

		/// <summary>
		/// When sUserDir is empty, reads UserAppDataPath, which creates a version-specific folder,
		/// removes that folder and returns its parent, so user data is kept in a path that does not
		/// change per version.
		/// </summary>
		public static string UserDir
		{
			get
			{
				if (sUserDir == "")
				{
					string d = System.Windows.Forms.Application.UserAppDataPath;
					string parent = Directory.GetParent(d).FullName;
					Directory.Delete(d);
					return parent;
				}
				else
				{
					return sUserDir;
				}
			}
		}

		/// <summary>
		/// Returns the startup folder when it exists; otherwise strips the text after its last
		/// backslash.
		/// </summary>
		internal static string CurDir
		{
			get
			{
				if (Directory.Exists(Application.StartupPath))
				{
					return Application.StartupPath;
				}
				else
				{
					return Application.StartupPath.Substring(0, Application.StartupPath.LastIndexOf("\\"));
				}
			}
		}

		/// <summary>
		/// ExecutablePath names the program file, so the directory branch is normal and the
		/// executable's folder is returned.
		/// </summary>
		internal static string AppDir
		{
			get
			{
				if (Directory.Exists(Application.ExecutablePath))
				{
					return Application.ExecutablePath;
				}
				else
				{
					return Path.GetDirectoryName(Application.ExecutablePath);
				}
			}
		}


		/// <summary>
		/// Pads a 255-character buffer with spaces, asks the kernel for the Windows directory, and
		/// returns the first nLength characters, or "" when the call reports length 0.
		/// </summary>
		internal static string GetWinDir()
		{
			System.Text.StringBuilder name = new System.Text.StringBuilder(255);

			int n;
			for (n = 0; n < name.Capacity; n++)
			{
				name.Append(" ");
			}
			int nLength = GetWindowsDirectoryA(name, 255);

			if (nLength > name.ToString().Trim().Length)
			{
				name = new System.Text.StringBuilder(nLength + 1);

				for (int i = 0; i < name.Capacity; i++)
				{
					name.Append(" ");
				}

				nLength = GetWindowsDirectoryA(name, 255);
			}

			if (nLength > 0)
			{
				return name.ToString().Substring(0, nLength);
			}
			else
			{
				return "";
			}
		}


		/// <summary>
		/// Uses the same buffer-and-length approach as GetWinDir, but for the system directory.
		/// </summary>
		internal static string GetWinSysDir()
		{
			System.Text.StringBuilder name = new System.Text.StringBuilder(255);

			int n;
			for (n = 0; n < name.Capacity; n++)
			{
				name.Append(" ");
			}
			int nLength = GetSystemDirectoryA(name, 255);

			if (nLength > name.ToString().Trim().Length)
			{
				name = new System.Text.StringBuilder(nLength + 1);

				for (int i = 0; i < name.Capacity; i++)
				{
					name.Append(" ");
				}

				nLength = GetSystemDirectoryA(name, 255);
			}

			if (nLength > 0)
			{
				return name.ToString().Substring(0, nLength);
			} 
			else
			{
				return "";
			}
		}


		internal static string GetTempPath()
		{
			return Path.GetTempPath();
		}

		/// <summary>
		/// Turns a path such as "Resources/Images/logo.png" into a manifest name by replacing
		/// slashes with dots and prefixing the class namespace when it is not already there. The
		/// result then depends on the extension: txt/htm/html give a string, xml/config an
		/// XmlDocument, ico an Icon, image types a Bitmap, and any other extension the raw Stream.
		/// A missing resource yields null.
		/// </summary>
		public static object GetEmbeddedResource(string resName)
		{
			if (hashTypes == null)
			{
				// Capacity 34 with load factor 0.5 leaves room for the sixteen extensions below
				// without a resize.
				Hashtable f = new Hashtable(34, 0.5F);
				f.Add("txt", 0);
				f.Add("htm", 1);
				f.Add("html", 2);
				f.Add("xml", 3);
				f.Add("config", 4);
				f.Add("ico", 5);
				f.Add("bmp", 6);
				f.Add("gif", 7);
				f.Add("jpg", 8);
				f.Add("jpeg", 9);
				f.Add("exif", 10);
				f.Add("wmf", 11);
				f.Add("emf", 12);
				f.Add("png", 13);
				f.Add("tif", 14);
				f.Add("tiff", 15);
				hashTypes = f;
			}

			resName = resName.Replace("/", ".").Replace("\\", ".");
			if (resName.IndexOf(ClassType.Namespace) != 0)
			{
				resName = ClassType.Namespace + "." + resName;
			}

			Stream r = Assembly.GetManifestResourceStream(resName);

			if (r != null)
			{
				// The extension is the text after the last dot; the lookup uses its lower-case
				// form, so "LOGO.PNG" still maps to a Bitmap.
				int pos = resName.LastIndexOf(".") + 1;
				string ext = resName.Substring(pos);
				string extl = ext.ToLower();

				object eo = extl;
				if (eo != null)
				{
					eo = hashTypes[eo];
					if (eo != null)
					{
						switch ((int)eo)
						{
							case 0:
							case 1:
							case 2:
								// Text
								StreamReader efr = new StreamReader(r);
								return efr.ReadToEnd();
							case 3:
							case 4:
								StreamReader eso = new StreamReader(r);
								System.Xml.XmlDocument exd = new System.Xml.XmlDocument();
								// The whole stream is read as text first and then parsed, so
								// malformed XML throws from LoadXml.
								exd.LoadXml(eso.ReadToEnd());
								return exd;
							case 5:
								return new System.Drawing.Icon(r);
							case 6:
							case 7:
							case 8:
							case 9:
							case 10:
							case 11:
							case 12:
							case 13:
							case 14:
							case 15:
								return new System.Drawing.Bitmap(r);
						}
					}
				}

				return r;
			}
			else
			{
				return null;
			}

		}

		public static void ShowErrorMessage(Exception ex)
		{
			MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Closes any visible splash, then builds a report from product name, version, the
		/// exception text and the main form's log. Non-terminating exceptions stop after the report
		/// is built; only terminating ones ask the user and post the report.
		/// </summary>
		private static void AppUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			if (fSplash != null)
			{
				try
				{
					// Errors while closing the splash are swallowed so the report can still be
					// built.
					if (fSplash.Visible) { fSplash.Close(); }
				}
				catch { }
			}

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(Application.ProductName + " " + Application.ProductVersion + "\r\n\r\n");

			Exception ex = e.ExceptionObject as Exception;
			if (ex != null)
			{
				sb.Append(ex.ToString());

				if (fMainForm != null)
				{
					try
					{
						sb.Append("\r\n\r\n");
						// The log is read inside try because the form may already be disposed when
						// the crash happens.
						sb.Append(fMainForm.txtLog.Text);
					}
					catch { }
				}
			}
			else
			{
				// Objects thrown that do not derive from Exception are described by type and
				// ToString instead.
				sb.Append(string.Format("Non-CLS-Compliant exception: Type={0}, String={1}",
					e.ExceptionObject.GetType(), e.ExceptionObject.ToString()));
			}

			string report = sb.ToString();

			if (!e.IsTerminating)
				return;

			string msg = string.Format(
				"{0} has encountered a problem and needs to close. We are sorry for the inconvenience.\n\n" +
				"Please tell {1} about this problem.\n" +
				"We have created an error report that you can send to help us improve {0}. We will treat " +
				"this report as confidential and anonymous.\n\n" +
				"Would you like to send the report?",
				Application.ProductName,
				Application.CompanyName
				);

			if (MessageBox.Show(msg, Application.ProductName + " Error", 
				MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
			{
				try
				{
					System.Net.WebClient wc = new System.Net.WebClient();

					System.Collections.Specialized.NameValueCollection data = new System.Collections.Specialized.NameValueCollection();
					data.Add("To", "support@blogclient.example");
					data.Add("From", "user@blogclient.example");
					data.Add("Subject", "PowerBlog Error");
					data.Add("Body", report);
					data.Add("AppKey", "PowerBlog 2.0 Pre-Release");
					// The receiver's address is the "ErrorReportUrl" setting of the configuration file.
					string reportUrl = System.Configuration.ConfigurationSettings.AppSettings["ErrorReportUrl"];
					if (reportUrl == null || reportUrl == "") reportUrl = "http://services.blogclient.example/webmailer.aspx";
					// Sends the fields as a form POST; any network or server failure is caught and
					// shown to the user instead of being thrown again.
					wc.UploadValues(reportUrl, "POST", data);

					MessageBox.Show("Sent. Thank you.", "PowerBlog Error Report",
						MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				catch (Exception err)
				{
					MessageBox.Show("Couldn't send error report. " + err.ToString());
				}
			}
		}

		public static string FileUrlEncode(string filePath)
		{
			return Galvirel.Applications.PowerBlog.BlogObjects.Util.FileUrlEncode(filePath);
		}

		public static string FileUrlDecode(string url)
		{
			return Galvirel.Applications.PowerBlog.BlogObjects.Util.FileUrlDecode(url);
		}

		public static bool CBln(object value)
		{
			return MiscUtil.CBln(value);
		}

		/// <summary>
		/// Reads and writes go through UserConfig rather than the registry-backed field.
		/// </summary>
		public static bool AutoSaveBlogs
		{
			get
			{
				return UserConfig.AutoSaveBlogs;
			}

			set
			{
				UserConfig.AutoSaveBlogs = value;
			}
		}

		/// <summary>
		/// OK opens the address in the shell; Cancel opens it in the built-in newsgroup reader, but
		/// only while the main form exists.
		/// </summary>
		public static void OpenNewsgroup(string url)
		{
			if (MessageBox.Show("If you have a newsreader on your system, clicking " +
				"OK will open the URL. Otherwise, clicking Cancel will open a simple " +
				"read-only NNTP newsgroup reader within PowerBlog.",
				"Open External Newsreader?", MessageBoxButtons.OKCancel,
				MessageBoxIcon.Question) == DialogResult.OK)
			{
				OpenExternalBrowser(url);
			}
			else
			{
				if (fMainForm != null)
				{
					fMainForm.OpenNntpBlog(url, true, true);
				}
			}
		}
	}

}
