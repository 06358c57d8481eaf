/*
 * Wraps a hosted ActiveX web browser control in a user control, with a toolbar holding back and go
 * buttons and an address combo box. The browser's title, navigation-complete and status-text
 * events are raised again as this control's TitleChanged, NavigateComplete and StatusTextChanged
 * events, with this control as sender. Each finished navigation puts its address in the box and
 * adds it to the box's list once. Navigate can block, pumping window messages until the browser is
 * no longer busy, while a 50 ms timer limits the wait for navigation to start.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;

namespace Galvirel.Applications.PowerBlog.Controls
{
	public class WebBrowser : System.Windows.Forms.UserControl
	{
		private AxSHDocVw.AxWebBrowser IE;
		/// <summary>
		/// Limits the synchronous wait for a navigation to start. Navigate enables it, and its
		/// first tick disables it, which ends the first wait loop.
		/// </summary>
		private System.Windows.Forms.Timer BrowserNavStartTimeout;
		private System.Windows.Forms.Panel NavToolbar;
		private System.Windows.Forms.Button cmdGo;
		private System.Windows.Forms.Button cmdBack;
		private System.Windows.Forms.ComboBox txtNavigation;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public event Galvirel.Applications.StringModifiedEventHandler TitleChanged;
		public event AxSHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete;
		public event Galvirel.Applications.DescribedEventHandler StatusTextChanged;
		public object Container=null;
		private string CurrentTitle="";

		private string winId="";

		public WebBrowser()
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
			IE.Dock=DockStyle.Fill;
			IE.TitleChange+=new AxSHDocVw.DWebBrowserEvents2_TitleChangeEventHandler(IE_TitleChanged);
			IE.NavigateComplete2+=	new AxSHDocVw.DWebBrowserEvents2_NavigateComplete2EventHandler(this.IE_NavigateComplete);
		}

		private void IE_NavigateComplete(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateComplete2Event e)
		{
			// Blank pages leave the address box and its list alone, but NavigateComplete below is
			// still raised for them.
			if((string)e.uRL!="about:blank")
			{
				txtNavigation.Text=(string)e.uRL;
				bool alreadyExists=false;
				// An exact, case-sensitive scan, so navigating twice to the same URL adds one list
				// item.
				for(int i=0;i<txtNavigation.Items.Count;i++)
				{
					if((string)txtNavigation.Items[i]==((string)e.uRL)) alreadyExists=true;
				}
				if(!alreadyExists)	txtNavigation.Items.Add(txtNavigation.Text);
			}
			if(NavigateComplete!=null)
				NavigateComplete(this,e);

		}

		private void IE_TitleChanged(object sender, AxSHDocVw.DWebBrowserEvents2_TitleChangeEvent e)
		{

			// The arguments are built before CurrentTitle is overwritten, so subscribers receive
			// both the previous title and the new one.
			StringModifiedEventArgs sa=new StringModifiedEventArgs("Title",this.CurrentTitle,e.text);
			this.CurrentTitle=e.text;
			if(this.TitleChanged!=null)
				this.TitleChanged(this,sa);
		}

		public string Title
		{
			get
			{
				return this.CurrentTitle;
			}
		}

		public AxSHDocVw.AxWebBrowser Browser
		{
			get
			{
				return this.IE;
			}
		}

		private void BrowserNavStartTimeout_Tick(object sender, EventArgs e)
		{
			this.BrowserNavStartTimeout.Enabled=false;
		}

		public void Navigate(string destination)
		{
			Navigate(destination,false);
		}
		
		/// <summary>
		/// With synchronous true the caller is blocked while DoEvents handles messages, so this
		/// control's events can fire before the call returns.
		/// </summary>
		public void Navigate(string destination,bool synchronous)
		{
			object dummy1=0;
			object dummy2="";

			// The optional arguments are passed by ref as objects, and one empty string fills the
			// last three.
			IE.Navigate(destination,ref dummy1,ref dummy2,ref dummy2,ref dummy2);
	
			if(synchronous)
			{

				// Only pump messages for 50 ms... if nothing is navigated to by that arbitrary time, the browser isn't actually going to do anything
				this.BrowserNavStartTimeout.Enabled=true;
				// Waits about one timer interval for the browser to report busy. If it never does,
				// the second loop ends at once. DoEvents lets the tick and the browser events be
				// handled.
				while(!this.IE.Busy && this.BrowserNavStartTimeout.Enabled) 
					System.Windows.Forms.Application.DoEvents();
				// Wait for the browser to complete...
				while (IE.Busy)
					System.Windows.Forms.Application.DoEvents();
			}

		}

		private void NavToolbar_Resize(object sender, System.EventArgs e)
		{
			// Stretches the box up to the Go button. For example, a 296-wide toolbar, the box at
			// 32 and a 24-wide button give a width of 240 and put the button at 272.
			this.txtNavigation.Width=NavToolbar.Width-this.txtNavigation.Left-cmdGo.Width;
			this.cmdGo.Left=txtNavigation.Left+this.txtNavigation.Width;
		}

		private void txtNavigation_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode==Keys.Enter)
			{
				this.txtNavigation.SelectAll();
				cmdGo_Click(sender,new System.EventArgs());	
				e.Handled=true;
			}
		}

		private void txtNavigation_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Drops the carriage return and line feed that Enter produces. KeyDown has already run
			// Go.
			if(e.KeyChar=="\n".ToCharArray()[0] || e.KeyChar=="\r".ToCharArray()[0])
				e.Handled=true;

		}
		private void cmdGo_Click(object sender, System.EventArgs e)
		{
			IE.Focus();
			// A typed address is navigated to. With the current page's address in the box, Go
			// first tries moving forward in history, and navigates when that throws (no forward page).
			if(this.txtNavigation.Text!=IE.LocationURL)
			{
				Navigate(this.txtNavigation.Text);
				return;
			}
			try
			{
				IE.GoForward();
			}
			catch
			{
				Navigate(this.txtNavigation.Text);
			}


		}

		private void cmdBack_Click(object sender, System.EventArgs e)
		{
			try
			{
				// GoBack throws when there is no earlier page. The exception is swallowed, and
				// focus moves only when going back worked.
				IE.GoBack();
				IE.Focus();		
			}
			catch
			{}
		}

		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					if( components != null )
						components.Dispose();
				}
				base.Dispose(disposing);
			}
			catch{}
		}

		private void txtNavigation_Enter(object sender, System.EventArgs e)
		{
			txtNavigation.SelectAll();
		}

		public string WindowId
		{
			get
			{
				return winId;
			}
			set
			{
				winId=value;
			}
		}

		public string CurrentUrl
		{
			get
			{
				// Read live from the browser, so it can differ from the box text while the user
				// types, which is what cmdGo_Click compares.
				return IE.LocationURL;
			}
		}

		public mshtml.HTMLDocument Document
		{
			get
			{
				return (mshtml.HTMLDocument)IE.Document;
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ResourceManager resources = new ResourceManager(typeof(WebBrowser));
			this.IE = new AxSHDocVw.AxWebBrowser();
			this.BrowserNavStartTimeout = new System.Windows.Forms.Timer(this.components);
			this.NavToolbar = new System.Windows.Forms.Panel();
			this.txtNavigation = new System.Windows.Forms.ComboBox();
			this.cmdBack = new System.Windows.Forms.Button();
			this.cmdGo = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.IE)).BeginInit();
			this.NavToolbar.SuspendLayout();
			this.SuspendLayout();
			// 
			// IE
			// 
			this.IE.Enabled = true;
			this.IE.Location = new System.Drawing.Point(16, 40);
			this.IE.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("IE.OcxState")));
			this.IE.Size = new System.Drawing.Size(384, 368);
			this.IE.TabIndex = 0;
			this.IE.StatusTextChange += new AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEventHandler(this.IE_StatusTextChange);
			// 
			// BrowserNavStartTimeout
			// 
			this.BrowserNavStartTimeout.Interval = 50;
			this.BrowserNavStartTimeout.Tick += new System.EventHandler(this.BrowserNavStartTimeout_Tick);
			// 
			// NavToolbar
			// 
			this.NavToolbar.Controls.Add(this.txtNavigation);
			this.NavToolbar.Controls.Add(this.cmdBack);
			this.NavToolbar.Controls.Add(this.cmdGo);
			this.NavToolbar.Dock = System.Windows.Forms.DockStyle.Top;
			this.NavToolbar.Location = new System.Drawing.Point(0, 0);
			this.NavToolbar.Name = "NavToolbar";
			this.NavToolbar.Size = new System.Drawing.Size(296, 32);
			this.NavToolbar.TabIndex = 1;
			this.NavToolbar.Resize += new System.EventHandler(this.NavToolbar_Resize);
			// 
			// txtNavigation
			// 
			this.txtNavigation.Location = new System.Drawing.Point(32, 4);
			this.txtNavigation.Name = "txtNavigation";
			this.txtNavigation.Size = new System.Drawing.Size(216, 21);
			this.txtNavigation.TabIndex = 3;
			this.txtNavigation.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtNavigation_KeyPress);
			this.txtNavigation.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtNavigation_KeyDown);
			this.txtNavigation.Enter += new System.EventHandler(this.txtNavigation_Enter);
			// 
			// cmdBack
			// 
			this.cmdBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmdBack.Image = ((System.Drawing.Image)(resources.GetObject("cmdBack.Image")));
			this.cmdBack.Location = new System.Drawing.Point(4, 4);
			this.cmdBack.Name = "cmdBack";
			this.cmdBack.Size = new System.Drawing.Size(24, 20);
			this.cmdBack.TabIndex = 2;
			this.cmdBack.TabStop = false;
			this.cmdBack.Click += new System.EventHandler(this.cmdBack_Click);
			// 
			// cmdGo
			// 
			this.cmdGo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cmdGo.Image = ((System.Drawing.Image)(resources.GetObject("cmdGo.Image")));
			this.cmdGo.Location = new System.Drawing.Point(256, 4);
			this.cmdGo.Name = "cmdGo";
			this.cmdGo.Size = new System.Drawing.Size(24, 20);
			this.cmdGo.TabIndex = 1;
			this.cmdGo.TabStop = false;
			this.cmdGo.Click += new System.EventHandler(this.cmdGo_Click);
			// 
			// WebBrowser
			// 
			this.Controls.Add(this.IE);
			this.Controls.Add(this.NavToolbar);
			this.Name = "WebBrowser";
			this.Size = new System.Drawing.Size(296, 152);
			((System.ComponentModel.ISupportInitialize)(this.IE)).EndInit();
			this.NavToolbar.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void IE_StatusTextChange(object sender, AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEvent e)
		{
			if(this.StatusTextChanged!=null)
			{
				StatusTextChanged(this,new Galvirel.Applications.DescribedEventArgs(e.text));
			}
		}

	}
}
