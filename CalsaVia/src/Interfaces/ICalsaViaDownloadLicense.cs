using System.Web;
using System.IO;

namespace CalsaVia.Interfaces
{
	/// <summary>
	/// The download license interface methods.
	/// </summary>
	public interface ICalsaViaDownloadLicense
	{
        /// <summary>
        /// Endpoint and credential values read from the download licence.
        /// </summary>
        string UploadToolUrl
        {
            get;
        }

        string DownloadUrl
        {
            get;
        }

        string DownloadFtpServer
        {
            get;
        }

        string DownloadFtpUsername
        {
            get;
        }

        string DownloadFtpPassword
        {
            get;
        }

		/// <summary>
		/// Writes the encrypted license to cookie and returns the cookie.
		/// </summary>
		/// <param name="name">string</param>
		/// <param name="memStream">MemoryStream</param>
		/// <returns>HttpCookie</returns>
		HttpCookie ToCookie(string name, MemoryStream memStream);

		/// <summary>
		/// Reads the encrypted license from cookie and returns the MemoryStream.
		/// </summary>
		/// <param name="translate">HttpCookie</param>
		/// <returns>MemoryStream</returns>
		MemoryStream FromCookie(HttpCookie translate);

		/// <summary>
		/// The ReleaseTree implementation that can be obtained using the CalsaViaDownload license file..
		/// </summary>
		object ReleaseTreeImplementation
		{
			get;
		}
	}
}
