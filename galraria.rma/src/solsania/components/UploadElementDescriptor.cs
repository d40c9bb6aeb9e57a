/*
 * Holds the details of an uploaded file as public fields and converts them to and from a
 * DataTable. ToDataTable always builds a new table with one row. FromDataTable turns every row of
 * a table back into a descriptor. UploadElementDescriptorWithAuxInfo adds three text fields and
 * their columns, and FromDataTable returns that subclass whenever the table has an auxinfo1
 * column. Column names written by either ToDataTable must stay in step with the names
 * FromDataTable reads, or the round trip fails on the first missing column.
 */
using System;
using System.Data;

namespace solsania.components
{
    /// <summary>
    /// Describes an uploaded element and converts it to and from a data table.
    /// </summary>
    /// 
    public class UploadElementDescriptor
    {
        /// <summary>
        /// Has no default, so it must be assigned before ToDataTable runs; the foreach there cannot
        /// walk a null array. An empty array is written as an empty string.
        /// </summary>
        public string[] RemotePath;
        public string name = "";
        public string Legend = "";
        public string ToolTip = "";
        public string Filter = "";
        public string FileRegex = "";
        public string releaseString = "";
        public string classification = "";
        public string category = "";
        public string subCategory = "";
        public string title = "";
        public string subject = "";
        public string summary = "";
        public string status = "";
        public string permissions = "";
        public string fileName = "";
        public string fileType = "";
        public int fileSize = 0;
        public string errors = "";
        /// <summary>
        /// If never set, this holds DateTime.MinValue, and that value is written into the table as
        /// a real date.
        /// </summary>
        public DateTime releaseDate;

        public UploadElementDescriptor()
        {

        }

        /// <summary>
        /// Virtual so the subclass can write its extra columns; callers holding a base reference
        /// still get the aux columns when the object is the subclass.
        /// </summary>
        public virtual DataTable ToDataTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("RemotePath", typeof(string));
            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("Legend", typeof(string));
            dt.Columns.Add("ToolTip", typeof(string));
            dt.Columns.Add("Filter", typeof(string));
            dt.Columns.Add("FileRegex", typeof(string));
            dt.Columns.Add("releaseString", typeof(string));
            dt.Columns.Add("classification", typeof(string));
            dt.Columns.Add("category", typeof(string));
            dt.Columns.Add("subCategory", typeof(string));
            dt.Columns.Add("title", typeof(string));
            dt.Columns.Add("subject", typeof(string));
            dt.Columns.Add("summary", typeof(string));
            dt.Columns.Add("status", typeof(string));
            dt.Columns.Add("permissions", typeof(string));
            dt.Columns.Add("fileName", typeof(string));
            dt.Columns.Add("fileType", typeof(string));
            dt.Columns.Add("fileSize", typeof(int));
            dt.Columns.Add("errors", typeof(string));
            dt.Columns.Add("releaseDate", typeof(DateTime));
            // NewRow gives a row with this table's columns, but the row only belongs to the table
            // once Rows.Add runs below; returning before that would give an empty table.
            DataRow dr = dt.NewRow();

            string s = "";
            foreach (string ss in RemotePath)
            {
                // Each path part is followed by '@', e.g. {"a","b"} becomes "a@b@"; reading it
                // back drops the final '@' before splitting.
                s += ss + "@";
            }

            dr["RemotePath"] = s;
            dr["name"] = name;
            dr["Legend"] = Legend;
            dr["ToolTip"] = ToolTip;
            dr["Filter"] = Filter;
            dr["FileRegex"] = FileRegex;
            dr["releaseString"] = releaseString;
            dr["classification"] = classification;
            dr["category"] = category;
            dr["subCategory"] = subCategory;
            dr["title"] = title;
            dr["subject"] = subject;
            dr["summary"] = summary;
            dr["status"] = status;
            dr["permissions"] = permissions;
            dr["fileName"] = fileName;
            dr["fileType"] = fileType;
            dr["fileSize"] = fileSize;
            dr["errors"] = errors;
            dr["releaseDate"] = releaseDate;

            // The table holds exactly this one row, so FromDataTable on it returns a one-element
            // array.
            dt.Rows.Add(dr);

