using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Data;
using galraria.rma.SolsaNiaClasses.JavaScript;
using System.Collections.Specialized;
using System.Data.Common;
using System.Text.RegularExpressions;
namespace solsania.components
{
	/// <summary>
	/// Date and optional time picker built from year, month, day, hour and minute drop-downs plus a
	/// popup-calendar button; the year list comes from DataSource.
	/// </summary>
	public class DateControl : WebControl, INamingContainer, IPostBackDataHandler
	{
		// display for month drop-down
		static DateControl()
		{
			ArrayList monthNames = new ArrayList();
			monthNames.Add("Jan");
			monthNames.Add("Feb");
			monthNames.Add("Mar");
			monthNames.Add("Apr");
			monthNames.Add("May");
			monthNames.Add("Jun");
			monthNames.Add("Jul");
			monthNames.Add("Aug");
			monthNames.Add("Sep");
			monthNames.Add("Oct");
			monthNames.Add("Nov");
			monthNames.Add("Dec");

			DataTable monthTable = new DataTable();
			monthTable.Columns.Add(new DataColumn("Month Name", typeof(string)));
			monthTable.Columns.Add(new DataColumn("Month Index", typeof(int)));
			for (int month=0; month<12; month++)
			{
				DataRow row = monthTable.NewRow();
				row[0] = monthNames[month];
				row[1] = month+1;
				monthTable.Rows.Add(row);
			}
			months = new DataView(monthTable);
		}
		
		// User selected values
		private int selectedYear = -1;
		private int selectedMonth = -1;
		private int selectedDay = -1;
		private int selectedHour = -1;
		private int selectedMinute = -1;

		private bool hasTime = true;

		// Drop down lists
		protected DropDownList year;
		protected DropDownList month;
		protected DropDownList day;

		protected DropDownList hour;
		protected DropDownList minute;

		// A display order for the controls
		private ArrayList ordered;
		
		// month data for drop-down
		private static DataView months;
		
		// Javascript utils
		private ClientSideJavaScript customScript; 
		
		// data for the year drop-down
		private IList dataSource;
		
		// location of the js for the calendar
		private string scriptUrl;

		// these allow us to add range bounds for selecting appropriate dates
		private DateTime lowerRange;
		private bool hasLowerRange;
		private DateTime upperRange;
		private bool hasUpperRange;
		
		// css classes for styling
		private string layoutCssClass;
		private string dropdownCssClass;
		private string buttonCssClass;

		private bool yearHasChanged;
		private bool monthHasChanged;
		private bool dayHasChanged;
		private bool hourHasChanged;
		private bool minuteHasChanged;
		

		public DateControl()
		{
			scriptUrl = "../common/calendar.asp";
			ToolTip = "Select a date or use the button to see a calendar";
			customScript = new ClientSideJavaScript("PopupCalendar");
		}
		
		protected override void OnInit(EventArgs e)
		{
			// On first load the date starts at DateTime.MinValue, which Render later shows as the
			// "TBD" year 1900.
			if (!Page.IsPostBack)
				Date = DateTime.MinValue;

			this.year = new DropDownList();
			this.year.ID = "ddlYear";
			this.month = new DropDownList();
			this.month.ID = "ddlMonth";
			this.day = new DropDownList();
			this.day.ID = "ddlDay";
			
			this.hour = new DropDownList();
			this.hour.ID = "ddlHour";
			this.minute = new DropDownList();
			this.minute.ID = "ddlMinute";
			
			month.DataSource = months;
			month.DataTextField = "Month Name";
			month.DataValueField = "Month Index";
			month.DataBind();
			
			ArrayList days = new ArrayList();
			for (int i=1; i<=31; i++)
				days.Add(i);
			day.DataSource = days;
			day.DataBind();
			
			// store references to controls for ordering purposes
			ordered = new ArrayList(3);
			ordered.Add(year);
			ordered.Add(month);
			ordered.Add(day);
			
			// add some hours
			ArrayList hours = new ArrayList(24);
			for(int i = 0; i < 24; i++)
				hours.Add(String.Format("{0:D2}", i));
			hour.DataSource = hours;
			hour.DataBind();
			
			ArrayList mins = new ArrayList(60);
			for (int i = 0; i < 60; i++)
				mins.Add(String.Format("{0:D2}", i));
			minute.DataSource = mins;
			minute.DataBind();
		}
		
		protected override void CreateChildControls()
		{
			Controls.Add(year);
			Controls.Add(month);
			Controls.Add(day);
			Controls.Add(hour);
			Controls.Add(minute);
		}
		
