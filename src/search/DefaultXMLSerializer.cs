/*
 * Reads and writes objects as XML with XmlSerializer, to a file or to a string, and reuses one
 * serializer per type from a per-instance cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace com.pelvevel.biz.search
{
	public class DefaultXMLSerializer
	{
		/// <summary>
		/// FileMode.Open throws if the file is missing, so callers check that it exists first.
		/// </summary>
		public T Deserialize<T>(string filepath)
		{
			T result = default(T);
			using (FileStream fileStream = new FileStream(filepath, FileMode.Open))
			{
				result = (T)GetSerializer(typeof(T)).Deserialize(fileStream);
			}
			return (T)Convert.ChangeType(result, typeof(T));
		}

		/// <summary>
		/// FileMode.Create truncates an existing file, so each call replaces the whole file.
		/// </summary>
		public void Serialize<T>(T obj, string filepath)
		{
			using (FileStream fileStream = new FileStream(filepath, FileMode.Create))
			{
				GetSerializer(typeof(T)).Serialize(fileStream, obj);
			}
		}

		public string Serialize<T>(T obj)
		{
			XmlSerializer serializer = GetSerializer(typeof(T));
			StringWriter stringWriter = new StringWriter();
			serializer.Serialize(stringWriter, obj);
			return stringWriter.ToString();
		}

		/// <summary>
		/// The cache key is the type's string name, so each type's serializer is built once per
		/// instance and reused after that.
		/// </summary>
		private XmlSerializer GetSerializer(Type t)
		{
			string fullName = t.ToString();
			if (!serializerMap.ContainsKey(fullName))
			{
				serializerMap[fullName] = new XmlSerializer(t);
			}
			return serializerMap[fullName];
		}

		private Dictionary<string, XmlSerializer> serializerMap = new Dictionary<string, XmlSerializer>();
	}
}
