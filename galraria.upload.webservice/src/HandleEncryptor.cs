/*
 * Turns a login, extended with an upload release string, a classification, FTP account details and
 * a lease time, into an opaque string handle and back again. ToSerialization binary-serializes the
 * whole object, DES-encrypts the bytes in ECB mode with the key from the Key property and
 * Base64-encodes the result. FromSerialize reverses those three steps, and its HandleBinder lets
 * only a HandleEncryptor and a Hashtable be rebuilt. Each constructor fixes the lease, and
 * HasLeaseExpired compares the clock against it.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.IO;
using solsania.components;
using System.Data;

namespace galraria.upload.webservice
{
    /// <summary>
    /// BinaryFormatter in ToSerialization needs this attribute, and every field below, the FTP
    /// details and the DataTable included, is written into the handle string.
    /// </summary>
    [Serializable]
		public class HandleEncryptor : LoggedInDetails
    {
        /// <summary>
        /// Time that HasLeaseExpired and RenewHandle measure from; it is only set in the
        /// constructors, so a new lease means building a new object with the two-argument
        /// constructor.
        /// </summary>
        DateTime lease;
        private int releaseID;
        /// <summary>
        /// Default release string kept until the third constructor or the ReleaseAsString setter
        /// replaces it.
        /// </summary>
        private string releaseAsString = "tbd";
        private string classification = "";
		/// <summary>
		/// Set only by the third constructor; the other constructors leave all three null.
		/// </summary>
		string ftpServer, ftpUsername, ftpPassword;
		/// <summary>
		/// Null until ElementsToIgnore first reads it or a caller assigns it.
		/// </summary>
		private DataTable elementsToIgnore;
			
			/// <summary>
			/// Lease is fifteen seconds from construction.
			/// </summary>
			public HandleEncryptor(int clientId, int siteId,
				int personId, string _uname, string _pwd, 
				string _pr, bool _en) : base(clientId, siteId,
				personId, _uname, _pwd, _pr, _en) 
			{
				lease = DateTime.Now.AddSeconds(15);
			}

			/// <summary>
			/// Takes the base login fields from fromMe; release, classification and FTP fields keep
			/// their defaults.
			/// </summary>
			public HandleEncryptor(LoggedInDetails fromMe) : 
				base(fromMe)
			{
				lease = DateTime.Now.AddSeconds(15);
			}
			
			/// <summary>
			/// Full form used when a lease is read from the database, so the handle carries the
			/// release, classification and FTP account.
			/// </summary>
			public HandleEncryptor(LoggedInDetails fromMe,
			string rel, string classify,
			string ftpS, string ftpU, string ftpP) : base(fromMe)
			{
				releaseAsString = rel;
				classification = classify;
				ftpServer = ftpS;
				ftpUsername = ftpU;
				ftpPassword = ftpP;
				lease = DateTime.Now.AddSeconds(15);
			}

			/// <summary>
			/// Only the base login fields come from fromMe; release, classification and FTP fields
			/// keep their defaults, while the lease is the one passed in.
			/// </summary>
			public HandleEncryptor(LoggedInDetails fromMe,
				DateTime newLease) : 
				base(fromMe)
			{
				lease = newLease;
			}

			public string ReleaseAsString
			{
				get {return releaseAsString;}
				set {this.releaseAsString = value;}
			}

			public int ReleaseId
			{
				get {return releaseID;}
			}

			public string Classification
			{
				get {return classification;}
			}
			
			
			public DateTime Lease 
			{
				get {return lease;}
			}

		public string FtpServer
			{
				get {return ftpServer;}
			}

			public string FtpUser
			{
				get {return ftpUsername;}
			}

			public string FtpPassword
			{
				get {return ftpPassword;}
			}
			
			public bool HasLeaseExpired
			{
				get {
					// The window counts from Lease, not from construction: a handle built at time
					// T by the first constructor has Lease T+15 s and reads as expired only after
					// T+30 s.
					TimeSpan ticker = new TimeSpan(0, 0, 15);
					return (DateTime.Now - Lease) > ticker;
				}
			}

			public DataTable ElementsToIgnore
			{
				get
				{
					// Lazily builds an empty table with three string columns, CATEGORY,
					// SUB_CATEGORY and DESCRIPTION, so callers never receive null even for a
					// deserialized handle whose table was null.
					if(null == this.elementsToIgnore)
					{
						elementsToIgnore = new DataTable();
						elementsToIgnore.Columns.Add(new DataColumn("CATEGORY", typeof(string)));
						elementsToIgnore.Columns.Add(new DataColumn("SUB_CATEGORY", typeof(string)));
						elementsToIgnore.Columns.Add(new DataColumn("DESCRIPTION", typeof(string)));
					}
					return elementsToIgnore;
				}
				set {this.elementsToIgnore = value;}
			}

			public string ToSerialization()
			{
				MemoryStream ms = 
					new MemoryStream();
				BinaryFormatter bf =
					new BinaryFormatter();

				try
				{
					bf.Serialize(ms, this);
					ms.Seek(0, 0);
					// ToArray copies the whole buffer whatever the stream position.
					byte[] raw = ms.ToArray();
					byte [] end = Encrypt(raw);
					// Base64 lets the encrypted bytes travel as a SOAP string and serve as a
					// Hashtable key.
					return Convert.ToBase64String(end);
				}
				catch(SerializationException se)
				{
					Console.WriteLine("Failed to serialize. Reason: " 
						+ se.Message);
					// A bare throw keeps the original stack trace for the caller.
					throw;
				}
				finally
				{
					ms.Close();
				}
			}
 
			public static HandleEncryptor FromSerialize(string data)
			{
				Debug.WriteLine("FromSerialize(" + data + ")");
				MemoryStream ms = null;
				try
				{
					// Input that is not Base64 throws FormatException here, which the general
					// catch below logs and rethrows.
					byte[] concat = Convert.FromBase64String(data);
					byte[] raw = DecryptString(concat);
					ms = new MemoryStream(raw);
					BinaryFormatter bf =
						new BinaryFormatter();
					// The binder restricts which types the stream may create; anything else stops
					// deserialization with a SerializationException.
					bf.Binder = new HandleBinder();
					Debug.WriteLine("length of bytes is " + ms.Length);
					return (HandleEncryptor)bf.Deserialize(ms);
				}
				catch(SerializationException se)
				{
					Debug.WriteLine("HandleEncryptor::FromSerialize() "
						+ "Failed to deserialize. Reason: " 
						+ se.Message);
					throw;
				}
				catch(Exception e)
				{
                    Debug.WriteLine("HandleEncryptor::FromSerialize() exception: "
                        +e.Message);
                    Debug.WriteLine("HandleEncryptor::FromSerialize() exception: "
						+ e.StackTrace);
					throw;
				}
				finally
				{
					if(null != ms)
						ms.Close();
				}
			}
 
			// A handle string is read back as a HandleEncryptor, with the Hashtable of its
			// login's extra fields, and as nothing else
			private class HandleBinder : SerializationBinder
			{
				/// <summary>
				/// Matches on the full type name only and ignores the assembly name; any type other
				/// than the two listed throws.
				/// </summary>
				public override Type BindToType(string assemblyName, string typeName)
				{
					foreach (Type t in new Type[] { typeof(HandleEncryptor), typeof(System.Collections.Hashtable) })
						if (typeName == t.FullName) return t;
					throw new SerializationException("not a handle: " + typeName);
				}
			}

			// Key used for DES encryption of data
			static private string Key
			{
				// Encrypt and DecryptString both take their key bytes as the UTF-8 encoding of
				// this string, so the two directions stay matched only while both read this
				// property.
				get
				{return "12345678";}
			}

			/// <summary>
			/// Encrypts the raw data in the byte array.
			/// </summary>
			/// <param name="rawData">unencrypted data</param>
			/// <returns>byte array containing encrypted data</returns>
			public byte[] Encrypt(Byte[] rawData) 
			{
				string hexString = "";

				Debug.WriteLine("EncryptString pre(" + rawData.Length + " bytes)");
			
				System.IO.MemoryStream mStreamIn = 
					new System.IO.MemoryStream(rawData);
				System.IO.MemoryStream mStreamOut = new 
					System.IO.MemoryStream();

				// Input is copied through the crypto stream in 100-byte chunks; count can be
				// smaller on the last read.
				byte[] data = new byte[100];
				long len = mStreamIn.Length;
				long pos = 0;
				int count;
				// Create DES encryptor object
				DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
				// ECB encrypts each 8-byte block on its own with no IV, which is why a null IV is
				// passed; padding is left at the default PKCS7, matching the setting in
				// DecryptString. A 100-byte input gives 104 encrypted bytes, a 104-byte input 112.
				DES.Mode = CipherMode.ECB;

				// Encode ASCII key text into byte format for the key for
				// encryption
				UTF8Encoding UTF8 = new UTF8Encoding();
				byte[] bKey = UTF8.GetBytes(Key);

				// Create Crypto Stream object
				CryptoStream cStream;
				try
				{
					cStream = new CryptoStream(mStreamOut, 
						DES.CreateEncryptor(bKey, null),
						CryptoStreamMode.Write);

					// Read data incrementally from MemoryStream
					while (pos < len)  
					{  
						count = mStreamIn.Read(data, 0, 100);  
						cStream.Write(data, 0, count);  
						pos += count;  
					}
					// Closing flushes the final padded block into mStreamOut; reading mStreamOut
					// before this would lose it.
					cStream.Close();
				}
				catch(Exception e)
				{
					Debug.WriteLine(
						"HandleEncryptor::EncryptString() exception:" + e.Message);
					throw e;
				}
				
				byte[] encData = mStreamOut.ToArray();
				hexString = "";
				// The hex string is only used for the debug line below.
				for(int i = 0; i < encData.Length; ++i)
				{
					hexString += String.Format("{0:X2}", encData[i]);
				}

				Debug.WriteLine("EncryptString post(" + hexString + ")");

				return encData;
			}

			/// <summary>
			/// Decrypts the passed byte aray.
			/// </summary>
			/// <param name="encData">Encrypted data to be decrypted</param>
			/// <returns>Decrypted data (unencrypted)</returns>
			static private byte[] DecryptString(Byte[] encData) 
			{
				string hexString = "";
				try
				{
					// The hex text exists only for the debug output.
					for (int i = 0; i < encData.Length; ++i)
					{
						hexString += String.Format("{0:X2}", encData[i]);
					}

					Debug.WriteLine("DecryptString pre(" + hexString + ")");
				}
				catch(Exception e)
				{
				Debug.WriteLine(e.Message);
					throw;
				}
				// Create MemoryStream to hold the encrypted data
				System.IO.MemoryStream mStreamIn = 
					new System.IO.MemoryStream(encData);
				System.IO.MemoryStream mStreamOut = 
					new System.IO.MemoryStream();

				byte[] data = new byte[100];
				long len = mStreamIn.Length;
				long pos = 0;
				int count;

				// Create DES decryptor object
				DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
				DES.Mode = CipherMode.ECB;
				// PKCS7 removes the padding Encrypt added; input whose length is not a multiple of
				// 8, or bytes encrypted under another key, usually fail with a
				// CryptographicException when the stream is closed below.
				DES.Padding = PaddingMode.PKCS7;

				// Creat Crypto stream object
				CryptoStream cStream = new CryptoStream(mStreamOut,
					DES.CreateDecryptor(
					Encoding.UTF8.GetBytes(Key), null),
					CryptoStreamMode.Write);

				// Read data incrementally from MemoryStream
				while (pos < len)  
				{  
					count = mStreamIn.Read(data, 0, 100);  
					cStream.Write(data, 0, count);  
					pos += count;  
				}

				// Close objects.
				cStream.Close();

				byte[] decData = mStreamOut.ToArray();

				Debug.WriteLine("DecryptString post(" + decData.Length + " bytes)");

				return decData;
			}
	}
}
