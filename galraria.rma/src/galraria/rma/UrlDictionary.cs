namespace galraria.rma
{
    public class UrlDictionary
    {
        /// <summary>
        /// A relative path, so it resolves only from pages one folder below common.
        /// </summary>
        public const string RestrictedAccess = "../common/restrictedaccess.aspx";

        /// <summary>
        /// The page that adds a new release to the downloads tree.
        /// </summary>
        public const string DownloadReleasesPage = "viewUploadNew.aspx";
    }
}
