using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Crownwood.Magic.Menus;
using Crownwood.Magic.Collections;

namespace Galvirel.Applications.Util.Menuing
{
	/// <summary>
	/// Builds a menu from an XML tree of &lt;item text="..." description="..." checked="true" image="n"&gt;
	/// elements and binds each item to the form's public handler named after its path.
	/// </summary>
	public class MagicMenuLoader
	{
		/// <summary>
		/// Adds the items under menuRoot to target. An item's handler is the form's public method
		/// "MainMenu" + the captions of its path + "_Click", compared with "&amp;", spaces, punctuation and
		/// underscores dropped, so "Save Article (copy) As..." finds MainMenuFileSave_Article_copy_As__Click.
		/// </summary>
		public static void LoadMenu(Form form, ImageList images, MenuCommandCollection target, XmlNode menuRoot)
		{
			LoadItems(form, images, target, menuRoot, "MainMenu");
		}

		private static void LoadItems(Form form, ImageList images, MenuCommandCollection target, XmlNode parent, string path)
		{
			foreach (XmlNode node in parent.SelectNodes("item"))
			{
				string text = node.Attributes["text"].Value;
				MenuCommand mc = new MenuCommand(text);
				target.Add(mc);
				if (text == "-")
				{
					continue;
				}
				XmlAttribute attr = node.Attributes["description"];
				if (attr != null) mc.Description = attr.Value;
				attr = node.Attributes["checked"];
				if (attr != null) mc.Checked = bool.Parse(attr.Value);
				attr = node.Attributes["image"];
				if (attr != null)
				{
					mc.ImageList = images;
					mc.ImageIndex = int.Parse(attr.Value);
				}
				string itemPath = path + Regex.Replace(text, "[^A-Za-z0-9]", "");
				if (node.SelectSingleNode("item") != null)
				{
					LoadItems(form, images, mc.MenuCommands, node, itemPath);
				}
				else
				{
					MethodInfo handler = FindHandler(form.GetType(), itemPath + "Click");
					if (handler != null)
					{
						mc.Click += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, handler);
					}
				}
			}
		}

		private static MethodInfo FindHandler(Type formType, string name)
		{
			foreach (MethodInfo m in formType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (m.Name.Replace("_", "") == name)
				{
					return m;
				}
			}
			return null;
		}
	}
}
