using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Obrinex.Common
{
	/// <summary>
	/// Writes the properties marked with <see cref="XmlSerializationAttribute"/> as child elements
	/// of a root element named after the type, as text in the current culture, whose name is stored
	/// in the element <see cref="SerializationCulturePropertyName"/>. Reading parses the values with
	/// that stored culture; an element that is missing or cannot be parsed leaves the property as
	/// the type's constructor set it.
	/// </summary>
	public class XmlObject
	{
		public string SerializationCulturePropertyName { get; set; } = "SerializedCulture";

		public void Write (object data, string file_path)
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			var doc = new XmlDocument ();
			XmlElement root = doc.CreateElement (data.GetType ().Name);
			doc.AppendChild (root);

			XmlElement culture_node = doc.CreateElement (SerializationCulturePropertyName);
			culture_node.InnerText = culture.Name;
			root.AppendChild (culture_node);

			foreach (PropertyInfo property in GetProperties (data.GetType ())) {
				XmlElement node = doc.CreateElement (property.Name);
				node.InnerText = Convert.ToString (property.GetValue (data), culture) ?? string.Empty;
				root.AppendChild (node);
			}

			using var writer = new StreamWriter (file_path, false, Encoding.UTF8);
			doc.Save (writer);
		}

		/// <summary>
		/// Reads from <paramref name="stream"/> where one is given, else from the file.
		/// </summary>
		public object Deserialize (string file_path, Type type, Stream stream)
		{
			var doc = new XmlDocument ();
			if (stream != null)
				doc.Load (stream);
			else
				doc.Load (file_path);

			XmlElement root = doc.DocumentElement;
			CultureInfo culture = CultureInfo.CurrentCulture;
			XmlNode culture_node = root [SerializationCulturePropertyName];
			if (culture_node != null)
				culture = CultureInfo.GetCultureInfo (culture_node.InnerText);

			object data = Activator.CreateInstance (type);
			foreach (PropertyInfo property in GetProperties (type)) {
				string alias = property.GetCustomAttribute<XmlSerializationAttribute> ().CaseUnsensitiveAlias;
				XmlNode node = root [property.Name] ?? root.ChildNodes.OfType<XmlElement> ()
					.FirstOrDefault (e => alias != null && string.Equals (e.Name, alias, StringComparison.OrdinalIgnoreCase));
				if (node == null)
					continue;
				try {
					property.SetValue (data, Parse (node.InnerText, property.PropertyType, culture));
				} catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) {
					Console.WriteLine ("Cannot read {0}.{1} from '{2}': {3}", type.Name, property.Name, node.InnerText, e.Message);
				}
			}
			return data;
		}

		static object Parse (string text, Type type, CultureInfo culture)
		{
			if (type.IsEnum)
				return Enum.Parse (type, text, true);
			if (type == typeof (DateTime))
				return DateTime.Parse (text, culture);
			return Convert.ChangeType (text, type, culture);
		}

		static PropertyInfo [] GetProperties (Type type)
		{
			return type.GetProperties ().Where (p => p.GetCustomAttribute<XmlSerializationAttribute> () != null).ToArray ();
		}
	}
}
