/*
 * Keeps the user's startup lists in an XML document read from powerblog.config in App.UserDir and
 * written back by Save, along with three flags stored as registry settings. The constructor loads
 * the file, or builds a fresh skeleton when no file exists. Each list property reads the child
 * elements of one node under /pbconfig/startup. Its setter rebuilds that node in memory only, so
 * changes reach disk when Save is called. A missing node or document makes a getter return an
 * empty array.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Collections;

namespace Galvirel.Applications.PowerBlog.PersonalClient
{
	/// <summary>
	/// Encapsulates configuration settings.
	/// </summary>
	public class UserConfig
	{
		/// <summary>
		/// Stays null when App.UserDir does not exist or the config file there can't be read;
		/// every setter then returns early and Save fails into its warning box, leaving the file.
		/// </summary>
		private XmlDocument ConfigDoc=null;

		public UserConfig()
		{
			//loads the xml from the user directory 
			if(Directory.Exists(App.UserDir))
			{
				string fileName=App.UserDir+"\\powerblog.config";

				XmlDocument doc=new XmlDocument();
				// Stops the parser from fetching external resources, such as DTDs, that the file
				// refers to.
				doc.XmlResolver=null;
				if(File.Exists(fileName))
				{
					// An unreadable or malformed file is kept as it is: no settings are used or
					// saved over it.
					try{doc.Load(fileName);}catch{return;}
				}
				// OuterXml is empty only when no file existed, because a failed load has already
				// returned. The new document is stamped with the running product version.
				if(doc.OuterXml=="")doc.LoadXml(
						"<?xml version=\"1.0\"?>\n" + 
						"<pbconfig version=\"" + System.Windows.Forms.Application.ProductVersion + "\">" +
						"\t<startup>" +
						"\t\t<blogs>" +
						"\t\t</blogs>" +
						"\t\t<webs>" +
						"\t\t</webs>" +
						"\t\t<rssSubscriptions>" +
						"\t\t</rssSubscriptions>" +
						"\t\t<ngSubscriptions>" +
						"\t\t</ngSubscriptions>" +
						"\t</startup>" +
						"</pbconfig>"
						);
					// Reached only when the directory exists and no load failed.
					ConfigDoc=doc;
			}
		}

		public void Save()
		{
			string fileName=App.UserDir+"\\powerblog.config";

			try
			{
				// The settings are written to a new file that replaces the old one only once it
				// is complete, so a failure leaves the old config file as it was.
				StreamWriter file=File.CreateText(fileName+".new");
				try
				{
					file.Write(this.ConfigDoc.OuterXml);
					file.Flush();
				}
				finally
				{
					// Closing in finally releases the handle even when the write throws.
					file.Close();
				}
				// File.Move does not overwrite an existing target, so the old file is deleted
				// first.
				if(File.Exists(fileName))File.Delete(fileName);
				File.Move(fileName+".new",fileName);
			}
			catch(Exception e)
			{
				MessageBox.Show(
					"Could not write powerblog.config to \"" + fileName + "\". Check your security settings in " + App.UserDir + ". " + "\n\n" +
					"(Internal error: " + e.Message + ")", 
					"PowerBlog Error", 
					MessageBoxButtons.OK, MessageBoxIcon.Warning);

			}
		}

		public string[] DefaultWebs
		{
			get
			{
				ArrayList ar=new ArrayList();
				XmlNodeList nl;
				try
				{
					// A missing node makes ChildNodes throw on null, and so does a null ConfigDoc.
					// Either case yields an empty array. Each child's text is returned, whatever
					// its element name.
					nl=ConfigDoc.SelectSingleNode("/pbconfig/startup/webs").ChildNodes;
				}
				catch
				{
					return new string[0];
				}

				foreach(XmlNode xnWeb in nl)
				{
					ar.Add(xnWeb.InnerText);
				}
				return (string[])ar.ToArray(typeof(string));
			}
			set
			{
				// Setters change only the in-memory document. Call Save to persist them.
				if(ConfigDoc==null)return;

				//create the webs node if it doesn't exist
				XmlNode nodeWebs=ConfigDoc.SelectSingleNode("pbconfig/startup/webs");
				// Builds the missing path below the root. The root must already be pbconfig,
				// because only startup and webs are created.
				if(nodeWebs==null)
				{
					XmlNode node;
					if(ConfigDoc.SelectSingleNode("pbconfig/startup")==null)
					{
						node=ConfigDoc.CreateElement("startup");
						ConfigDoc.SelectSingleNode("pbconfig").AppendChild(node);
					}
					XmlNode xn=ConfigDoc.CreateElement("webs");
					ConfigDoc.SelectSingleNode("pbconfig/startup").AppendChild(xn);
					nodeWebs=ConfigDoc.SelectSingleNode("pbconfig/startup/webs");
				}

				// Clears the old entries, so the new list replaces them completely.
				nodeWebs.InnerXml="";
			
				for(int i=0;i<value.Length;i++)
				{
					string web=(string)value.GetValue(i);
					// Blank or whitespace-only entries are skipped, so {"a", " ", "b"} stores two
					// url elements. Neither the array nor any entry may be null.
					if(web.Trim()!="")
					{
						XmlNode newUrl=ConfigDoc.CreateElement("url");
						newUrl.InnerText=web;							
						nodeWebs.AppendChild(newUrl);
					}
				}

			}
		}

		public string[] DefaultBlogs
		{
			get
			{
				ArrayList ar=new ArrayList();
				XmlNodeList nl;
				try
				{
					nl=ConfigDoc.SelectSingleNode("/pbconfig/startup/blogs").ChildNodes;
				}
				catch
				{
					return new string[0];
				}

				foreach(XmlNode xnWeb in nl)
				{
					// Only file and url children count. File text goes through App.FileUrlEncode,
					// url text is used as it is, and any other child is ignored.
					switch(xnWeb.Name)
					{
						case "file":
							ar.Add(App.FileUrlEncode(xnWeb.InnerText));
							break;
						
						case "url":

							ar.Add(xnWeb.InnerText);
							break;
					}
				}
				return (string[])ar.ToArray(typeof(string));
			}
			set
			{
				if(ConfigDoc==null)return;

				//create the blogs node if it doesn't exist
				XmlNode nodeWebs=ConfigDoc.SelectSingleNode("pbconfig/startup/blogs");
				if(nodeWebs==null)
				{
					XmlNode node;
					if(ConfigDoc.SelectSingleNode("pbconfig/startup")==null)
					{
						node=ConfigDoc.CreateElement("startup");
						ConfigDoc.SelectSingleNode("pbconfig").AppendChild(node);
					}
					XmlNode xn=ConfigDoc.CreateElement("blogs");
					ConfigDoc.SelectSingleNode("pbconfig/startup").AppendChild(xn);
					nodeWebs=ConfigDoc.SelectSingleNode("pbconfig/startup/blogs");
				}

				nodeWebs.InnerXml="";
			
				for(int i=0;i<value.Length;i++)
				{
					string web=(string)value.GetValue(i);
					if(web.Trim()!="")
					{
						// Every entry is written as a file element, so on the next read it passes
						// through App.FileUrlEncode.
						XmlNode newUrl=ConfigDoc.CreateElement("file");
						newUrl.InnerText=web;							
						nodeWebs.AppendChild(newUrl);
					}
				}

			}
		}

		public string[] DefaultRssSubscriptions
		{
			get
			{
				ArrayList ar=new ArrayList();
				XmlNodeList nl;
				try
				{
					// Reads the rss node, which the setter below fills with one src element per
					// entry.
					nl=ConfigDoc.SelectSingleNode("/pbconfig/startup/rss").ChildNodes;
				}
				catch
				{
					return new string[0];
				}

				foreach(XmlNode xnWeb in nl)
				{
					ar.Add(xnWeb.InnerText);
				}
				return (string[])ar.ToArray(typeof(string));
			}
			set
			{
				if(ConfigDoc==null)return;

				//create the rss node if it doesn't exist
				XmlNode nodeWebs=ConfigDoc.SelectSingleNode("pbconfig/startup/rss");
				if(nodeWebs==null)
				{
					XmlNode node;
					if(ConfigDoc.SelectSingleNode("pbconfig/startup")==null)
					{
						node=ConfigDoc.CreateElement("startup");
						ConfigDoc.SelectSingleNode("pbconfig").AppendChild(node);
					}
					XmlNode xn=ConfigDoc.CreateElement("rss");
					ConfigDoc.SelectSingleNode("pbconfig/startup").AppendChild(xn);
					nodeWebs=ConfigDoc.SelectSingleNode("pbconfig/startup/rss");
				}

				nodeWebs.InnerXml="";
			
				for(int i=0;i<value.Length;i++)
				{
					string web=(string)value.GetValue(i);
					if(web.Trim()!="")
					{
						XmlNode newUrl=ConfigDoc.CreateElement("src");
						newUrl.InnerText=web;							
						nodeWebs.AppendChild(newUrl);
					}
				}

			}
		}

		public string[] DefaultNewsgroupSubscriptions
		{
			get
			{
				ArrayList ar=new ArrayList();
				XmlNodeList nl;
				try
				{
					// Reads the ng node, which the setter below fills with one src element per
					// entry.
					nl=ConfigDoc.SelectSingleNode("/pbconfig/startup/ng").ChildNodes;
				}
				catch
				{
					return new string[0];
				}

				foreach(XmlNode xnWeb in nl)
				{
					ar.Add(xnWeb.InnerText);
				}
				return (string[])ar.ToArray(typeof(string));
			}
			set
			{
				if(ConfigDoc==null)return;

				//create the ng node if it doesn't exist
				XmlNode nodeWebs=ConfigDoc.SelectSingleNode("pbconfig/startup/ng");
				if(nodeWebs==null)
				{
					XmlNode node;
					if(ConfigDoc.SelectSingleNode("pbconfig/startup")==null)
					{
						node=ConfigDoc.CreateElement("startup");
						ConfigDoc.SelectSingleNode("pbconfig").AppendChild(node);
					}
					XmlNode xn=ConfigDoc.CreateElement("ng");
					ConfigDoc.SelectSingleNode("pbconfig/startup").AppendChild(xn);
					nodeWebs=ConfigDoc.SelectSingleNode("pbconfig/startup/ng");
				}

				nodeWebs.InnerXml="";
			
				for(int i=0;i<value.Length;i++)
				{
					string web=(string)value.GetValue(i);
					if(web.Trim()!="")
					{
						XmlNode newUrl=ConfigDoc.CreateElement("src");
						newUrl.InnerText=web;							
						nodeWebs.AppendChild(newUrl);
					}
				}

			}
		}
			

		public bool BlogFileLoaded(Hashtable ht,object key)
		{
			// The Hashtable indexer returns null for a missing key, so an absent key and a key
			// mapped to null both give false. A null key throws.
			return !(ht[key]==null);
		}

		#region Reg Values
		/// <summary>
		/// Static, and read from the registry section Settings rather than from the XML document.
		/// When absent it defaults to "True", but any failure in reading or converting gives false.
		/// The setter stores "True" or "False". The two flags below follow the same pattern, each
		/// with its own key.
		/// </summary>
		public static bool AutoSaveBlogs
		{
			get
			{
				try
				{
					return App.CBln(App.GetRegSetting("Settings","AutoSaveBlogs","True"));
				}
				catch
				{
					return false;
				}
			}
			set
			{
				App.SaveRegSetting("Settings","AutoSaveBlogs",value.ToString());
			}
		}	

		public static bool AutoInstallPlopUpdates
		{
			get
			{
				try
				{
					return App.CBln(App.GetRegSetting("Settings","AutoInstallPlopUpdates","True"));
				}
				catch
				{
					return false;
				}
			}
			set
			{
				App.SaveRegSetting("Settings","AutoInstallPlopUpdates",value.ToString());
			}
		}	

		public static bool AutoUpdate
		{
			get
			{
				try
				{
					return App.CBln(App.GetRegSetting("Settings","AutoUpdate","True"));
				}
				catch
				{
					return false;
				}
			}
			set
			{
				App.SaveRegSetting("Settings","AutoUpdate",value.ToString());
			}
		}	
		#endregion
		
	}
}
