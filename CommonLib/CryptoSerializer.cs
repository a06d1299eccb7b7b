/*
 * Writes an object of type T to a file as XML and reads it back, either as plain XML or through a
 * DES CryptoStream. Each call builds its own XmlSerializer and provider and shares no state, so a
 * file written with SerializeToCryptoXML reads back only through DeserializeFromCryptoXML with the
 * same key and IV.
 */
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.IO;

namespace CommonLib
{
	public class CryptoSerializer<T>
	{
		public static void SerializeToXML(T serializedObject, string fileName)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			// FileMode.Create replaces an existing file, truncating it first.
			using (Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				serializer.Serialize(stream, serializedObject);
			}
		}

		public static void SerializeToCryptoXML(T serializedObject, string fileName, byte[] cryptoKey, byte[] cryptoIV)
		{
			// DES takes an 8-byte key and an 8-byte IV; other lengths make the Key or IV setter
			// throw before any file is touched.
			DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
			cryptoProvider.Key = cryptoKey;
			cryptoProvider.IV = cryptoIV;

			XmlSerializer serializer = new XmlSerializer(typeof(T));
			using(Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				// The CryptoStream is disposed before the file stream, which writes the final
				// padded block; if the order were reversed, the file would be cut short.
				using (CryptoStream cryptoStream = new CryptoStream(stream, cryptoProvider.CreateEncryptor(), CryptoStreamMode.Write))
				{
					serializer.Serialize(cryptoStream, serializedObject);
				}
			}
		}

		public static T DeserializeFromXML(string fileName)
		{
			T returnValue;
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				returnValue = (T)serializer.Deserialize(stream);
			}
			return returnValue;
		}

		public static T DeserializeFromCryptoXML(string fileName, byte[] cryptoKey, byte[] cryptoIV)
		{
			T returnValue;
			
			DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
			cryptoProvider.Key = cryptoKey;
			cryptoProvider.IV = cryptoIV;

			XmlSerializer serializer = new XmlSerializer(typeof(T));
			using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				// Decryption happens while the serializer reads; a wrong key or IV shows up as a
				// padding or XML error here rather than as a wrong object.
				using (CryptoStream cryptoStream = new CryptoStream(stream, cryptoProvider.CreateDecryptor(), CryptoStreamMode.Read))
				{
					returnValue = (T)serializer.Deserialize(cryptoStream);
				}
			}

			return returnValue;
		}


	}
}
