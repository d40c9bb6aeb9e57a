/*
 * Builds release specifiers for documentation items from database rows or upload descriptors. Each
 * specifier gives a release tree the display text, icons, URLs and matching patterns it needs for
 * one item. The static Create factory picks the permissions subclass when the row's CATEGORY is
 * PERMISSIONS and the plain documentation class otherwise. The descriptor overload always builds
 * the permissions subclass and rejects release strings that fail its pattern. The permissions
 * subclass also turns the PRMaterial table of UploadTypes.xml under the configured ConfigPath into
 * upload descriptors. A static cached copy of that XML data set is filled either by the
 * UploadTypes property or by Main.
 */
using System;
using System.Text.RegularExpressions;
using System.Data;
using System.Configuration;
using System.IO;
using solsania.components;

namespace calsavia.generic
{
	public class ReleaseSpecifier
	{
		/// <summary>
		/// Treats a release as a single component holding the release text, so the component array
		/// and every partial string hold just that text.
		/// </summary>
		class DocumentationReleaseSpecifier : IReleaseSpecifier
		{
			private object[] release;
			private string description;
			protected int id;

			/// <summary>
			/// ID must convert to an int. A missing or non-string RELEASE_STRING or SUB_CATEGORY
			/// becomes empty text, so FullString and DisplayHtml never see null.
			/// </summary>
			public DocumentationReleaseSpecifier(System.Data.DataRow r)
			{
				id = Convert.ToInt32(r["ID"]);

				release = new object[1];
				release[0] = r["RELEASE_STRING"] as string ;
				if (release[0] == null)
					release[0] = "";
				
				description = r["SUB_CATEGORY"] as string;
				if (description == null)
					description = "";
			}

			protected DocumentationReleaseSpecifier(int releaseId, string title, string subCategory)
			{
				id = releaseId;
				release = new object[1];
				// Titles longer than 99 characters are cut, so a 120-character title keeps
				// characters 0 to 98; title must not be null, since its Length is read first.
				release[0] = title.Length > 99 ? title.Substring(0, 99) : title;
				if (release[0] == null)
					release[0] = "";
				
				description = subCategory;
				if (description == null)
					description = "";
			}

			public string FullString
			{
				get
				{
					return release[0] as string;
				}
			}

			public object[] Components
			{
				get
				{
					return release;
				}
			}

			/// <summary>
			/// toIndex is ignored because there is only one component, so every depth yields the
			/// whole release text.
			/// </summary>
			public string PartialString(int toIndex)
			{
				return release[0] as string;
			}

			public bool IsEqual(solsania.components.IReleaseSpecifier _rhs)
			{
				if (_rhs == null)
					throw new NullReferenceException("A comparison of this type cannot be performed with a null argument");

				//how to check the instance is of the correct type
				DocumentationReleaseSpecifier rhs = _rhs as DocumentationReleaseSpecifier;
				if  (rhs == null)
					throw new ArgumentException("Invalid comparison between to different release numbering schemas", "rhs");

				// The comparison is by the release text, so two specifiers built separately with
				// the same release text compare equal.
				return this.FullString == rhs.FullString;
			}

			/// <summary>
			/// This is a prefix test, so a release "2.1 Guide" encapsulates "2.1" and "" but not
			/// "2.2".
			/// </summary>
			public bool Encapsulates(string amIencapsulated)
			{
				return this.FullString.StartsWith(amIencapsulated);
			}
			
			public virtual string ItemDescription
			{
				get
				{
					return description;
				}
			}

			public virtual bool IsDocument
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Plain documents offer add-new and permissions links only at depth 1 of the tree.
			/// </summary>
			public virtual bool DisplayAddNew(int forDepth)
			{
				return (forDepth == 1);
			}

			public virtual bool DisplayPermissions(int forDepth)
			{
				return (forDepth == 1);
			}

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

			public virtual string InsertUrl
			{
				get
				{
					return "viewMarketingMaterialDetails.aspx";
				}
			}

			public virtual string NewUrl
			{
				get
				{
					return "viewUploadNew.aspx";
				}
			}

			public string DisplayHtml 
			{
				get
				{
					// Both parts are HTML-encoded before being joined, so markup in a title or
					// sub-category shows as text.
					return string.Format("{0}&nbsp{1}", System.Web.HttpUtility.HtmlEncode(this.FullString), System.Web.HttpUtility.HtmlEncode(this.ItemDescription));
				}
			}