            return dt;
        }
        /// <summary>
        /// Returns one descriptor per row, in row order; a table with no rows gives an empty array,
        /// and the aux check still runs on its columns.
        /// </summary>
        public static UploadElementDescriptor[] FromDataTable(DataTable dt)
        {
            bool auxMode = false;
            UploadElementDescriptor[] ud = new UploadElementDescriptor[dt.Rows.Count];
            
            // The presence of an auxinfo1 column alone selects the subclass, and auxinfo2 and
            // auxinfo3 must then exist too or reading the row throws.
            if (dt.Columns["auxinfo1"]!=null) {
                // The array's runtime type is now the subclass array, so storing a plain
                // descriptor in it would throw ArrayTypeMismatchException; auxMode keeps the
                // element type chosen at 1308 in step with this.
                ud = new UploadElementDescriptorWithAuxInfo[dt.Rows.Count];
                auxMode = true;
            }
            for (int x = 0; x < ud.Length; x++)
            {
                // Every element is the same type, chosen once for the whole table rather than per
                // row.
                ud[x] = (auxMode)?new UploadElementDescriptorWithAuxInfo():new UploadElementDescriptor();
                DataRow dr = dt.Rows[x];
                // A path part that itself contains '@' cannot be told apart from the separator and
                // comes back split in two.
                string rp = dr["RemotePath"] as string;
                // The path reads back as follows: "a@b@" loses its last '@' to give "a@b", which
                // splits into {"a","b"}. An empty stored string comes back as a one-element array
                // holding "", not as an empty array. A DBNull cell makes rp null, and EndsWith
                // then throws.
                ud[x].RemotePath = (rp.EndsWith("@") ? rp.Substring(0, rp.Length - 1) : rp).Split("@".ToCharArray());
                ud[x].name = dr["name"] as string;
                ud[x].Legend = dr["Legend"] as string;
                ud[x].ToolTip = dr["ToolTip"] as string;
                ud[x].Filter = dr["Filter"] as string;
                ud[x].FileRegex = dr["FileRegex"] as string;
                ud[x].releaseString = dr["releaseString"] as string;
                ud[x].classification = dr["classification"] as string;
                ud[x].category = dr["category"] as string;
                ud[x].subCategory = dr["subCategory"] as string;
                ud[x].title = dr["title"] as string;
                ud[x].subject = dr["subject"] as string;
                ud[x].summary = dr["summary"] as string;
                ud[x].status = dr["status"] as string;
                ud[x].permissions = dr["permissions"] as string;
                ud[x].fileName = dr["fileName"] as string;
                ud[x].fileType = dr["fileType"] as string;
                // Convert.ToInt32 and Convert.ToDateTime throw on a DBNull cell, while the 'as
                // string' reads above turn DBNull into null.
                ud[x].fileSize = Convert.ToInt32(dr["fileSize"]);
                ud[x].errors = dr["errors"] as string;
                ud[x].releaseDate = Convert.ToDateTime(dr["releaseDate"]);
                // Matches auxMode, since every element was built as the same type at 1308.
                if (ud[x] is UploadElementDescriptorWithAuxInfo) {
                    UploadElementDescriptorWithAuxInfo uda = ud[x] as UploadElementDescriptorWithAuxInfo;
                    uda.auxInfo1 = dr["auxinfo1"] as string;
                    uda.auxInfo2 = dr["auxinfo2"] as string;
                    uda.auxInfo3 = dr["auxinfo3"] as string;
                }
            }

            return ud;
        }
        public static string Version
        {
            get
            {
                // A fixed text that no member of these classes reads or compares.
                return "0.0.0.2";
            }
        }
    }
    /// <summary>
    /// Upload element descriptor with three extra auxiliary fields.
    /// </summary>
    /// 
    public class UploadElementDescriptorWithAuxInfo : UploadElementDescriptor
    {
        /// <summary>
        /// These default to null, unlike the base class's text fields, which start as "".
        /// </summary>
        public string auxInfo1;
        public string auxInfo2;
        public string auxInfo3;
        
        public UploadElementDescriptorWithAuxInfo()
        {

        }

        /// <summary>
        /// Builds the same columns as the base table plus the three aux columns, so FromDataTable
        /// reads it back as this subclass.
        /// </summary>
        public override DataTable ToDataTable()
        {
            // Repeats the base column list rather than calling the base method, so a column added
            // to one ToDataTable must be added to the other by hand.
            DataTable dt = new DataTable();
            dt.Columns.Add("RemotePath", typeof(string));
            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("Legend", typeof(string));
            dt.Columns.Add("ToolTip", typeof(string));
            dt.Columns.Add("Filter", typeof(string));
            dt.Columns.Add("FileRegex", typeof(string));
            dt.Columns.Add("releaseString", typeof(string));
            dt.Columns.Add("classification", typeof(string));
            dt.Columns.Add("category", typeof(string));
            dt.Columns.Add("subCategory", typeof(string));
            dt.Columns.Add("title", typeof(string));
            dt.Columns.Add("subject", typeof(string));
            dt.Columns.Add("summary", typeof(string));
            dt.Columns.Add("status", typeof(string));
            dt.Columns.Add("permissions", typeof(string));
            dt.Columns.Add("fileName", typeof(string));
            dt.Columns.Add("fileType", typeof(string));
            dt.Columns.Add("fileSize", typeof(int));
            dt.Columns.Add("errors", typeof(string));
            dt.Columns.Add("releaseDate", typeof(DateTime));
            // The column names are all lower case, matching the "auxinfo1" name that FromDataTable
            // checks and reads, not the casing of the fields.
            dt.Columns.Add("auxinfo1", typeof(string));
            dt.Columns.Add("auxinfo2", typeof(string));
            dt.Columns.Add("auxinfo3", typeof(string));
            DataRow dr = dt.NewRow();

            string s = "";
            foreach (string ss in RemotePath)
            {
                s += ss + "@";
            }

            dr["RemotePath"] = s;
            dr["name"] = name;
            dr["Legend"] = Legend;
            dr["ToolTip"] = ToolTip;
            dr["Filter"] = Filter;
            dr["FileRegex"] = FileRegex;
            dr["releaseString"] = releaseString;
            dr["classification"] = classification;
            dr["category"] = category;
            dr["subCategory"] = subCategory;
            dr["title"] = title;
            dr["subject"] = subject;
            dr["summary"] = summary;
            dr["status"] = status;
            dr["permissions"] = permissions;
            dr["fileName"] = fileName;
            dr["fileType"] = fileType;
            dr["fileSize"] = fileSize;
            dr["errors"] = errors;
            dr["releaseDate"] = releaseDate;
            dr["auxinfo1"] = auxInfo1;
            dr["auxinfo2"] = auxInfo2;
            dr["auxinfo3"] = auxInfo3;

            dt.Rows.Add(dr);

            return dt;
        }        
    }
}
