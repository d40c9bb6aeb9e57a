using System;
using System.Data;
using System.Xml;
using System.Web;
using System.Text.RegularExpressions;

namespace galraria.rma.LordaLiaUK
{
/// <summary>
/// Factory for the release specifiers of each classification.
/// </summary>
public class ReleaseSpecifier
{
	/// <summary>
	/// Create Release Specifiers from database records
	/// </summary>
	/// <param name="r"></param>
	/// <returns></returns>
	public static solsania.components.IReleaseSpecifier Create(DataRow r)
	{
		/// test for KPI update
		if (r.Table.TableName == "KPI")
		{
			// KPI rows are routed by table name before CLASSIFICATION is read, so KPI tables need
			// no CLASSIFICATION column.
			if ((r["CATEGORY"] as string) == "PERMISSIONS")
			{
				return new KpiPermissionsSpecifier(r);
			}
			else
			{
				return new KpiReleaseSpecifier(r);
			}
		}

		//-----------------------------------------
		if (r["CATEGORY"] as string == "PERMISSIONS")
		{
			// A null CLASSIFICATION gives a NullReferenceException here, not the ArgumentException
			// below.
			string classification = (r["CLASSIFICATION"] as string).ToUpper();
			switch (classification)
			{
			case "SOFTWARE":
				return new SoftwarePermissionsReleaseSpecifier(r);
			case "SOFTWARE.PATCHES":
				return new SoftwarePatchesPermissionsReleaseSpecifier(r);
			case "SOFTWARE.FACTORY":
				return new SoftwareFactoryPermissionsReleaseSpecifier(r);
			case "CORENETWORK":
				return new CoreNetworkPermissionsReleaseSpecifier(r);
			// Two spellings map to one type so that rows stored under either name still load.
			case "WHITEPAPER":
			case "WHITE.PAPER":
				return new WhitepaperPermissionsReleaseSpecifier(r);
			case "PRMATERIAL":
			case "MARKETING.MATERIAL":
				return new PRMaterialPermissionsReleaseSpecifier(r);
			case "ERRATA":
			case "OPERATIONAL.NOTE":
				return new ErrataPermissionsReleaseSpecifier(r);
			case "DOCUMENTATION":
				return new DocumentationPermissionsReleaseSpecifier(r);
			case "TOOLS":
				return new ToolsPermissionsReleaseSpecifier(r);
			case "TRAINING":
				return new TrainingPermissionsReleaseSpecifier(r);
			case "WEB.DOCUMENT":
				return new WebDocumentPermissionsReleaseSpecifier(r);
			default:
				throw new ArgumentException("Invalid classification " + classification);
			}
		}
		else
		{
			string classification = (r["CLASSIFICATION"] as string).ToUpper();
			switch (classification)
			{
			case "SOFTWARE":
				return new SoftwareReleaseSpecifier(r);
			case "SOFTWARE.PATCHES":
				return new SoftwarePatchesReleaseSpecifier(r);
			case "SOFTWARE.FACTORY":
				return new SoftwareFactoryReleaseSpecifier(r);
			case "CORENETWORK":
				return new CoreNetworkReleaseSpecifier(r);
			case "WHITEPAPER":
			case "WHITE.PAPER":
				return new WhitepaperReleaseSpecifier(r);
			case "PRMATERIAL":
			case "MARKETING.MATERIAL":
				return new PRMaterialReleaseSpecifier(r);
			case "ERRATA":
			case "OPERATIONAL.NOTE":
				return new ErrataReleaseSpecifier(r);
			case "DOCUMENTATION":
				return new DocumentationReleaseSpecifier(r); 
			case "TOOLS":
				return new ToolsReleaseSpecifier(r); 
			case "TRAINING":
				return new TrainingReleaseSpecifier(r);
			case "WEB.DOCUMENT":
				return new WebDocumentReleaseSpecifier(r);
			default:
				throw new ArgumentException("Invalid classification " + classification);
			}
		}
	}

	/// <summary>
	/// Create Release Specifiers from a upload element descriptor
	/// </summary>
	/// <param name="desc"></param>
	/// <returns></returns>
	public static solsania.components.IReleaseSpecifier2 Create(solsania.components.UploadElementDescriptor desc)
	{
		// Descriptor-based creation always yields a permissions specifier, so every branch builds
		// the Permissions subclass and checks the release string before returning it.
		string classification = desc.classification.ToUpper();
		switch (classification)
		{
		case "SOFTWARE":
			SoftwarePermissionsReleaseSpecifier sws = new SoftwarePermissionsReleaseSpecifier(desc);
			if (!sws.FullReleaseMatch.IsMatch(desc.releaseString))
			{
				throw new ArgumentException(string.Format("This software release '{0}' specifier is not in the correct format {1}", desc.releaseString, sws.FullReleaseMatch.ToString()));
			}
			return sws;
		case "SOFTWARE.PATCHES":
			SoftwarePatchesPermissionsReleaseSpecifier sp = new SoftwarePatchesPermissionsReleaseSpecifier(desc);
			if (!sp.FullReleaseMatch.IsMatch(desc.releaseString))
			{
				throw new ArgumentException(string.Format("This software patch release '{0}' specifier is not in the correct format {1}", desc.releaseString, sp.FullReleaseMatch.ToString()));
			}
			return sp;
		case "SOFTWARE.FACTORY":
			SoftwareFactoryPermissionsReleaseSpecifier sfs = new SoftwareFactoryPermissionsReleaseSpecifier(desc);
			if (!sfs.FullReleaseMatch.IsMatch(desc.releaseString))
			{
				throw new ArgumentException(string.Format("This software factory release '{0}' specifier is not in the correct format {1}", desc.releaseString, sfs.FullReleaseMatch.ToString()));
			}
			return sfs;
		case "CORENETWORK":
			// Core network is not checked here; its constructor already tests the rebuilt
			// "category_yyyy/MM/dd" string against Match.
			return new CoreNetworkPermissionsReleaseSpecifier(desc);
		case "WHITEPAPER":
		case "WHITE.PAPER":
			WhitepaperPermissionsReleaseSpecifier wps = new WhitepaperPermissionsReleaseSpecifier(desc);
			if (!wps.Match.IsMatch(desc.releaseString))
			{
				throw new ArgumentException(string.Format("This whitepaper release '{0}' specifier is not in the correct format", desc.releaseString));
			}
			return wps;
		case "PRMATERIAL":
		case "MARKETING.MATERIAL":
			PRMaterialPermissionsReleaseSpecifier prs = new PRMaterialPermissionsReleaseSpecifier(desc);
			// Marketing, tools and web documents are keyed by title, not releaseString, because
			// their single component is the title.
			if (!prs.FullReleaseMatch.IsMatch(desc.title))
			{
				throw new ArgumentException(string.Format("This marketing release '{0}' specifier is not in the correct format", desc.title));
			}
			return prs;
		case "ERRATA":
		case "OPERATIONAL.NOTE":
			ErrataPermissionsReleaseSpecifier ers = new ErrataPermissionsReleaseSpecifier(desc);
			if (!ers.Match.IsMatch(desc.releaseString))
			{
				throw new ArgumentException(string.Format("This errata release '{0}' specifier is not in the correct format", desc.releaseString));
			}
			return ers;
		case "DOCUMENTATION":
			DocumentationPermissionsReleaseSpecifier ds = new DocumentationPermissionsReleaseSpecifier(desc);
			if (!ds.FullReleaseMatch.IsMatch(desc.releaseString))
			{
				throw new ArgumentException(string.Format("This documentation release '{0}' specifier is not in the correct format", desc.releaseString));
			}
			return ds; 
		case "TOOLS":
			ToolsPermissionsReleaseSpecifier ts = new ToolsPermissionsReleaseSpecifier(desc);
			if (!ts.FullReleaseMatch.IsMatch(desc.title))
			{
				throw new ArgumentException(string.Format("This tools release '{0}' specifier is not in the correct format", desc.title));
			}
			return ts; 
		case "TRAINING":
			TrainingPermissionsReleaseSpecifier szs = new TrainingPermissionsReleaseSpecifier(desc);
			if (!szs.Match.IsMatch(desc.releaseString))
			{
				throw new ArgumentException(string.Format("This training release '{0}' specifier is not in the correct format", desc.releaseString));
			}
			return szs;
		case "WEB.DOCUMENT":
			WebDocumentPermissionsReleaseSpecifier wds = new WebDocumentPermissionsReleaseSpecifier(desc);
			if (!wds.FullReleaseMatch.IsMatch(desc.title))
			{
				throw new ArgumentException(string.Format("This web document '{0}' specifier is not in the correct format", desc.title));
			}
			return wds;
		default:
			throw new ArgumentException("Invalid classification");
		}
	}

	/// <summary>
	/// Get the url that displays the item
	/// </summary>
	/// <param name="classification">the string defining the release type</param>
	/// <returns>a url for the type</returns>
	public static string GetDefaultInsertUrl(string classification)
	{
		// Matching ignores case, so "Software" and "SOFTWARE" give the same page. Unknown names
		// throw instead of falling back to a default page.
		switch (classification.ToUpper())
		{
		case "SOFTWARE":
			return "viewSoftwareDetails.aspx";
		case "SOFTWARE.PATCHES":
			return "viewSoftwarePatchesDetails.aspx";
		case "SOFTWARE.FACTORY":
			return "viewSoftwareFactoryDetails.aspx";
		case "CORENETWORK":
			return "viewCorenetworkDetails.aspx";
		case "WHITEPAPER":
		case "WHITE.PAPER":
			return "viewWhitePaperDetails.aspx";
		case "PRMATERIAL":
		case "MARKETING.MATERIAL":
			return "viewMarketingMaterialDetails.aspx";
		case "ERRATA":
		case "OPERATIONAL.NOTE":
			return "viewErrataDetails.aspx";
		case "DOCUMENTATION":
			return "viewDocumentationDetails.aspx"; 
		case "TOOLS":
			return "viewToolsDetails.aspx";
		case "TRAINING":
			return "viewTrainingDetails.aspx";
		case "KPI":
		case "KEY.PERFORMANCE.INDICATORS":
			return "viewKpiDetails.aspx";
		case "WEB.DOCUMENT":
			return "viewWebDocumentDetails.aspx";
		default:
			throw new ArgumentException("Invalid classification");
		}
	}

	/// <summary>
	/// Get the url that displays the item
	/// </summary>
	/// <param name="classification">the string defining the release type</param>
	/// <returns>a url for the type</returns>
	public static string GetDefaultDeleteReleaseUrl(string classification)
	{
		// The same page serves every classification, so the argument is not read.
		return "deleteRestoreNode.aspx";
	}