		protected override void OnPreRender(EventArgs e)
		{
			// add calendar js to page, if not already there
			if(!Page.IsClientScriptBlockRegistered("calendarScript"))
			{
				string js =
					"<SCRIPT LANGUAGE='JavaScript' src='{0}'></SCRIPT>";
				Page.RegisterClientScriptBlock("calendarScript", String.Format(js, scriptUrl));
			}
			// add the custom script for this control
			if(!Page.IsClientScriptBlockRegistered(String.Format("calenderCustom{0}", RemodelledID)) )
				Page.RegisterClientScriptBlock(String.Format("calenderCustom{0}", RemodelledID), GetCustomScript());
		}

		/// <summary>
		/// This method is called once by System.Web.UI.DataBinder to render single value of a repeated list.
		/// </summary>
		/// <param name="output"></param>
		protected override void Render(HtmlTextWriter output)
		{
			// maintain disabled controls when date not editable
			if (Enabled==false)
			{
				year.Enabled=false;
				month.Enabled=false;
				day.Enabled=false;
				if (hasTime)
				{
					hour.Enabled=false;
					minute.Enabled=false;
				}
			}

			// seed the disabled lists
            {
                // Any year below 1900, including the unset -1, becomes 1900, the "TBD" entry.
                if (selectedYear < 1900)
                    selectedYear = 1900;
                // Added on every render, after the year list has been bound.
                year.Items.Add(new ListItem("TBD", "1900"));

                // make sure we are in range
                if (selectedYear >= 0)
                {
                    string selYear = Convert.ToString(selectedYear);

                    bool f_notExists = true;
                    foreach (ListItem o in year.Items)
                    {
                        if (o.Value == selYear)
                        {
                            year.SelectedValue = selYear;
                            f_notExists = false;
                        }
                    }
                    // A year outside the bound list is added so the selection can still be shown.
                    if (f_notExists)
                    {
                        year.Items.Add(new ListItem(selYear, selYear));
                        year.SelectedValue = selYear;
                    }
                }
            }
			if ( selectedMonth >= 0)
				month.SelectedIndex = selectedMonth - 1;
			if (selectedDay >= 0)
				day.SelectedIndex = selectedDay - 1;
			if (selectedHour >= 0)
				hour.SelectedIndex = selectedHour;
			if (selectedMinute >= 0)
				minute.SelectedIndex = selectedMinute;
		
			
			// The span's ID is the one passed to Calendar.show and used in the populateCalendar
			// function name from the custom script.
			output.Write(String.Format("<span popupcalendar=true ID='{0}' ONSELECTED='populateCalendar_{0}()'>", RemodelledID));
			output.Write(String.Format("<table cellspacing='0' cellpadding='0' border='0' Title='{0}' Class='{1}'>", ToolTip, layoutCssClass==null ? "" : layoutCssClass));
			output.Write("<TR>");
			foreach(DropDownList d in ordered)
			{
				output.Write("<TD>");
				d.CssClass = dropdownCssClass==null ? "" : dropdownCssClass;
				// The year list's outer name is this control's UniqueID, the key LoadPostData reads the year from.
				if (d == year)
					output.AddAttribute(HtmlTextWriterAttribute.Name, this.UniqueID);
				d.RenderControl(output);
				output.Write("</TD>");
			}
			if (hasTime)
			{
				output.Write("<TD width='2px'>&nbsp;</TD><TD>");
				hour.Enabled = Enabled;
				hour.CssClass = dropdownCssClass==null ? "" : dropdownCssClass;
				hour.RenderControl(output);
				output.Write("</TD>");
				output.Write("<TD>");
				minute.Enabled = Enabled;
				minute.CssClass = dropdownCssClass==null ? "" : dropdownCssClass;
				minute.RenderControl(output);
				output.Write("</TD>");
			}
		
			// render the calendar button
			if (!Enabled )
			{
				output.Write("<td>&nbsp;</td>");
			}
			else
			{
				output.Write( 
					String.Format("<TD><input type='button' value='...' onclick='return Calendar.show(\"{0}\")' Class='{1}'></TD>",
					RemodelledID, buttonCssClass==null ? "" : buttonCssClass) );
			}
			output.Write("</TR></table></span>");
		}
		
		public void RenderControl(HtmlTextWriter output)	
		{
			Render(output);
		}


		#region Public interface

		/// <summary>
		/// The start of the range of selectable years
		/// </summary>
		public IList DataSource
		{
			get
			{
				return dataSource;
			}
			set
			{
				dataSource = value;
			}
		}
		
		public override void DataBind()
		{
			if (dataSource != null)
			{
				year.DataSource = dataSource;
				year.DataBind();
			
			}
		}

