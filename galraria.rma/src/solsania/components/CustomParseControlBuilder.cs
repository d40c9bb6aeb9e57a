/*
 * Tells the page parser which control type to create for each child tag of controls that use this
 * builder, as BtTableRow does. The tag name is uppercased, so case does not matter, and it is
 * compared whole against a fixed list of names.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Drawing.Design;

namespace solsania.components
{
	public class CustomParseControlBuilder : ControlBuilder
	{
      //_____________________________________________________________
      // Allows same builder to create child controls for all types
      //_____________________________________________________________
      public override Type GetChildControlType(string tagName, IDictionary attributes) {
         // Uppercasing lets "btTextBox" and "BTTEXTBOX" select the same type. A null tag name
         // throws here.
         string sName = tagName.ToUpper();
         switch (sName) {
            case "BTRADIOBUTTONLIST":  return typeof(BtRadioButtonList);
            case "BTDROPDOWNLIST":     return typeof(BtDropDownList);
            case "BTDROPDOWNDATE":     return typeof(BtDropDownDate);
            case "BTDROPDOWNGENERIC":     return typeof(BtDropDownGeneric);
            case "BTCOMMANDBUTTON":     return typeof(BtCommandButton);
            case "BTMULTILIST":     return typeof(BtMultiList);
            case "BTHTMLBUTTONBASECLASS":     return typeof(BtHtmlButtonBaseClass);
            case "BTTICKBOXSET":     return typeof(BtTickBoxSet);
            case "BTLISTBOXPERMISSIONS":     return typeof(BtListBoxPermissions);
            
            case "BTDROPDOWNRELEASEFILESTATUS":     return typeof(BtDropDownReleaseFileStatus);
            
            //_____________________________________________________________
            // drop downs
            //_____________________________________________________________
            case "BTDROPDOWNUPLOADTYPES":     return typeof(BtDropDownUploadTypes);
            // The only entry without the Bt prefix. It is grouped with the drop-downs but returns
            // the page header type.
            case "PAGEHEADER":			      return typeof(PageHeader);            
            case "BTDROPDOWNORGANISATION":     return typeof(BtDropDownOrganisation);
            case "BTDROPDOWNUSER":     return typeof(BtDropDownUser);
            case "BTDROPDOWNTICKETOWNER":     return typeof(BtDropDownTicketOwner);
            
            case "BTDROPDOWNFORUM":     return typeof(BtDropDownForum);
            case "BTDROPDOWNFORUMMESSAGE":     return typeof(BtDropDownForumMessage);
            
            case "BTDROPDOWNCALLSTATUS":     return typeof(BtDropDownCallStatus);
            case "BTDROPDOWNUSERAUTH":     return typeof(BtDropDownUserAuth);
            case "BTDROPDOWNUSERPROFILE":     return typeof(BtDropDownUserProfile);
            case "BTDROPDOWNSERVELEM":     return typeof(BtDropDownServElem);
            case "BTDROPDOWNLANGUAGE":     return typeof(BtDropDownLanguage);
            
            case "BTDROPDOWNTIMEZONES":     return typeof(BtDropDownTimeZones);
            case "BTDROPDOWNCUSTOMER":     return typeof(BtDropDownCustomer);
            
            //_____________________________________________________________
            // text boxes
            //_____________________________________________________________
            case "BTTEXTBOX":     return typeof(BtTextBox);
            case "BTTEXTBOXWITHEMAILBUTTON":     return typeof(BtTextBoxWithEmailButton);
            case "BTTEXTBOXLABEL":     return typeof(BtTextBoxLabel);
            case "BTTEXTBOXELAPSEDMINS":     return typeof(BtTextBoxElapsedMins);
            case "BTTEXTBOXHOURS":     return typeof(BtTextBoxHours);
            case "BTTEXTBOXFILEUPLOAD":     return typeof(BtTextBoxFileUpload);
            case "BTTEXTBOXPASSWORD":     return typeof(BtTextBoxPassword);
            case "BTTEXTBOXWITHBUTTON":     return typeof(BtTextBoxWithButton);
            case "BTHTMLUPDATEPROFILEBUTTON":     return typeof(BtHtmlUpdateProfileButton);
            
            //_____________________________________________________________
            // radio buttons
            //_____________________________________________________________
            case "BTRADIOBUTTONLISTREPORTPERIOD":     return typeof(BtRadioButtonListReportPeriod);
            
            case "BTTEECHART":     return typeof(BtTeeChart);
            case "BTTABLEROWIMAGE":     return typeof(BtTableRowImage);
            case "BTDROPDOWNCONTRACT":     return typeof(BtDropDownContract);
            case "BTTABLEROWSPACER":     return typeof(BtTableRowSpacer);
            case "BTTABLEROWHEADING":     return typeof(BtTableRowHeading);
            // Lets a footer tag sit inside a BtTableRow, where it writes the section footer row.
            case "BTTABLEROWFOOTER":     return typeof(BtTableRowFooter);
            case "BTTABLEROWSUBHEADING":     return typeof(BtTableRowSubHeading);
            // Returns a UserControl class directly, so the parser creates it as a plain type,
            // unlike a tag that points at an .ascx file.
            case "BTTABLEROWBUTTONBOX":     return typeof(BtTableRowButtonBox);
            case "BTDROPDOWNTRUEFALSE":     return typeof(BtDropDownTrueFalse);
            
            // Tags not listed give null, the same as the base ControlBuilder, leaving the parser
            // to deal with them its own way.
            default: return null;
         }
      }

	}
}
