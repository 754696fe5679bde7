using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace GPS2BlueA201
{
	/// <summary>
	/// Key/value settings kept in a plain XML file: one element per key under the root element.
	/// </summary>
	public class CXmlSettings
	{
		private Hashtable values = new Hashtable();

		/// <summary>
		/// Reads the keys of the file; false when the file is missing.
		/// </summary>
		public bool LoadFromFile(String path)
		{
			if (!File.Exists(path)) return false;
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element) values[node.Name] = node.InnerText;
			}
			return true;
		}

		/// <summary>
		/// The value of the key, or "?" when the key is absent.
		/// </summary>
		public String Get(String key)
		{
			return values.ContainsKey(key) ? (String)values[key] : "?";
		}

		public void Set(String key, String value)
		{
			values[key] = value;
		}

		public void SaveToFile(String path, String rootName)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement(rootName);
			doc.AppendChild(root);
			foreach (DictionaryEntry entry in values)
			{
				XmlElement element = doc.CreateElement((String)entry.Key);
				element.InnerText = (String)entry.Value;
				root.AppendChild(element);
			}
			doc.Save(path);
		}
	}
}
