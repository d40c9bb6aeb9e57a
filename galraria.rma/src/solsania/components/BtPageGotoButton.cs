/*
 * Renders a text box and a button that let a user type a page number and post back straight to
 * that page. The button's client click calls validateMe from the PagerGotoButton script block with
 * the box and PageCount, and posts back only when the result is non-empty; that result becomes the
 * postback argument. RaisePostBackEvent turns the number into a zero-based index and raises Click
 * with command name GotoPage, which BtDataGrid handles to change page. PageCount lives in a plain
 * field, so the owner must set it on every request before rendering.
 */
namespace solsania.components {
   using System;
   using System.ComponentModel.Design; 
   using System.Web.UI;
   using System.Web.UI.HtmlControls;
   using System.Web.UI.WebControls;   
   using galraria.rma.SolsaNiaClasses.JavaScript;


	/// <summary>
	///		Desinged to combine a button and a jumpfield in one.
	///     Logic controlled by JavaScript uncapsuled in a ClientSideJavaScript object
	/// </summary>
	
	public class  BtPageGotoButton : WebControl, IPostBackEventHandler, INamingContainer
	{
		private int pageCount;

		// Constructors
	
		public						BtPageGotoButton			()
									{
									}

		/// <summary>
		/// Text, CommandArgs and CommandName live in view state and read back as an empty string
		/// when never set; Text becomes the button caption.
		/// </summary>
		public  string			    Text      					
									{
			                            get{
											string s=(string)ViewState["Text"];
											if (s!=null)	return s;
											else			return string.Empty;}
			                            set{ViewState["Text"]= value;}
									}

		public  string			    CommandArgs					
									{
			                            get{
											string s=(string)ViewState["CommandArgs"];
											if (s!=null)	return s;
											else			return string.Empty;}
			                            set{ViewState["CommandArgs"]=value;}
									}

		public  string			    CommandName					
									{
			                            get{
											string s=(string)ViewState["CommandName"];
											if (s!=null)	return s;
											else			return string.Empty;}
			                            set{ViewState["CommandName"]=value;}
									}

		/// <summary>
		/// Falls back to 5 when the value was never set, because unboxing null throws and is
		/// caught, or when it is zero or negative. MaxLength below follows the same rule.
		/// </summary>
		public int					Size		
									{
			                            get{try{int i=(int)ViewState["Size"];
											    return (i>0? i:5);}
											    catch{return 5;}
										   }
			                            set{ViewState["Size"]=value;}
									}
		public int					MaxLength		
									{
			                            get{try{int i=(int)ViewState["Max"];
											    return (i>0? i:5);}
											    catch{return 5;}
										   }
			                            set{ViewState["Max"]=value;}
									}
		public int					PageCount		
									{
			                            get{return pageCount;}
			                            set{pageCount= value;}
									}


		// Events
		public event	CommandEventHandler      Click;

		/// <summary>
		/// A typed 3 arrives as "3", becomes 2, and is raised as CommandArgument "2"; "0", negative
		/// or non-numeric input raises nothing.
		/// </summary>
		void IPostBackEventHandler.RaisePostBackEvent(string s) 
		{
			int intCommandArg=0;
			try{intCommandArg= Convert.ToInt32(s);}catch{return;}
  			intCommandArg--;
  			if(intCommandArg<0)	return;
  			
  			CommandEventArgs    e= new CommandEventArgs("GotoPage",Convert.ToString(intCommandArg));
			OnClick(e);
		}

		protected virtual void OnClick(CommandEventArgs e) 
		{
			// No event is raised when nothing subscribes.
			if (this.Click!=null)this.Click(this,e);
		}
		protected override void OnPreRender(EventArgs e) 
		{
			base.OnPreRender(e);
			// Uses the same key as BtDataGrid, so the script is registered once even when both
			// try.
			if (!Page.IsClientScriptBlockRegistered("PagerGotoButton"))
			{
				ClientSideJavaScript myJs = new ClientSideJavaScript("PagerGotoButton");
				Page.RegisterClientScriptBlock("PagerGotoButton",myJs.ToString());
			}
		}

        protected override void Render(HtmlTextWriter writer) 
        {
            // Requires the control to sit inside a server form, since its button posts back.
            if (Page != null) Page.VerifyRenderingInServerForm(this);
            base.Render(writer);
        }
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.AddAttribute("border","0");
            writer.AddAttribute("cellspacing","0");
            writer.AddAttribute("cellpadding","0");


            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            writer.RenderBeginTag(HtmlTextWriterTag.Td);

                writer.AddAttribute("type","text");
                writer.AddAttribute("class","boxinsert");
                writer.AddAttribute("size",Convert.ToString(this.Size));
                writer.AddAttribute("maxlength",Convert.ToString(this.MaxLength));
                // The box is given the ID UniqueID plus _myBox, which is the same string passed to
                // getElementById in the button's click code.
                writer.AddAttribute("ID",this.UniqueID +"_myBox");
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
            writer.RenderEndTag();

            writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.AddAttribute ("type","button");
                writer.AddAttribute ("class","button");
                writer.AddAttribute ("value",this.Text);
                // Prefix that stores validateMe's result in tmp and cancels the click when that
                // result is an empty string.
                string cv="javascript:var tmp=validateMe(document.getElementById('"  +
				this.UniqueID  +"_myBox'), " + PageCount +"); if(tmp=='')return false;";
                // GetPostBackClientHyperlink yields javascript:__doPostBack('id','tmp'). Replacing
                // javascript: with the prefix runs validation first, and replacing 'tmp' with tmp
                // passes the variable's value instead of the literal text.
                string cc=Page.GetPostBackClientHyperlink(this,"tmp");
                cc=cc.Replace("javascript:",cv);
                    cc=cc.Replace("'tmp'","tmp");
                
                writer.AddAttribute (HtmlTextWriterAttribute.Onclick,cc);
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
            writer.RenderEndTag();
        
        
        // Closes the row and then the table opened at the start.
        writer.RenderEndTag();
            writer.RenderEndTag();
    
        }

    }

}
