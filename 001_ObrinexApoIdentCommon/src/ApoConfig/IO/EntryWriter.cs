/*
 * Keeps string values by string id and persists them as XML through SecureFileWriter's
 * retry-and-backup logic. The file has a root element named after T. It holds one CompletionEntry
 * element per entry, with the id in its Id attribute and the value as inner text.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Obrinex.ApoIdentCommon.ApoConfig.IO;

public class EntryWriter<T> : SecureFileWriter
{
	/// <summary>
	/// The field initializer runs before the base constructor, so Clear and Read called from
	/// SecureFileWriter's constructor find the dictionary ready.
	/// </summary>
	protected Dictionary<string, string> Entries { get; set; } = new();

	public EntryWriter()
		: base()
	{ }

	public EntryWriter(string file_name, int repeats = 5)
		: base(file_name, repeats)
	{ }

	protected override void Read(string file_path)
	{
		XmlDocument document = new();

		using (StreamReader reader = new(file_path, System.Text.Encoding.UTF8))
		{
			document.Load(reader);
		}

		XmlNodeList metadataList = document.DocumentElement!.SelectNodes(EntryTagName)!;

		if (metadataList is not null && metadataList.Count > 0)
		{
			foreach (XmlNode node in metadataList)
			{
				string? id = null;
				// Entries with no Id attribute, or with an empty id or value, are skipped. A
				// repeated id makes Dictionary.Add throw, which the base class treats as a failed
				// read.
				if (node.Attributes![IdAttributeName] is not null)
				{
					id = node.Attributes![IdAttributeName]!.Value;
				}

				string value = node.InnerText;
				if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(value))
				{
					Entries.Add(id, value);
				}
			}
		}
	}

	protected override void Write(string file_path)
	{
		XmlDocument data = new();
		data.LoadXml($"<{RootNodeName}></{RootNodeName}>");

		XmlElement root = data.DocumentElement!;
		foreach (string id in Entries.Keys)
		{
			XmlElement child = data.CreateElement(EntryTagName);
			child.InnerText = Entries[id].ToString();
			root.AppendChild(child);

			XmlAttribute id_attrib = data.CreateAttribute(IdAttributeName);
			id_attrib.Value = id;
			child.Attributes.Append(id_attrib);
		}

		using (StreamWriter saver = new(file_path, false, System.Text.Encoding.UTF8))
		{
			data.Save(saver);
		}
	}

	public override void Clear()
	{
		Entries.Clear();
	}

	public bool ContainsKey(string key)
	{
		return Entries.ContainsKey(key);
	}

	/// <summary>
	/// Adds or overwrites, so the last value written for a key wins.
	/// </summary>
	public void AddValue(string key, string value)
	{
		if (!ContainsKey(key))
		{
			Entries.Add(key, string.Empty);
		}

		Entries[key] = value;
	}

	/// <summary>
	/// Throws KeyNotFoundException for an unknown key, which is why CacheManager checks ContainsKey
	/// before calling.
	/// </summary>
	public string RemoveValue(string key)
	{
		string value = Entries[key];
		Entries.Remove(key);
		return value;
	}

	public string GetValue(string key)
	{
		return Entries[key];
	}

	/// <summary>
	/// With no entries, WriteSafe returns without touching the file.
	/// </summary>
	public override bool HasPendingData { get { return Entries.Count > 0; } }

	public string RootNodeName { get { return typeof(T).Name; } }
	public string IdAttributeName { get { return "Id"; } }
	public string EntryTagName { get { return "CompletionEntry"; } }
}
