namespace solsania.components
{
   using System;
   using System.Web;
   using System.Web.UI.WebControls;
   using System.Web.UI.HtmlControls;

   /// <summary>
   ///  Row to contain a number of button comands user could do on the current page
   /// </summary>
   public class BtTableRowButtonBox : System.Web.UI.UserControl
   {
      /// <summary>
      /// This throws when PageContext is null, even though IsUserLoggedIn checks for null.
      /// </summary>
      public PageMode UseMode {
         get {return PageContext.Mode;}
         }
         

      public PageCommon PageContext {
         get {return (PageCommon) this.Page.Page;}
         }

      protected bool IsUserLoggedIn {
         get {
            if(PageContext !=null && PageContext.CurrentLogin!=null && PageContext.CurrentLogin.IsLoggedIn) return true;
			    return false;
		      }
	   }
		

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
