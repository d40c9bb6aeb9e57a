using System.Data;
using System.Web.UI.WebControls;
using galraria.rma;
using solsania;

namespace solsania.components 
{
    /// <summary>
    /// as above but further down the object chain
    /// </summary>
    public interface IReleaseSpecifier2
    {
        /// <summary>
        /// Rows in the given table are left out of the descriptors created.
        /// </summary>
        UploadElementDescriptor[] CreateDescriptors(DataTable toBeIgnored);
        /// <summary>
        /// Returns the descriptor to use; callers should take the return value rather than rely on
        /// changes to the argument.
        /// </summary>
        UploadElementDescriptor FormatDescriptor(UploadElementDescriptor d);
    }
}
