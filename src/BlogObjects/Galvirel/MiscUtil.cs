using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Galvirel
{
	/// <summary>
	/// Small conversion, path and date helpers.
	/// </summary>
	public static class MiscUtil
	{
		private static readonly Random random = new Random();

		/// <summary>
		/// VB-style CBool: null or "" is false, "True"/"False" (any case) and numbers convert,
		/// anything else throws InvalidCastException.
		/// </summary>
		public static bool CBln(object value)
		{
			if (value == null)
			{
				return false;
			}
			if (value is bool)
			{
				return (bool)value;
			}
			string s = value as string;
			if (s == null)
			{
				return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
			}
			s = s.Trim();
			if (s == "")
			{
				return false;
			}
			bool b;
			if (bool.TryParse(s, out b))
			{
				return b;
			}
			double d;
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
			{
				return d != 0;
			}
			throw new InvalidCastException("Conversion from string \"" + s + "\" to type 'Boolean' is not valid.");
		}

		/// <summary>
		/// Position of the last '/' or '\' in a path, or -1.
		/// </summary>
		private static int LastSeparator(string path)
		{
			return Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
		}

		/// <summary>
		/// The directory part of a path (without the trailing separator); "" when there is none.
		/// Both '/' and '\' count as separators.
		/// </summary>
		public static string GetFileDir(string path)
		{
			if (path == null)
			{
				return "";
			}
			int i = LastSeparator(path);
			if (i < 0)
			{
				return "";
			}
			if (i == 0)
			{
				return path.Substring(0, 1);
			}
			return path.Substring(0, i);
		}

		/// <summary>
		/// The file name with its extension.
		/// </summary>
		public static string GetFileName(string path)
		{
			if (path == null)
			{
				return "";
			}
			return path.Substring(LastSeparator(path) + 1);
		}

		/// <summary>
		/// The extension of the file name including the dot (".blog"); "" when there is none.
		/// </summary>
		public static string GetFileExtension(string path)
		{
			string name = GetFileName(path);
			int i = name.LastIndexOf('.');
			if (i < 0)
			{
				return "";
			}
			return name.Substring(i);
		}

		/// <summary>
		/// Creates a directory and any missing parents.
		/// </summary>
		public static void CreatePath(string dir)
		{
			if (dir != null && dir != "")
			{
				Directory.CreateDirectory(dir);
			}
		}

		/// <summary>
		/// Formats a date as RFC 822 text. When universal is true the time is converted to UTC and
		/// written with "GMT"; otherwise local time with its numeric offset (e.g. "+0100").
		/// </summary>
		public static string DateToRFC822String(DateTime date, bool universal)
		{
			if (universal)
			{
				return date.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " GMT";
			}
			TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(date);
			string sign = offset < TimeSpan.Zero ? "-" : "+";
			offset = offset.Duration();
			return date.ToString("ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " " + sign + offset.Hours.ToString("00") + offset.Minutes.ToString("00");
		}

		private static readonly string[][] zoneNames = new string[][] {
			new string[] {"GMT", "+00:00"}, new string[] {"UTC", "+00:00"}, new string[] {"UT", "+00:00"}, new string[] {"Z", "+00:00"},
			new string[] {"EST", "-05:00"}, new string[] {"EDT", "-04:00"}, new string[] {"CST", "-06:00"}, new string[] {"CDT", "-05:00"},
			new string[] {"MST", "-07:00"}, new string[] {"MDT", "-06:00"}, new string[] {"PST", "-08:00"}, new string[] {"PDT", "-07:00"}
		};

		private static readonly string[] rfc822Formats = new string[] {
			"ddd, d MMM yyyy HH:mm:ss zzz", "d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm zzz", "d MMM yyyy HH:mm zzz",
			"ddd, d MMM yy HH:mm:ss zzz", "d MMM yy HH:mm:ss zzz", "ddd, d MMM yy HH:mm zzz", "d MMM yy HH:mm zzz"
		};

		/// <summary>
		/// Parses a date: RFC 822 text (named or numeric zone) gives local time; other text is read
		/// as a local date in the current, then the invariant culture. "" gives DateTime.MinValue;
		/// unparsable text throws FormatException.
		/// </summary>
		public static DateTime ParseDateTime(string text)
		{
			if (text == null || text.Trim() == "")
			{
				return DateTime.MinValue;
			}
			string s = text.Trim();
			// the zone is the last word: a name or +hhmm / -hhmm
			int sp = s.LastIndexOf(' ');
			if (sp > 0)
			{
				string zone = s.Substring(sp + 1);
				string offset = null;
				foreach (string[] z in zoneNames)
				{
					if (string.Compare(zone, z[0], StringComparison.OrdinalIgnoreCase) == 0)
					{
						offset = z[1];
					}
				}
				if (offset == null && zone.Length == 5 && (zone[0] == '+' || zone[0] == '-'))
				{
					offset = zone.Substring(0, 3) + ":" + zone.Substring(3);
				}
				if (offset != null)
				{
					DateTime d;
					if (DateTime.TryParseExact(s.Substring(0, sp) + " " + offset, rfc822Formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d))
					{
						return d;
					}
				}
			}
			DateTime result;
			if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out result))
			{
				return result;
			}
			return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
		}

		/// <summary>
		/// Random letters and digits (safe in a file name).
		/// </summary>
		public static string RandomString(int length)
		{
			const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
			StringBuilder sb = new StringBuilder(length);
			lock (random)
			{
				for (int i = 0; i < length; i++)
				{
					sb.Append(chars[random.Next(chars.Length)]);
				}
			}
			return sb.ToString();
		}
	}
}
