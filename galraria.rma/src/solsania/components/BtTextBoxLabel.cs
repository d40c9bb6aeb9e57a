/*
 * Defines page field controls, most of which write their content between the top and bottom rows
 * of a BtRowFormatBaseClass wrapper. BtTextBoxLabel writes its Text as raw markup after optional
 * formatting, and BtTextBoxElapsedMins first turns a minute count into elapsed-time text.
 * BtTextBoxFileUpload and BtTextBoxHours share a render path that applies the page mode's
 * visibility, class and read-only rules and swallows any exception. BtTextBoxHours keeps seconds
 * in Text, showing them as hours and minutes and rebuilding them from two posted boxes.
 * BtTextBoxHint shows one random translated hint, using per-level hint counts that are worked out
 * once and kept in static fields.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;

namespace solsania.components {
	/// <summary>
	/// Summary description for BtLabel.
	/// </summary>
	[
	DefaultProperty( "Text" ),
	ToolboxData( "<{0}:BtLabel runat=server></{0}:BtLabel>" )
	]
	public class BtTextBoxLabel : BtTextBox {
		
		// -----------------------------------------
		/// <summary>
		/// propagated by the asp page
		/// </summary>
		private string formatString = "";
		public string FormatString {
			get { return formatString; }
			set { 		formatString = value; }
		}
		
		
		// ------------------------------------------
		
		/// <summary>
		/// TRUE will replece envirnment.newline with a break 
		/// </summary>

		private string nonHtml = "FALSE";
		/// <summary>
		/// Stored upper-cased, so "true" also turns on newline conversion.
		/// </summary>
		public string IsNonHtml {
			get { return nonHtml; }
			set { 		nonHtml = value.ToUpper(); }
		}

		// ---------------------------------------------
		protected override void Render(HtmlTextWriter output) 
		{
			
			string sMyText = this.Text;
			String newLine=Environment.NewLine;
			// always test for Visibility mode
			if ( !UseMode.IsVisible( this ) || !this.Visible  ) return;
			
			if (this.FormatString != "" ) 
			{
				// Every "{0}" is replaced by the text with a plain string replace, not
				// String.Format, so other braces stay as written. For example, "{0} kg" with Text
				// "5" gives "5 kg".
				sMyText = this.FormatString.Replace("{0}", sMyText);
			}

			if (this.IsNonHtml == "TRUE" ) 
			{
				// This runs after formatting, so newlines that come from the format string are
				// converted too.
				sMyText = sMyText.Replace (newLine,"<BR>");
			}

			
			
			// No validator is passed, since this control only displays. The help text is
			// translated before the wrapper receives it.
			BtRowFormatBaseClass formatWrapper = BtRowFormatBaseClass.NewBtRowFormatBaseClass(output,
				this.PanelItemType , null ,
				this.Legend ,
				this.ExtraText ,
				LanguageLoader.Translate(this.HelpText) , this );
			

			// add TopWrapper to Base
			formatWrapper.RenderRowTop( output ); 

			// the population of stuff
		
			output.Write(sMyText );
			
			// complete wrapping
			
			formatWrapper.RenderRowBottom( output );
		}
	}

    /// <summary>
    /// Summary description for BtLabel.
    /// </summary>
    [
    DefaultProperty( "Text" ),
    ToolboxData( "<{0}:BtLabel runat=server></{0}:BtLabel>" )
    ]
    public class BtTextBoxElapsedMins : BtTextBoxLabel {
        
        protected override void Render(HtmlTextWriter output) 
        {
            // Text is read as minutes. A value that Utils.ToInt maps to 0 shows as "nil", and any
            // other is replaced by the compact elapsed text before the label logic formats and
            // wraps it.
            int iMyText = Utils.ToInt(this.Text);
            if(iMyText == 0)this.Text  = "nil";
            else this.Text = Utils.ShowCompactElapsedTime(0, 0, iMyText);
            base.Render(output);	
        }


    }

	/// <summary>
	/// Summary description for BtTextBoxFileUpload.
	/// </summary>
	[
	DefaultProperty( "Text" ),
	ToolboxData( "<{0}:BtTextBoxHours runat=server></{0}:BtTextBoxHours>" )
	]
	public class BtTextBoxFileUpload : BtTextBox
	{
		private void RenderInsertUpdate(HtmlTextWriter output)
		{
		}


		protected override void Render(HtmlTextWriter output)
		{
			// Any exception in the block below is caught and dropped, so rendering ends quietly
			// and whatever was already written stays in the output.
			try
			{
				// always test for Visibility mode
				if ( EnableRegardless == "TRUE" && UseMode.Mode == PageMode.PageModes.UPDATE )
				{
					// never suppress
				}
				else
				{
					// These checks apply unless EnableRegardless is "TRUE" in UPDATE mode, which
					// skips both.
					if ( !UseMode.IsVisible( this ) || !this.Visible  ) return;
				}

				// ---- LOGIC PREAMBLE ---------------
				if ( UseMode.CommandIssued && UseMode.Mode == PageMode.PageModes.INSERT )
				{
					// After a command has been issued in INSERT mode, the box starts empty.
					Text = "";
				}
				// --- set style correctly ---
				if ( this.CssClass == "" ) 
					this.CssClass =  UseMode.BoxCssClass( this, ReadOnly );

				// The validator is built from MessageCode and handed to the wrapper, which places
				// it in the row.
				BtValidator NewValidator = new BtValidator( MessageCode );

				// The mode can only add read-only state, so a ReadOnly that is already true stays
				// true. The class chosen above used ReadOnly as it was before this line.
				ReadOnly = UseMode.IsRead( this ) || ReadOnly;

				BtRowFormatBaseClass formatWrapper = BtRowFormatBaseClass.NewBtRowFormatBaseClass(output,
					this.PanelItemType , NewValidator ,
					this.Legend ,
					this.ExtraText ,
					LanguageLoader.Translate(this.HelpText) , this );
				

				// add TopWrapper to Base
				formatWrapper.RenderRowTop( output ); 

				// the population of stuff

				RenderInsertUpdate( output );  
	
				// complete wrapping
			
				formatWrapper.RenderRowBottom( output );
			}
			catch {}
		}
	}

    /// <summary>
    /// Summary description for BtHintBox.
    /// </summary>
	[
	DefaultProperty( "Text" ),
	ToolboxData( "<{0}:BtTextBoxNotice runat=server></{0}:BtTextBoxNotice>" )
	]
    public class BtTextBoxHint : Label
    {
        /// <summary>
        /// -1 means not yet counted. The counts are static, so every instance shares them, and the
        /// first control to initialise fills them.
        /// </summary>
        static int maxLevel1Hints = -1;
        static int maxLevel2Hints = -1;
        static int maxLevel3Hints = -1;
        public PageMode UseMode { get { return PageContext.Mode; } }
		public PageCommon PageContext { get{ return (PageCommon) this.Page.Page; } }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Probes L1Hint_1, L1Hint_2, and so on, stopping at the first key that Translate
            // returns unchanged, which is taken as missing. With L1Hint_1 to L1Hint_3 defined, the
            // count is 3, and a gap in the numbering ends the count there.
            if (maxLevel1Hints == -1)
            {
                int num=0;
                bool foundLevel1 = true;
                while (foundLevel1)
                {
                    string s = "L1Hint_" + (num + 1).ToString();
                    if (LanguageLoader.Translate(s) == s)
                        foundLevel1 = false;
                    else
                        num++;
                }
                maxLevel1Hints = num;
            }
            // Levels 2 and 3 are counted the same way, each with its own key prefix.
            if (maxLevel2Hints == -1)
            {
                int num = 0;
                bool foundLevel2 = true;
                while (foundLevel2)
                {
                    string s = "L2Hint_" + (num + 1).ToString();
                    if (LanguageLoader.Translate(s) == s)
                        foundLevel2 = false;
                    else
                        num++;
                }
                maxLevel2Hints = num;
            }
            if (maxLevel3Hints == -1)
            {
                int num = 0;
                bool foundLevel3 = true;
                while (foundLevel3)
                {
                    string s = "L3Hint_" + (num + 1).ToString();
                    if (LanguageLoader.Translate(s) == s)
                        foundLevel3 = false;
                    else
                        num++;
                }
                maxLevel3Hints = num;
            }
            Utils.DebugTrace(Utils.Severity.Trace, "Razordesk General", "Hint Counts L1=" + maxLevel1Hints + " L2=" + maxLevel2Hints + " L3=" + maxLevel3Hints);
        }

        protected override void Render(HtmlTextWriter output) 
		{

            String newLine=Environment.NewLine;
            // The level is fixed at 1, so only the level 1 count is used when drawing.
            int level=1;
            System.Random RandomGenerator = new System.Random();
            int randNumber = 0;
            switch (level)
            {
                case 1:
                    // Convert.ToInt32 rounds rather than truncates. With 3 hints, the product in
                    // [0,3) rounds to 0 through 3, giving numbers 1 through 4. A number past the
                    // last hint, or any draw when the count is 0, gives a key that does not
                    // translate.
                    randNumber = Convert.ToInt32(RandomGenerator.NextDouble() * maxLevel1Hints) + 1;
                    break;
                case 2:
                    randNumber = Convert.ToInt32(RandomGenerator.NextDouble() * maxLevel2Hints) + 1;
                    break;
                case 3:
                    randNumber = Convert.ToInt32(RandomGenerator.NextDouble() * maxLevel3Hints) + 1;
                    break;
            }
            string hintKey = "L" + level + "Hint_" + randNumber;
            this.Width = Unit.Pixel(480);

            string hintMessage = LanguageLoader.Translate(hintKey);
            // A key that Translate returns unchanged has no hint text, and then nothing at all is
            // written.
            if (hintMessage != hintKey)
            {
                // The width fixed at 480 pixels above is written into the outer table, and the
                // hint text follows the icon as raw markup.
                this.Text = "<img width=\"24\" src=\"" + PageContext.SkinPathCommon + "/icon_help/HintIcon.gif\" align=\"left\">Hint: " + hintMessage;
                output.Write("<table cellspacing='10' cellpadding='0' width='" + this.Width + "'><tr><td>\n");
                output.Write("<table class='HintBox' class=\"" + this.CssClass + "\" width=\"100%\" cellspacing=\"0\" cellpadding=\"5\" border=\"0\">\n");
                output.Write("<tr><td>");
                output.Write(this.Text);
                output.Write("</td></tr>");
                output.Write("</table>\n");
                output.Write("</td></tr></table>");
            }
        }
    }

    /// <summary>
    /// Summary description for BtTextBoxHours.
    /// </summary>
    [
    DefaultProperty( "Text" ),
    ToolboxData( "<{0}:BtTextBoxHours runat=server></{0}:BtTextBoxHours>" )
    ]
    public class BtTextBoxHours : BtTextBox
    {

        private void RenderReadInsertUpdate( HtmlTextWriter output )
        {
            // Modes other than READ, INSERT and UPDATE write nothing between the wrapper rows.
            switch ( UseMode.Mode )
            {
                case PageMode.PageModes.READ:
                    RenderRead( output );
                    break;

                case PageMode.PageModes.INSERT:
                    // A non-numeric value starts as "0", so a new record shows 0 and 0 rather than
                    // "bad value".
                    if ( !Utils.IsNumeric( this.Text ) ) Text = "0";
                    RenderUpdate( output );
                    break;

                case PageMode.PageModes.UPDATE:
                    RenderUpdate( output );
                    break;
            }

        }

        private void RenderRead( HtmlTextWriter output )
        {
            if ( Utils.IsNumeric(this.Text) )
            {
                // Seconds become whole minutes, dropping any leftover seconds, and then split into
                // hours and remaining minutes. For example, 5430 seconds gives 90 minutes, which
                // is 1 hour and 30 minutes. Zero gives "No time charged", 3600 gives "1 Hours
                // exactly", and 900 gives "15 Minutes exactly".
                int iMins = Convert.ToInt32( this.Text ) / 60;
                int iModMin = iMins % 60;
                int iHours = iMins / 60;

                // case 00 hours 00 Mins, nothing charged
                if ( iModMin == 0 && iHours == 0 )
                    output.Write( "<span class=\"DateText\">No time charged to this ticket</span> " );

                else
                    // case 01 hours 00 Mins, only issue with hours
                    if ( iModMin == 0 && iHours != 0)
                        output.Write( "<span class=\"DateText\">" + iHours.ToString() + " Hours exactly</span> " );

                    else
                        // case 00 hours 15 Mins, only issue with minutes
                        if ( iModMin != 0 && iHours == 0)
                            output.Write( "<span class=\"DateText\">" + iModMin.ToString() + " Minutes exactly</span>" );

                        else
                        {
                            // This branch runs when both parts are non-zero, as for 5430 seconds:
                            // "1 Hours" then "30 Minutes".
                            output.Write( "<span class=\"DateText\">" + iHours.ToString() + " Hours</span>  "
                                + "<span class=\"DateText\">" + iModMin.ToString() + " Minutes</span>" );
                        }


                return;

            }
            // Reached only when Text is not numeric.
            output.Write( "bad value" );

        }

        private void RenderUpdate( HtmlTextWriter output )
        {
            if ( Utils.IsNumeric(this.Text) )
            {
                // Uses the same seconds-to-hours-and-minutes split as the read view, so 5430 fills
                // the boxes with 1 and 30.
                int iMins = Convert.ToInt32( this.Text ) / 60;
                int iModMin = iMins % 60;
                int iHours = iMins / 60;

                // the hours box posts under this control's name, the minutes box beside it
                TextBox boxMins = new TextBox();
                boxMins.ID = UniqueID + "Mins";
                boxMins.CssClass = "BoxUpdate";
                boxMins.Width = Unit.Pixel( 30 );
                boxMins.Text = iModMin.ToString();

                TextBox boxHours = new TextBox();
                boxHours.ID = UniqueID;
                boxHours.CssClass = "BoxUpdate";
                boxHours.Width = Unit.Pixel( 30 );
                boxHours.Text = iHours.ToString();
	
                boxHours.RenderControl( output );
                boxMins.RenderControl( output );

                return;
            }
            output.Write( "bad value" );



        }

        // Text holds seconds: the posted hours and minutes are read back into it
        protected override bool LoadPostData( string postDataKey, System.Collections.Specialized.NameValueCollection postCollection )
        {
            // Computes (hours*60 + minutes)*60, so posted values 1 and 30 give 5400 seconds.
            // Returning false reports no change, so no change event is raised for this control.
            Text = ( ( Utils.ToInt( postCollection[postDataKey] ) * 60 + Utils.ToInt( postCollection[postDataKey + "Mins"] ) ) * 60 ).ToString();
            return false;
        }

        protected override void Render( HtmlTextWriter output )
        {
            try
            {
                // always test for Visibility mode
                if ( EnableRegardless == "TRUE" && UseMode.Mode == PageMode.PageModes.UPDATE )
                {
                    // never suppress
                }
                else
                {
                    if ( !UseMode.IsVisible( this ) || !this.Visible  ) return;
                }

                // ---- LOGIC PREAMBLE ---------------
                if ( UseMode.CommandIssued && UseMode.Mode == PageMode.PageModes.INSERT )
                {
                    Text = "";
                }
                // --- set style correctly ---
                if ( this.CssClass == "" ) 
                    this.CssClass =  UseMode.BoxCssClass( this, ReadOnly );

                BtValidator NewValidator = new BtValidator( MessageCode );

                // Read-only can only be added here. The READ view itself is picked from the mode
                // in RenderReadInsertUpdate, not from ReadOnly.
                ReadOnly = UseMode.IsRead( this ) || ReadOnly;

                BtRowFormatBaseClass formatWrapper = BtRowFormatBaseClass.NewBtRowFormatBaseClass(output,
                    this.PanelItemType , NewValidator ,
                    this.Legend ,
                    this.ExtraText ,
                    LanguageLoader.Translate(this.HelpText) , this );
			

                // add TopWrapper to Base
                formatWrapper.RenderRowTop( output ); 

                // the population of stuff

                RenderReadInsertUpdate( output );  
	
                // complete wrapping
			
                formatWrapper.RenderRowBottom( output );
            }
            catch {}
        }
    }
}
