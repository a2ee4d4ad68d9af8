using System;
using System.IO;
using System.Xml;

namespace Will.Trilobita.Addin
{
	/// <summary>
	/// The add-in's settings for each project, kept in ADOConfig.xml the way DbProvider keeps
	/// Config.xml: the project's connection string, whether it is a web service, and each table's
	/// mapping flag ("1>2" excluded, "1=1" object pool).
	/// </summary>
	public class ADOConfig
	{
		private static ADOConfig _Instance = null;

		private string ConfigPath = Environment.CurrentDirectory + "\\ADOConfig.xml";
		private XmlDocument ConfigDoc = new XmlDocument();

		public ADOConfig()
		{
			if (!File.Exists(ConfigPath))
			{
				ConfigDoc.InnerXml = "<ADOConfig />";
				ConfigDoc.Save(ConfigPath);
			}
			else
			{
				ConfigDoc.Load(ConfigPath);
			}
		}

		public static ADOConfig Instance
		{
			get
			{
				if (_Instance == null) _Instance = new ADOConfig();
				return _Instance;
			}
		}

		/// <summary>
		/// The child of AParent with this tag and Name; made when ACreate is set, else null.
		/// </summary>
		private XmlElement Find(XmlElement AParent, string ATag, string AName, bool ACreate)
		{
			foreach (XmlNode Node in AParent.ChildNodes)
			{
				if (Node.Name == ATag && ((XmlElement)Node).GetAttribute("Name") == AName)
					return (XmlElement)Node;
			}
			if (!ACreate)
				return null;
			XmlElement Element = ConfigDoc.CreateElement(ATag);
			Element.SetAttribute("Name", AName);
			AParent.AppendChild(Element);
			return Element;
		}

		private XmlElement Project(string AProject, bool ACreate)
		{
			return Find(ConfigDoc.DocumentElement, "Project", AProject, ACreate);
		}

		public void SetADOString(string AProject, string AConnString)
		{
			Project(AProject, true).SetAttribute("ADOString", AConnString);
			ConfigDoc.Save(ConfigPath);
		}

		public string GetFieldProperty(string AProject, string ATable)
		{
			XmlElement Prj = Project(AProject, false);
			XmlElement Tab = Prj == null ? null : Find(Prj, "Table", ATable, false);
			return Tab == null ? "" : Tab.GetAttribute("Property");
		}

		public void SetFieldProperty(string AProject, string ATable, string AProperty)
		{
			Find(Project(AProject, true), "Table", ATable, true).SetAttribute("Property", AProperty);
			ConfigDoc.Save(ConfigPath);
		}

		public void DeleteFieldProperty(string AProject, string ATable)
		{
			XmlElement Prj = Project(AProject, false);
			XmlElement Tab = Prj == null ? null : Find(Prj, "Table", ATable, false);
			if (Tab == null)
				return;
			Prj.RemoveChild(Tab);
			ConfigDoc.Save(ConfigPath);
		}

		public void SetIsWebService(string AProject, bool AIsWebService)
		{
			Project(AProject, true).SetAttribute("IsWebService", AIsWebService.ToString());
			ConfigDoc.Save(ConfigPath);
		}

		/// <summary>
		/// False when never set.
		/// </summary>
		public bool IsWebService(string AProject)
		{
			XmlElement Prj = Project(AProject, false);
			return Prj != null && Prj.GetAttribute("IsWebService") == bool.TrueString;
		}
	}
}
