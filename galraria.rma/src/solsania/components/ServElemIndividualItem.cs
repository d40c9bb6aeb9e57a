/*
 * Category nodes for a service element record; each expands into ServElemIndividualItem children
 * that show "title : value" lines. RenderSubElement reads one named column from the record. Each
 * category keeps the record it was given in its constructor and adds children only when
 * PopulateNodes runs. Computer shows Memory and Operating System. Each other category adds one
 * item titled "TBD" holding the MEMORY column.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using galraria.rma;
using solsania.components;
using System.Data.Common;

namespace solsania.components
{
	public class ServElemIndividualItem : BtTreeNode
	{
		
		/// <summary>
		/// The title is rendered in bold; the title and the value are both HTML-encoded.
		/// </summary>
		public ServElemIndividualItem(string _title, string _value) : base()
		{
			SelectAction = TreeNodeSelectAction.SelectExpand;
			Expanded = false;

			this.Text = "<b>" + HttpUtility.HtmlEncode(_title) + "</b> : " + HttpUtility.HtmlEncode(_value);
		}

		/// <summary>
		/// The item has no children, so expanding it only marks it expanded.
		/// </summary>
		public override void PopulateNodes()
		{
			Expanded = true;
		}

		public static string RenderSubElement(DbDataRecord r, string arg)
		{
			try
			{
				// A null record returns "-". A DBNull value returns "", because DBNull.ToString
				// returns an empty string. If reading the column throws, for example because the
				// column is missing, the result is "?? Error ?? " followed by the name, such as
				// "?? Error ?? MEMORY".
				return (r == null)?"-":(r[arg].ToString());
			}
			catch
			{
				return "?? Error ?? " + arg;
			}
		}
	}

	/// <summary>
	/// computerServElem
	/// </summary>
	public class ComputerServElem : BtTreeNode
	{
		private DbDataRecord servElemRec;
		public ComputerServElem(DbDataRecord r) : base()
		{
			servElemRec = r;
            
			SelectAction = TreeNodeSelectAction.SelectExpand;
            
			Text = "Computer";
			Target = "detailFrame";
			ImageUrl = PageContext.SkinPathCommon + "/icon_config/ComputerServElemIcon.gif";
		}

		/// <summary>
		/// Children are appended without clearing, so a second call adds a second copy of both
		/// lines.
		/// </summary>
		public override void PopulateNodes()
		{
			try
			{
                ServElemIndividualItem sei = new ServElemIndividualItem("Memory", ServElemIndividualItem.RenderSubElement(servElemRec, "MEMORY"));
                ChildNodes.Add(sei);
				sei = new ServElemIndividualItem("Operating System", ServElemIndividualItem.RenderSubElement(servElemRec, "OPERATING_SYSTEM"));
				ChildNodes.Add(sei);
                // Expanded is set only after both adds succeed; an exception leaves the node
                // collapsed with whatever children it already has.
                Expanded = true;				
			}
			catch(Exception)
			{
			}		
		}
	}

	/// <summary>
	/// cpuServElem
	/// </summary>
	public class CpuServElem : BtTreeNode
	{
		private DbDataRecord servElemRec;
		public CpuServElem(DbDataRecord r) : base()
		{
			servElemRec = r;
            
			SelectAction = TreeNodeSelectAction.SelectExpand;
            
			Text = "CPU";
			Target = "detailFrame";
			ImageUrl = PageContext.SkinPathCommon + "/icon_config/CpuServElemIcon.gif";
		}

		public override void PopulateNodes()
		{
			try
			{
				// Adds a single item titled "TBD" holding the record's MEMORY value.
				ServElemIndividualItem sei = new ServElemIndividualItem("TBD", ServElemIndividualItem.RenderSubElement(servElemRec, "MEMORY"));
				ChildNodes.Add(sei);
				Expanded = true;				
			}
			catch(Exception)
			{
			}		
		}
	}

	/// <summary>
	/// drivesServElem
	/// </summary>
	public class DrivesServElem : BtTreeNode
	{
		private DbDataRecord servElemRec;
		public DrivesServElem(DbDataRecord r) : base()
		{
			servElemRec = r;
            
			SelectAction = TreeNodeSelectAction.SelectExpand;
            
			Text = "Drives";
			Target = "detailFrame";
			ImageUrl = PageContext.SkinPathCommon + "/icon_config/DrivesServElemIcon.gif";
		}

		public override void PopulateNodes()
		{
			try
			{
				// As with CPU, the one item shows the MEMORY column, not drive data.
				ServElemIndividualItem sei = new ServElemIndividualItem("TBD", ServElemIndividualItem.RenderSubElement(servElemRec, "MEMORY"));
				ChildNodes.Add(sei);
				Expanded = true;				
			}
			catch(Exception)
			{
			}		
		}
	}

	/// <summary>
	/// deviceServElem
	/// </summary>
	public class DevicesServElem : BtTreeNode
	{
		private DbDataRecord servElemRec;
		public DevicesServElem(DbDataRecord r) : base()
		{
			servElemRec = r;
            
			SelectAction = TreeNodeSelectAction.SelectExpand;
            
			Text = "Devices";
			Target = "detailFrame";
			ImageUrl = PageContext.SkinPathCommon + "/icon_config/DevicesServElemIcon.gif";
		}

		public override void PopulateNodes()
		{
			try
			{
				// The one item shows the MEMORY column under the title "TBD".
				ServElemIndividualItem sei = new ServElemIndividualItem("TBD", ServElemIndividualItem.RenderSubElement(servElemRec, "MEMORY"));
				ChildNodes.Add(sei);
				Expanded = true;				
			}
			catch(Exception)
			{
			}		
		}
	}

	/// <summary>
	/// soundCardServElem
	/// </summary>
	public class SoundCardServElem : BtTreeNode
	{
		private DbDataRecord servElemRec;
		public SoundCardServElem(DbDataRecord r) : base()
		{
			servElemRec = r;
            
			SelectAction = TreeNodeSelectAction.SelectExpand;
            
			Text = "Sound Card";
			Target = "detailFrame";
			ImageUrl = PageContext.SkinPathCommon + "/icon_config/SoundCardServElemIcon.gif";
		}

		public override void PopulateNodes()
		{
			try
			{
				// The MEMORY column is shown here as well, under "TBD".
				ServElemIndividualItem sei = new ServElemIndividualItem("TBD", ServElemIndividualItem.RenderSubElement(servElemRec, "MEMORY"));
				ChildNodes.Add(sei);
				Expanded = true;				
			}
			catch(Exception)
			{
			}		
		}
	}

	/// <summary>
	/// videoCardServElem
	/// </summary>
	public class VideoCardServElem : BtTreeNode
	{
		private DbDataRecord servElemRec;
		public VideoCardServElem(DbDataRecord r) : base()
		{
			servElemRec = r;
            
			SelectAction = TreeNodeSelectAction.SelectExpand;
            
			Text = "Video Card";
			Target = "detailFrame";
			ImageUrl = PageContext.SkinPathCommon + "/icon_config/VideoCardServElemIcon.gif";
		}

		public override void PopulateNodes()
		{
			try
			{
				// The same single "TBD" item holding the MEMORY value.
				ServElemIndividualItem sei = new ServElemIndividualItem("TBD", ServElemIndividualItem.RenderSubElement(servElemRec, "MEMORY"));
				ChildNodes.Add(sei);
				Expanded = true;				
			}
			catch(Exception)
			{
			}		
		}
	}

	/// <summary>
	/// networkServElem
	/// </summary>
	public class NetworkServElem : BtTreeNode
	{
		private DbDataRecord servElemRec;
		/// <summary>
		/// Built like the other categories, but BtTreeNodeServElem.PopulateNodes does not add it.
		/// </summary>
		public NetworkServElem(DbDataRecord r) : base()
		{
			servElemRec = r;
            
			SelectAction = TreeNodeSelectAction.SelectExpand;
            
			Text = "Network";
			Target = "detailFrame";
			ImageUrl = PageContext.SkinPathCommon + "/icon_config/NetworkServElemIcon.gif";
		}

		public override void PopulateNodes()
		{
			try
			{
				ServElemIndividualItem sei = new ServElemIndividualItem("TBD", ServElemIndividualItem.RenderSubElement(servElemRec, "MEMORY"));
				ChildNodes.Add(sei);
				Expanded = true;				
			}
			catch(Exception)
			{
			}		
		}
	}

	/// <summary>
	/// printerServElem
	/// </summary>
	public class PrinterServElem : BtTreeNode
	{
		private DbDataRecord servElemRec;
		public PrinterServElem(DbDataRecord r) : base()
		{
			servElemRec = r;
            
			SelectAction = TreeNodeSelectAction.SelectExpand;
			Text = "Printers";
			Target = "detailFrame";
			ImageUrl = PageContext.SkinPathCommon + "/icon_config/PrintersServElemIcon.gif";
		}

		public override void PopulateNodes()
		{
			try
			{
				// Like the others, adds one "TBD" item holding the MEMORY column.
				ServElemIndividualItem sei = new ServElemIndividualItem("TBD", ServElemIndividualItem.RenderSubElement(servElemRec, "MEMORY"));
				ChildNodes.Add(sei);
				Expanded = true;				
			}
			catch(Exception)
			{
			}		
		}
	}

}
