using System.Runtime.InteropServices;

namespace CalsaVia.Interfaces
{
	/// <summary>
	/// Hidden from COM.
	/// </summary>
	[ComVisible(false)]
		public interface ITripleDESEncryptString
	{
		/// <summary>
		/// Encrypts a string.
		/// </summary>
		/// <param name="data">text to encrypt</param>
		/// <param name="key">secret key</param>
		/// <returns>encrypted string</returns>
		string EncryptString(string data, string key);

		/// <summary>
		/// Decrypts a string.
		/// </summary>
		/// <param name="data">text to decrypt</param>
		/// <param name="key">secret key</param>
		/// <returns>decrypted string</returns>
		string DecryptString(string data, string key);
	}
}
