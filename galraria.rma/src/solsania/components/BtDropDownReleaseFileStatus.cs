/*
 * A release-file status dropdown. OnInit adds six fixed states, and OnPreRender trims them to the
 * moves allowed from the selected state. From queued only queued remains; failed keeps failed and
 * deleted; deleted keeps only deleted. Succeeded keeps succeeded, visible, hidden and deleted,
 * while visible and hidden each keep visible, hidden and deleted. Any other selected value leaves
 * all six options. The populate overrides do nothing, so the options come only from OnInit.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using galraria.rma;


namespace solsania.components
{
    public class BtDropDownReleaseFileStatus : BtDropDownList
    {
        #region Init
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // ListItem built from text alone uses that text as its value, so SelectedValue is
            // compared against these same strings.
            Items.Add(new ListItem("queued"));
            Items.Add(new ListItem("failed"));
            Items.Add(new ListItem("succeeded"));
            Items.Add(new ListItem("visible"));
            Items.Add(new ListItem("hidden"));
            Items.Add(new ListItem("deleted"));
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            try
            {
                // Each case walks the options from the last index down, so RemoveAt never shifts
                // an option not yet checked. With "failed" selected, indices 5 to 0 are visited as
                // deleted kept, hidden removed, visible removed, succeeded removed, failed kept,
                // queued removed, leaving failed and deleted.
                int count = Items.Count;
                switch(SelectedValue)
                {
                    case "queued":
                        // A queued file can only stay queued.
                        string[] allowed = { "queued" };
                        while(count > 0)
                        {
                            if(allowed.Contains(Items[count-1].Value) == false)
                            {
                                Items.RemoveAt(count-1);
                            }
                            count--;
                        }
                        break;
                    case "failed":
                        // A failed file may stay failed or be deleted.
                        string[] allowed2 = { "deleted", "failed"  };
                        while(count > 0)
                        {
                            if(allowed2.Contains(Items[count-1].Value) == false)
                            {
                                Items.RemoveAt(count-1);
                            }
                            count--;
                        }
                        break;
                    case "deleted":
                        // Deleted is final, so no other status is offered.
                        string[] allowed3 = { "deleted"  };
                        while(count > 0)
                        {
                            if(allowed3.Contains(Items[count-1].Value) == false)
                            {
                                Items.RemoveAt(count-1);
                            }
                            count--;
                        }
                        break;
                    case "succeeded":
                        // A succeeded file may move to visible, hidden or deleted.
                        string[] allowed4 = { "succeeded", "hidden", "deleted","visible" };
                        while(count > 0)
                        {
                            if(allowed4.Contains(Items[count-1].Value) == false)
                            {
                                Items.RemoveAt(count-1);
                            }
                            count--;
                        }
                        break;
                    case "visible":
                        // Visible and hidden can switch between each other or go to deleted.
                        string[] allowed5 = { "visible", "hidden" , "deleted"  };
                        while(count > 0)
                        {
                            if(allowed5.Contains(Items[count-1].Value) == false)
                            {
                                Items.RemoveAt(count-1);
                            }
                            count--;
                        }
                        break;
                    case "hidden":
                        string[] allowed6 = { "hidden", "deleted", "visible"  };
                        while(count > 0)
                        {
                            if(allowed6.Contains(Items[count-1].Value) == false)
                            {
                                Items.RemoveAt(count-1);
                            }
                            count--;
                        }
                        break;
                    default:
                        // Reached when the selection matches none of the six states, for example
                        // when nothing is selected; all options stay.
                        Utils.DebugTrace(Utils.Severity.Critical, "using deefault value");
                        break;
                }
            }
            catch
            {
                // Any exception is logged with a fixed message, and its details are dropped.
                Utils.DebugTrace(Utils.Severity.Critical, "BtDropDownReleaseFileStatus::OnPreRender() exception");
            }
        }
        #endregion

        #region Populate
        /// <summary>
        /// Both populate hooks are left empty; the options come from OnInit.
        /// </summary>
        public override void PopulateKey()
        {
        }
        public override void PopulateNonKey()
        {
        }
        #endregion
    }
}