		/// <summary>
		/// Boolean flag to determine if all the entered values for the date are valid
		/// </summary>
		public bool IsValid
		{
			get
			{
				bool valid = true;
				try
				{
					// validate selections
					if (year.SelectedIndex < 0) return false;
					if (month.SelectedIndex < 0) return false;
					if (day.SelectedIndex < 0) return false;
					
					// check for range restrictions
					DateTime testDate = new DateTime(Year, Month, Day);
					if (hasLowerRange && testDate < lowerRange) return false;
					if (hasUpperRange && testDate > upperRange) return false;
				}
				catch
				{
					valid = false;
				}
				return valid;
			}
		}
		
		
		/// <summary>
		/// The order the calendar controls should be listed in
		/// </summary>
		public string DisplayOrder
		{
			get
			{
				// decide on display order
				if (ordered[0].Equals(year))
				{
					if (ordered[1].Equals(month))
						return "YMD";
					else
						return "YDM";
				}
				else if (ordered[0].Equals(month))
				{
					if (ordered[1].Equals(year))
						return "MYD";				
					else
						return "MDY";
				}
				else if (ordered[0].Equals(day))
				{
					if (ordered[1].Equals(month))
						return "DMY";
					else
						return "DYM";
				}
				else
					return "YMD";
			}
			// Only DMY, MDY and YDM change the order; "DMY" reverses the current order, which
			// gives DMY only when it was still YMD. Any other value leaves the order unchanged.
			set
			{
				// now adjust as required
				if (value.ToUpper() == "DMY")
					ordered.Reverse();
				if (value.ToUpper() == "MDY")
				{
					ordered.Clear();
					ordered.Add(month);
					ordered.Add(day);
					ordered.Add(year);
				}
				if (value.ToUpper() == "YDM")
				{
					ordered.Clear();
					ordered.Add(year);
					ordered.Add(day);
					ordered.Add(month);
				}
			}
		}

		/// <summary>
		/// The selected year
		/// </summary>
		public int Year
		{
			get
			{
				return selectedYear;
			}
			set
			{
				selectedYear = value;
			}
		}
		
		/// <summary>
		/// The selected day of the month
		/// </summary>
		public int Day
		{
			// The getter reads the drop-down while the setter stores a pending value applied at
			// Render, so a set value is not returned until rendered.
			get
			{
				return Convert.ToInt32(day.SelectedValue);
			}
			set
			{
				selectedDay = value;
			}
		}
		
		/// <summary>
		/// The selected month
		/// </summary>
		public int Month
		{
			get
			{
				return Convert.ToInt32(month.SelectedValue);
			}
			set
			{
				selectedMonth = value;
			}
		}

		public int Hour
		{
			get
			{
				return Convert.ToInt32(hour.SelectedValue);
			}
			set
			{
				selectedHour = value;
			}
		}
		public int Minute
		{
			get
			{
				return Convert.ToInt32(minute.SelectedValue);
			}
			set
			{
				selectedMinute = value;
			}
		}

		/// <summary>
		/// The selected day, as a DateTime
		/// </summary>
		public DateTime Date
		{
			// Returns DateTime.MinValue when the selection is not valid; the year comes from the
			// stored value while the other parts come from the lists.
			get
			{
				if (!IsValid)
					return DateTime.MinValue;
				if (hasTime)
					return new DateTime(Convert.ToInt32(selectedYear), Convert.ToInt32(month.SelectedValue), Convert.ToInt32(day.SelectedValue), Convert.ToInt32(hour.SelectedValue), Convert.ToInt32(minute.SelectedValue), 0);
				else
					return new DateTime(Convert.ToInt32(selectedYear), Convert.ToInt32(month.SelectedValue), Convert.ToInt32(day.SelectedValue));
			}
			set
			{
				selectedYear = value.Year;
				selectedMonth = value.Month;
				selectedDay = value.Day;
				// With HasTime false the hour and minute are left as they were.
				if (hasTime)
				{
					selectedHour = value.Hour;
					selectedMinute = value.Minute;
				}
			}
		}
	
		/// <summary>
		/// The lower bound of select-able dates
		/// </summary>
		public DateTime LowerBound
		{
			get
			{
				return lowerRange;
			}
			set
			{
				// Setting either bound also turns on its check; it cannot be turned off again.
				lowerRange = value;
				hasLowerRange = true;
			}
		}
		
		/// <summary>
		/// The upper bound of select-able dates
		/// </summary>
		public DateTime UpperBound
		{
			get
			{
				return upperRange;
			}
			set
			{
				upperRange = value;
				hasUpperRange = true;
			}
		}
		
		/// <summary>
		/// Name of the selected month
		/// </summary>
		public string MonthName
		{
			get
			{
				return months[month.SelectedIndex]["Month Name"] as string;
			}
		}
		
		/// <summary>
		/// The usl of the date scipt for the control to represent
		/// </summary>
		public string CalendarScriptUrl
		{
			get
			{
				return scriptUrl;
			}
			set
			{
				scriptUrl = value;
			}
		}
		#endregion
	
