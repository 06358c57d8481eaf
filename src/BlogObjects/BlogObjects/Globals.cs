using System;
using Galvirel.Applications.PowerBlog.BlogObjects.Publishing;

namespace Galvirel.Applications.PowerBlog.BlogObjects
{
	/// <summary>
	/// Process-wide settings the program hands to the library at start-up.
	/// </summary>
	public static class Globals
	{
		private static string licenseKey = "";
		private static string appUserPath = "";
		private static bool autoLoadRemotePlopTypes = false;

		/// <summary>
		/// The program's licence key.
		/// </summary>
		public static string LicenseKey
		{
			get { return licenseKey; }
			set { licenseKey = value == null ? "" : value; }
		}

		/// <summary>
		/// The user's data folder.
		/// </summary>
		public static string AppUserPath
		{
			get { return appUserPath; }
			set { appUserPath = value == null ? "" : value; }
		}

		/// <summary>
		/// True when this assembly holds at least one concrete Plop type.
		/// </summary>
		public static bool PlopTypesLoaded
		{
			get
			{
				foreach (Type t in typeof(Globals).Assembly.GetTypes())
				{
					if (t.IsSubclassOf(typeof(Plop)) && !t.IsAbstract)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Whether plop type updates may be installed automatically (stored only).
		/// </summary>
		public static bool AutoLoadRemotePlopTypes
		{
			get { return autoLoadRemotePlopTypes; }
			set { autoLoadRemotePlopTypes = value; }
		}
	}
}
