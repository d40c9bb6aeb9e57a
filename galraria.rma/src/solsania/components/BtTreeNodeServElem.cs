/*
 * A tree node for one service element. Its constructor picks an icon by status and links to the
 * element's pane. PopulateNodes reads the element's record from the user database and adds seven
 * fixed category nodes that all share that one record.
 */
using System;
using System.Collections;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Data;
using galraria.rma;
using System.Data.Common;

namespace solsania.components
{
	public class BtTreeNodeServElem : BtTreeNode
	{
		private DbDataRecord servElemRec;

		public BtTreeNodeServElem() : base()
		{
		}

		public BtTreeNodeServElem(PageCommon _pContext, DatabaseKeys _keys, DbDataRecord r, string _name, string _type, string _status) : base()
		{
			servElemRec = r;
            
			Init(_pContext, _keys, _name, _type);
            
			SelectAction = TreeNodeSelectAction.SelectExpand;
			Target = "detailFrame";
            
			// Only "ENABLED" and "DISABLED" have their own icons; any other status, null included,
			// gets the deleted icon.
			switch(_status)
			{
				case "ENABLED": ImageUrl = PageContext.SkinPathCommon + "/icon_config/ServElemIcon.gif"; break;
				case "DISABLED": ImageUrl = PageContext.SkinPathCommon + "/icon_config/ServElemDisabledIcon.gif"; break;
				default: ImageUrl = PageContext.SkinPathCommon + "/icon_config/ServElemDelIcon.gif"; break;
			}
			// The organisation and service element values come from _keys as they stand when the
			// node is constructed.
			NavigateUrl = "../configuration/viewServElemsPane.aspx"
				+ "?Mode=" + "Read"
				+ "&organisation=" + _keys.Organisation
				+ "&servElem=" + _keys.ServElem;
		}

		public override void ReleaseNodes()
		{
			IsExpanded = false;
		}
		public override void PopulateNodes()
		{
			// grab the Child Nodes collection ...
			TreeNodeCollection childNodes = ChildNodes;
			// expand this node ...
			Expanded = true;
			// Every exception in this block is swallowed, so the node still shows, with whatever
			// children were added before the failure.
			try
			{
				UserDatabase udb = new UserDatabase();
				udb.OpenDatabase();
				IDbTransaction tx = udb.BeginTransaction();
				IDataReader r = (udb.GetIndividualComputerServElem(Utils.CurrentLogin, Keys.Organisation, Keys.ServElem));

				DbDataRecord row = null;
				// Only the last record the reader returns is kept. If none is returned, row stays
				// null and the categories later show "-".
				foreach(DbDataRecord rd in (IEnumerable)r)
				{
					row = rd;
				}

				// The seven categories are Computer, CPU, Drives, Devices, Sound Card, Video Card
				// and Printers; NetworkServElem is not added.
				ComputerServElem cse = new ComputerServElem(row);
				childNodes.Add(cse);

				CpuServElem csec = new CpuServElem(row);
				childNodes.Add(csec);

				DrivesServElem dse = new DrivesServElem(row);
				childNodes.Add(dse);

				DevicesServElem dsee = new DevicesServElem(row);
				childNodes.Add(dsee);

				SoundCardServElem ssc = new SoundCardServElem(row);
				childNodes.Add(ssc);

				VideoCardServElem vse = new VideoCardServElem(row);
				childNodes.Add(vse);

				PrinterServElem pse = new PrinterServElem(row);
				childNodes.Add(pse);

				r.Close();
				tx.Commit();
				udb.CloseDatabase();
			}
			catch(Exception)
			{
			}
		}
	}
}
