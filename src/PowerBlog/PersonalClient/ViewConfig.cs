/*
 * Maps view and window settings to values in the registry section Settings through
 * App.GetRegSetting and App.SaveRegSetting. There is one key per property, each with a text
 * default used when nothing is stored. Flags are converted with App.CBln, positions and sizes with
 * int.Parse, and the two enum properties by number or by name. Only AutoPreview catches errors; in
 * the other getters, a stored value that can't be converted throws to the caller.
 */
using System;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Holds no state: each get reads the registry and each set writes it at once, so nothing is
	/// cached.
	/// </summary>
	public class ViewConfig
	{
		#region Reg Values
		public bool AutoPreview
		{
			get
			{
				try
				{
					// The default "False" keeps preview off until it is set, and any failure also
					// reads as false.
					return App.CBln(App.GetRegSetting("Settings","ViewAutoPreview","False"));
				}
				catch
				{
					return false;
				}
			}
			set
			{
				App.SaveRegSetting("Settings","ViewAutoPreview",value.ToString());
			}
		}	

		public bool LogToFile
		{
			get
			{
				return App.CBln(App.GetRegSetting("Settings","LogToFile","True"));
			}
			set
			{
				App.SaveRegSetting("Settings","LogToFile",value.ToString());
			}
		}	

		/// <summary>
		/// Stored under ShowLog rather than the property name, as several other keys here also
		/// differ from their names. Renaming a key string loses values already saved.
		/// </summary>
		public bool DisplayLog
		{
			get
			{
				return App.CBln(App.GetRegSetting("Settings","ShowLog","True"));
			}
			set
			{
				App.SaveRegSetting("Settings","ShowLog",value.ToString());
			}
		}	

		public bool DisplayPreviewPane
		{
			get
			{
				return App.CBln(App.GetRegSetting("Settings","ViewPreviewPane","True"));
			}
			set
			{
				App.SaveRegSetting("Settings","ViewPreviewPane",value.ToString());
			}
		}	

		public bool DisplayTitlePanel
		{
			get
			{
				return App.CBln(App.GetRegSetting("Settings","ViewTitlePanel","True"));
			}
			set
			{
				App.SaveRegSetting("Settings","ViewTitlePanel",value.ToString());
			}
		}	

		public IconSize MainToolbarIconSize
		{
			get
			{
				// The number is stored, not the name: Small is written as "16" and Large as "32".
				// The cast doesn't check the value, so any stored integer comes through.
				return (IconSize)int.Parse(App.GetRegSetting("Settings","MainToolbarIconSize","16"));
			}
			set
			{
				App.SaveRegSetting("Settings","MainToolbarIconSize",((int)value).ToString("d"));
			}
		}	

		public bool DisplayStatusBar
		{
			get
			{
				return App.CBln(App.GetRegSetting("Settings","ViewStatusBar","True"));
			}
			set
			{
				App.SaveRegSetting("Settings","ViewStatusBar",value.ToString());
			}
		}

		public bool DisplayMainToolbarCaptions
		{
			get
			{
				return App.CBln(App.GetRegSetting("Settings","ShowMainToolbarCaptions","True"));
			}
			set
			{
				App.SaveRegSetting("Settings","ShowMainToolbarCaptions",value.ToString());
			}
		}

		public bool DisplayMainToolbar
		{
			get
			{
				return App.CBln(App.GetRegSetting("Settings","ShowMainToolbar","True"));
			}
			set
			{
				App.SaveRegSetting("Settings","ShowMainToolbar",value.ToString());
			}
		}

		public Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel LogLevel
		{
			get
			{
				// Stored by name through ToString and parsed ignoring case, so "userdetail" also
				// reads as UserDetail. An unknown name throws.
				return (Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel)(Enum.Parse(typeof(Galvirel.Applications.PowerBlog.BlogObjects.Util.LogLevel),	App.GetRegSetting("Settings","LogLevel","UserDetail"),true));
			}
			set
			{
				App.SaveRegSetting("Settings","LogLevel",value.ToString());
			}
		}	

		public bool FocusLogWindow
		{
			get
			{
				return App.CBln(App.GetRegSetting("Settings","FocusLogWindow","True"));
			}
			set
			{
				App.SaveRegSetting("Settings","FocusLogWindow",value.ToString());
			}
		}	

		public int MainForm_Top
		{
			get
			{
				// The position and size values default to 0 when they have never been saved.
				return int.Parse(App.GetRegSetting("Settings","MainForm_Top","0"));
			}
			set
			{
				App.SaveRegSetting("Settings","MainForm_Top",value.ToString());
			}
		}	

		public int MainForm_Left
		{
			get
			{
				return int.Parse(App.GetRegSetting("Settings","MainForm_Left","0"));
			}
			set
			{
				App.SaveRegSetting("Settings","MainForm_Left",value.ToString());
			}
		}	

		public int MainForm_Height
		{
			get
			{
				return int.Parse(App.GetRegSetting("Settings","MainForm_Height","0"));
			}
			set
			{
				App.SaveRegSetting("Settings","MainForm_Height",value.ToString());
			}
		}	

		public int MainForm_Width
		{
			get
			{
				return int.Parse(App.GetRegSetting("Settings","MainForm_Width","0"));
			}
			set
			{
				App.SaveRegSetting("Settings","MainForm_Width",value.ToString());
			}
		}	

		public bool MainForm_Maximize
		{
			get
			{
				return App.CBln(App.GetRegSetting("Settings","MainForm_Maximize","True"));
			}
			set
			{
				App.SaveRegSetting("Settings","MainForm_Maximize",value.ToString());
			}
		}	

		public bool ArticleListHoverRows
		{
			get
			{
				return App.CBln(App.GetRegSetting("Settings","HoverRows","True"));
			}
			set
			{
				App.SaveRegSetting("Settings","HoverRows",value.ToString());
			}
		}


		public int ArticleListHeight
		{
			get
			{
				// Defaults to 160 when it has never been saved.
				return int.Parse(App.GetRegSetting("Settings","ArticleList_Height","160"));
			}
			set
			{
				App.SaveRegSetting("Settings","ArticleList_Height",value.ToString());
			
			}
		}
		#endregion
	}

	/// <summary>
	/// Member values are the numbers that MainToolbarIconSize stores.
	/// </summary>
	public enum IconSize 
	{Small=16,Large=32}
}