		#region private stuff


		/// <summary>
		/// Slightly tweak the ID so it doesn't clash with dropdowns
		/// </summary>
		private string RemodelledID
		{
			get
			{
				return this.UniqueID + "_calSpan";
			}
		}


		/// <summary>
		/// Set the CSS class used for the overall table that the controls are rendered into
		/// </summary>
		public string LayoutCssClass
		{
			set
			{
				layoutCssClass = value;
			}
		}

		/// <summary>
		/// Set the CSS class used for the subordinate drop-downs
		/// </summary>
		public string DropDownCssClass
		{
			set
			{
				dropdownCssClass = value;
			}
		}

		/// <summary>
		/// Set the CSS class used for the calendar watch button
		/// </summary>
		public string ButtonCssClass
		{
			set
			{
				buttonCssClass = value;
			}
		}

		public bool HasTime
		{
			get
			{
				return hasTime;
			}
			set
			{
				hasTime = value;
			}
		}
		
		/// <summary>
		/// Populate the jscript template adorned to the event handler
		/// </summary>
		/// <returns>The populated jscript template</returns>
		private string GetCustomScript()
		{
			customScript["YEAR_DROP_DOWN_ID"] = year.ClientID;
			customScript["MONTH_DROP_DOWN_ID"] = month.UniqueID;
			customScript["DAY_DROP_DOWN_ID"] = day.UniqueID;
			if (hasLowerRange)
			{
				// JavaScript Date months start at 0, so the month is written one lower.
				object[] bound1 = { lowerRange.Year, lowerRange.Month - 1, lowerRange.Day };
				// The key is the template text "var lD=null;", which is swapped for the bound's
				// Date value.
				customScript["var lD=null;"] = String.Format("var lD=new Date({0},{1},{2});", bound1);
			}
			if (hasUpperRange)
			{
				object[] bound2 = {upperRange.Year, upperRange.Month - 1, upperRange.Day};
				customScript["var uD=null;"] = String.Format("var uD=new Date({0},{1},{2});", bound2);
			}
			// must use an invariant identifier for the control - always the same
			customScript["NAME"] = RemodelledID;
			return customScript.ToString();
		}
		#endregion


        /// <summary>
        /// Used to keep track of what has changed in this control
        /// </summary>
        /// <returns></returns>
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // The child lists post under names made from this control's key plus the child ID; the
            // "." in the pattern matches any separator.
            Regex monthField = new Regex(Regex.Escape(postDataKey) + ".ddlMonth");
            Regex dayField = new Regex(Regex.Escape(postDataKey) + ".ddlDay");
            Regex hourField = new Regex(Regex.Escape(postDataKey) + ".ddlHour");
            Regex minField = new Regex(Regex.Escape(postDataKey) + ".ddlMinute");
            string realKeyName = "";
            string realDayKeyName = "";
            string realHourKeyName = "";
            string realMinKeyName = "";
            foreach (string theField in postCollection.Keys)
            {
                if (monthField.IsMatch(theField))
                    realKeyName = theField;
                else if (dayField.IsMatch(theField))
                    realDayKeyName = theField;
                else if (hourField.IsMatch(theField))
                    realHourKeyName = theField;
                else if (minField.IsMatch(theField))
                    realMinKeyName = theField;
            }
            // check for changed year
            int newYear = Convert.ToInt32(postCollection[postDataKey]);

            yearHasChanged = !(Convert.ToInt32(year.SelectedValue) == newYear);  
            Year = newYear;
            //check for changed month
            int newMonth = Convert.ToInt32(postCollection[realKeyName]);
            monthHasChanged = !(Convert.ToInt32(month.SelectedValue) == newMonth);
            if(monthHasChanged)
                Month = newMonth;
            // check for changed day
            int newDay = Convert.ToInt32(postCollection[realDayKeyName]);
            dayHasChanged = !(Convert.ToInt32(day.SelectedValue) == newDay);
            if(dayHasChanged)
                Day = newDay;

            // check for changed hour
            int newHour = Convert.ToInt32(postCollection[realHourKeyName]);
            hourHasChanged = !(Convert.ToInt32(hour.SelectedValue) == newHour);
            if(hourHasChanged)
                Hour = newHour;

            // check for changed minute
            int newMin = Convert.ToInt32(postCollection[realMinKeyName]);
            minuteHasChanged = !(Convert.ToInt32(minute.SelectedValue) == newMin);
            if(minuteHasChanged)
                Minute = newMin;

            // check for any changes
            return yearHasChanged || monthHasChanged || dayHasChanged || hourHasChanged || minuteHasChanged;

        }

        public void RaisePostDataChangedEvent()
        {
        }
	}
}
