using System.Text.RegularExpressions;
using galraria.rma;
using solsania;

namespace solsania.components
{
    public interface IReleaseSpecifier
    {
        /// <summary>
        /// The complete dotted release string that PartialString cuts down.
        /// </summary>
        string FullString { get; }
        /// <summary>
        /// The separate levels of FullString, where index 0 is the top level.
        /// </summary>
        object[] Components { get; }
        /// <summary>
        /// implies the next element is not present
        /// </summary>
        /// <param name="toIndex">0 is at the first level - 1 at the next</param>
        /// <returns>FirstItemTwo.SecondItemTwo used for retreiving lower levels of release tree</returns>
        string PartialString(int toIndex);
        /// <summary>
        /// compares elements
        /// </summary>
        /// <returns>compares to full string</returns>
        bool IsEqual(IReleaseSpecifier rhs);
        /// <summary>
        /// uses partial string to scan upwards for compatibility
        /// </summary>
        bool Encapsulates(string releaseString);
        /// <summary>
        /// tree items to show
        /// </summary>
        string ItemDescription { get; }
        /// <summary>
        /// does tree item have psote
        /// </summary>
        bool IsDocument { get; }
        /// <summary>
        /// forDepth is a tree level counted as in PartialString, with 0 as the first level.
        /// </summary>
        bool DisplayAddNew(int forDepth);
        bool DisplayPermissions(int forDepth);
        /// <summary>
        /// get presentation layer details
        /// </summary>
        string Icon { get; }
        string ViewUrl { get; }
        string InsertUrl { get; }
        string NewUrl { get; }
        /// <summary>
        /// objects used to search, i.e release selection
        /// </summary>
        Regex Match { get; }
        /// <summary>
        /// Matches a whole release string, while Match is used for selection searches.
        /// </summary>
        Regex FullReleaseMatch { get; }
        /// <summary>
        /// One entry per path segment on the remote side.
        /// </summary>
        string[] RemotePath { get; }
        string DisplayHtml { get; }
    }
}
