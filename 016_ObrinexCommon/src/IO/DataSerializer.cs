/*
 * Loads and saves objects with DataContractSerializer over XML. The file-path overload opens the
 * file and passes the stream on, and each method disposes what it opened.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Obrinex.Common.IO
{
	/// <summary>
	/// Reads and writes data contracts as indented XML files.
	/// </summary>
	public static class DataSerializer
	{
		public static T Read<T> (string file_path)
		{
			using FileStream stream = File.OpenRead (file_path);
			return Read<T> (stream);
		}

		public static T Read<T> (Stream stream)
		{
			using XmlReader reader = XmlReader.Create (stream);
			// The XML root must match the contract of T, or ReadObject throws.
			return (T)new DataContractSerializer (typeof (T)).ReadObject (reader);
		}

		/// <summary>
		/// Indent makes the file readable; disposing the writer at the end of the method flushes
		/// it.
		/// </summary>
		public static void Write<T> (T data, string file_path)
		{
			using XmlWriter writer = XmlWriter.Create (file_path, new XmlWriterSettings { Indent = true });
			new DataContractSerializer (typeof (T)).WriteObject (writer, data);
		}
	}
}