			public Regex Match
			{
				get
				{
					// Accepts text whose first character is not an asterisk: "Guide" matches, but
					// "*Guide" and "" do not.
					return new Regex("^[^*].*$");
				}
			}

			public Regex FullReleaseMatch 
			{
				get
				{
					// for now, full match and minimal match can be the same thing
					return Match;
				}
			}

			public string[] RemotePath
			{
				get
				{
					string[] remote = new string[1];
					remote[0] = "prmaterial";
					return remote;
				}
			}
		}

		/// <summary>
		/// Stands for the permissions entry of a release: never a document, always offering
		/// permissions, never add-new, and linking to the upload details page.
		/// </summary>
		class DocumentationPermissionsReleaseSpecifier : DocumentationReleaseSpecifier, IReleaseSpecifier2
		{
			public DocumentationPermissionsReleaseSpecifier(System.Data.DataRow r)
				: base(r)
			{
			}

			/// <summary>
			/// A descriptor has no database row yet, so ID is 0 and the descriptor title becomes
			/// the release text.
			/// </summary>
			public DocumentationPermissionsReleaseSpecifier(UploadElementDescriptor desc)
				:
				base(0, desc.title, desc.subCategory)
			{
			}

			public override string ItemDescription
			{
				get
				{
					return "permissions";
				}
			}

			public override bool IsDocument
			{
				get
				{
					return false;
				}
			}

			public override bool DisplayAddNew(int forDepth)
			{
				return false;
			}

			public override bool DisplayPermissions(int forDepth)
			{
				return true;
			}
			
			public override string Icon
			{
				get
				{
					return "download_permissions.gif";
				}
			}
							
			public override string ViewUrl
			{
				get
				{
					return "viewUploadDetails.aspx?Mode=Read&ID=" + id;
				}
			}

			/// <summary>
			/// Builds one descriptor per PRMaterial row whose subCategory is not already used by a
			/// row of the given table.
			/// </summary>
			public UploadElementDescriptor[] CreateDescriptors(System.Data.DataTable toBeIgnored)
			{
				string ConfigPath=ConfigurationSettings.AppSettings["ConfigPath"];
				if(!ConfigPath.EndsWith(Convert.ToString(Path.DirectorySeparatorChar)))
				{
					ConfigPath+=Path.DirectorySeparatorChar;
				}

				System.Data.DataSet _input = new System.Data.DataSet();
				try
				{

					_input.ReadXml(ConfigPath+"UploadTypes.xml");
					if (_input.HasErrors)
						throw new Exception("The Xml file "+ConfigPath+" UploadTypes.xml has errors");
				}
				catch
				{
					// Any failure to read the file, including the HasErrors exception thrown just
					// above, yields an empty array instead of an exception.
					return new UploadElementDescriptor[0];
				}

				System.Data.DataView tableView = new System.Data.DataView(_input.Tables["PRMaterial"]);
				UploadElementDescriptor[] descriptors = new UploadElementDescriptor[tableView.Count];
				int index = 0;

				string rowFilter = "";
				foreach(System.Data.DataRow dr in toBeIgnored.Rows)
				{
					// Maps database sub-categories to the XML spelling: "WORDFILE" loses "FILE" to
					// give "WORD", that becomes "doc", and it is then lower-cased.
					String filterSubCategory=Convert.ToString(dr["SUB_CATEGORY"]).Replace("FILE","");
					filterSubCategory=filterSubCategory.Replace("WORD","doc");
					if (rowFilter != "")
						rowFilter += " AND ";

					// Quotes are doubled to keep the filter literal valid, and the conditions are
					// joined with AND, so a row must differ from every listed sub-category.
					rowFilter += String.Format("subCategory <> '{0}'", filterSubCategory.ToLower().Replace("'", "''"));
				}

				if (rowFilter != "")
					tableView.RowFilter = rowFilter;

				foreach (DataRowView dr in tableView)
				{
					descriptors[index] = new UploadElementDescriptor();

					descriptors[index].Legend = dr["value"] as string;
					descriptors[index].ToolTip = dr["label"] as string;
					descriptors[index].Filter = dr["format"] as string;
					// Every descriptor carries this specifier's release text and the prmaterial
					// remote path.
					descriptors[index].releaseString = this.FullString;
					descriptors[index].classification = "prmaterial";
					descriptors[index].category = dr["value"] as string;
					descriptors[index].subCategory = dr["subCategory"] as string;
					descriptors[index].RemotePath = this.RemotePath;

					index += 1;
				}
		
				return descriptors;
			}

