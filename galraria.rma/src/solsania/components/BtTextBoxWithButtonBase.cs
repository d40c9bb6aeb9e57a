namespace solsania.components
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.ComponentModel;    
    using galraria.rma;

    /// <summary> 
    ///	An base class that implements a textbox like BtTextBox, except a dynamic button appears which is the companion of this 
    ///	textbox (e.g. lets user link to another query etc.)
    /// </summary>
    [DefaultProperty("Text"), 
    ToolboxData("<{0}:BtTextBoxWithButtonBase runat=server></{0}:BtTextBoxWithButtonBase>")]    
    public class BtTextBoxWithButtonBase : BtTextBox
    {
        private string popupHeight  = "800";
        private string popupWidth   = "900"; 
        private string buttonText   = "";
        private string buttonWidth  = "50";
        private string url          = "";
        private string onClickCode  = "";
        private bool   buttonEnabled = true;

        /// <summary>
        /// Whether the companion button may be shown.
        /// </summary>
        [Bindable(true), 
        DefaultValue(""), 
        Category("Appearance")]
        public
        bool ButtonEnabled
        {
            get
            {
                return buttonEnabled ;
            }
            set
            {
                buttonEnabled = value ;
            }
        }

        /// <summary>
        /// The text shown on the companion button.
        /// </summary>
        [Bindable(true), 
        DefaultValue(""), 
        Category("Appearance")]
        public
        string ButtonText
        {
            get
            {
                return buttonText ;
            }
            set
            {
                buttonText = value ;
            }
        }

        /// <summary>
        /// The width of the companion button.
        /// </summary>
        [Bindable(true), 
        DefaultValue(""), 
        Category("Appearance")]
        public
        string ButtonWidth
        {
            get
            {
                return buttonWidth ;
            }
            set
            {
                buttonWidth = value ;
            }
        }
        
        /// <summary>
        /// The height of the the popup window e.g. 800 (Note: should use unit)
        /// </summary>
        [Bindable(true), 
        DefaultValue(""), 
        Category("Appearance")]
        public
        string PopupHeight
        {
            get
            {
                return popupHeight ;
            }
            set
            {
                popupHeight = value ;
            }
        }

        /// <summary>
        /// The width of the the popup window e.g. 800 (Note: should use unit)
        /// </summary>
        [Bindable(true), 
        DefaultValue(""), 
        Category("Appearance")]
        public
        string PopupWidth
        {
            get
            {
                return popupWidth ;
            }
            set
            {
                popupWidth = value ;
            }
        }

        /// <summary>
        /// The path to the page opened by the button.
        /// </summary>
        [Bindable(true), 
        DefaultValue(""), 
        Category("Appearance")]
        public
        string Url
        {
            get
            {
                return url ;
            }
            set
            {
                url = value ;
            }
        }

        /// <summary>
        /// The script run when the button is clicked.
        /// </summary>
        [Bindable(true), 
        DefaultValue(""), 
        Category("Appearance")]            
        public 
        string OnClickCode
        {
            get
            {
                return onClickCode ;
            }
            set
            {
                onClickCode = value ;
            }
        }
        
        /// <summary>
        /// Render this control to the output parameter specified.
        /// </summary>
        /// <param name="output"> The HTML writer to write out to </param>
        protected override void Render(HtmlTextWriter output) 
        {            
            // Any exception raised while rendering is swallowed, so a failure anywhere below
            // leaves this control's output blank or partly written rather than breaking the page.
            try 
            {
                // The comparison is case-sensitive: only the exact string "TRUE" hides the control
                // from non-support users.
                if (RestrictToSupport == "TRUE" && !Utils.IsSupportUser) 
                {
                    return;
                }  

                // VisibleRegardless of "TRUE" skips the visibility checks only in UPDATE mode; in
                // every other mode the page mode and Visible still decide.
                if ( VisibleRegardless != "TRUE" || UseMode.Mode != PageMode.PageModes.UPDATE)
                {   
                    if (!UseMode.IsVisible(this) || !Visible) 
                    {
                        return;
                    }                    
                }

                // If the page has been submitted and we are an Insert-behaving box then don't set default value              
                if ( UseMode.CommandIssued ) 
                {
                    // After a submit in INSERT mode the box is reset to DefaultText, or to an
                    // empty string when there is none, discarding what was posted.
                    if ( UseMode.Mode == PageMode.PageModes.INSERT) 
                    {
                        Text = (DefaultText != null ? DefaultText : "" ) ;
                    }
                }

                // If the CSS class has no value use a sensible default (if one hasn't been explicitly set).
                if (CssClass == "") 
                {
                    // The class is assigned only when empty, so an explicitly set CssClass always
                    // wins. It is worked out before ReadOnly is recomputed below, so it uses the
                    // ReadOnly value as it stood on entry.
                    CssClass = UseMode.BoxCssClass(this, ReadOnly); 
                }
                
                // Create a new validator to process any invalid conditions
                BtValidator theValidator = new BtValidator(MessageCode); 
                
                // EnableRegardless of "TRUE" forces the box editable. Otherwise it is read-only
                // when the page mode says so or when it was already read-only.
                ReadOnly = ! (EnableRegardless == "TRUE") && (UseMode.IsRead(this) || ReadOnly ) ;

                if (Rows == 0) 
                {
                    // With Rows of zero the scrollbars are hidden.
                    this.Attributes.Add("style", "overflow:hidden;") ;
                }

                HtmlButton theButton = new HtmlButton();
                theButton.Attributes["OnClick"] = OnClickCode;                                 
                theButton.Attributes["Class"]   = "button";
                theButton.Style.Add("Width", ButtonWidth );
                theButton.InnerText = ButtonText ;  
                // The button is shown only if enabled, the box has text and the page is in read
                // mode, so it never appears on an empty or editable box.
                theButton.Visible = ButtonEnabled && Text != "" && UseMode.IsPageRead; 
                // Check rowformat               
                BtRowFormatBaseClass theRow = BtRowFormatBaseClass.NewBtRowFormatBaseClass(output, PanelItemType, theValidator, Legend, ExtraText, LanguageLoader.Translate(HelpText), this) ;                         
                // The row top and bottom wrap BaseRender, so this order keeps the box inside its
                // row markup.
                theRow.RenderRowTop(output);
                BaseRender(output);
                theRow.RenderRowBottom(output);
            }
            catch(Exception) 
            {                
            }
        }
    }
}
