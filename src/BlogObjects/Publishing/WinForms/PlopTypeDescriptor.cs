using System;
using System.Collections.Generic;

namespace Galvirel.Applications.PowerBlog.BlogObjects.Publishing.WinForms
{
	/// <summary>
	/// A plop type the new-plop dialog offers: a built-in Plop subclass, or an imported .plop file
	/// (UsageName "CustomScriptedPlop:&lt;path&gt;").
	/// </summary>
	public class PlopTypeDescriptor
	{
		private string m_UsageName;
		private Type m_Type;

		/// <summary>Makes a descriptor.</summary>
		public PlopTypeDescriptor(string usageName, Type type)
		{
			m_UsageName = usageName == null ? "" : usageName;
			m_Type = type;
		}

		/// <summary>The name shown, or "CustomScriptedPlop:" and the path of a .plop file.</summary>
		public string UsageName
		{
			get { return m_UsageName; }
		}

		/// <summary>The Plop subclass (its Name goes to Blog.CreatePlop).</summary>
		public Type Type
		{
			get { return m_Type; }
		}

		/// <summary>Shows the usage name.</summary>
		public override string ToString()
		{
			return m_UsageName;
		}

		/// <summary>
		/// The built-in plop types: every non-abstract Plop subclass of this assembly with a public
		/// parameterless constructor, by class name.
		/// </summary>
		public static PlopTypeDescriptor[] BuiltIn
		{
			get
			{
				List<PlopTypeDescriptor> list = new List<PlopTypeDescriptor>();
				Type[] types = typeof(Plop).Assembly.GetTypes();
				for (int i = 0; i < types.Length; i++)
				{
					if (types[i].IsSubclassOf(typeof(Plop)) && !types[i].IsAbstract && types[i].IsPublic
						&& types[i].GetConstructor(Type.EmptyTypes) != null)
					{
						list.Add(new PlopTypeDescriptor(types[i].Name, types[i]));
					}
				}
				list.Sort(delegate(PlopTypeDescriptor a, PlopTypeDescriptor b) { return string.CompareOrdinal(a.UsageName, b.UsageName); });
				return list.ToArray();
			}
		}
	}
}
