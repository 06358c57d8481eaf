using System;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Publishing
{
	/// <summary>Handler of Plop.CredentialsRequested.</summary>
	public delegate void CredentialsRequestedEventHandler(object sender, CredentialsRequestedEventArgs e);

	/// <summary>
	/// A plop asks for a user name and password. The handler changes LoginId and Password (or
	/// sets Cancel); the plop uses them for the current run only.
	/// </summary>
	public class CredentialsRequestedEventArgs : EventArgs
	{
		private Plop m_Plop;
		private string m_LoginId;
		private string m_Password;
		private string m_Message;

		/// <summary>Makes the event data, prefilled with the plop's saved values.</summary>
		public CredentialsRequestedEventArgs(Plop plop, string loginId, string password, string message)
		{
			m_Plop = plop;
			m_LoginId = loginId == null ? "" : loginId;
			m_Password = password == null ? "" : password;
			m_Message = message == null ? "" : message;
		}

		/// <summary>The plop asking.</summary>
		public Plop Plop
		{
			get { return m_Plop; }
		}

		/// <summary>Why the login is asked for ("" when no reason is given).</summary>
		public string Message
		{
			get { return m_Message; }
		}

		/// <summary>The user name.</summary>
		public string LoginId
		{
			get { return m_LoginId; }
			set { m_LoginId = value == null ? "" : value; }
		}

		/// <summary>The password.</summary>
		public string Password
		{
			get { return m_Password; }
			set { m_Password = value == null ? "" : value; }
		}

		/// <summary>True when no login is given: the plop's run stops.</summary>
		public bool Cancel { get; set; }
	}
}