	private static DataSet uploadTypes;
	static DataSet UploadTypes
	{
		get
		{
			// The first successful read is cached for the life of the process. A failed read is
			// not cached, so the file is read again on the next access.
			if (uploadTypes != null)
			{
				return uploadTypes;
			}
			//----------------------------------------
			// get the set of descriptors
			string xmlPath = Utils.ConfigPath;
			// Adds a trailing separator so that the file name joins onto the path. For example,
			// "C:\cfg" becomes "C:\cfg\UploadTypes.xml".
			if (!xmlPath.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
			{
				xmlPath += System.IO.Path.DirectorySeparatorChar;
			}
			//----------------
			DataSet readTypes = new DataSet();
			try
			{
				readTypes.ReadXml(xmlPath + "UploadTypes.xml");
				// On parse errors the field keeps its earlier value, which stays null if no read
				// has ever succeeded.
				if (readTypes.HasErrors)
				{
					return ReleaseSpecifier.uploadTypes; // returned with a null argument
				}
				// now set the field
				ReleaseSpecifier.uploadTypes = readTypes;
			}
			catch (Exception)
			{
				return ReleaseSpecifier.uploadTypes;
			}
			return ReleaseSpecifier.uploadTypes;
		}
	}

	/// <summary>
	/// Reads from the working directory instead of Utils.ConfigPath, and fills the same static
	/// cache that UploadTypes uses.
	/// </summary>
	public static void Main() {
		DataSet uploadTypes = new DataSet();
		try
		{
			uploadTypes.ReadXml("UploadTypes.xml");
			if (uploadTypes.HasErrors)
			{
				return;
			}
			// now set the field
			ReleaseSpecifier.uploadTypes = uploadTypes;
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Manage the software release elements
	/// </summary>
	private class SoftwareReleaseSpecifier : solsania.components.IReleaseSpecifier
	{
		private object[] release;
		private string description;
		private bool isDocument;
		protected int id;
		// build from a data record of the RELEASES table
		public SoftwareReleaseSpecifier(DataRow r)
		{
			string relStr = r["RELEASE_STRING"] as string; 
			string statusStr = r["STATUS"] as string; 
			// The file name is HTML-encoded before it is put into the description, because
			// ItemDescription is shown as HTML.
			string fname = HttpUtility.HtmlEncode(r["FILE_NAME"] as string); 
			this.description = HttpUtility.HtmlEncode(r["CATEGORY"] as string);
			// STATUS must not be null, or ToUpper throws. Unknown statuses add no label.
			switch (statusStr.ToUpper())
			{
			case "HIDDEN":
				this.description += " &nbsp;<font color=darkblue>Hidden</font>";
				break;
			case "VISIBLE":
				this.description += " &nbsp;<font color=darkgreen>Visible</font>";
				break;
			case "SUCCEEDED":
				this.description += " &nbsp;<font color=red>Succeeded (uploaded but not visible)</font>";
				break;
			case "DELETED":
				this.description += " &nbsp;<font color=gray>Deleted</font>";
				break;
			}
			if (fname != "")
			{
				this.description += " &nbsp;<font color=gray>" + fname + "</font>";
			}
			id = Convert.ToInt32(r["ID"]);
			// test no-string -- error
			if (relStr == null || relStr == "")
			{
				// An empty or null release string yields zero components. FullString is then null
				// and RemotePath is just {"software"}.
				release = new object[0];
				return;
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException(string.Format("This software release '{0}' specifier is not in the correct format", relStr));
			}
			// get the array of strings
			string[] strs = relStr.Split(".".ToCharArray());
			release = new object[strs.Length > 4 ? 4 : strs.Length];
			for (int i = 0; i < (strs.Length > 4 ? 4 : strs.Length); ++i)
			{
				if (i == 3) // this is a 4 component item -- suck up the whole string
				{
					// The fourth component stays a string because it may carry letters and further
					// dots, such as "4a.5".
					release[3] = string.Join(".", strs, 3, strs.Length - 3);
					break;
				}
				// The first three components are ints. The regex has already limited each one to a
				// single digit, so the conversion cannot overflow.
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		// build from passed id and string (static method only)
		protected SoftwareReleaseSpecifier(int releaseId, string releaseString, string _description)
		{
			id = releaseId;
			string relStr = releaseString;
			description = _description;
			// test no-string -- error
			if (relStr == null || relStr == "")
			{
				release = new object[0];
				return;
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException(string.Format("This software release '{0}' specifier is not in the correct format " + Match.ToString(), relStr));
			}
			// get the array of strings
			string[] strs = relStr.Split(".".ToCharArray());
			release = new object[strs.Length > 4 ? 4 : strs.Length];
			for (int i = 0; i < (strs.Length > 4 ? 4 : strs.Length); ++i)
			{
				if (i == 3) // this is a 4 component item -- suck up the whole string
				{
					release[3] = string.Join(".", strs, 3, strs.Length - 3);
					break;
				}
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		#region IReleaseSpecifier Members

		/// <summary>
		/// The string describing the element including all components of the number
		/// </summary>
		public string FullString
		{
			get 
			{
				// Starts at null so that no leading dot is written. With zero components the
				// result stays null, not "".
				string sofar = null;
				for (int i = 0; i < release.Length; ++i)
				{
					sofar += (sofar == null ? "" : ".") + Convert.ToString( release[i]);
				}
				return sofar;
			}
		}

		/// <summary>
		/// The numeric components of the element
		/// </summary>
		public object[] Components
		{
			get 
			{
				return release;
			}
		}

		/// <summary>
		/// The information about a string up to a given component
		/// </summary>
		/// <param name="toIndex">indicates the component required</param>
		/// <returns>string containing up to a n element</returns>
		public string PartialString(int toIndex)
		{
			string sofar = null;
			int i = 0;
			while (i < (toIndex > release.Length ? release.Length : toIndex))
			{
				sofar += (sofar == null ? "" : ".") + release[i++];
 			}
			if (sofar != null)
			{
				return sofar;
			}
			return "";
		}

		/// <summary>
		/// Compare this specifier with another of the same kind
		/// </summary>
		/// <param name="_rhs"></param>
		/// <returns></returns>
		public bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
		{
			if (_rhs == null)
			{
				throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");
			}
			SoftwareReleaseSpecifier a = _rhs as SoftwareReleaseSpecifier;
			if (a == null)
			{
				throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");
			}
			// Specifiers with different component counts are never equal, even when one is a
			// prefix of the other.
			if (a.release.Length != release.Length)
			{
				return false;
			}
			bool test = true;
			for (int i = 0; i < release.Length && test; ++i)
			{
				if (i == 3)
				{
					// The fourth component is compared as text, because "4a" cannot be converted
					// to an int.
					test = Convert.ToString(release[i]) == Convert.ToString(a.release[i]);
				}
				else if (i < 3)
				{
					test = Convert.ToInt32(release[i]) == Convert.ToInt32(a.release[i]);
				}
			}
			return test;
		}

		/// <summary>
		/// Check if this specifier encapsulates the argument
		/// </summary>
		/// <param name="amIencapsulated">a string possibly encapsulated</param>
		/// <returns>true if this owner encapsulates it</returns>
		public bool Encapsulates(string amIencapsulated)
		{
			return FullString.StartsWith(amIencapsulated);
		}

		/// <summary>
		/// A approximate listing title
		/// </summary>
		public virtual string ItemDescription
		{
			get 
			{
				return description;
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public virtual bool IsDocument
		{
			get 
			{
				return isDocument;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayAddNew(int forDepth)
		{
			// Depth 1 is the first level below the classification root. The tree view shows "add
			// new" there and permissions at depth 3.
			return forDepth == 1;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayPermissions(int forDepth)
		{
			return forDepth == 3;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public virtual string Icon
		{
			get 
			{
				return "download_sw.gif";
			}
		}
		public virtual string ViewUrl
		{
			get 
			{
				return string.Format("viewSoftwareDetails.aspx?Mode=Read&ID={0}", id);
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string InsertUrl
		{
			get
			{
				return "viewSoftwareDetails.aspx";
			}
		}
		
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string NewUrl
		{
			get
			{
				return "viewUploadNew.aspx";
			}
		}
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public string DisplayHtml
		{
			get
			{
				// The third argument has no placeholder and does not appear in the output.
				return string.Format("{0}&nbsp{1}", FullString, ItemDescription, this);
			}
		}
		//--------------------------------------------------------------
		// data validation
		/// <summary>
		/// Last chance match
		/// </summary>
		public Regex Match
		{
			get 
			{
				return new Regex(@"^[0-9](\.[0-9](\.[0-9](\.[0-9][0-9]?[a-z]?(\.[0-9][0-9]*[a-z]*)?)?)?)?$");		
			}
		}

		/// <summary>
		/// Full match is a full match indeed -- everything must exist such as 4 level corenetwork.
		/// </summary>
		public Regex FullReleaseMatch
		{
			get 
			{
				return new Regex(@"^[0-9]\.[0-9]\.[0-9]\.[0-9][0-9]?[a-z]?(\.[0-9][0-9]*[a-z]*)?$");
			}
		}

		/// <summary>
		/// Return the folder path to this element
		/// </summary>
		public string[] RemotePath
		{
			get 
			{
            // for example {Area1, Area2, Area3, Area4} where the Areas are the first, second third 
            // and fourth level hierarchy
				string[] path = new string[release.Length + 1];
				path[0] = "software";
				for (int i = 0; i < release.Length; ++i)
				{
					path[i+1] = Convert.ToString(release[i]);
				}
				return path;
			}
		}
		#endregion
	} // end SoftwareReleaseSpecifier class

	/// <summary>
	/// Manage the software release permissions elements
	/// </summary>
	private class SoftwarePermissionsReleaseSpecifier : SoftwareReleaseSpecifier, solsania.components.IReleaseSpecifier2
	{
		// build from a data record of the RELEASES table
		public SoftwarePermissionsReleaseSpecifier(DataRow r) : base(r)
		{
		}

		/// <summary>
		/// Create a specifier from a descriptor
		/// </summary>
		/// <param name="desc">a descriptor with at least a release string</param>
		public SoftwarePermissionsReleaseSpecifier(solsania.components.UploadElementDescriptor desc) : base(0, desc.releaseString, "PERMISSIONS")
		{

		}

		// IReleaseSpecifier
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public override string ItemDescription
		{
			get 
			{
				return "permissions";
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public override bool IsDocument
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayAddNew(int forDepth)
		{
			return false;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayPermissions(int forDepth)
		{
			return true;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public override string Icon
		{
			get 
			{
				return "download_permissions.gif";
			}
		}

		/// <summary>
		/// Gets the url for upload management
		/// </summary>
		public override string ViewUrl
		{
			get 
			{
				// Permission entries all open the shared upload details page instead of the page
				// for their classification.
				return "viewUploadDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		// IReleaseSpecifier2
		/// <summary>
		/// Produce record fields for empty uploads
		/// </summary>
		/// <returns>a dictionary of defaults</returns>
		public solsania.components.UploadElementDescriptor[] CreateDescriptors(DataTable tobeIgnored)
		{
			//----------------------------------------
			// get the set of descriptors
			string xmlPath = Utils.ConfigPath;
			// The XML is read again on every call and the static UploadTypes cache is not used.
			if (!xmlPath.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
			{
				xmlPath += System.IO.Path.DirectorySeparatorChar;
			}
			DataSet uploadTypes = new DataSet();
			try
			{
				uploadTypes.ReadXml(xmlPath + "UploadTypes.xml");
				if (uploadTypes.HasErrors)
				{
					// This throw is caught just below, so a malformed file gives an empty array
					// and no error reaches the caller.
					throw new Exception(@"The Xml file " + xmlPath + " UploadTypes.xml has errors"); // returned with a null argument
				}
			}
			catch
			{
				// Any read failure, including a missing file, yields an empty descriptor array.
				return new solsania.components.UploadElementDescriptor[0];
			}
			//--------------------------------------
			DataTable tble = uploadTypes.Tables["Software"];
			// The array is sized to every configured row. Rows skipped as already uploaded leave
			// null entries at the end, so callers must skip null elements.
			solsania.components.UploadElementDescriptor[] uploads = new solsania.components.UploadElementDescriptor[tble.Rows.Count];
			int index = 0;
			DataView uploadedView = new DataView(tobeIgnored);
			foreach (DataRow row in tble.Rows)
			{
				// Categories already present in tobeIgnored are skipped, so only upload slots that
				// are still empty are offered. The value is quoted into the filter expression
				// without escaping.
				uploadedView.RowFilter = "CATEGORY = '" + row["value"] + "'";
				if (uploadedView.Count > 0)
				{
					continue; // ignore these duplicate elements
				}
				uploads[index] = new solsania.components.UploadElementDescriptor();
				uploads[index].Legend = row["value"] as string;
				uploads[index].ToolTip = row["label"] as string;
				uploads[index].Filter = row["format"] as string;
				uploads[index].FileRegex = row["fileRegex"] as string;
				uploads[index].releaseString = FullString;
				uploads[index].classification =  "Software";
				uploads[index].category = row["value"] as string;
				uploads[index].subCategory = row["subCategory"] as string;
				// Every descriptor gets the same folder, built from this specifier's release.
				uploads[index].RemotePath = RemotePath;
				++index;
			}
			return uploads;
		}

		/// <summary>
		///  Take the base values in the record and construct a standard record
		/// </summary>
		/// <param name="desc">the descriptor with value</param>
		/// <returns>a correctly formatted descriptor</returns>
		public solsania.components.UploadElementDescriptor FormatDescriptor(solsania.components.UploadElementDescriptor desc)
		{
			solsania.components.UploadElementDescriptor descriptor = new solsania.components.UploadElementDescriptor();
			descriptor.RemotePath = desc.RemotePath;
			descriptor.name = desc.name;
			descriptor.Legend = desc.Legend;
			descriptor.ToolTip = desc.ToolTip;
			descriptor.Filter = desc.Filter;
			descriptor.FileRegex = desc.FileRegex;
			// The release string comes from this specifier, not from desc, so the stored value is
			// the normalised form that was parsed.
			descriptor.releaseString = FullString;
			descriptor.classification = "Software";
			// Permission records always use the fixed category and subcategory "PERMISSIONS" and
			// the status "visible", whatever the incoming descriptor says.
			descriptor.category = "PERMISSIONS";
			descriptor.subCategory = "PERMISSIONS";
			descriptor.title = desc.title;
			descriptor.subject = desc.subject;
			descriptor.summary = desc.summary;
			descriptor.status = "visible";
			descriptor.permissions = desc.permissions;
			descriptor.fileName = desc.fileName;
			descriptor.fileType = desc.fileType;
			descriptor.fileSize = desc.fileSize;
			descriptor.errors= desc.errors;
			descriptor.releaseDate = desc.releaseDate;
			// default to visible. This can be changed back to saved if necessary.
			// At this moment the permissions are always recorded as visible
			return descriptor;
		}
	} // end SoftwarePermissionsReleaseSpecifier class

	/// <summary>
	/// Manage the software patches release elements
	/// </summary>
	private class SoftwarePatchesReleaseSpecifier : solsania.components.IReleaseSpecifier
	{
		private object[] release;
		private string description;
		private bool isDocument;
		protected int id;
		// build from a data record of the RELEASES table
		public SoftwarePatchesReleaseSpecifier(DataRow r)
		{
			string relStr = r["RELEASE_STRING"] as string; 
			string statusStr = r["STATUS"] as string; 
			string fname = HttpUtility.HtmlEncode(r["FILE_NAME"] as string); 
			this.description = HttpUtility.HtmlEncode(r["CATEGORY"] as string);
			switch (statusStr.ToUpper())
			{
			case "HIDDEN":
				this.description += " &nbsp;<font color=darkblue>Hidden</font>";
				break;
			case "VISIBLE":
				this.description += " &nbsp;<font color=darkgreen>Visible</font>";
				break;
			case "SUCCEEDED":
				this.description += " &nbsp;<font color=red>Succeeded (uploaded but not visible)</font>";
				break;
			case "DELETED":
				this.description += " &nbsp;<font color=gray>Deleted</font>";
				break;
			}
			if (fname != "")
			{
				this.description += " &nbsp;<font color=gray>" + fname + "</font>";
			}
			id = Convert.ToInt32(r["ID"]);
			// test no-string -- error
			if (relStr == null || relStr == "")
			{
				release = new object[0];
				return;
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException(string.Format("This software patches release '{0}' specifier is not in the correct format", relStr));
			}
			// get the array of strings
			string[] strs = relStr.Split(".".ToCharArray());
			release = new object[strs.Length > 4 ? 4 : strs.Length];
			for (int i = 0; i < (strs.Length > 4 ? 4 : strs.Length); ++i)
			{
				if (i == 3) // this is a 4 component item -- suck up the whole string
				{
					release[3] = string.Join(".", strs, 3, strs.Length - 3);
					break;
				}
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		// build from passed id and string (static method only)
		protected SoftwarePatchesReleaseSpecifier(int releaseId, string releaseString, string _description)
		{
			id = releaseId;
			string relStr = releaseString;
			description = _description;
			// test no-string -- error
			if (relStr == null || relStr == "")
			{
				release = new object[0];
				return;
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException(string.Format("This software patches release '{0}' specifier is not in the correct format " + Match.ToString(), relStr));
			}
			// get the array of strings
			string[] strs = relStr.Split(".".ToCharArray());
			release = new object[strs.Length > 4 ? 4 : strs.Length];
			for (int i = 0; i < (strs.Length > 4 ? 4 : strs.Length); ++i)
			{
				if (i == 3) // this is a 4 component item -- suck up the whole string
				{
					release[3] = string.Join(".", strs, 3, strs.Length - 3);
					break;
				}
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		#region IReleaseSpecifier Members

		/// <summary>
		/// The string describing the element including all components of the number
		/// </summary>
		public string FullString
		{
			get 
			{
				string sofar = null;
				for (int i = 0; i < release.Length; ++i)
				{
					sofar += (sofar == null ? "" : ".") + Convert.ToString( release[i]);
				}
				return sofar;
			}
		}

		/// <summary>
		/// The numeric components of the element
		/// </summary>
		public object[] Components
		{
			get 
			{
				return release;
			}
		}

		/// <summary>
		/// The information about a string up to a given component
		/// </summary>
		/// <param name="toIndex">indicates the component required</param>
		/// <returns>string containing up to a n element</returns>
		public string PartialString(int toIndex)
		{
			string sofar = null;
			int i = 0;
			while (i < (toIndex > release.Length ? release.Length : toIndex))
			{
				sofar += (sofar == null ? "" : ".") + release[i++];
 			}
			if (sofar != null)
			{
				return sofar;
			}
			return "";
		}

		/// <summary>
		/// Compare this specifier with another of the same kind
		/// </summary>
		/// <param name="_rhs"></param>
		/// <returns></returns>
		public bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
		{
			if (_rhs == null)
			{
				throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");
			}
			SoftwarePatchesReleaseSpecifier a = _rhs as SoftwarePatchesReleaseSpecifier;
			if (a == null)
			{
				throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");
			}
			if (a.release.Length != release.Length)
			{
				return false;
			}
			bool test = true;
			for (int i = 0; i < release.Length && test; ++i)
			{
				if (i == 3)
				{
					test = Convert.ToString(release[i]) == Convert.ToString(a.release[i]);
				}
				else if (i < 3)
				{
					test = Convert.ToInt32(release[i]) == Convert.ToInt32(a.release[i]);
				}
			}
			return test;
		}

		/// <summary>
		/// Check if this specifier encapsulates the argument
		/// </summary>
		/// <param name="amIencapsulated">a string possibly encapsulated</param>
		/// <returns>true if this owner encapsulates it</returns>
		public bool Encapsulates(string amIencapsulated)
		{
			return FullString.StartsWith(amIencapsulated);
		}

		/// <summary>
		/// A approximate listing title
		/// </summary>
		public virtual string ItemDescription
		{
			get 
			{
				return description;
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public virtual bool IsDocument
		{
			get 
			{
				return isDocument;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayAddNew(int forDepth)
		{
			return forDepth == 1;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayPermissions(int forDepth)
		{
			return forDepth == 3;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public virtual string Icon
		{
			get 
			{
				return "download_sw.gif";
			}
		}
		public virtual string ViewUrl
		{
			get 
			{
				// The patches view points to the software details page, while InsertUrl uses the
				// patches page.
				return string.Format("viewSoftwareDetails.aspx?Mode=Read&ID={0}", id);
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string InsertUrl
		{
			get
			{
				return "viewSoftwarePatchesDetails.aspx";
			}
		}
		
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string NewUrl
		{
			get
			{
				return "viewUploadNew.aspx";
			}
		}
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public string DisplayHtml
		{
			get
			{
				return string.Format("{0}&nbsp{1}", FullString, ItemDescription, this);
			}
		}
		//--------------------------------------------------------------
		// data validation
		/// <summary>
		/// Last chance match
		/// </summary>
		public Regex Match
		{
			get 
			{
				return new Regex(@"^[0-9](\.[0-9](\.[0-9](\.[0-9][0-9]?[a-z]?(\.[0-9][0-9]*[a-z]*)?)?)?)?$");		
			}
		}

		/// <summary>
		/// Full match is a full match indeed -- everything must exist such as 4 level corenetwork.
		/// </summary>
		public Regex FullReleaseMatch
		{
			get 
			{
				return new Regex(@"^[0-9]\.[0-9]\.[0-9]\.[0-9][0-9]?[a-z]?(\.[0-9][0-9]*[a-z]*)?$");
			}
		}

		/// <summary>
		/// Return the folder path to this element
		/// </summary>
		public string[] RemotePath
		{
			get 
			{
            // for example {Area1, Area2, Area3, Area4} where the Areas are the first, second third 
            // and fourth level hierarchy
				string[] path = new string[release.Length + 1];
				// The root folder is "software.patches", which keeps patch files apart from
				// ordinary software folders.
				path[0] = "software.patches";
				for (int i = 0; i < release.Length; ++i)
				{
					path[i+1] = Convert.ToString(release[i]);
				}
				return path;
			}
		}
		#endregion
	} // end SoftwarePatchesReleaseSpecifier class

	/// <summary>
	/// Manage the software release permissions elements
	/// </summary>
	private class SoftwarePatchesPermissionsReleaseSpecifier : SoftwarePatchesReleaseSpecifier, solsania.components.IReleaseSpecifier2
	{
		// build from a data record of the RELEASES table
		public SoftwarePatchesPermissionsReleaseSpecifier(DataRow r) : base(r)
		{
		}

		/// <summary>
		/// Create a specifier from a descriptor
		/// </summary>
		/// <param name="desc">a descriptor with at least a release string</param>
		public SoftwarePatchesPermissionsReleaseSpecifier(solsania.components.UploadElementDescriptor desc) : base(0, desc.releaseString, "PERMISSIONS")
		{

		}

		// IReleaseSpecifier
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public override string ItemDescription
		{
			get 
			{
				return "permissions";
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public override bool IsDocument
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayAddNew(int forDepth)
		{
			return false;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayPermissions(int forDepth)
		{
			return true;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public override string Icon
		{
			get 
			{
				return "download_permissions.gif";
			}
		}

		/// <summary>
		/// Gets the url for upload management
		/// </summary>
		public override string ViewUrl
		{
			get 
			{
				return "viewUploadDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		// IReleaseSpecifier2
		/// <summary>
		/// Produce record fields for empty uploads
		/// </summary>
		/// <returns>a dictionary of defaults</returns>
		public solsania.components.UploadElementDescriptor[] CreateDescriptors(DataTable tobeIgnored)
		{
			//----------------------------------------
			// get the set of descriptors
			string xmlPath = Utils.ConfigPath;
			if (!xmlPath.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
			{
				xmlPath += System.IO.Path.DirectorySeparatorChar;
			}
			DataSet uploadTypes = new DataSet();
			try
			{
				uploadTypes.ReadXml(xmlPath + "UploadTypes.xml");
				if (uploadTypes.HasErrors)
				{
					throw new Exception(@"The Xml file " + xmlPath + @" UploadTypes.xml has errors"); // returned with a null argument
				}
			}
			catch
			{
				return new solsania.components.UploadElementDescriptor[0];
			}
			//--------------------------------------
			DataTable tble = uploadTypes.Tables["Software"];
			solsania.components.UploadElementDescriptor[] uploads = new solsania.components.UploadElementDescriptor[tble.Rows.Count];
			int index = 0;
			DataView uploadedView = new DataView(tobeIgnored);
			foreach (DataRow row in tble.Rows)
			{
				uploadedView.RowFilter = "CATEGORY = '" + row["value"] + "'";
				if (uploadedView.Count > 0)
				{
					continue; // ignore these duplicate elements
				}
				uploads[index] = new solsania.components.UploadElementDescriptor();
				uploads[index].Legend = row["value"] as string;
				uploads[index].ToolTip = row["label"] as string;
				uploads[index].Filter = row["format"] as string;
				uploads[index].FileRegex = row["fileRegex"] as string;
				uploads[index].releaseString = FullString;
				uploads[index].classification =  "Software.Patches";
				uploads[index].category = row["value"] as string;
				uploads[index].subCategory = row["subCategory"] as string;
				uploads[index].RemotePath = RemotePath;
				++index;
			}
			return uploads;
		}

		/// <summary>
		///  Take the base values in the record and construct a standard record
		/// </summary>
		/// <param name="desc">the descriptor with value</param>
		/// <returns>a correctly formatted descriptor</returns>
		public solsania.components.UploadElementDescriptor FormatDescriptor(solsania.components.UploadElementDescriptor desc)
		{
			solsania.components.UploadElementDescriptor descriptor = new solsania.components.UploadElementDescriptor();
			descriptor.RemotePath = desc.RemotePath;
			descriptor.name = desc.name;
			descriptor.Legend = desc.Legend;
			descriptor.ToolTip = desc.ToolTip;
			descriptor.Filter = desc.Filter;
			descriptor.FileRegex = desc.FileRegex;
			descriptor.releaseString = FullString;
			descriptor.classification = "Software.Patches";
			descriptor.category = "PERMISSIONS";
			descriptor.subCategory = "PERMISSIONS";
			descriptor.title = desc.title;
			descriptor.subject = desc.subject;
			descriptor.summary = desc.summary;
			descriptor.status = "visible";
			descriptor.permissions = desc.permissions;
			descriptor.fileName = desc.fileName;
			descriptor.fileType = desc.fileType;
			descriptor.fileSize = desc.fileSize;
			descriptor.errors= desc.errors;
			descriptor.releaseDate = desc.releaseDate;
			// default to visible. This can be changed back to saved if necessary.
			// At this moment the permissions are always recorded as visible
			return descriptor;
		}
	} // end SoftwarePatchesPermissionsReleaseSpecifier class

	/// <summary>
	/// Manage the software factory patches release elements
	/// </summary>
	private class SoftwareFactoryReleaseSpecifier : solsania.components.IReleaseSpecifier
	{
		private object[] release;
		private string description;
		private bool isDocument;
		protected int id;
		// build from a data record of the RELEASES table
		public SoftwareFactoryReleaseSpecifier(DataRow r)
		{
			string relStr = r["RELEASE_STRING"] as string; 
			string statusStr = r["STATUS"] as string; 
			string fname = HttpUtility.HtmlEncode(r["FILE_NAME"] as string); 
			this.description = HttpUtility.HtmlEncode(r["CATEGORY"] as string);
			switch (statusStr.ToUpper())
			{
			case "HIDDEN":
				this.description += " &nbsp;<font color=darkblue>Hidden</font>";
				break;
			case "VISIBLE":
				this.description += " &nbsp;<font color=darkgreen>Visible</font>";
				break;
			case "SUCCEEDED":
				this.description += " &nbsp;<font color=red>Succeeded (uploaded but not visible)</font>";
				break;
			case "DELETED":
				this.description += " &nbsp;<font color=gray>Deleted</font>";
				break;
			}
			if (fname != "")
			{
				this.description += " &nbsp;<font color=gray>" + fname + "</font>";
			}
			id = Convert.ToInt32(r["ID"]);
			// test no-string -- error
			if (relStr == null || relStr == "")
			{
				release = new object[0];
				return;
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException(string.Format("This software factory release '{0}' specifier is not in the correct format", relStr));
			}
			// get the array of strings
			string[] strs = relStr.Split(".".ToCharArray());
			release = new object[strs.Length > 4 ? 4 : strs.Length];
			for (int i = 0; i < (strs.Length > 4 ? 4 : strs.Length); ++i)
			{
				if (i == 3) // this is a 4 component item -- suck up the whole string
				{
					release[3] = string.Join(".", strs, 3, strs.Length - 3);
					break;
				}
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		// build from passed id and string (static method only)
		protected SoftwareFactoryReleaseSpecifier(int releaseId, string releaseString, string _description)
		{
			id = releaseId;
			string relStr = releaseString;
			description = _description;
			// test no-string -- error
			if (relStr == null || relStr == "")
			{
				release = new object[0];
				return;
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException(string.Format("This software factory release '{0}' specifier is not in the correct format " + Match.ToString(), relStr));
			}
			// get the array of strings
			string[] strs = relStr.Split(".".ToCharArray());
			release = new object[strs.Length > 4 ? 4 : strs.Length];
			for (int i = 0; i < (strs.Length > 4 ? 4 : strs.Length); ++i)
			{
				if (i == 3) // this is a 4 component item -- suck up the whole string
				{
					release[3] = string.Join(".", strs, 3, strs.Length - 3);
					break;
				}
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		#region IReleaseSpecifier Members

		/// <summary>
		/// The string describing the element including all components of the number
		/// </summary>
		public string FullString
		{
			get 
			{
				string sofar = null;
				for (int i = 0; i < release.Length; ++i)
				{
					sofar += (sofar == null ? "" : ".") + Convert.ToString( release[i]);
				}
				return sofar;
			}
		}

		/// <summary>
		/// The numeric components of the element
		/// </summary>
		public object[] Components
		{
			get 
			{
				return release;
			}
		}

		/// <summary>
		/// The information about a string up to a given component
		/// </summary>
		/// <param name="toIndex">indicates the component required</param>
		/// <returns>string containing up to a n element</returns>
		public string PartialString(int toIndex)
		{
			string sofar = null;
			int i = 0;
			while (i < (toIndex > release.Length ? release.Length : toIndex))
			{
				sofar += (sofar == null ? "" : ".") + release[i++];
 			}
			if (sofar != null)
			{
				return sofar;
			}
			return "";
		}

		/// <summary>
		/// Compare this specifier with another of the same kind
		/// </summary>
		/// <param name="_rhs"></param>
		/// <returns></returns>
		public bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
		{
			if (_rhs == null)
			{
				throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");
			}
			SoftwareFactoryReleaseSpecifier a = _rhs as SoftwareFactoryReleaseSpecifier;
			if (a == null)
			{
				throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");
			}
			if (a.release.Length != release.Length)
			{
				return false;
			}
			bool test = true;
			for (int i = 0; i < release.Length && test; ++i)
			{
				if (i == 3)
				{
					test = Convert.ToString(release[i]) == Convert.ToString(a.release[i]);
				}
				else if (i < 3)
				{
					test = Convert.ToInt32(release[i]) == Convert.ToInt32(a.release[i]);
				}
			}
			return test;
		}

		/// <summary>
		/// Check if this specifier encapsulates the argument
		/// </summary>
		/// <param name="amIencapsulated">a string possibly encapsulated</param>
		/// <returns>true if this owner encapsulates it</returns>
		public bool Encapsulates(string amIencapsulated)
		{
			return FullString.StartsWith(amIencapsulated);
		}

		/// <summary>
		/// A approximate listing title
		/// </summary>
		public virtual string ItemDescription
		{
			get 
			{
				return description;
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public virtual bool IsDocument
		{
			get 
			{
				return isDocument;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayAddNew(int forDepth)
		{
			return forDepth == 1;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayPermissions(int forDepth)
		{
			return forDepth == 3;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public virtual string Icon
		{
			get 
			{
				return "download_sw.gif";
			}
		}
		public virtual string ViewUrl
		{
			get 
			{
				return string.Format("viewSoftwareFactoryDetails.aspx?Mode=Read&ID={0}", id);
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string InsertUrl
		{
			get
			{
				return "viewSoftwareFactoryDetails.aspx";
			}
		}
		
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string NewUrl
		{
			get
			{
				return "viewUploadNew.aspx";
			}
		}
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public string DisplayHtml
		{
			get
			{
				return string.Format("{0}&nbsp{1}", FullString, ItemDescription, this);
			}
		}
		//--------------------------------------------------------------
		// data validation
		/// <summary>
		/// Last chance match
		/// </summary>
		public Regex Match
		{
			get 
			{
				return new Regex(@"^[0-9](\.[0-9](\.[0-9](\.[0-9][0-9]?[a-z]?(\.[0-9][0-9]*[a-z]*)?)?)?)?$");		
			}
		}

		/// <summary>
		/// Full match is a full match indeed -- everything must exist such as 4 level corenetwork.
		/// </summary>
		public Regex FullReleaseMatch
		{
			get 
			{
				return new Regex(@"^[0-9]\.[0-9]\.[0-9]\.[0-9][0-9]?[a-z]?(\.[0-9][0-9]*[a-z]*)?$");
			}
		}

		/// <summary>
		/// Return the folder path to this element
		/// </summary>
		public string[] RemotePath
		{
			get 
			{
            // for example {Area1, Area2, Area3, Area4} where the Areas are the first, second third 
            // and fourth level hierarchy
				string[] path = new string[release.Length + 1];
				// The root folder is "software.factory".
				path[0] = "software.factory";
				for (int i = 0; i < release.Length; ++i)
				{
					path[i+1] = Convert.ToString(release[i]);
				}
				return path;
			}
		}
		#endregion
	} // end SoftwareFactoryReleaseSpecifier class

	/// <summary>
	/// Manage the software release permissions elements
	/// </summary>
	private class SoftwareFactoryPermissionsReleaseSpecifier : SoftwareFactoryReleaseSpecifier, solsania.components.IReleaseSpecifier2
	{
		// build from a data record of the RELEASES table
		public SoftwareFactoryPermissionsReleaseSpecifier(DataRow r) : base(r)
		{
		}

		/// <summary>
		/// Create a specifier from a descriptor
		/// </summary>
		/// <param name="desc">a descriptor with at least a release string</param>
		public SoftwareFactoryPermissionsReleaseSpecifier(solsania.components.UploadElementDescriptor desc) : base(0, desc.releaseString, "PERMISSIONS")
		{

		}

		// IReleaseSpecifier
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public override string ItemDescription
		{
			get 
			{
				return "permissions";
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public override bool IsDocument
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayAddNew(int forDepth)
		{
			return false;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayPermissions(int forDepth)
		{
			return true;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public override string Icon
		{
			get 
			{
				return "download_permissions.gif";
			}
		}

		/// <summary>
		/// Gets the url for upload management
		/// </summary>
		public override string ViewUrl
		{
			get 
			{
				return "viewUploadDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		// IReleaseSpecifier2
		/// <summary>
		/// Produce record fields for empty uploads
		/// </summary>
		/// <returns>a dictionary of defaults</returns>
		public solsania.components.UploadElementDescriptor[] CreateDescriptors(DataTable tobeIgnored)
		{
			//----------------------------------------
			// get the set of descriptors
			string xmlPath = Utils.ConfigPath;
			if (!xmlPath.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
			{
				xmlPath += System.IO.Path.DirectorySeparatorChar;
			}
			DataSet uploadTypes = new DataSet();
			try
			{
				uploadTypes.ReadXml(xmlPath + "UploadTypes.xml");
				if (uploadTypes.HasErrors)
				{
					throw new Exception(@"The Xml file " + xmlPath + @" UploadTypes.xml has errors"); // returned with a null argument
				}
			}
			catch
			{
				return new solsania.components.UploadElementDescriptor[0];
			}
			//--------------------------------------
			DataTable tble = uploadTypes.Tables["Software"];
			solsania.components.UploadElementDescriptor[] uploads = new solsania.components.UploadElementDescriptor[tble.Rows.Count];
			int index = 0;
			DataView uploadedView = new DataView(tobeIgnored);
			foreach (DataRow row in tble.Rows)
			{
				uploadedView.RowFilter = "CATEGORY = '" + row["value"] + "'";
				if (uploadedView.Count > 0)
				{
					continue; // ignore these duplicate elements
				}
				uploads[index] = new solsania.components.UploadElementDescriptor();
				uploads[index].Legend = row["value"] as string;
				uploads[index].ToolTip = row["label"] as string;
				uploads[index].Filter = row["format"] as string;
				uploads[index].FileRegex = row["fileRegex"] as string;
				uploads[index].releaseString = FullString;
				uploads[index].classification =  "Software.Factory";
				uploads[index].category = row["value"] as string;
				uploads[index].subCategory = row["subCategory"] as string;
				uploads[index].RemotePath = RemotePath;
				++index;
			}
			return uploads;
		}

		/// <summary>
		///  Take the base values in the record and construct a standard record
		/// </summary>
		/// <param name="desc">the descriptor with value</param>
		/// <returns>a correctly formatted descriptor</returns>
		public solsania.components.UploadElementDescriptor FormatDescriptor(solsania.components.UploadElementDescriptor desc)
		{
			solsania.components.UploadElementDescriptor descriptor = new solsania.components.UploadElementDescriptor();
			descriptor.RemotePath = desc.RemotePath;
			descriptor.name = desc.name;
			descriptor.Legend = desc.Legend;
			descriptor.ToolTip = desc.ToolTip;
			descriptor.Filter = desc.Filter;
			descriptor.FileRegex = desc.FileRegex;
			descriptor.releaseString = FullString;
			descriptor.classification = "Software.Factory";
			descriptor.category = "PERMISSIONS";
			descriptor.subCategory = "PERMISSIONS";
			descriptor.title = desc.title;
			descriptor.subject = desc.subject;
			descriptor.summary = desc.summary;
			descriptor.status = "visible";
			descriptor.permissions = desc.permissions;
			descriptor.fileName = desc.fileName;
			descriptor.fileType = desc.fileType;
			descriptor.fileSize = desc.fileSize;
			descriptor.errors= desc.errors;
			descriptor.releaseDate = desc.releaseDate;
			// default to visible. This can be changed back to saved if necessary.
			// At this moment the permissions are always recorded as visible
			return descriptor;
		}
	} // end SoftwareFactoryPermissionsReleaseSpecifier class

	/// <summary>
	///  Manage the corenetwork release elements.
	/// </summary>
	private class CoreNetworkReleaseSpecifier : solsania.components.IReleaseSpecifier
	{
		private object[] release;
		private string description;
		private bool isDocument;
		protected int id;
		// build from a data record of the RELEASES table
		public CoreNetworkReleaseSpecifier(DataRow r)
		{
			id = Convert.ToInt32(r["ID"]);
			string relStr = r["RELEASE_STRING"] as string; 
			string statusStr = r["STATUS"] as string; 
			string fname = HttpUtility.HtmlEncode(r["FILE_NAME"] as string); 
			// Known category codes are mapped to readable names; any other code is shown
			// HTML-encoded as it is.
			switch (r["CATEGORY"] as string)
			{
			case "dns":
				description = "Domain Name Controller"; 
				break;
			case "upgrade_svr":
				description = ""; 
				break;
			case "teton_rad_ext_access_registrar":
				description = "Teton Radius Access Registration Server"; 
				break;
			case "rad_ext_access_registrar":
				description = "Radius Access Registration Server"; 
				break;
			case "rad_ext_access_registrar_SDK":
				description = "Radius Access Registration Server SDK"; 
				break;
			case "isp_rad_ext_access_registrar":
				description = "ISP Radius Access Registration Server"; 
				break;
			case "regsvr_r4_1_base":
				description = "US registration server"; 
				break;
			case "regsvr_r4_1_base_non_us":
				description = "Non-US registration server"; 
				break;
			case "regsvr_r4_1_Lormevan":
				description = "Lormevan registration server"; 
				break;
			case "regsvr_r4_1_Minotra":
				description = "Minotra registration server"; 
				break;
			case "regsvr_r4_1_orange":
				description = "Mobile operator registration server"; 
				break;
			case "proto_reg_svr_SDK":
				description = "Prototype registration server SDK"; 
				break;
			default:
				description = HttpUtility.HtmlEncode(r["CATEGORY"] as string); 
				break;
			}
			// overwrite here for DOC's
			if ((r["SUB_CATEGORY"] as string) == "readme")
			{
				description = "read me"; 
				isDocument = true;
			}
			switch (statusStr.ToUpper())
			{
			case "HIDDEN":
				description += " &nbsp;<font color=darkblue>Hidden</font>";
				break;
			case "VISIBLE":
				description += " &nbsp;<font color=darkgreen>Visible</font>";
				break;
			case "SUCCEEDED":
				description += " &nbsp;<font color=red>Succeeded (uploaded but not visible)</font>";
				break;
			case "DELETED":
				description += " &nbsp;<font color=gray>Deleted</font>";
				break;
			}
			if (fname != "")
			{
				description += " &nbsp;<font color=gray>" + fname + "</font>";
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException("Corenetwork release string '" + relStr + "' is not of the correct format");
			}
			// This pattern strips the trailing "_yyyy/MM/dd" from the release string, leaving the
			// category.
			Regex reg = new Regex(  // where the release string is 
				"_20[0-9][0-9]/[0-9][0-9]/[0-9][0-9]$"                           // _2003/10/15
				);

			release = new object[2];
			// For example, "dns_2003/10/15" gives release[0] "dns", and release[1] becomes
			// "2003/10/15" by removing "dns_".
			release[0] = reg.Replace(relStr, "");
			release[1] = relStr.Replace(release[0]+"_", "");
		}

		// build from passed id and string (static method only)
		protected CoreNetworkReleaseSpecifier(int releaseId, string category, DateTime d)
		{
			id = releaseId;
			release = new object[2];
			release[0] = category;
			// The date is formatted in the same yyyy/MM/dd shape that Match expects, so that
			// FullString passes the check below.
			release[1] = d.ToString("yyyy/MM/dd");
			switch (category)
			{
			case "dns":
				description = "Domain Name Controller"; 
				break;
			case "upgrade_svr":
				description = ""; 
				break;
			case "teton_rad_ext_access_registrar":
				description = "Teton Radius Access Registration Server"; 
				break;
			case "rad_ext_access_registrar":
				description = "Radius Access Registration Server"; 
				break;
			case "rad_ext_access_registrar_SDK":
				description = "Radius Access Registration Server SDK"; 
				break;
			case "isp_rad_ext_access_registrar":
				description = "ISP Radius Access Registration Server"; 
				break;
			case "regsvr_r4_1_base":
				description = "US registration server"; 
				break;
			case "regsvr_r4_1_base_non_us":
				description = "Non-US registration server"; 
				break;
			case "regsvr_r4_1_Lormevan":
				description = "Lormevan registration server"; 
				break;
			case "regsvr_r4_1_Minotra":
				description = "Minotra registration server"; 
				break;
			case "regsvr_r4_1_orange":
				description = "Mobile operator registration server"; 
				break;
			case "proto_reg_svr_SDK":
				description = "Prototype registration server SDK"; 
				break;
			default:
				// Unknown categories are described as "PERMISSIONS", because this constructor is
				// only reached from the descriptor path.
				description = "PERMISSIONS";
				break;
			}

			// give error for release string
			if (!Match.IsMatch(FullString))
			{
				throw new ArgumentException("Corenetwork release string '" + FullString + "' is not of the correct format");
			}
		}

		#region IReleaseSpecifier Members

		/// <summary>
		/// The string describing the element including all components of the number
		/// </summary>
		public string FullString
		{
			get 
			{
				// FullString joins the two components with an underscore, which rebuilds the
				// stored form, for example "dns_2003/10/15".
				return string.Format("{0}_{1}", release);
			}
		}

		/// <summary>
		/// The numeric components of the element
		/// </summary>
		public object[] Components
		{
			get 
			{
				return release;
			}
		}

		/// <summary>
		/// The information about a string up to a given component
		/// </summary>
		/// <param name="toIndex">indicates the component required</param>
		/// <returns>string containing up to a n element</returns>
		public string PartialString(int toIndex)
		{
			// Index 0 returns the category only; any other index returns the full string.
			if (toIndex == 0)
			{
				return release[0] as string;
			}
			return string.Format("{0}_{1}", release);
		}

		/// <summary>
		/// Compare this specifier with another of the same kind
		/// </summary>
		/// <param name="_rhs"></param>
		/// <returns></returns>
		public bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
		{
			if (_rhs == null)
			{
				throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");
			}
			CoreNetworkReleaseSpecifier a = _rhs as CoreNetworkReleaseSpecifier;
			if (a == null)
			{
				throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");
			}
			if (a.release.Length != release.Length)
			{
				return false;
			}
			return FullString == a.FullString;
		}

		/// <summary>
		/// Check if this specifier encapsulates the argument
		/// </summary>
		/// <param name="amIencapsulated">a string possibly encapsulated</param>
		/// <returns>true if this owner encapsulates it</returns>
		public bool Encapsulates(string amIencapsulated)
		{
			return FullString.StartsWith(amIencapsulated);
		}

		/// <summary>
		/// A approximate listing title
		/// </summary>
		public virtual string ItemDescription
		{
			get 
			{
				return description;
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public virtual bool IsDocument
		{
			get 
			{
				return isDocument;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayAddNew(int forDepth)
		{
			// Core network items offer "add new" and permissions only at the root, depth 0.
			return forDepth == 0;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayPermissions(int forDepth)
		{
			return forDepth == 0;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public virtual string Icon
		{
			get 
			{
				if (isDocument)
				{
					return "download_doc.gif";
				}
				return "download_sw.gif";
			}
		}
		public virtual string ViewUrl
		{
			get 
			{
				return "viewCorenetworkDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string InsertUrl
		{
			get
			{
				return "viewCorenetworkDetails.aspx";
			}
		}
		
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string NewUrl
		{
			get
			{
				return "viewUploadNew.aspx";
			}
		}
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public string DisplayHtml
		{
			get
			{
				return string.Format("{0}&nbsp{1}", FullString, ItemDescription);
			}
		}

		//--------------------------------------------------------------
		// data validation
		/// <summary>
		/// Last chance match
		/// </summary>
		public Regex Match
		{
			get 
			{
				return new Regex(
					"^[a-z0-9_]+[a-z0-9]_20[0-9][0-9]/[0-9][0-9]/[0-9][0-9]$"  // all character followed by _2003/10/15
					, RegexOptions.IgnoreCase);		
			}
		}

		/// <summary>
		/// Full match is a full match indeed -- everything must exist such as 4 level corenetwork.
		/// </summary>
		public Regex FullReleaseMatch
		{
			get 
			{
				return Match;
			}
		}

		/// <summary>
		/// Return the folder path to this element
		/// </summary>
		public string[] RemotePath
		{
			get 
			{
            // for example {Area1, Area2, Area3, Area4} where the Areas are the first, second third 
            // and fourth level hierarchy
				string[] path = new string[2];
				path[0] = "corenetwork";
				// Every character that is not a word character or "@" becomes "_", so
				// "dns_2003/10/15" becomes the folder name "dns_2003_10_15".
				Regex reg = new Regex("[^\\w\\@]", RegexOptions.IgnoreCase);
				path[1] = reg.Replace(FullString, "_");
				return path;
			}
		}
		#endregion
	} // end CoreNetworkReleaseSpecifier class

	/// <summary>
	/// Manage the corenetwork permissions release elements
	/// </summary>
	private class CoreNetworkPermissionsReleaseSpecifier : CoreNetworkReleaseSpecifier, solsania.components.IReleaseSpecifier2
	{
		// build from a data record of the RELEASES table
		public CoreNetworkPermissionsReleaseSpecifier(DataRow r) : base(r)
		{
		}

		/// <summary>
		/// Create a specifier from a descriptor
		/// </summary>
		/// <param name="desc">a descriptor with at least a release string</param>
		public CoreNetworkPermissionsReleaseSpecifier(solsania.components.UploadElementDescriptor desc) : base(0, desc.category, desc.releaseDate)
		{

		}

		// IReleaseSpecifier
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public override string ItemDescription
		{
			get 
			{
				return "permissions";
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public override bool IsDocument
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayAddNew(int forDepth)
		{
			return false;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayPermissions(int forDepth)
		{
			return true;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public override string Icon
		{
			get 
			{
				return "download_permissions.gif";
			}
		}

		/// <summary>
		/// Gets the url for upload management
		/// </summary>
		public override string ViewUrl
		{
			get 
			{
				return "viewUploadDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		// IReleaseSpecifier2
		/// <summary>
		/// Produce record fields for empty uploads less files that have already been uploaded
		/// </summary>
		/// <param name="tobeIgnored">the records that have already been uploaded</param>
		/// <returns>a dictionary of defaults</returns>
		public solsania.components.UploadElementDescriptor[] CreateDescriptors(DataTable tobeIgnored)
		{
			//----------------------------------------
			// get the set of descriptors
			string xmlPath = Utils.ConfigPath;
			if (!xmlPath.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
			{
				xmlPath += System.IO.Path.DirectorySeparatorChar;
			}
			DataSet uploadTypes = new DataSet();
			try
			{
				uploadTypes.ReadXml(xmlPath + "UploadTypes.xml");
				if (uploadTypes.HasErrors)
				{
					throw new Exception(@"The Xml file " + xmlPath + @" UploadTypes.xml has errors"); // returned with a null argument
				}
			}
			catch
			{
				return new solsania.components.UploadElementDescriptor[0];
			}
			//--------------------------------------
			DataView rows = new DataView(uploadTypes.Tables["Corenetwork"]);
			// Matches the configured rows whose value equals this category. Each already uploaded
			// SUB_CATEGORY is then excluded with an AND clause.
			string filter = string.Format("value = '{0}'", Components[0] as string); 
			// The array is sized before the filter is applied, so once filtering removes rows, the
			// trailing entries stay null.
			solsania.components.UploadElementDescriptor[] uploads = new solsania.components.UploadElementDescriptor[rows.Count];
			foreach (DataRow r in tobeIgnored.Rows)
			{
				filter += string.Format(" AND subCategory <> '{0}'", r["SUB_CATEGORY"]);
			}
			rows.RowFilter = filter;
			//------------------
			int index = 0;
			foreach(DataRowView dr in rows)
			{
				uploads[index] = new solsania.components.UploadElementDescriptor();
				uploads[index].Legend = dr["value"] as string;
				uploads[index].ToolTip = dr["label"] as string;
				uploads[index].Filter = dr["format"] as string;
				uploads[index].FileRegex = dr["fileRegex"] as string;
				uploads[index].releaseString = FullString;
				uploads[index].classification =  "Corenetwork";
				uploads[index].category = dr["value"] as string;
				uploads[index].subCategory = dr["subCategory"] as string;
				uploads[index].RemotePath = RemotePath;
				++index;
			}
			return uploads;
		}

		/// <summary>
		///  Take the base values in the record and construct a standard record
		/// </summary>
		/// <param name="desc">the descriptor with value</param>
		/// <returns>a correctly formatted descriptor</returns>
		public solsania.components.UploadElementDescriptor FormatDescriptor(solsania.components.UploadElementDescriptor desc)
		{
			solsania.components.UploadElementDescriptor descriptor = new solsania.components.UploadElementDescriptor();
			descriptor.RemotePath = desc.RemotePath;
			descriptor.name = desc.name;
			descriptor.Legend = desc.Legend;
			descriptor.ToolTip = desc.ToolTip;
			descriptor.Filter = desc.Filter;
			descriptor.FileRegex = desc.FileRegex;
			descriptor.releaseString = FullString;
			descriptor.classification = "Corenetwork";
			descriptor.category = "PERMISSIONS";
			descriptor.subCategory = "PERMISSIONS";
			descriptor.title = desc.title;
			descriptor.subject = desc.subject;
			descriptor.summary = desc.summary;
			descriptor.status = "visible";
			descriptor.permissions = desc.permissions;
			descriptor.fileName = desc.fileName;
			descriptor.fileType = desc.fileType;
			descriptor.fileSize = desc.fileSize;
			descriptor.errors= desc.errors;
			descriptor.releaseDate = desc.releaseDate;
			// default to visible. This can be changed back to saved if necessary.
			// At this moment the permissions are always recorded as visible
			return descriptor;
		}
	} // end CoreNetworkPermissionsReleaseSpecifier class

	/// <summary>
	/// Manage the whitepaper release elements.
	/// </summary>
	private class WhitepaperReleaseSpecifier : solsania.components.IReleaseSpecifier
	{
		
		private object[] release;
		protected int id;
		/// <summary>
		/// The default title is replaced by both constructors.
		/// </summary>
		private string description="White Paper";
		// build from a data record of the RELEASES table
		public WhitepaperReleaseSpecifier(DataRow r)
		{
			id = Convert.ToInt32(r["ID"]);
			string relStr = r["RELEASE_STRING"] as string; 
			string statusStr = r["STATUS"] as string; 
			string fname = HttpUtility.HtmlEncode(r["FILE_NAME"] as string); 
			description = HttpUtility.HtmlEncode(r["TITLE"] as string);
			switch (statusStr.ToUpper())
			{
			case "HIDDEN":
				description += " &nbsp;<font color=darkblue>Hidden</font>";
				break;
			case "VISIBLE":
				description += " &nbsp;<font color=darkgreen>Visible</font>";
				break;
			case "SUCCEEDED":
				description += " &nbsp;<font color=red>Succeeded (uploaded but not visible)</font>";
				break;
			case "DELETED":
				description += " &nbsp;<font color=gray>Deleted</font>";
				break;
			}
			if (fname != "")
			{
				description += " &nbsp;<font color=gray>" + fname + "</font>";
			}
			// test no-string -- error
			if (relStr == null || relStr == "")
			{
				release = new object[0];
				return;
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException(string.Format("This whitepaper release '{0}'specifier is not in the correct format", relStr));
			}
			// get the array of strings
			string[] strs = relStr.Split(".".ToCharArray());
			// Unlike software, every dotted part gets its own slot. The fourth part is kept as
			// text, and the loop stops after it.
			release = new object[strs.Length];
			for (int i = 0; i < strs.Length; ++i)
			{
				// test for the wired up bork'd 4th term
				if (i == 3) // this is a 4 component item -- it is just a string
				{
					release[i] = strs[i]; 
					break;
				}
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		// build from passed id and string (static method only)
		protected WhitepaperReleaseSpecifier(int releaseId, string releaseString, string title)
		{
			id = releaseId;
			string relStr = releaseString;
			description = title;
			// test no-string -- error
			if (relStr == null || relStr == "")
			{
				release = new object[0];
				return;
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException(string.Format("This whitepaper release '{0}'specifier is not in the correct format", relStr));
			}
			// get the array of strings
			string[] strs = relStr.Split(".".ToCharArray());
			release = new object[strs.Length];
			for (int i = 0; i < strs.Length; ++i)
			{
				// test for the wired up bork'd 4th term
				if (i == 3) // this is a 4 component item -- it is just a string
				{
					release[i] = strs[i]; 
					break;
				}
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		#region IReleaseSpecifier Members

		/// <summary>
		/// The string describing the element including all components of the number
		/// </summary>
		public string FullString
		{
			get 
			{
				string sofar = null;
				for (int i = 0; i < release.Length; ++i)
				{
					sofar += (sofar == null ? "" : ".") + Convert.ToString( release[i]);
				}
				return sofar;
			}
		}

		/// <summary>
		/// The numeric components of the element
		/// </summary>
		public object[] Components
		{
			get 
			{
				return release;
			}
		}

		/// <summary>
		/// The information about a string up to a given component
		/// </summary>
		/// <param name="toIndex">indicates the component required</param>
		/// <returns>string containing up to a n element</returns>
		public string PartialString(int toIndex)
		{
			string sofar = null;
			int i = 0;
			while (i < (toIndex > release.Length ? release.Length : toIndex))
			{
				sofar += (sofar == null ? "" : ".") + release[i++];
 			}
			if (sofar != null)
			{
				return sofar;
			}
			return "";
		}

		/// <summary>
		/// Compare this specifier with another of the same kind
		/// </summary>
		/// <param name="_rhs"></param>
		/// <returns></returns>
		public bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
		{
			if (_rhs == null)
			{
				throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");
			}
			WhitepaperReleaseSpecifier a = _rhs as WhitepaperReleaseSpecifier;
			if (a == null)
			{
				throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");
			}
			if (a.release.Length != release.Length)
			{
				return false;
			}
			bool test = true;
			for (int i = 0; i < release.Length && test; ++i)
			{
				if (i == 3)
				{
					test = Convert.ToString(release[i]) == Convert.ToString(a.release[i]);
				}
				else
				{
					// Here every component other than the fourth is compared as an int.
					test = Convert.ToInt32(release[i]) == Convert.ToInt32(a.release[i]);
				}
			}
			return test;
		}

		/// <summary>
		/// Check if this specifier encapsulates the argument
		/// </summary>
		/// <param name="amIencapsulated">a string possibly encapsulated</param>
		/// <returns>true if this owner encapsulates it</returns>
		public bool Encapsulates(string amIencapsulated)
		{
			return FullString.StartsWith(amIencapsulated);
		}

		/// <summary>
		/// A approximate listing title
		/// </summary>
		public virtual string ItemDescription
		{
			get 
			{
				return description;
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public virtual bool IsDocument
		{
			get 
			{
				return true;
			}
		}
		
		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayAddNew(int forDepth)
		{
			// Whitepapers offer "add new" and permissions at depth 2.
			return forDepth == 2;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayPermissions(int forDepth)
		{
			return forDepth == 2;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public virtual string Icon
		{
			get 
			{
				return "download_doc.gif";
			}
		}
		public virtual string ViewUrl
		{
			get 
			{
				return "viewWhitePaperDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string InsertUrl
		{
			get
			{
				return "viewWhitePaperDetails.aspx";
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string NewUrl
		{
			get
			{
				return "viewUploadNew.aspx";
			}
		}
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public string DisplayHtml
		{
			get
			{
				return string.Format("{0}&nbsp{1}", FullString, ItemDescription);
			}
		}
		//--------------------------------------------------------------
		// data validation
		/// <summary>
		/// Last chance match
		/// </summary>
		public Regex Match
		{
			get 
			{
				// Accepts one to four levels; the fourth may have two digits but no letters.
				return new Regex(@"^[0-9](\.[0-9](\.[0-9](\.[0-9][0-9]?)?)?)?$");		
			}
		}

		/// <summary>
		/// Full match is a full match indeed -- everything must exist such as 4 level corenetwork.
		/// </summary>
		public Regex FullReleaseMatch
		{
			get 
			{
				return new Regex(@"^[0-9]\.[0-9]\.[0-9]\.[0-9][0-9]?$");
			}
		}

		/// <summary>
		/// Return the folder path to this element
		/// </summary>
		public string[] RemotePath
		{
			get 
			{
            // for example {Area1, Area2, Area3, Area4} where the Areas are the first, second third 
            // and fourth level hierarchy
				string[] path = new string[release.Length + 1];
				path[0] = "whitepaper";
				for (int i = 0; i < release.Length; ++i)
				{
					path[i+1] = Convert.ToString(release[i]);
				}
				return path;
			}
		}
		#endregion
	} // end WhitepaperReleaseSpecifier class

	/// <summary>
	/// Manage the whitepaper permissions release elements.
	/// </summary>
	private class WhitepaperPermissionsReleaseSpecifier : WhitepaperReleaseSpecifier, solsania.components.IReleaseSpecifier2
	{
		/// <summary>
		/// This field hides the base description. The base ItemDescription is overridden below, so
		/// this value is the one shown.
		/// </summary>
		private string description = "permissions";
		private string permissionTitleField = "";
		/// <summary>
		/// MinValue means that no date was stored, and CreateDescriptors then leaves releaseDate at
		/// its default.
		/// </summary>
		private DateTime permissionsDatedField = DateTime.MinValue;
		// build from a data record of the RELEASES table
		public WhitepaperPermissionsReleaseSpecifier(DataRow r) : base(r)
		{
			permissionTitleField = r["TITLE"] as string;
			if (permissionTitleField == null)
			{
				permissionTitleField = "";
			}
			object o = r["RELEASE_DATE"];
			if (o != null && o != DBNull.Value)
			{
				permissionsDatedField = Convert.ToDateTime(o);
			}
			// set the description to be sw.permississions
			description += " &nbsp;<font color=gray>(for '" + HttpUtility.HtmlEncode(Convert.ToString(r["TITLE"])) + "')</font>";
		}

		/// <summary>
		/// Create a specifier from a descriptor
		/// </summary>
		/// <param name="desc">a descriptor with at least a release string and a title string</param>
		public WhitepaperPermissionsReleaseSpecifier(solsania.components.UploadElementDescriptor desc) : base(0, desc.releaseString, desc.title)
		{

		}

		// IReleaseSpecifier
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public override string ItemDescription
		{
			get 
			{
				return description;
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public override bool IsDocument
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayAddNew(int forDepth)
		{
			return false;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayPermissions(int forDepth)
		{
			return true;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public override string Icon
		{
			get 
			{
				return "download_permissions.gif";
			}
		}

		/// <summary>
		/// Gets the url for upload management
		/// </summary>
		public override string ViewUrl
		{
			get 
			{
				return "viewUploadDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		// IReleaseSpecifier2
		/// <summary>
		/// Produce record fields for empty uploads
		/// </summary>
		/// <returns>a dictionary of defaults</returns>
		public solsania.components.UploadElementDescriptor[] CreateDescriptors(DataTable toBeIgnored)
		{
			//----------------------------------------
			// get the set of descriptors
			string xmlPath = Utils.ConfigPath;
			if (!xmlPath.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
			{
				xmlPath += System.IO.Path.DirectorySeparatorChar;
			}
			DataSet uploadTypes = new DataSet();
			try
			{
				uploadTypes.ReadXml(xmlPath + "UploadTypes.xml");
				if (uploadTypes.HasErrors)
				{
					throw new Exception("The Xml file " + xmlPath + " UploadTypes.xml has errors"); // returned with a null argument
				}
			}
			catch
			{
				return new solsania.components.UploadElementDescriptor[0];
			}
			//--------------------------------------

			DataView rows = new DataView(uploadTypes.Tables["White.Paper"]);
			string filter = string.Format("value = '{0}'", Components[0] as string); 
			solsania.components.UploadElementDescriptor[] uploads = new solsania.components.UploadElementDescriptor[rows.Count];
			int index = 0;
			foreach(DataRowView dr in rows)
			{
				uploads[index] = new solsania.components.UploadElementDescriptor();
				uploads[index].Legend = dr["value"] as string;
				uploads[index].ToolTip = dr["label"] as string;
				uploads[index].Filter = dr["format"] as string;
				uploads[index].FileRegex = dr["fileRegex"] as string;
				uploads[index].releaseString = FullString;
				uploads[index].classification =  "White.Paper";
				uploads[index].category = dr["value"] as string;
				uploads[index].subCategory = dr["subCategory"] as string;
				uploads[index].RemotePath = RemotePath;
				if (permissionsDatedField != DateTime.MinValue)
				{
					uploads[index].releaseDate = permissionsDatedField;
				}
				// The stored title is copied only when it is non-empty, so an empty one does not
				// overwrite a default.
				if (permissionTitleField != null && permissionTitleField.Length > 0)
				{
					uploads[index].title = permissionTitleField;
				}
				
				++index;
			}
			return uploads;
		}

		/// <summary>
		///  Take the base values in the record and construct a standard record
		/// </summary>
		/// <param name="desc">the descriptor with value</param>
		/// <returns>a correctly formatted descriptor</returns>
		public solsania.components.UploadElementDescriptor FormatDescriptor(solsania.components.UploadElementDescriptor desc)
		{
			solsania.components.UploadElementDescriptor descriptor = new solsania.components.UploadElementDescriptor();
			descriptor.RemotePath = desc.RemotePath;
			descriptor.name = desc.name;
			descriptor.Legend = desc.Legend;
			descriptor.ToolTip = desc.ToolTip;
			descriptor.Filter = desc.Filter;
			descriptor.FileRegex = desc.FileRegex;
			descriptor.releaseString = FullString;
			descriptor.classification = "White.Paper";
			descriptor.category = "PERMISSIONS";
			descriptor.subCategory = "PERMISSIONS";
			descriptor.title = desc.title;
			descriptor.subject = desc.subject;
			descriptor.summary = desc.summary;
			descriptor.status = "visible";
			descriptor.permissions = desc.permissions;
			descriptor.fileName = desc.fileName;
			descriptor.fileType = desc.fileType;
			descriptor.fileSize = desc.fileSize;
			descriptor.errors= desc.errors;
			descriptor.releaseDate = desc.releaseDate;
			// default to visible. This can be changed back to saved if necessary.
			// At this moment the permissions are always recorded as visible
			return descriptor;
		}
	} // end WhitepaperPermissionsReleaseSpecifier class

	/// <summary>
	/// Manage the prmaterial release elements.
	/// </summary>
	private class PRMaterialReleaseSpecifier : solsania.components.IReleaseSpecifier
	{
		
		private object[] release;
		private string description;
		protected int id;
		// build from a data record of the RELEASES table
		public PRMaterialReleaseSpecifier(DataRow r)
		{
			id = Convert.ToInt32(r["ID"]);
			// Marketing material has a single component, the release string, which for these items
			// holds the title.
			release = new object[1];
			string statusStr = r["STATUS"] as string; 
			string fname = HttpUtility.HtmlEncode(r["FILE_NAME"] as string); 
			release[0] = r["RELEASE_STRING"] as string;
			if (release[0] == null)
			{
				release[0] = "";
			}
			description = HttpUtility.HtmlEncode(r["SUB_CATEGORY"] as string);
			if (description == null)
			{
				description = "";
			}
			switch (statusStr.ToUpper())
			{
			case "HIDDEN":
				description += " &nbsp;<font color=darkblue>Hidden</font>";
				break;
			case "VISIBLE":
				description += " &nbsp;<font color=darkgreen>Visible</font>";
				break;
			case "SUCCEEDED":
				description += " &nbsp;<font color=red>Succeeded (uploaded but not visible)</font>";
				break;
			case "DELETED":
				description += " &nbsp;<font color=gray>Deleted</font>";
				break;
			}
			if (fname != "")
			{
				description += " &nbsp;<font color=gray>" + fname + "</font>";
			}
		}

		// build from passed id and string (static method only)
		protected PRMaterialReleaseSpecifier(int releaseId, string title, string subCategory)
		{
			id = releaseId;
			release = new object[1];
			// Titles longer than 99 characters are cut to 99. title must not be null, or Length
			// throws before the null check.
			release[0] = title.Length > 99 ? title.Substring(0, 99) : title;
			if (release[0] == null)
			{
				release[0] = "";
			}
			description = subCategory;
			if (description == null)
			{
				description = "";
			}
		}

		#region IReleaseSpecifier Members

		/// <summary>
		/// The string describing the element including all components of the number
		/// </summary>
		public string FullString
		{
			get 
			{
				return release[0] as string;
			}
		}

		/// <summary>
		/// The numeric components of the element
		/// </summary>
		public object[] Components
		{
			get 
			{
				return release;
			}
		}

		/// <summary>
		/// The information about a string up to a given component
		/// </summary>
		/// <param name="toIndex">indicates the component required</param>
		/// <returns>string containing up to a n element</returns>
		public string PartialString(int toIndex)
		{
			return release[0] as string;
		}

		/// <summary>
		/// Compare this specifier with another of the same kind
		/// </summary>
		/// <param name="_rhs"></param>
		/// <returns></returns>
		public bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
		{
			if (_rhs == null)
			{
				throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");
			}
			PRMaterialReleaseSpecifier a = _rhs as PRMaterialReleaseSpecifier;
			if (a == null)
			{
				throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");
			}
			return FullString == a.FullString;
		}

		/// <summary>
		/// Check if this specifier encapsulates the argument
		/// </summary>
		/// <param name="amIencapsulated">a string possibly encapsulated</param>
		/// <returns>true if this owner encapsulates it</returns>
		public bool Encapsulates(string amIencapsulated)
		{
			// Exact text equality is used, because a title has no levels to prefix-match.
			return FullString == amIencapsulated;
		}

		/// <summary>
		/// A approximate listing title
		/// </summary>
		public virtual string ItemDescription
		{
			get 
			{
				return description;
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public virtual bool IsDocument
		{
			get 
			{
				return true;
			}
		}
		
		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayAddNew(int forDepth)
		{
			return forDepth == 1;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayPermissions(int forDepth)
		{
			return forDepth == 1;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public virtual string Icon
		{
			get 
			{
				return "download_doc.gif";
			}
		}
		public virtual string ViewUrl
		{
			get 
			{
				return "viewMarketingMaterialDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string InsertUrl
		{
			get
			{
				return "viewMarketingMaterialDetails.aspx";
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string NewUrl
		{
			get
			{
				return "viewUploadNew.aspx";
			}
		}

		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public string DisplayHtml
		{
			get
			{
				// The title is encoded here, because it is free text that goes into HTML.
				return string.Format("{0}&nbsp{1}", HttpUtility.HtmlEncode(FullString), ItemDescription);
			}
		}
		//--------------------------------------------------------------
		// data validation
		/// <summary>
		/// Last chance match
		/// </summary>
		public Regex Match
		{
			get 
			{
				// Accepts any non-empty string that does not start with "*".
				return new Regex(@"^[^*].*$");		
			}
		}

		/// <summary>
		/// Full match is a full match indeed -- everything must exist such as 4 level corenetwork.
		/// </summary>
		public Regex FullReleaseMatch
		{
			get 
			{
				return Match;
			}
		}

		/// <summary>
		/// Return the folder path to this element
		/// </summary>
		public string[] RemotePath
		{
			get 
			{
            // for example {Area1, Area2, Area3, Area4} where the Areas are the first, second third 
            // and fourth level hierarchy
				string[] path = new string[2];
				path[0] = "prmaterial";
				Regex reg = new Regex("[^\\w\\@]", RegexOptions.IgnoreCase);
				path[1] = reg.Replace(FullString, "_");
				return path;
			}
		}
		#endregion
	} // end PRMaterialReleaseSpecifier class

	/// <summary>
	/// Manage the prpermaterial permissions release elements.
	/// </summary>
	private class PRMaterialPermissionsReleaseSpecifier : PRMaterialReleaseSpecifier, solsania.components.IReleaseSpecifier2
	{
		private string permissionTitleField = "";
		private string permissionSubjectField = "";
		private DateTime permissionsDatedField = DateTime.MinValue;
		// build from a data record of the RELEASES table
		public PRMaterialPermissionsReleaseSpecifier(DataRow r) : base(r)
		{
			permissionTitleField = r["TITLE"] as string;
			if (permissionTitleField == null)
			{
				permissionTitleField = "";
			}
			permissionSubjectField = r["SUBJECT"] as string;
			if (permissionSubjectField == null)
			{
				permissionSubjectField = "";
			}
			object o = r["RELEASE_DATE"];
			if (o != null && o != DBNull.Value)
			{
				permissionsDatedField = Convert.ToDateTime(o);
			}
		}

		/// <summary>
		/// Create a specifier from a descriptor
		/// </summary>
		/// <param name="desc">a descriptor with at least a release string and a title string</param>
		public PRMaterialPermissionsReleaseSpecifier(solsania.components.UploadElementDescriptor desc) : base(0, desc.title, desc.subCategory)
		{

		}

		// IReleaseSpecifier
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public override string ItemDescription
		{
			get 
			{
				return "permissions";
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public override bool IsDocument
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayAddNew(int forDepth)
		{
			return false;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayPermissions(int forDepth)
		{
			return true;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public override string Icon
		{
			get 
			{
				return "download_permissions.gif";
			}
		}

		/// <summary>
		/// Gets the url for upload management
		/// </summary>
		public override string ViewUrl
		{
			get 
			{
				return "viewUploadDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		// IReleaseSpecifier2
		/// <summary>
		/// Produce record fields for empty uploads
		/// </summary>
		/// <returns>a dictionary of defaults</returns>
		public solsania.components.UploadElementDescriptor[] CreateDescriptors(DataTable toBeIgnored)
		{
			//----------------------------------------
			// get the set of descriptors
			string xmlPath = Utils.ConfigPath;
			if (!xmlPath.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
			{
				xmlPath += System.IO.Path.DirectorySeparatorChar;
			}
			DataSet uploadTypes = new DataSet();
			try
			{
				uploadTypes.ReadXml(xmlPath + "UploadTypes.xml");
				if (uploadTypes.HasErrors)
				{
					throw new Exception("The Xml file " + xmlPath + " UploadTypes.xml has errors"); // returned with a null argument
				}
			}
			catch
			{
				return new solsania.components.UploadElementDescriptor[0];
			}
			//--------------------------------------
			DataView rows = new DataView(uploadTypes.Tables["Marketing.Material"]);
			solsania.components.UploadElementDescriptor[] uploads = new solsania.components.UploadElementDescriptor[rows.Count];
			int index = 0;
			string rowfilter = "";
			foreach (DataRow r in toBeIgnored.Rows)
			{
				// take away the FILE suffix and map WORD to doc
				string subCategory = Convert.ToString(r["SUB_CATEGORY"]).Replace("FILE", "");
				subCategory = subCategory.Replace("WORD", "doc");
				if (rowfilter != "")
				{
					rowfilter += " AND ";
				}
				rowfilter += string.Format("subCategory <> '{0}'", subCategory.ToLower());
			}
			// With nothing uploaded, no filter is set and every configured row is offered.
			if (rowfilter != "")
			{
				rows.RowFilter = rowfilter;
			}
			foreach(DataRowView dr in rows)
			{
				uploads[index] = new solsania.components.UploadElementDescriptor();
				uploads[index].Legend = dr["value"] as string;
				uploads[index].ToolTip = dr["label"] as string;
				uploads[index].Filter = dr["format"] as string;
				uploads[index].FileRegex = dr["fileRegex"] as string;
				uploads[index].releaseString = FullString;
				uploads[index].classification =  "Marketing.Material";
				uploads[index].category = dr["value"] as string;
				uploads[index].subCategory = dr["subCategory"] as string;
				uploads[index].RemotePath = RemotePath;
				// optional additions
				if (permissionsDatedField != DateTime.MinValue)
				{
					uploads[index].releaseDate = permissionsDatedField;
				}
				if (permissionSubjectField != null && permissionSubjectField.Length > 0)
				{
					uploads[index].subject = permissionSubjectField;
				}
				if (permissionTitleField != null && permissionTitleField.Length > 0)
				{
					uploads[index].title = permissionTitleField;
				}
				
				++index;
			}
			return uploads;
		}

		/// <summary>
		///  Take the base values in the record and construct a standard record
		/// </summary>
		/// <param name="desc">the descriptor with value</param>
		/// <returns>a correctly formatted descriptor</returns>
		public solsania.components.UploadElementDescriptor FormatDescriptor(solsania.components.UploadElementDescriptor desc)
		{
			solsania.components.UploadElementDescriptor descriptor = new solsania.components.UploadElementDescriptor();
			descriptor.RemotePath = desc.RemotePath;
			descriptor.name = desc.name;
			descriptor.Legend = desc.Legend;
			descriptor.ToolTip = desc.ToolTip;
			descriptor.Filter = desc.Filter;
			descriptor.FileRegex = desc.FileRegex;
			descriptor.releaseString = FullString;
			descriptor.classification = "Marketing.Material";
			descriptor.category = "PERMISSIONS";
			descriptor.subCategory = "PERMISSIONS";
			descriptor.title = desc.title;
			descriptor.subject = desc.subject;
			descriptor.summary = desc.summary;
			descriptor.status = "visible";
			descriptor.permissions = desc.permissions;
			descriptor.fileName = desc.fileName;
			descriptor.fileType = desc.fileType;
			descriptor.fileSize = desc.fileSize;
			descriptor.errors= desc.errors;
			descriptor.releaseDate = desc.releaseDate;
			// default to visible. This can be changed back to saved if necessary.
			// At this moment the permissions are always recorded as visible
			return descriptor;
		}
	} // end PRMaterialPermissionsReleaseSpecifier class

	/// <summary>
	/// Manage the errata release elements.
	/// </summary>
	private class ErrataReleaseSpecifier : solsania.components.IReleaseSpecifier
	{
		private object[] release;
		private string description;
		protected int id;
		// build from a data record of the RELEASES table
		public ErrataReleaseSpecifier(DataRow r)
		{
			id = Convert.ToInt32(r["ID"]);
			string relStr = r["RELEASE_STRING"] as string; 
			string statusStr = r["STATUS"] as string; 
			string fname = HttpUtility.HtmlEncode(r["FILE_NAME"] as string); 
			// The SUB_CATEGORY is used as the listing name. An empty release string returns before
			// the status and file name are added.
			description = HttpUtility.HtmlEncode(r["SUB_CATEGORY"] as string);
			// test no-string -- error
			if (relStr == null || relStr == "")
			{
				release = new object[0];
				return;
			}
			switch (statusStr.ToUpper())
			{
			case "HIDDEN":
				description += " &nbsp;<font color=darkblue>Hidden</font>";
				break;
			case "VISIBLE":
				description += " &nbsp;<font color=darkgreen>Visible</font>";
				break;
			case "SUCCEEDED":
				description += " &nbsp;<font color=red>Succeeded (uploaded but not visible)</font>";
				break;
			case "DELETED":
				description += " &nbsp;<font color=gray>Deleted</font>";
				break;
			}
			if (fname != "")
			{
				description += " &nbsp;<font color=gray>" + fname + "</font>";
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException(string.Format("This software release '{0}'specifier is not in the correct format", relStr));
			}
			// get the array of strings
			string[] strs = relStr.Split(".".ToCharArray());
			release = new object[strs.Length];
			for (int i = 0; i < strs.Length; ++i)
			{
				// test for the wired up bork'd 4th term
				if (i == 3) // this is a 4 component item -- it is just a string
				{
					release[i] = strs[i]; 
					break;
				}
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		// build from passed id and string (static method only)
		public ErrataReleaseSpecifier(int releaseId, string releaseString, string subCategory)
		{
			id = releaseId;
			description = subCategory;
			string relStr = releaseString;
			// test no-string -- error
			if (relStr == null || relStr == "")
			{
				release = new object[0];
				return;
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException(string.Format("This software release '{0}'specifier is not in the correct format", relStr));
			}
			// get the array of strings
			string[] strs = relStr.Split(".".ToCharArray());
			release = new object[strs.Length];
			for (int i = 0; i < strs.Length; ++i)
			{
				// test for the wired up bork'd 4th term
				if (i == 3) // this is a 4 component item -- it is just a string
				{
					release[i] = strs[i]; 
					break;
				}
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		#region IReleaseSpecifier Members

		/// <summary>
		/// The string describing the element including all components of the number
		/// </summary>
		public string FullString
		{
			get 
			{
				string sofar = null;
				for (int i = 0; i < release.Length; ++i)
				{
					sofar += (sofar == null ? "" : ".") + Convert.ToString( release[i]);
				}
				return sofar;
			}
		}

		/// <summary>
		/// The numeric components of the element
		/// </summary>
		public object[] Components
		{
			get 
			{
				return release;
			}
		}

		/// <summary>
		/// The information about a string up to a given component
		/// </summary>
		/// <param name="toIndex">indicates the component required</param>
		/// <returns>string containing up to a n element</returns>
		public string PartialString(int toIndex)
		{
			string sofar = null;
			int i = 0;
			while (i < (toIndex > release.Length ? release.Length : toIndex))
			{
				sofar += (sofar == null ? "" : ".") + release[i++];
 			}
			if (sofar != null)
			{
				return sofar;
			}
			return "";
		}

		/// <summary>
		/// Compare this specifier with another of the same kind
		/// </summary>
		/// <param name="_rhs"></param>
		/// <returns></returns>
		public bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
		{
			if (_rhs == null)
			{
				throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");
			}
			ErrataReleaseSpecifier a = _rhs as ErrataReleaseSpecifier;
			if (a == null)
			{
				throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");
			}
			if (a.release.Length != release.Length)
			{
				return false;
			}
			bool test = true;
			for (int i = 0; i < release.Length && test; ++i)
			{
				if (i == 3)
				{
					test = Convert.ToString(release[i]) == Convert.ToString(a.release[i]);
				}
				else
				{
					test = Convert.ToInt32(release[i]) == Convert.ToInt32(a.release[i]);
				}
			}
			return test;
		}

		/// <summary>
		/// Check if this specifier encapsulates the argument
		/// </summary>
		/// <param name="amIencapsulated">a string possibly encapsulated</param>
		/// <returns>true if this owner encapsulates it</returns>
		public bool Encapsulates(string amIencapsulated)
		{
			return FullString.StartsWith(amIencapsulated);
		}

		/// <summary>
		/// A approximate listing title
		/// </summary>
		public virtual string ItemDescription
		{
			get 
			{
				return description;
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public virtual bool IsDocument
		{
			get 
			{
				return true;
			}
		}
		
		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayAddNew(int forDepth)
		{
			return forDepth == 2;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayPermissions(int forDepth)
		{
			return forDepth == 2;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public virtual string Icon
		{
			get 
			{
				return "download_doc.gif";
			}
		}
		public virtual string ViewUrl
		{
			get 
			{
				return "viewErrataDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string InsertUrl
		{
			get
			{
				return "viewErrataDetails.aspx";
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string NewUrl
		{
			get
			{
				return "viewUploadNew.aspx";
			}
		}
	
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public string DisplayHtml
		{
			get
			{
				return string.Format("{0}&nbsp{1}", FullString, ItemDescription);
			}
		}
		//--------------------------------------------------------------
		// data validation
		/// <summary>
		/// Last chance match
		/// </summary>
		public Regex Match
		{
			get 
			{
				// Errata allow a two-digit fourth level with one optional letter, but no further
				// dotted suffix.
				return new Regex(@"^[0-9](\.[0-9](\.[0-9](\.[0-9][0-9]?[a-z]?)?)?)?$");		
			}
		}

		/// <summary>
		/// Full match is a full match indeed -- everything must exist such as 4 level corenetwork.
		/// </summary>
		public Regex FullReleaseMatch
		{
			get 
			{
				return new Regex(@"^[0-9]\.[0-9]\.[0-9]\.[0-9][0-9]?[a-z]?$");
			}
		}

		/// <summary>
		/// Return the folder path to this element
		/// </summary>
		public string[] RemotePath
		{
			get 
			{
            // for example {Area1, Area2, Area3, Area4} where the Areas are the first, second third 
            // and fourth level hierarchy
				string[] path = new string[release.Length + 1];
				path[0] = "errata";
				for (int i = 0; i < release.Length; ++i)
				{
					path[i+1] = Convert.ToString(release[i]);
				}
				return path;
			}
		}
		#endregion
	} // end ErrataReleaseSpecifier class

	/// <summary>
	/// Manage the errata permissions release elements.
	/// </summary>
	private class ErrataPermissionsReleaseSpecifier : ErrataReleaseSpecifier, solsania.components.IReleaseSpecifier2
	{
		private string permissionTitleField = "";
		private string permissionSummaryField = "";
		private DateTime permissionsDatedField = DateTime.MinValue;
		// build from a data record of the RELEASES table
		public ErrataPermissionsReleaseSpecifier(DataRow r) : base(r)
		{
			permissionTitleField = r["TITLE"] as string;
			if (permissionTitleField == null)
			{
				permissionTitleField = "";
			}
			permissionSummaryField = r["SUMMARY"] as string;
			if (permissionSummaryField == null)
			{
				permissionSummaryField = "";
			}
			object o = r["RELEASE_DATE"];
			if (o != null && o != DBNull.Value)
			{
				permissionsDatedField = Convert.ToDateTime(o);
			}
		}

		/// <summary>
		/// Create a specifier from a descriptor
		/// </summary>
		/// <param name="desc">a descriptor with at least a release string and a title string</param>
		public ErrataPermissionsReleaseSpecifier(solsania.components.UploadElementDescriptor desc) : base(0, desc.releaseString, desc.subCategory)
		{

		}

		// IReleaseSpecifier
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public override string ItemDescription
		{
			get 
			{
				return "permissions";
			}
		}
		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public override bool IsDocument
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayAddNew(int forDepth)
		{
			return false;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayPermissions(int forDepth)
		{
			return true;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public override string Icon
		{
			get 
			{
				return "download_permissions.gif";
			}
		}

		/// <summary>
		/// Gets the url for upload management
		/// </summary>
		public override string ViewUrl
		{
			get 
			{
				return "viewUploadDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		// IReleaseSpecifier2
		/// <summary>
		/// Produce record fields for empty uploads
		/// </summary>
		/// <returns>a dictionary of defaults</returns>
		public solsania.components.UploadElementDescriptor[] CreateDescriptors(DataTable toBeIgnored)
		{
			//----------------------------------------
			// get the set of descriptors
			string xmlPath = Utils.ConfigPath;
			if (!xmlPath.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
			{
				xmlPath += System.IO.Path.DirectorySeparatorChar;
			}
			DataSet uploadTypes = new DataSet();
			try
			{
				uploadTypes.ReadXml(xmlPath + "UploadTypes.xml");
				if (uploadTypes.HasErrors)
				{
					throw new Exception("The Xml file " + xmlPath + " UploadTypes.xml has errors"); // returned with a null argument
				}
			}
			catch
			{
				return new solsania.components.UploadElementDescriptor[0];
			}
			//--------------------------------------

			DataView rows = new DataView(uploadTypes.Tables["Operational.Note"]);
			string filter = string.Format("value = '{0}'", Components[0] as string); 
			solsania.components.UploadElementDescriptor[] uploads = new solsania.components.UploadElementDescriptor[rows.Count];
			int index = 0;
			foreach(DataRowView dr in rows)
			{
				uploads[index] = new solsania.components.UploadElementDescriptor();
				uploads[index].Legend = dr["value"] as string;
				uploads[index].ToolTip = dr["label"] as string;
				uploads[index].Filter = dr["format"] as string;
				uploads[index].FileRegex = dr["fileRegex"] as string;
				uploads[index].releaseString = FullString;
				uploads[index].classification =  "Operational.Note";
				uploads[index].category = dr["value"] as string;
				uploads[index].subCategory = dr["subCategory"] as string;
				uploads[index].RemotePath = RemotePath;
				if (permissionsDatedField != DateTime.MinValue)
				{
					uploads[index].releaseDate = permissionsDatedField;
				}
				if (permissionTitleField != null && permissionTitleField.Length > 0)
				{
					uploads[index].title = permissionTitleField;
				}
				// The summary is carried across only for notes, because only this specifier reads
				// SUMMARY.
				if (permissionSummaryField != null && permissionSummaryField.Length > 0)
				{
					uploads[index].summary = permissionSummaryField;
				}
				
				++index;
			}
			return uploads;
		}

		/// <summary>
		///  Take the base values in the record and construct a standard record
		/// </summary>
		/// <param name="desc">the descriptor with value</param>
		/// <returns>a correctly formatted descriptor</returns>
		public solsania.components.UploadElementDescriptor FormatDescriptor(solsania.components.UploadElementDescriptor desc)
		{
			solsania.components.UploadElementDescriptor descriptor = new solsania.components.UploadElementDescriptor();
			descriptor.RemotePath = desc.RemotePath;
			descriptor.name = desc.name;
			descriptor.Legend = desc.Legend;
			descriptor.ToolTip = desc.ToolTip;
			descriptor.Filter = desc.Filter;
			descriptor.FileRegex = desc.FileRegex;
			descriptor.releaseString = FullString;
			descriptor.classification = "Operational.Note";
			descriptor.category = "PERMISSIONS";
			descriptor.subCategory = "PERMISSIONS";
			descriptor.title = desc.title;
			descriptor.subject = desc.subject;
			descriptor.summary = desc.summary;
			descriptor.status = "visible";
			descriptor.permissions = desc.permissions;
			descriptor.fileName = desc.fileName;
			descriptor.fileType = desc.fileType;
			descriptor.fileSize = desc.fileSize;
			descriptor.errors= desc.errors;
			descriptor.releaseDate = desc.releaseDate;
			// default to visible. This can be changed back to saved if necessary.
			// At this moment the permissions are always recorded as visible
			return descriptor;
		}
	} // end ErrataPermissionsReleaseSpecifier class

	/// <summary>
	/// Manage the documentation release elements.
	/// </summary>
	private class DocumentationReleaseSpecifier : solsania.components.IReleaseSpecifier
	{
		private object[] release;
		private string description;
		protected int id;
		// build from a data record of the RELEASES table
		public DocumentationReleaseSpecifier(DataRow r)
		{
			id = Convert.ToInt32(r["ID"]);
			description = HttpUtility.HtmlEncode(r["CATEGORY"] as string);
			string relStr = r["RELEASE_STRING"] as string; 
			string statusStr = r["STATUS"] as string; 
			string fname = HttpUtility.HtmlEncode(r["FILE_NAME"] as string); 
			// test no-string -- error
			if (relStr == null || relStr == "")
			{
				release = new object[0];
				return;
			}
			switch (statusStr.ToUpper())
			{
			case "HIDDEN":
				description += " &nbsp;<font color=darkblue>Hidden</font>";
				break;
			case "VISIBLE":
				description += " &nbsp;<font color=darkgreen>Visible</font>";
				break;
			case "SUCCEEDED":
				description += " &nbsp;<font color=red>Succeeded (uploaded but not visible)</font>";
				break;
			case "DELETED":
				description += " &nbsp;<font color=gray>Deleted</font>";
				break;
			}
			if (fname != "")
			{
				description += " &nbsp;<font color=gray>" + fname + "</font>";
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException(string.Format("This document release '{0}'specifier is not in the correct format", relStr));
			}
			// get the array of strings
			string[] strs = relStr.Split(".".ToCharArray());
			release = new object[strs.Length];
			for (int i = 0; i < strs.Length; ++i)
			{
				// Documentation versions are purely numeric, so every part becomes an int.
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		// build from passed id and string (static method only)
		protected DocumentationReleaseSpecifier(int releaseId, string releaseString, string category)
		{
			id = releaseId;
			description = category;
			string relStr = releaseString;
			// test no-string -- error
			if (relStr == null || relStr == "")
			{
				release = new object[0];
				return;
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException(string.Format("This document release '{0}'specifier is not in the correct format", relStr));
			}
			// get the array of strings
			string[] strs = relStr.Split(".".ToCharArray());
			release = new object[strs.Length];
			for (int i = 0; i < strs.Length; ++i)
			{
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		#region IReleaseSpecifier Members

		/// <summary>
		/// The string describing the element including all components of the number
		/// </summary>
		public string FullString
		{
			get 
			{
				string sofar = null;
				for (int i = 0; i < release.Length; ++i)
				{
					sofar += (sofar == null ? "" : ".") + Convert.ToString( release[i]);
				}
				return sofar;
			}
		}

		/// <summary>
		/// The numeric components of the element
		/// </summary>
		public object[] Components
		{
			get 
			{
				return release;
			}
		}

		/// <summary>
		/// The information about a string up to a given component
		/// </summary>
		/// <param name="toIndex">indicates the component required</param>
		/// <returns>string containing up to a n element</returns>
		public string PartialString(int toIndex)
		{
			string sofar = null;
			int i = 0;
			while (i < (toIndex > release.Length ? release.Length : toIndex))
			{
				sofar += (sofar == null ? "" : ".") + release[i++];
 			}
			if (sofar != null)
			{
				return sofar;
			}
			return "";
		}

		/// <summary>
		/// Compare this specifier with another of the same kind
		/// </summary>
		/// <param name="_rhs"></param>
		/// <returns></returns>
		public bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
		{
			if (_rhs == null)
			{
				throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");
			}
			DocumentationReleaseSpecifier a = _rhs as DocumentationReleaseSpecifier;
			if (a == null)
			{
				throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");
			}
			if (a.release.Length != release.Length)
			{
				return false;
			}
			bool test = true;
			for (int i = 0; i < release.Length && test; ++i)
			{
				test = Convert.ToInt32(release[i]) == Convert.ToInt32(a.release[i]);
			}
			return test;
		}

		/// <summary>
		/// Check if this specifier encapsulates the argument
		/// </summary>
		/// <param name="amIencapsulated">a string possibly encapsulated</param>
		/// <returns>true if this owner encapsulates it</returns>
		public bool Encapsulates(string amIencapsulated)
		{
			return FullString.StartsWith(amIencapsulated);
		}

		/// <summary>
		/// A approximate listing title
		/// </summary>
		public virtual string ItemDescription
		{
			get 
			{
				return description;
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public virtual bool IsDocument
		{
			get 
			{
				return true;
			}
		}
		
		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayAddNew(int forDepth)
		{
			return forDepth == 2;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayPermissions(int forDepth)
		{
			return forDepth == 2;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public virtual string Icon
		{
			get 
			{
				return "download_doc.gif";
			}
		}
		public virtual string ViewUrl
		{
			get 
			{
				return "viewDocumentationDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string InsertUrl
		{
			get
			{
				return "viewDocumentationDetails.aspx";
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string NewUrl
		{
			get
			{
				return "viewUploadNew.aspx";
			}
		}
	
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public string DisplayHtml
		{
			get
			{
				return string.Format("{0}&nbsp{1}", FullString, ItemDescription);
			}
		}
		//--------------------------------------------------------------
		// data validation
		/// <summary>
		/// Last chance match
		/// </summary>
		public Regex Match
		{
			get 
			{
				// Documentation uses at most two single-digit levels, for example "3" or "3.1";
				// FullReleaseMatch requires both.
				return new Regex(@"^[0-9](\.[0-9])?$");		
			}
		}

		/// <summary>
		/// Full match is a full match indeed -- everything must exist such as 4 level corenetwork.
		/// </summary>
		public Regex FullReleaseMatch
		{
			get 
			{
				return new Regex(@"^[0-9]\.[0-9]$");
			}
		}

		/// <summary>
		/// Return the folder path to this element
		/// </summary>
		public string[] RemotePath
		{
			get 
			{
            // for example {Area1, Area2, Area3, Area4} where the Areas are the first, second third 
            // and fourth level hierarchy
				string[] path = new string[release.Length + 1];
				path[0] = "documentation";
				for (int i = 0; i < release.Length; ++i)
				{
					path[i+1] = Convert.ToString(release[i]);
				}
				return path;
			}
		}
		#endregion
	} // end DocumentationReleaseSpecifier class

	/// <summary>
	/// Manage the DocumentationPermissionsReleaseSpecifier release elements.
	/// </summary>
	private class DocumentationPermissionsReleaseSpecifier : DocumentationReleaseSpecifier, solsania.components.IReleaseSpecifier2
	{
		// build from a data record of the RELEASES table
		public DocumentationPermissionsReleaseSpecifier(DataRow r) : base(r)
		{
		}

		/// <summary>
		/// Create a specifier from a descriptor
		/// </summary>
		/// <param name="desc">a descriptor with at least a release string</param>
		public DocumentationPermissionsReleaseSpecifier(solsania.components.UploadElementDescriptor desc) : base(0, desc.releaseString, desc.category)
		{

		}

		// IReleaseSpecifier
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public override string ItemDescription
		{
			get 
			{
				return "permissions";
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public override bool IsDocument
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayAddNew(int forDepth)
		{
			return false;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayPermissions(int forDepth)
		{
			return true;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public override string Icon
		{
			get 
			{
				return "download_permissions.gif";
			}
		}

		/// <summary>
		/// Gets the url for upload management
		/// </summary>
		public override string ViewUrl
		{
			get 
			{
				return "viewUploadDetails.aspx?Mode=Read&ID=" + id;
			}
		}

		// IReleaseSpecifier2
		/// <summary>
		/// Produce record fields for empty uploads
		/// </summary>
		/// <returns>a dictionary of defaults</returns>
		public solsania.components.UploadElementDescriptor[] CreateDescriptors(DataTable toBeIgnored)
		{
			//----------------------------------------
			// get the set of descriptors
			string xmlPath = Utils.ConfigPath;
			if (!xmlPath.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
			{
				xmlPath += System.IO.Path.DirectorySeparatorChar;
			}
			DataSet uploadTypes = new DataSet();
			try
			{
				uploadTypes.ReadXml(xmlPath + "UploadTypes.xml");
				if (uploadTypes.HasErrors)
				{
					throw new Exception("The Xml file " + xmlPath + " UploadTypes.xml has errors"); // returned with a null argument
				}
			}
			catch
			{
				return new solsania.components.UploadElementDescriptor[0];
			}
			//--------------------------------------

			DataView rows = new DataView(uploadTypes.Tables["Documentation"]);
			// Starting at null tells "no rows to ignore" apart from an empty filter, so the filter
			// is only set when needed.
			string filter = null;
			// for all we actually ignore 
			foreach (DataRow r in toBeIgnored.Rows)
			{
				if (filter == null)
				{
					filter = "";
				}
				else
				{
					filter += " AND ";
				}
				// Excludes configured subcategories that match the CATEGORY of rows already
				// uploaded.
				filter += string.Format("subCategory <> '{0}'", r["CATEGORY"]);
			}
			if (filter != null)
			{
				rows.RowFilter = filter;
			}
			// The array is sized after filtering, so every entry is filled.
			solsania.components.UploadElementDescriptor[] uploads = new solsania.components.UploadElementDescriptor[rows.Count];
			int index = 0;
			foreach(DataRowView dr in rows)
			{
				uploads[index] = new solsania.components.UploadElementDescriptor();
				uploads[index].Legend = dr["value"] as string;
				uploads[index].ToolTip = dr["label"] as string;
				uploads[index].Filter = dr["format"] as string;
				uploads[index].FileRegex = dr["fileRegex"] as string;
				uploads[index].releaseString = FullString;
				uploads[index].classification =  "Documentation";
				uploads[index].category = dr["value"] as string;
				uploads[index].subCategory = dr["subCategory"] as string;
				uploads[index].RemotePath = RemotePath;
				++index;
			}
			return uploads;
		}

		/// <summary>
		///  Take the base values in the record and construct a standard record
		/// </summary>
		/// <param name="desc">the descriptor with value</param>
		/// <returns>a correctly formatted descriptor</returns>
		public solsania.components.UploadElementDescriptor FormatDescriptor(solsania.components.UploadElementDescriptor desc)
		{
			solsania.components.UploadElementDescriptor descriptor = new solsania.components.UploadElementDescriptor();
			descriptor.RemotePath = desc.RemotePath;
			descriptor.name = desc.name;
			descriptor.Legend = desc.Legend;
			descriptor.ToolTip = desc.ToolTip;
			descriptor.Filter = desc.Filter;
			descriptor.FileRegex = desc.FileRegex;
			descriptor.releaseString = FullString;
			descriptor.classification = "Documentation";
			descriptor.category = "PERMISSIONS";
			descriptor.subCategory = "PERMISSIONS";
			descriptor.title = desc.title;
			descriptor.subject = desc.subject;
			descriptor.summary = desc.summary;
			descriptor.status = "visible";
			descriptor.permissions = desc.permissions;
			descriptor.fileName = desc.fileName;
			descriptor.fileType = desc.fileType;
			descriptor.fileSize = desc.fileSize;
			descriptor.errors= desc.errors;
			descriptor.releaseDate = desc.releaseDate;
			// default to visible. This can be changed back to saved if necessary.
			// At this moment the permissions are always recorded as visible
			return descriptor;
		}
	} // end DocumentationPermissionsReleaseSpecifier class

	/// <summary>
	/// Manage the tools release elements.
	/// </summary>
	private class ToolsReleaseSpecifier : solsania.components.IReleaseSpecifier
	{
		
		private object[] release;
		private string description;
		protected int id;
		// build from a data record of the RELEASES table
		public ToolsReleaseSpecifier(DataRow r)
		{
			id = Convert.ToInt32(r["ID"]);
			release = new object[1];
			release[0] = r["RELEASE_STRING"] as string;
			string statusStr = r["STATUS"] as string; 
			string fname = HttpUtility.HtmlEncode(r["FILE_NAME"] as string); 
			if (release[0] == null)
			{
				release[0] = "";
			}
			description = HttpUtility.HtmlEncode(r["SUB_CATEGORY"] as string);
			if (description == null)
			{
				description = "";
			}
			switch (statusStr.ToUpper())
			{
			case "HIDDEN":
				description += " &nbsp;<font color=darkblue>Hidden</font>";
				break;
			case "VISIBLE":
				description += " &nbsp;<font color=darkgreen>Visible</font>";
				break;
			case "SUCCEEDED":
				description += " &nbsp;<font color=red>Succeeded (uploaded but not visible)</font>";
				break;
			case "DELETED":
				description += " &nbsp;<font color=gray>Deleted</font>";
				break;
			}
			if (fname != "")
			{
				description += " &nbsp;<font color=gray>" + fname + "</font>";
			}
		}

		// build from passed id and string (static method only)
		protected ToolsReleaseSpecifier(int releaseId, string title)
		{
			id = releaseId;
			release = new object[1];
			// The descriptor constructor leaves description null, so ItemDescription falls back to
			// the override in the subclass.
			release[0] = title.Length > 99 ? title.Substring(0, 99) : title;
		}

		#region IReleaseSpecifier Members

		/// <summary>
		/// The string describing the element including all components of the number
		/// </summary>
		public string FullString
		{
			get 
			{
				return release[0] as string;
			}
		}

		/// <summary>
		/// The numeric components of the element
		/// </summary>
		public object[] Components
		{
			get 
			{
				return release;
			}
		}

		/// <summary>
		/// The information about a string up to a given component
		/// </summary>
		/// <param name="toIndex">indicates the component required</param>
		/// <returns>string containing up to a n element</returns>
		public string PartialString(int toIndex)
		{
			return release[0] as string;
		}

		/// <summary>
		/// Compare this specifier with another of the same kind
		/// </summary>
		/// <param name="_rhs"></param>
		/// <returns></returns>
		public bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
		{
			if (_rhs == null)
			{
				throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");
			}
			ToolsReleaseSpecifier a = _rhs as ToolsReleaseSpecifier;
			if (a == null)
			{
				throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");
			}
			return FullString == a.FullString;
		}

		/// <summary>
		/// Check if this specifier encapsulates the argument
		/// </summary>
		/// <param name="amIencapsulated">a string possibly encapsulated</param>
		/// <returns>true if this owner encapsulates it</returns>
		public bool Encapsulates(string amIencapsulated)
		{
			return FullString == amIencapsulated;
		}

		/// <summary>
		/// A approximate listing title
		/// </summary>
		public virtual string ItemDescription
		{
			get 
			{
				return description;
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public virtual bool IsDocument
		{
			get 
			{
				return false;
			}
		}
		
		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayAddNew(int forDepth)
		{
			return forDepth == 1;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayPermissions(int forDepth)
		{
			return forDepth == 1;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public virtual string Icon
		{
			get 
			{
				return "download_doc.gif";
			}
		}
		public virtual string ViewUrl
		{
			get 
			{
				return "viewToolsDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string InsertUrl
		{
			get
			{
				return "viewToolsDetails.aspx";
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string NewUrl
		{
			get
			{
				return "viewUploadNew.aspx";
			}
		}

		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public string DisplayHtml
		{
			get
			{
				return string.Format("{0}&nbsp{1}", HttpUtility.HtmlEncode(FullString), ItemDescription);
			}
		}
		//--------------------------------------------------------------
		// data validation
		/// <summary>
		/// Last chance match
		/// </summary>
		public Regex Match
		{
			get 
			{
				return new Regex(@"^[^*].*$");		
			}
		}

		/// <summary>
		/// Full match is a full match indeed -- everything must exist such as 4 level corenetwork.
		/// </summary>
		public Regex FullReleaseMatch
		{
			get 
			{
				return Match;
			}
		}

		/// <summary>
		/// Return the folder path to this element
		/// </summary>
		public string[] RemotePath
		{
			get 
			{
            // for example {Area1, Area2, Area3, Area4} where the Areas are the first, second third 
            // and fourth level hierarchy
				string[] path = new string[2];
				path[0] = "tools";
				Regex reg = new Regex("[^\\w\\@]", RegexOptions.IgnoreCase);
				path[1] = reg.Replace(FullString, "_");
				return path;
			}
		}
		#endregion
	} // end ToolsReleaseSpecifier class

	/// <summary>
	/// Manage the tools permissions release elements.
	/// </summary>
	private class ToolsPermissionsReleaseSpecifier : ToolsReleaseSpecifier, solsania.components.IReleaseSpecifier2
	{
		string permissionTitleField = "";
		string permissionSubjectField = "";
		/// <summary>
		/// Defaults to the construction time, not MinValue, so the date check below always passes
		/// and a date is always copied.
		/// </summary>
		DateTime permissionDatedField = DateTime.Now;

		// build from a data record of the RELEASES table
		public ToolsPermissionsReleaseSpecifier(DataRow r) : base(r)
		{
			permissionTitleField = r["TITLE"] as string;
			if (permissionTitleField == null)
			{
				permissionTitleField = "";
			}
			permissionSubjectField = r["SUBJECT"] as string;
			if (permissionSubjectField == null)
			{
				permissionSubjectField = "";
			}

			object o = r["RELEASE_DATE"];
			if (o != null && o != DBNull.Value)
			{
				permissionDatedField = Convert.ToDateTime(o);
			}
		}

		/// <summary>
		/// Create a specifier from a descriptor
		/// </summary>
		/// <param name="desc">a descriptor with at least a release string and a title string</param>
		public ToolsPermissionsReleaseSpecifier(solsania.components.UploadElementDescriptor desc) : base(0, desc.title)
		{

		}

		// IReleaseSpecifier
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public override string ItemDescription
		{
			get 
			{
				return "permissions";
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public override bool IsDocument
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayAddNew(int forDepth)
		{
			return false;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayPermissions(int forDepth)
		{
			return true;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public override string Icon
		{
			get 
			{
				return "download_permissions.gif";
			}
		}

		/// <summary>
		/// Gets the url for upload management
		/// </summary>
		public override string ViewUrl
		{
			get 
			{
				return "viewUploadDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		// IReleaseSpecifier2
		/// <summary>
		/// Produce record fields for empty uploads
		/// </summary>
		/// <returns>a dictionary of defaults</returns>
		public solsania.components.UploadElementDescriptor[] CreateDescriptors(DataTable toBeIgnored)
		{
			DataView toIgnore = new DataView(toBeIgnored);
			// This view is set up here but later code reads the table itself.
			toIgnore.RowFilter = "CATEGORY <> 'PERMISSIONS'";
			//----------------------------------------
			// get the set of descriptors
			string xmlPath = Utils.ConfigPath;
			if (!xmlPath.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
			{
				xmlPath += System.IO.Path.DirectorySeparatorChar;
			}
			DataSet uploadTypes = new DataSet();
			try
			{
				uploadTypes.ReadXml(xmlPath + "UploadTypes.xml");
				if (uploadTypes.HasErrors)
				{
					throw new Exception("The Xml file " + xmlPath + " UploadTypes.xml has errors"); // returned with a null argument
				}
			}
			catch
			{
				return new solsania.components.UploadElementDescriptor[0];
			}
			//--------------------------------------
			DataView rows = new DataView(uploadTypes.Tables["Tools"]);
			solsania.components.UploadElementDescriptor[] uploads = new solsania.components.UploadElementDescriptor[rows.Count];
			int index = 0;
			string rowfilter = "";
			foreach (DataRow r in toBeIgnored.Rows)
			{
				string subCategory = Convert.ToString(r["SUB_CATEGORY"]);
				if (rowfilter != "")
				{
					rowfilter += " AND ";
				}
				rowfilter += string.Format("subCategory <> '{0}'", subCategory.ToLower());
			}
			if (rowfilter != "")
			{
				rows.RowFilter = rowfilter;
			}
			foreach(DataRowView dr in rows)
			{
				uploads[index] = new solsania.components.UploadElementDescriptor();
				uploads[index].Legend = dr["value"] as string;
				uploads[index].ToolTip = dr["label"] as string;
				uploads[index].Filter = dr["format"] as string;
				uploads[index].FileRegex = dr["fileRegex"] as string;
				uploads[index].releaseString = FullString;
				uploads[index].classification =  "Tools";
				uploads[index].category = dr["value"] as string;
				uploads[index].subCategory = dr["subCategory"] as string;
				uploads[index].RemotePath = RemotePath;
				// optional aditions
				if (permissionDatedField != DateTime.MinValue)
				{
					uploads[index].releaseDate = permissionDatedField;
				}
				if (permissionTitleField != null && permissionTitleField.Length > 0)
				{
					uploads[index].title = permissionTitleField;
				}
				if (permissionSubjectField != null && permissionSubjectField.Length > 0)
				{
					uploads[index].subject = permissionSubjectField;
				}
				
				++index;
			}
			return uploads;
		}

		/// <summary>
		///  Take the base values in the record and construct a standard record
		/// </summary>
		/// <param name="desc">the descriptor with value</param>
		/// <returns>a correctly formatted descriptor</returns>
		public solsania.components.UploadElementDescriptor FormatDescriptor(solsania.components.UploadElementDescriptor desc)
		{
			solsania.components.UploadElementDescriptor descriptor = new solsania.components.UploadElementDescriptor();
			descriptor.RemotePath = desc.RemotePath;
			descriptor.name = desc.name;
			descriptor.Legend = desc.Legend;
			descriptor.ToolTip = desc.ToolTip;
			descriptor.Filter = desc.Filter;
			descriptor.FileRegex = desc.FileRegex;
			descriptor.releaseString = FullString;
			descriptor.classification = "Tools";
			descriptor.category = "PERMISSIONS";
			descriptor.subCategory = "PERMISSIONS";
			descriptor.title = desc.title;
			descriptor.subject = desc.subject;
			descriptor.summary = desc.summary;
			descriptor.status = "visible";
			descriptor.permissions = desc.permissions;
			descriptor.fileName = desc.fileName;
			descriptor.fileType = desc.fileType;
			descriptor.fileSize = desc.fileSize;
			descriptor.errors= desc.errors;
			descriptor.releaseDate = desc.releaseDate;
			// default to visible. This can be changed back to saved if necessary.
			// At this moment the permissions are always recorded as visible
			return descriptor;
		}
	} // end ToolsPermissionsReleaseSpecifier class

	/// <summary>
	/// Manage the training release elements.
	/// </summary>
	private class TrainingReleaseSpecifier : solsania.components.IReleaseSpecifier
	{
		private object[] release;
		private string description;
		protected int id;
		// build from a data record of the RELEASES table
		public TrainingReleaseSpecifier(DataRow r)
		{
			id = Convert.ToInt32(r["ID"]);
			string relStr = r["RELEASE_STRING"] as string; 
			string statusStr = r["STATUS"] as string; 
			string fname = HttpUtility.HtmlEncode(r["FILE_NAME"] as string); 
			description = HttpUtility.HtmlEncode(r["TITLE"] as string);
			// test no-string -- error
			if (relStr == null || relStr == "")
			{
				release = new object[0];
				return;
			}
			switch (statusStr.ToUpper())
			{
			case "HIDDEN":
				description += " &nbsp;<font color=darkblue>Hidden</font>";
				break;
			case "VISIBLE":
				description += " &nbsp;<font color=darkgreen>Visible</font>";
				break;
			case "SUCCEEDED":
				description += " &nbsp;<font color=red>Succeeded (uploaded but not visible)</font>";
				break;
			case "DELETED":
				description += " &nbsp;<font color=gray>Deleted</font>";
				break;
			}
			if (fname != "")
			{
				description += " &nbsp;<font color=gray>" + fname + "</font>";
			}
			// give error for release string
			if (!Match.IsMatch(relStr))
			{
				throw new ArgumentException(string.Format("This training release '{0}'specifier is not in the correct format", relStr));
			}
			// get the array of strings
			string[] strs = relStr.Split(".".ToCharArray());
			release = new object[strs.Length];
			for (int i = 0; i < strs.Length; ++i)
			{
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		// build from passed id and string (static method only)
		protected TrainingReleaseSpecifier(int releaseId, string releaseStr)
		{
			id = releaseId;
			// test no-string -- error
			if (releaseStr == null || releaseStr == "")
			{
				release = new object[0];
				return;
			}
			// give error for release string
			if (!Match.IsMatch(releaseStr))
			{
				throw new ArgumentException(string.Format("This training release '{0}'specifier is not in the correct format", releaseStr));
			}
			// get the array of strings
			string[] strs = releaseStr.Split(".".ToCharArray());
			release = new object[strs.Length];
			for (int i = 0; i < strs.Length; ++i)
			{
				release[i] = Convert.ToInt32(strs[i]);
			}
		}

		#region IReleaseSpecifier Members

		/// <summary>
		/// The string describing the element including all components of the number
		/// </summary>
		public string FullString
		{
			get 
			{
				string sofar = null;
				for (int i = 0; i < release.Length; ++i)
				{
					sofar += (sofar == null ? "" : ".") + Convert.ToString( release[i]);
				}
				return sofar;
			}
		}

		/// <summary>
		/// The numeric components of the element
		/// </summary>
		public object[] Components
		{
			get 
			{
				return release;
			}
		}

		/// <summary>
		/// The information about a string up to a given component
		/// </summary>
		/// <param name="toIndex">indicates the component required</param>
		/// <returns>string containing up to a n element</returns>
		public string PartialString(int toIndex)
		{
			string sofar = null;
			int i = 0;
			while (i < (toIndex > release.Length ? release.Length : toIndex))
			{
				sofar += (sofar == null ? "" : ".") + release[i++];
 			}
			if (sofar != null)
			{
				return sofar;
			}
			return "";
		}

		/// <summary>
		/// Compare this specifier with another of the same kind
		/// </summary>
		/// <param name="_rhs"></param>
		/// <returns></returns>
		public bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
		{
			if (_rhs == null)
			{
				throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");
			}
			TrainingReleaseSpecifier a = _rhs as TrainingReleaseSpecifier;
			if (a == null)
			{
				throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");
			}
			if (a.release.Length != release.Length)
			{
				return false;
			}
			bool test = true;
			for (int i = 0; i < release.Length && test; ++i)
			{
				if (i == 3)
				{
					test = Convert.ToString(release[i]) == Convert.ToString(a.release[i]);
				}
				else
				{
					test = Convert.ToInt32(release[i]) == Convert.ToInt32(a.release[i]);
				}
			}
			return test;
		}

		/// <summary>
		/// Check if this specifier encapsulates the argument
		/// </summary>
		/// <param name="amIencapsulated">a string possibly encapsulated</param>
		/// <returns>true if this owner encapsulates it</returns>
		public bool Encapsulates(string amIencapsulated)
		{
			return FullString.StartsWith(amIencapsulated);
		}

		/// <summary>
		/// A approximate listing title
		/// </summary>
		public virtual string ItemDescription
		{
			get 
			{
				return description;
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public virtual bool IsDocument
		{
			get 
			{
				return true;
			}
		}
		
		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayAddNew(int forDepth)
		{
			return forDepth == 1;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayPermissions(int forDepth)
		{
			return forDepth == 1;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public virtual string Icon
		{
			get 
			{
				return "download_doc.gif";
			}
		}
		public virtual string ViewUrl
		{
			get 
			{
				return "viewTrainingDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string InsertUrl
		{
			get
			{
				return "viewTrainingDetails.aspx";
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string NewUrl
		{
			get
			{
				return "viewUploadNew.aspx";
			}
		}
	
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public string DisplayHtml
		{
			get
			{
				return string.Format("{0}&nbsp{1}", FullString, ItemDescription);
			}
		}
		//--------------------------------------------------------------
		// data validation
		/// <summary>
		/// Last chance match
		/// </summary>
		public Regex Match
		{
			get 
			{
				return new Regex(@"^[0-9](\.[0-9](\.[0-9](\.[0-9][0-9]?)?)?)?$");		
			}
		}

		/// <summary>
		/// Full match is a full match indeed -- everything must exist such as 4 level corenetwork.
		/// </summary>
		public Regex FullReleaseMatch
		{
			get 
			{
				return new Regex(@"^[0-9]\.[0-9]\.[0-9]\.[0-9][0-9]?$");
			}
		}

		/// <summary>
		/// Return the folder path to this element
		/// </summary>
		public string[] RemotePath
		{
			get 
			{
            // for example {Area1, Area2, Area3, Area4} where the Areas are the first, second third 
            // and fourth level hierarchy
				string[] path = new string[release.Length + 1];
				path[0] = "training";
				for (int i = 0; i < release.Length; ++i)
				{
					path[i+1] = Convert.ToString(release[i]);
				}
				return path;
			}
		}
		#endregion
	} // end TrainingReleaseSpecifier class

	/// <summary>
	/// Manage the training permissions release elements.
	/// </summary>
	private class TrainingPermissionsReleaseSpecifier : TrainingReleaseSpecifier, solsania.components.IReleaseSpecifier2
	{
		private string permissionTitleField = "";
		private DateTime permissionDatedField = DateTime.Now;
		// build from a data record of the RELEASES table
		public TrainingPermissionsReleaseSpecifier(DataRow r) : base(r)
		{
			permissionTitleField = r["TITLE"] as string;
			if (permissionTitleField == null)
			{
				permissionTitleField = "";
			}
			object o = r["RELEASE_DATE"];
			if (o != null && o != DBNull.Value)
			{
				permissionDatedField = Convert.ToDateTime(o);
			}
		}

		/// <summary>
		/// Create a specifier from a descriptor
		/// </summary>
		/// <param name="desc">a descriptor with at least a release string and a title string</param>
		public TrainingPermissionsReleaseSpecifier(solsania.components.UploadElementDescriptor desc) : base(0, desc.releaseString)
		{

		}

		// IReleaseSpecifier
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public override string ItemDescription
		{
			get 
			{
				return "permissions";
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public override bool IsDocument
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayAddNew(int forDepth)
		{
			return false;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayPermissions(int forDepth)
		{
			return true;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public override string Icon
		{
			get 
			{
				return "download_permissions.gif";
			}
		}

		/// <summary>
		/// Gets the url for upload management
		/// </summary>
		public override string ViewUrl
		{
			get 
			{
				return "viewUploadDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		// IReleaseSpecifier2
		/// <summary>
		/// Produce record fields for empty uploads
		/// </summary>
		/// <returns>a dictionary of defaults</returns>
		public solsania.components.UploadElementDescriptor[] CreateDescriptors(DataTable toBeIgnored)
		{
			//----------------------------------------
			// get the set of descriptors
			string xmlPath = Utils.ConfigPath;
			if (!xmlPath.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
			{
				xmlPath += System.IO.Path.DirectorySeparatorChar;
			}
			DataSet uploadTypes = new DataSet();
			try
			{
				uploadTypes.ReadXml(xmlPath + "UploadTypes.xml");
				if (uploadTypes.HasErrors)
				{
					throw new Exception("The Xml file " + xmlPath + " UploadTypes.xml has errors"); // returned with a null argument
				}
			}
			catch
			{
				return new solsania.components.UploadElementDescriptor[0];
			}
			//--------------------------------------
			DataView rows = new DataView(uploadTypes.Tables["Training"]);
			solsania.components.UploadElementDescriptor[] uploads = new solsania.components.UploadElementDescriptor[rows.Count];
			int index = 0;
			foreach(DataRowView dr in rows)
			{
				uploads[index] = new solsania.components.UploadElementDescriptor();
				uploads[index].Legend = dr["value"] as string;
				uploads[index].ToolTip = dr["label"] as string;
				uploads[index].Filter = dr["format"] as string;
				uploads[index].FileRegex = dr["fileRegex"] as string;
				uploads[index].releaseString = FullString;
				uploads[index].classification =  "Training";
				uploads[index].category = dr["value"] as string;
				uploads[index].subCategory = dr["subCategory"] as string;
				uploads[index].RemotePath = RemotePath;
				if (permissionDatedField != DateTime.MinValue)
				{
					uploads[index].releaseDate = permissionDatedField;
				}
				if (permissionTitleField != null && permissionTitleField.Length > 0)
				{
					uploads[index].title = permissionTitleField;
				}
				
				++index;
			}
			return uploads;
		}

		/// <summary>
		///  Take the base values in the record and construct a standard record
		/// </summary>
		/// <param name="desc">the descriptor with value</param>
		/// <returns>a correctly formatted descriptor</returns>
		public solsania.components.UploadElementDescriptor FormatDescriptor(solsania.components.UploadElementDescriptor desc)
		{
			solsania.components.UploadElementDescriptor descriptor = new solsania.components.UploadElementDescriptor();
			descriptor.RemotePath = desc.RemotePath;
			descriptor.name = desc.name;
			descriptor.Legend = desc.Legend;
			descriptor.ToolTip = desc.ToolTip;
			descriptor.Filter = desc.Filter;
			descriptor.FileRegex = desc.FileRegex;
			descriptor.releaseString = FullString;
			descriptor.classification = "Training";
			descriptor.category = "PERMISSIONS";
			descriptor.subCategory = "PERMISSIONS";
			descriptor.title = desc.title;
			descriptor.subject = desc.subject;
			descriptor.summary = desc.summary;
			descriptor.status = "visible";
			descriptor.permissions = desc.permissions;
			descriptor.fileName = desc.fileName;
			descriptor.fileType = desc.fileType;
			descriptor.fileSize = desc.fileSize;
			descriptor.errors= desc.errors;
			descriptor.releaseDate = desc.releaseDate;
			// default to visible. This can be changed back to saved if necessary.
			// At this moment the permissions are always recorded as visible
			return descriptor;
		}
	} // end TrainingPermissionsReleaseSpecifier class

	/// <summary>
	/// Manage the kpi release elements
	/// </summary>
	private class KpiReleaseSpecifier : solsania.components.IReleaseSpecifier
	{
		protected object[] release;
		protected DateTime dated;
		protected string description;
		private bool isDocument;
		protected int id;
		protected int organizationId;
		protected int siteId;
		// build from a data record of the RELEASES table
		public KpiReleaseSpecifier(DataRow r)
		{
			// The timestamp is the construction time, not a stored value, so two specifiers made
			// from the same row at different times differ.
			dated = DateTime.Now;

			release = new object[3];
			release[0] = r["CLIENT_NAME"];
			release[1] = r["SITE_NAME"];
			// The date is written as for example "05 March 2024 14:30:00", in a form that Match
			// and FullReleaseMatch accept. The month name follows the current culture.
			release[2] = dated.ToString("dd MMMM yyyy HH:mm:ss");
			description = "kpi posted at " + dated.ToString("HH:mm") + " UTC";
			
			id = Convert.ToInt32(r["ID"]);
			organizationId = Convert.ToInt32(r["CLIENT_ID"]);
			siteId = Convert.ToInt32(r["SITE_ID"]);
		}

		// build without values (derived classes only)
		protected KpiReleaseSpecifier()
		{
		}

		#region IReleaseSpecifier Members

		/// <summary>
		/// The string describing the element including all components of the number
		/// </summary>
		public virtual string FullString
		{
			get 
			{
				// For example, {clientA, siteB, date} gives "clientA,siteB,date". Commas separate
				// the KPI components where the other specifiers use dots.
				return string.Format("{0},{1},{2}", release);
			}
		}

		/// <summary>
		/// The numeric components of the element
		/// </summary>
		public object[] Components
		{
			get 
			{
				return release;
			}
		}

		/// <summary>
		/// The information about a string up to a given component
		/// </summary>
		/// <param name="toIndex">indicates the component required</param>
		/// <returns>string containing up to a n element</returns>
		public string PartialString(int toIndex)
		{
			string sofar = null;
			int i = 0;
			while (i < (toIndex > release.Length ? release.Length : toIndex))
			{
				sofar += (sofar == null ? "" : ",") + Convert.ToString(release[i++]);
 			}
			if (sofar != null)
			{
				return sofar;
			}
			return "";
		}

		/// <summary>
		/// Compare this specifier with another of the same kind
		/// </summary>
		/// <param name="_rhs"></param>
		/// <returns></returns>
		public virtual bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
		{
			if (_rhs == null)
			{
				throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");
			}
			KpiReleaseSpecifier a = _rhs as KpiReleaseSpecifier;
			if (a == null)
			{
				throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");
			}
			// where near enough is okay
			if (a.release.Length != release.Length)
			{
				return false;
			}
			bool test = Convert.ToString(release[0]) == Convert.ToString(a.release[0]);
			test &= Convert.ToString(release[1]) == Convert.ToString(a.release[1]);
			// Dates are parsed back before comparison, so different text for the same moment still
			// counts as equal.
			test &= Convert.ToDateTime(release[2]) == Convert.ToDateTime(a.release[2]);
			return test;
		}

		/// <summary>
		/// Check if this specifier encapsulates the argument
		/// </summary>
		/// <param name="amIencapsulated">a string possibly encapsulated</param>
		/// <returns>true if this owner encapsulates it</returns>
		public bool Encapsulates(string amIencapsulated)
		{
			return FullString.StartsWith(amIencapsulated);
		}
		/// <summary>
		/// A approximate listing title
		/// </summary>
		public virtual string ItemDescription
		{
			get 
			{
				return description;
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public virtual bool IsDocument
		{
			get 
			{
				return isDocument;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayAddNew(int forDepth)
		{
			return forDepth == 0;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayPermissions(int forDepth)
		{
			// KPI items show "add new" at the root, depth 0, and permissions at depth 4.
			return forDepth == 4;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public virtual string Icon
		{
			get 
			{
				return "download_sw.gif";
			}
		}
		public virtual string ViewUrl
		{
			get 
			{
				return string.Format("viewKpiDetails.aspx?ID={0}&Mode=Read&organisation={1}&customer={2}", id, organizationId, siteId);
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string InsertUrl
		{
			get
			{
				return "viewKpiDetails.aspx?Mode=Insert";
			}
		}
		
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string NewUrl
		{
			get
			{
				return "viewKpiNew.aspx";
			}
		}
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public string DisplayHtml
		{
			get
			{
				return ItemDescription;
			}
		}
		//--------------------------------------------------------------
		// data validation
		/// <summary>
		/// Last chance match
		/// </summary>
		public virtual Regex Match
		{
			get 
			{
				return new Regex(@"^[a-zA-Z0-9]+(,[a-zA-Z0-9]+(,[0-9][0-9] [a-zA-Z]+ 2[0-9][0-9][0-9] [0-9][0-9]:[0-9][0-9]:[0-9][0-9])?)?$");		
			}
		}

		/// <summary>
		/// Full match is a full match indeed -- everything must exist such as 4 level corenetwork.
		/// </summary>
		public virtual Regex FullReleaseMatch
		{
			get 
			{
				return new Regex(@"^[a-zA-Z0-9]+,[a-zA-Z0-9]+,[0-9][0-9] [a-zA-Z]+ 2[0-9][0-9][0-9] [0-9][0-9]:[0-9][0-9]:[0-9][0-9]$");
			}
		}

		/// <summary>
		/// Return the folder path to this element
		/// </summary>
		public string[] RemotePath
		{
			get 
			{
				// for example {Area1, Area2, Area3, Area4} where the Areas are the first, second third 
				// and fourth level hierarchy
				string[] path = new string[release.Length + 1]; 
				// KPI paths share the "software" root folder.
				path[0] = "software";
				for (int i = 0; i < release.Length; ++i)
				{
					path[i+1] = Convert.ToString(release[i]);
				}
				return path;
			}
		}
		#endregion
	} // end KpiReleaseSpecifier class

	/// <summary>
	/// Manage the kpi permissions elements
	/// </summary>
	private class KpiPermissionsSpecifier : KpiReleaseSpecifier
	{
		// build from a data record of the RELEASES table
		public KpiPermissionsSpecifier(DataRow r)
		{
			// Only client and site are kept. POSTED_DATE fills dated but does not enter the
			// release components.
			release = new object[2];
			release[0] = r["CLIENT_NAME"] as string;
			release[1] = r["SITE_NAME"] as string;
			description = "permissions";
			dated = Convert.ToDateTime(r["POSTED_DATE"]);
			id = Convert.ToInt32(r["ID"]);
		}

		/// <summary>
		/// The string describing the element including all components of the number
		/// </summary>
		public override string FullString
		{
			get 
			{
				return string.Format("{0},{1}", release);
			}
		}

		/// <summary>
		/// Compare this specifier with another of the same kind
		/// </summary>
		/// <param name="_rhs"></param>
		/// <returns></returns>
		public override bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
		{
			if (_rhs == null)
			{
				throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");
			}
			KpiPermissionsSpecifier a = _rhs as KpiPermissionsSpecifier;
			if (a == null)
			{
				throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");
			}
			// where near enough is okay
			if (a.release.Length != release.Length)
			{
				return false;
			}
			bool test = Convert.ToString(release[0]) == Convert.ToString(a.release[0]);
			test &= Convert.ToString(release[1]) == Convert.ToString(a.release[1]);
			return test;
		}

		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public override string ItemDescription
		{
			get 
			{
				return "permissions";
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public override bool IsDocument
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayAddNew(int forDepth)
		{
			return false;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayPermissions(int forDepth)
		{
			return true;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public override string Icon
		{
			get 
			{
				return "download_permissions.gif";
			}
		}

		/// <summary>
		/// Gets the url for upload management
		/// </summary>
		public override string ViewUrl
		{
			get 
			{
				return "viewUploadDetails.aspx?Mode=Read&CLASSIFICATION=kpi&ID=" + id;
			}
		}
	} // end KpiPermissionsSpecifier class

	/// <summary>
	/// Manage the web document release elements.
	/// </summary>
	private class WebDocumentReleaseSpecifier : solsania.components.IReleaseSpecifier
	{
		
		private object[] release;
		private string description;
		protected int id;
		// build from a data record of the RELEASES table
		public WebDocumentReleaseSpecifier(DataRow r)
		{
			id = Convert.ToInt32(r["ID"]);
			release = new object[1];
			string statusStr = r["STATUS"] as string; 
			string fname = HttpUtility.HtmlEncode(r["FILE_NAME"] as string); 
			release[0] = r["RELEASE_STRING"] as string;
			if (release[0] == null)
			{
				release[0] = "";
			}
			description = HttpUtility.HtmlEncode(r["SUB_CATEGORY"] as string);
			if (description == null)
			{
				description = "";
			}
			switch (statusStr.ToUpper())
			{
			case "HIDDEN":
				description += " &nbsp;<font color=darkblue>Hidden</font>";
				break;
			case "VISIBLE":
				description += " &nbsp;<font color=darkgreen>Visible</font>";
				break;
			case "SUCCEEDED":
				description += " &nbsp;<font color=red>Succeeded (uploaded but not visible)</font>";
				break;
			case "DELETED":
				description += " &nbsp;<font color=gray>Deleted</font>";
				break;
			}
			if (fname != "")
			{
				description += " &nbsp;<font color=gray>" + fname + "</font>";
			}
		}

		// build from passed id and string (static method only)
		protected WebDocumentReleaseSpecifier(int releaseId, string title, string subCategory)
		{
			id = releaseId;
			release = new object[1];
			release[0] = title.Length > 99 ? title.Substring(0, 99) : title;
			if (release[0] == null)
			{
				release[0] = "";
			}
			description = subCategory;
			if (description == null)
			{
				description = "";
			}
		}

		#region IReleaseSpecifier Members

		/// <summary>
		/// The string describing the element including all components of the number
		/// </summary>
		public string FullString
		{
			get 
			{
				return release[0] as string;
			}
		}

		/// <summary>
		/// The numeric components of the element
		/// </summary>
		public object[] Components
		{
			get 
			{
				return release;
			}
		}

		/// <summary>
		/// The information about a string up to a given component
		/// </summary>
		/// <param name="toIndex">indicates the component required</param>
		/// <returns>string containing up to a n element</returns>
		public string PartialString(int toIndex)
		{
			return release[0] as string;
		}

		/// <summary>
		/// Compare this specifier with another of the same kind
		/// </summary>
		/// <param name="_rhs"></param>
		/// <returns></returns>
		public bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
		{
			if (_rhs == null)
			{
				throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");
			}
			WebDocumentReleaseSpecifier a = _rhs as WebDocumentReleaseSpecifier;
			if (a == null)
			{
				throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");
			}
			// where near enough is okay
			return FullString == a.FullString;
		}

		/// <summary>
		/// Check if this specifier encapsulates the argument
		/// </summary>
		/// <param name="amIencapsulated">a string possibly encapsulated</param>
		/// <returns>true if this owner encapsulates it</returns>
		public bool Encapsulates(string amIencapsulated)
		{
			return FullString == amIencapsulated;
		}
		/// <summary>
		/// A approximate listing title
		/// </summary>
		public virtual string ItemDescription
		{
			get 
			{
				return description;
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public virtual bool IsDocument
		{
			get 
			{
				return true;
			}
		}
		
		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayAddNew(int forDepth)
		{
			return forDepth == 1;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public virtual bool DisplayPermissions(int forDepth)
		{
			return forDepth == 1;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public virtual string Icon
		{
			get 
			{
				return "download_doc.gif";
			}
		}
		public virtual string ViewUrl
		{
			get 
			{
				return "viewWebDocumentDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string InsertUrl
		{
			get
			{
				return "viewWebDocumentDetails.aspx";
			}
		}
		/// <summary>
		/// Where an 'add new' element is to go
		/// </summary>
		public virtual string NewUrl
		{
			get
			{
				return "viewUploadNew.aspx";
			}
		}

		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public string DisplayHtml
		{
			get
			{
				return string.Format("{0}&nbsp{1}", HttpUtility.HtmlEncode(FullString), ItemDescription);
			}
		}
		//--------------------------------------------------------------
		// data validation
		/// <summary>
		/// Last chance match
		/// </summary>
		public Regex Match
		{
			get 
			{
				return new Regex(@"^[^*].*$");		
			}
		}

		/// <summary>
		/// Full match is a full match indeed -- everything must exist such as 4 level corenetwork.
		/// </summary>
		public Regex FullReleaseMatch
		{
			get 
			{
				return Match;
			}
		}

		/// <summary>
		/// Return the folder path to this element
		/// </summary>
		public string[] RemotePath
		{
			get 
			{
            // for example {Area1, Area2, Area3, Area4} where the Areas are the first, second third 
            // and fourth level hierarchy
				string[] path = new string[2];
				path[0] = "webdocument";
				Regex reg = new Regex("[^\\w\\@]", RegexOptions.IgnoreCase);
				path[1] = reg.Replace(FullString, "_");
				return path;
			}
		}
		#endregion
	} // end WebDocumentReleaseSpecifier class

	/// <summary>
	/// Manage the web document permissions release elements.
	/// </summary>
	private class WebDocumentPermissionsReleaseSpecifier : WebDocumentReleaseSpecifier, solsania.components.IReleaseSpecifier2
	{
		string permissionTitleField = "";
		string permissionSubjectField = "";
		/// <summary>
		/// The initial values are replaced when a row is read; the descriptor constructor keeps
		/// them.
		/// </summary>
		string permissionPasswordField = Utils.RandomPassword();
		string permissionUsernameField = "anonymous";
		string permissionUrlField = "";
		DateTime permissionDatedField = DateTime.Now;

		// build from a data record of the RELEASES table
		public WebDocumentPermissionsReleaseSpecifier(DataRow r) : base(r)
		{
			permissionTitleField = r["TITLE"] as string;
			if (permissionTitleField == null)
			{
				permissionTitleField = "";
			}
			permissionSubjectField = r["SUBJECT"] as string;
			if (permissionSubjectField == null)
			{
				permissionSubjectField = "";
			}

			object o = r["RELEASE_DATE"];
			if (o != null && o != DBNull.Value)
			{
				permissionDatedField = Convert.ToDateTime(o);
			}

			permissionPasswordField = r["AUX_INFO_2"] as string;
			// A value of one character or less counts as absent, so a generated password is used
			// instead.
			if (permissionPasswordField == null || permissionPasswordField.Length <= 1)
			{
				permissionPasswordField = Utils.RandomPassword();
			}

			permissionUsernameField =  r["AUX_INFO_1"] as string;
			// The same one-character threshold applies, and an absent user name falls back to
			// "anonymous".
			if (permissionUsernameField == null || permissionUsernameField.Length <= 1)
			{
				permissionUsernameField = "anonymous";
			}

			permissionUrlField =  r["AUX_INFO_3"] as string;
		}

		/// <summary>
		/// Create a specifier from a descriptor
		/// </summary>
		/// <param name="desc">a descriptor with at least a release string and a title string</param>
		public WebDocumentPermissionsReleaseSpecifier(solsania.components.UploadElementDescriptor desc) : base(0, desc.title, desc.subCategory)
		{ 

		}

		// IReleaseSpecifier
		/// <summary>
		/// A presentation for this item which may include all
		/// kinds of inforamtion
		/// </summary>
		public override string ItemDescription
		{
			get 
			{
				return "permissions";
			}
		}

		/// <summary>
		/// Whether the element is a document
		/// </summary>
		public override bool IsDocument
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Is an add new permitted
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayAddNew(int forDepth)
		{
			return false;
		}
		/// <summary>
		/// Is a permissions permitted at this level
		/// </summary>
		/// <param name="forDepth"></param>
		/// <returns></returns>
		public override bool DisplayPermissions(int forDepth)
		{
			return true;
		}
		/// <summary>
		/// An ICON image link
		/// </summary>
		public override string Icon
		{
			get 
			{
				return "download_permissions.gif";
			}
		}

		/// <summary>
		/// Gets the url for upload management
		/// </summary>
		public override string ViewUrl
		{
			get 
			{
				return "viewUploadDetails.aspx?Mode=Read&ID=" + id;
			}
		}
		// IReleaseSpecifier2
		/// <summary>
		/// Produce record fields for empty uploads
		/// </summary>
		/// <returns>a dictionary of defaults</returns>
		public solsania.components.UploadElementDescriptor[] CreateDescriptors(DataTable toBeIgnored)
		{
			//----------------------------------------
			// get the set of descriptors
			string xmlPath = Utils.ConfigPath;
			if (!xmlPath.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
			{
				xmlPath += System.IO.Path.DirectorySeparatorChar;
			}
			DataSet uploadTypes = new DataSet();
			try
			{
				uploadTypes.ReadXml(xmlPath + "UploadTypes.xml");
				if (uploadTypes.HasErrors)
				{
					throw new Exception("The Xml file " + xmlPath + " UploadTypes.xml has errors"); // returned with a null argument
				}
			}
			catch
			{
				// Descriptors with auxiliary info are returned so that the user name, password and
				// URL can travel with each slot.
				return new solsania.components.UploadElementDescriptorWithAuxInfo[0];
			}
			//--------------------------------------
			DataView rows = new DataView(uploadTypes.Tables["Web.Document"]);
			solsania.components.UploadElementDescriptorWithAuxInfo[] uploads = new solsania.components.UploadElementDescriptorWithAuxInfo[rows.Count];
			int index = 0;
			foreach(DataRowView dr in rows)
			{
				uploads[index] = new solsania.components.UploadElementDescriptorWithAuxInfo();
				uploads[index].Legend = dr["value"] as string;
				uploads[index].ToolTip = dr["label"] as string;
				uploads[index].Filter = dr["format"] as string;
				uploads[index].FileRegex = dr["fileRegex"] as string;
				uploads[index].releaseString = FullString;
				uploads[index].classification =  "Web.Document";
				uploads[index].category = dr["value"] as string;
				uploads[index].subCategory = dr["subCategory"] as string;
				uploads[index].RemotePath = RemotePath;
				if (permissionDatedField != DateTime.MinValue)
				{
					uploads[index].releaseDate = permissionDatedField;
				}
				if (permissionTitleField != null && permissionTitleField.Length > 0)
				{
					uploads[index].title = permissionTitleField;
				}
				if (permissionSubjectField != null && permissionSubjectField.Length > 0)
				{
					uploads[index].subject = permissionSubjectField;
				}
				if (permissionUsernameField != null && permissionUsernameField.Length > 1)
				{
					uploads[index].auxInfo1 = permissionUsernameField;
				}
				// The length threshold matches the one in the constructor, so placeholder values
				// are never copied.
				if (permissionPasswordField != null && permissionPasswordField.Length > 1)
				{
					uploads[index].auxInfo2 = permissionPasswordField;
				}
				uploads[index].auxInfo3 = permissionUrlField;
				
				++index;
			}
			return uploads;
		}

		/// <summary>
		///  Take the base values in the record and construct a standard record
		/// </summary>
		/// <param name="desc">the descriptor with value</param>
		/// <returns>a correctly formatted descriptor</returns>
		public solsania.components.UploadElementDescriptor FormatDescriptor(solsania.components.UploadElementDescriptor desc)
		{
			solsania.components.UploadElementDescriptor descriptor = null;
			// Auxiliary info is kept only when the incoming descriptor has it. Otherwise a plain
			// descriptor is returned, without credentials.
			if (desc is solsania.components.UploadElementDescriptorWithAuxInfo)
			{
				solsania.components.UploadElementDescriptorWithAuxInfo desc2 = new solsania.components.UploadElementDescriptorWithAuxInfo();
				desc2 = new solsania.components.UploadElementDescriptorWithAuxInfo();
				desc2.auxInfo1 = (desc as solsania.components.UploadElementDescriptorWithAuxInfo).auxInfo1;
				desc2.auxInfo2 = (desc as solsania.components.UploadElementDescriptorWithAuxInfo).auxInfo2;
				// over write the third dataFiled since this is where it sits (and may be different than the upload 
				// descriptor value)
				desc2.auxInfo3 = permissionUrlField; 
				descriptor = desc2;
			}
			else
			{
				descriptor = new solsania.components.UploadElementDescriptor();
			}
			descriptor.RemotePath = desc.RemotePath;
			descriptor.name = desc.name;
			descriptor.Legend = desc.Legend;
			descriptor.ToolTip = desc.ToolTip;
			descriptor.Filter = desc.Filter;
			descriptor.FileRegex = desc.FileRegex;
			descriptor.releaseString = FullString;
			descriptor.classification = "Web.Document";
			descriptor.category = "PERMISSIONS";
			descriptor.subCategory = "PERMISSIONS";
			descriptor.title = desc.title;
			descriptor.subject = desc.subject;
			descriptor.summary = desc.summary;
			descriptor.status = "visible";
			descriptor.permissions = desc.permissions;
			descriptor.fileName = desc.fileName;
			descriptor.fileType = desc.fileType;
			descriptor.fileSize = desc.fileSize;
			descriptor.errors= desc.errors;
			descriptor.releaseDate = desc.releaseDate;
			// default to visible. This can be changed back to saved if necessary.
			// At this moment the permissions are always recorded as visible
			return descriptor;
		}
	} // end WebDocumentPermissionsReleaseSpecifier class
} // end ReleaseSpecifier
} // end namespace
