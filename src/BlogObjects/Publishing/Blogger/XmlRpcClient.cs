/*
 * Encodes a method name and arguments as an XML-RPC methodCall in memory, posts it to the stored
 * URL and parses the reply. If the reply holds a fault, it becomes an XmlRpcFaultException;
 * otherwise the first param value is returned as .NET objects. WriteValue and ReadValue recurse
 * through structs and arrays in mirror form, and ParseIsoDate serves ReadValue for dates. The URL
 * is the only state, so one client can make any number of calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Publishing.Blogger
{
	/// <summary>A fault an XML-RPC server answered with.</summary>
	public class XmlRpcFaultException : Exception
	{
		/// <summary>
		/// Stays 0 when the server's fault struct has no int faultCode.
		/// </summary>
		private int m_Code;

		/// <summary>Makes the exception.</summary>
		public XmlRpcFaultException(int code, string message) : base(message)
		{
			m_Code = code;
		}

		/// <summary>The fault code.</summary>
		public int FaultCode
		{
			get { return m_Code; }
		}
	}

	/// <summary>
	/// A small XML-RPC client over HttpWebRequest. Values: string, int, bool, DateTime
	/// (dateTime.iso8601), arrays (object[] / IList) and structs (IDictionary with string keys).
	/// Answers come back as string, int, bool, double, DateTime, byte[], object[] and
	/// Dictionary&lt;string, object&gt;.
	/// </summary>
	public class XmlRpcClient
	{
		private string m_Url;

		/// <summary>A client of the endpoint at url.</summary>
		public XmlRpcClient(string url)
		{
			m_Url = url;
		}

		/// <summary>Calls a method; throws XmlRpcFaultException when the server answers a fault.</summary>
		public object Call(string method, params object[] args)
		{
			// The whole body is built first so ContentLength can be set from its byte count.
			MemoryStream ms = new MemoryStream();
			XmlWriterSettings ws = new XmlWriterSettings();
			// UTF8Encoding(false) keeps a byte-order mark out of the request body.
			ws.Encoding = new UTF8Encoding(false);
			using (XmlWriter w = XmlWriter.Create(ms, ws))
			{
				w.WriteStartElement("methodCall");
				w.WriteElementString("methodName", method);
				w.WriteStartElement("params");
				for (int i = 0; i < args.Length; i++)
				{
					w.WriteStartElement("param");
					WriteValue(w, args[i]);
					w.WriteEndElement();
				}
				w.WriteEndElement();
				w.WriteEndElement();
			}
			// Read after the using block, because disposing the writer flushes its buffered output
			// into ms.
			byte[] body = ms.ToArray();

			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(m_Url);
			req.Method = "POST";
			req.ContentType = "text/xml";
			req.ContentLength = body.Length;
			using (Stream s = req.GetRequestStream())
			{
				s.Write(body, 0, body.Length);
			}
			XmlDocument doc = new XmlDocument();
			// With no resolver, loading the answer fetches no external DTD or entity.
			doc.XmlResolver = null;
			using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
			using (Stream rs = resp.GetResponseStream())
			{
				doc.Load(rs);
			}
			// A fault is checked before params; a missing faultCode or faultString leaves the
			// defaults 0 and "XML-RPC fault".
			XmlNode fault = doc.SelectSingleNode("/methodResponse/fault/value");
			if (fault != null)
			{
				IDictionary f = ReadValue(fault) as IDictionary;
				int code = 0;
				string text = "XML-RPC fault";
				if (f != null)
				{
					if (f["faultCode"] is int) code = (int)f["faultCode"];
					if (f["faultString"] != null) text = f["faultString"].ToString();
				}
				throw new XmlRpcFaultException(code, text);
			}
			// Only the first param is read; any later ones are ignored.
			XmlNode value = doc.SelectSingleNode("/methodResponse/params/param/value");
			if (value == null)
			{
				throw new FormatException("The server's answer to " + method + " holds no value.");
			}
			return ReadValue(value);
		}

		/// <summary>
		/// IDictionary is tested before IList, so a type implementing both goes out as a struct.
		/// Null becomes an empty string, short widens to int, and unlisted types such as long are
		/// sent as their ToString() text.
		/// </summary>
		private static void WriteValue(XmlWriter w, object v)
		{
			w.WriteStartElement("value");
			if (v == null || v is string)
			{
				w.WriteElementString("string", v == null ? "" : (string)v);
			}
			else if (v is int || v is short)
			{
				w.WriteElementString("int", Convert.ToInt32(v).ToString(CultureInfo.InvariantCulture));
			}
			else if (v is bool)
			{
				w.WriteElementString("boolean", (bool)v ? "1" : "0");
			}
			else if (v is double)
			{
				// "R" keeps full round-trip precision, and the invariant culture keeps '.' as the
				// decimal separator.
				w.WriteElementString("double", ((double)v).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (v is DateTime)
			{
				// No zone or fractional seconds are sent; 5 March 2004 14:07:09.5 goes out as
				// 20040305T14:07:09.
				w.WriteElementString("dateTime.iso8601", ((DateTime)v).ToString("yyyyMMdd'T'HH':'mm':'ss", CultureInfo.InvariantCulture));
			}
			else if (v is IDictionary)
			{
				w.WriteStartElement("struct");
				foreach (DictionaryEntry e in (IDictionary)v)
				{
					w.WriteStartElement("member");
					w.WriteElementString("name", e.Key.ToString());
					WriteValue(w, e.Value);
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			else if (v is IList)
			{
				w.WriteStartElement("array");
				w.WriteStartElement("data");
				foreach (object o in (IList)v)
				{
					WriteValue(w, o);
				}
				w.WriteEndElement();
				w.WriteEndElement();
			}
			else
			{
				w.WriteElementString("string", v.ToString());
			}
			w.WriteEndElement();
		}

		/// <summary>
		/// The first child element picks the type. When there is none, the value's own text is
		/// returned as a string.
		/// </summary>
		private static object ReadValue(XmlNode value)
		{
			XmlElement typed = null;
			foreach (XmlNode n in value.ChildNodes)
			{
				if (n.NodeType == XmlNodeType.Element)
				{
					typed = (XmlElement)n;
					break;
				}
			}
			if (typed == null)
			{
				return value.InnerText;
			}
			string text = typed.InnerText;
			switch (typed.Name)
			{
				case "string":
					return text;
				case "int":
				case "i4":
					return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
				case "boolean":
					// Accepts "1" or "true" in any letter case; every other text reads as false.
					return text.Trim() == "1" || text.Trim().ToLower() == "true";
				case "double":
					return double.Parse(text.Trim(), CultureInfo.InvariantCulture);
				case "dateTime.iso8601":
					return ParseIsoDate(text.Trim());
				case "base64":
					return Convert.FromBase64String(text.Trim());
				case "nil":
					return null;
				case "array":
					List<object> items = new List<object>();
					// A missing data element yields an empty array, and non-value children are
					// skipped.
					XmlNode data = typed["data"];
					if (data != null)
					{
						foreach (XmlNode n in data.ChildNodes)
						{
							if (n.NodeType == XmlNodeType.Element && n.Name == "value") items.Add(ReadValue(n));
						}
					}
					return items.ToArray();
				case "struct":
					Dictionary<string, object> members = new Dictionary<string, object>();
					foreach (XmlNode m in typed.ChildNodes)
					{
						// Members lacking a name or a value are skipped, and for a repeated name
						// the last one wins.
						if (m.NodeType != XmlNodeType.Element || m.Name != "member") continue;
						XmlNode name = m["name"];
						XmlNode v = m["value"];
						if (name != null && v != null) members[name.InnerText] = ReadValue(v);
					}
					return members;
				// Unknown type tags come back as their raw text.
				default:
					return text;
			}
		}

		private static DateTime ParseIsoDate(string s)
		{
			// Covers dates with and without dashes and with a trailing Z. The Z is matched as a
			// literal, so it does not shift the time.
			string[] formats = { "yyyyMMdd'T'HH':'mm':'ss", "yyyy'-'MM'-'dd'T'HH':'mm':'ss", "yyyyMMdd'T'HH':'mm':'ss'Z'", "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'" };
			DateTime d;
			if (DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
			{
				return d;
			}
			// Anything outside the four forms is left to DateTime.Parse, which throws
			// FormatException if it also fails.
			return DateTime.Parse(s, CultureInfo.InvariantCulture);
		}
	}
}