			/// <summary>
			/// Copies the caller's file, text and permission fields, but forces this release text,
			/// prmaterial classification, PERMISSIONS category and sub-category, and visible
			/// status.
			/// </summary>
			public UploadElementDescriptor FormatDescriptor(UploadElementDescriptor desc)
			{
				UploadElementDescriptor retVal = new UploadElementDescriptor();

				retVal.RemotePath = desc.RemotePath;

                retVal.name = desc.name;
				retVal.Legend = desc.Legend;
				retVal.ToolTip = desc.ToolTip;
				retVal.Filter = desc.Filter;
				retVal.releaseString = this.FullString;
				retVal.classification = "prmaterial";
				retVal.category = "PERMISSIONS";
				retVal.subCategory = "PERMISSIONS";

				retVal.title = desc.title;
				retVal.subject = desc.subject;
				retVal.summary = desc.summary;
				retVal.status = "visible";
				retVal.permissions = desc.permissions;

				retVal.fileName = desc.fileName;
				retVal.fileType = desc.fileType;
				retVal.fileSize = desc.fileSize;

				retVal.errors = desc.errors;
				retVal.releaseDate = desc.releaseDate;

				return retVal;
			}
		}


		public static IReleaseSpecifier Create(System.Data.DataRow r)
		{
			// Only the exact text PERMISSIONS selects the permissions subclass; any other value,
			// including null, gives the plain class. CLASSIFICATION never changes the choice, but
			// it is upper-cased, so it must be a non-null string.
			switch ( (r["CATEGORY"] as string) )
			{
				case "PERMISSIONS":
					switch ((r["CLASSIFICATION"] as string).ToUpper())
					{
						default:
							return new DocumentationPermissionsReleaseSpecifier(r);
					}
				default:
					switch ((r["CLASSIFICATION"] as string).ToUpper())
					{
						default:
							return new DocumentationReleaseSpecifier(r);
					}
			}
		}

		public static IReleaseSpecifier2 Create(UploadElementDescriptor desc)
		{
			switch (desc.classification.ToUpper())
			{
				default:
                    DocumentationPermissionsReleaseSpecifier ret = new DocumentationPermissionsReleaseSpecifier(desc);
                    // The descriptor's releaseString follows the same asterisk rule as Match, so
                    // an empty string or one starting with * raises ArgumentException.
                    if (!ret.FullReleaseMatch.IsMatch(desc.releaseString))
                        throw new ArgumentException(String.Format("This documentation release '{0}' specifier is not in the correct format", desc.releaseString));

                    return ret;
			}
		}

		public static string GetDefaultInsertUrl(string classification)
		{
			// Every classification currently maps to the same insert page.
			switch (classification.ToUpper())
			{
				default:
					return "viewDocumentationDetails.aspx";
			}
		}


		private static DataSet uploadTypes;
		/// <summary>
		/// Loads UploadTypes.xml at most once. After a read failure or HasErrors the field stays
		/// null, so the next access retries.
		/// </summary>
		private static DataSet UploadTypes 
		{
			get
			{
				if( uploadTypes != null)
				{
					return uploadTypes;
				}

				string ConfigPath=ConfigurationSettings.AppSettings["ConfigPath"];
				if(!ConfigPath.EndsWith(Convert.ToString(Path.DirectorySeparatorChar)))
				{
					ConfigPath+=Path.DirectorySeparatorChar;
				}
				DataSet _input = new DataSet();

			
				try
				{

					_input.ReadXml(ConfigPath+"UploadTypes.xml");
					if (_input.HasErrors)
						return uploadTypes;
					
					uploadTypes = _input;
				}
				catch (Exception)
				{
				}

				return uploadTypes;
			}
		}

		/// <summary>
		/// Reads UploadTypes.xml from the current working directory rather than ConfigPath, and on
		/// success fills the same cache that the UploadTypes property reads.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			DataSet _input = new DataSet();

			
			try
			{

				_input.ReadXml("UploadTypes.xml");
				if (_input.HasErrors)
					return;

				uploadTypes = _input;
			}
			catch (Exception)
			{
			}
		}
	}
}
