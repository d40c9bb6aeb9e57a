/*
 * Renders a support billing report for each customer site the current login can see, either as
 * HTML through Render or as a PDF through RenderPDF. Both walk the customer list, keep the sites
 * that pass the Organisation and Customer constraints, load that site's billing rows and group
 * them by ticket number. Effort is summed by priority code into instance fields at ticket, site
 * and overall level. In the HTML path the grid's ItemDataBound handler does the summing during
 * DataBind, so counters are reset before binding and read only after it; the PDF path sums inline
 * while building table rows.
 */
using System.ComponentModel;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Data;
using System.Data.Common;
using iTextSharp.text;
using iTextSharp.text.pdf;
using galraria.rma;

namespace solsania.components
{
	/// <summary>
	/// Render a billing report based on logged user activity.
	/// Output is divided into tickets ( TT# ) where each note
	/// added prompts us to ask how much effort was required from the 
	/// support team.
	/// </summary>
	[DefaultProperty("Text"), 
	ToolboxData("<{0}:BtReportBillingBreakdown runat=server></{0}:BtReportBillingBreakdown>")]
	public class BtReportBillingBreakdown : BtReportBaseClass
	{
		/// <summary>
		/// Effort summed for the current ticket, one field per priority code "10", "20" and "30";
		/// in the PDF path these are reset only after each site, so there they hold the whole
		/// site's total.
		/// </summary>
		private int TicketHoursPriority10;
		private int TicketHoursPriority20;
		private int TicketHoursPriority30;
		/// <summary>
		/// Effort summed for the current site, zeroed at the start of each HTML site report.
		/// </summary>
		private int SubHoursPriority10;
		private int SubHoursPriority20;
		private int SubHoursPriority30;
		/// <summary>
		/// Effort summed over every site in one rendering; no code here resets these.
		/// </summary>
		private int GrandTicketHoursPriority10;
		private int GrandTicketHoursPriority20;
		private int GrandTicketHoursPriority30;

		/// <summary>
		/// Opens the user database, reads the customer list inside a transaction and renders each
		/// matching site. Any exception is written into the HTTP response with its stack trace
		/// instead of propagating, so a failure part way leaves the sites already written on the
		/// page.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			try
			{
				UserDatabase user = new UserDatabase();
				user.OpenDatabase();
				IDbTransaction trans = user.BeginTransaction();
				IDataReader reader = user.GetCustomerList(Utils.CurrentLogin , 0 );

				// A constraint value of "0" means no filtering at that level.
				String orgConstraint = this.Organisation.ToString();
				String siteConstraint = this.Customer.ToString();

				foreach ( DbDataRecord rec in reader as IEnumerable )
				{
					String oid = rec["CLIENT_ID"].ToString();
					String sid = rec["SITE_ID"].ToString();
					// A site is kept when the organisation constraint is "0", whatever the site
					// constraint is. Otherwise CLIENT_ID must pass Utils.Contains against the
					// organisation constraint, and unless the site constraint is "0", SITE_ID must
					// pass Utils.Contains and be numeric. E.g. org "0" with site "7" keeps every
					// site, while org "3" with site "0" keeps every site of the clients that
					// match.
					if ( orgConstraint=="0" || ( Utils.Contains(oid , orgConstraint) && ( siteConstraint=="0" || ( Utils.Contains(sid , siteConstraint) && Utils.IsNumeric(sid)) )))
					{
						BillingReportForOrganisation(output , rec);
					}
				}

				// The reader is closed before the commit and the database is closed last; all
				// three steps are skipped when an exception reaches the catch.
				reader.Close();
				trans.Commit();
				user.CloseDatabase();
			}
			catch (Exception e)
			{
				HttpContext.Current.Response.Write("BtChartBaseClass ERROR - " + e.Message + "<br>" + e.StackTrace );
			}
		}

		//
		// Renders the billing report for one customer site.
		//
		private void BillingReportForOrganisation(HtmlTextWriter output, DbDataRecord rec)
		{
			// Site totals restart here so the overall table for this site counts only its own
			// rows; ticket totals are zeroed per ticket further down.
			SubHoursPriority10=0;
			SubHoursPriority20=0;
			SubHoursPriority30=0;

			// A non-numeric id throws here, and Render's catch then ends the whole loop.
			int oid = Convert.ToInt32(rec["CLIENT_ID"].ToString()); 
			int sid = Convert.ToInt32(rec["SITE_ID"].ToString());

			TicketDatabase ticketDatabase = new TicketDatabase();
			ticketDatabase.OpenDatabase();
			try
			{
			
			// Loads this site's billing rows for the report's date range.
			DataView results = ticketDatabase.ReportBillingBreakdown(Utils.CurrentLogin , this.StartDate , this.EndDate , oid.ToString() , sid.ToString() , 0 , "MONTH" );
			// A null view is turned into an exception so the finally still closes the ticket
			// database and the caller's catch reports the message.
			if (results==null)
			{
				throw new Exception("Access Log Results is null");
			}

			int rowCount = results.Count;
			// A site with no billing rows produces no output at all, not even its header.
			if (rowCount>0)
			{
				// One Literal is reused for every block of markup: its Text is replaced and then
				// rendered each time. Site and client names are HTML-encoded before being placed
				// in the markup.
				Literal pageHeaderText = new Literal();
				pageHeaderText.Text = "<span class='ReportHeader'>&nbsp;Support billing report for <u>" + HttpUtility.HtmlEncode(rec["SITE_NAME"].ToString()) + "</u>&nbsp;&nbsp;" + "<br>&nbsp;<font size='1'>" + HttpUtility.HtmlEncode(rec["CLIENT_NAME"].ToString()) + " between " + StartDate.ToLongDateString() + " to " + EndDate.ToLongDateString() +"</font>&nbsp;&nbsp;</span>" ;
				pageHeaderText.RenderControl( output );

				if (HasOption("LETTERHEAD"))
				{
					this.GenerateLetterhead(output , oid , sid );
				}

				// Tickets are found by comparing each TICKET_NO with the previous row's, so a
				// ticket is rendered once per run of consecutive rows; if a ticket's rows are not
				// adjacent in the view, it is rendered again.
				String ticketCheck = "";
				foreach ( DataRowView row in results )
				{
					String ticketNo = row["TICKET_NO"].ToString();
					if (ticketNo!=ticketCheck)
					{
						ticketCheck=ticketNo;
						int tno = Convert.ToInt32(ticketNo);

						pageHeaderText.Text = "<span class='ReportSubHeader'>Ticket <b>" + tno + "</b>&nbsp;&nbsp;" + HttpUtility.HtmlEncode(row["ABSTRACT"].ToString()) + " <font size=1>opened by</font> " + HttpUtility.HtmlEncode(row["AUTHOR_FORENAMES"].ToString()) + " " + HttpUtility.HtmlEncode(row["AUTHOR_LAST_NAME"].ToString()) + " </span><br>" ;
						pageHeaderText.RenderControl( output );

						// These must be zeroed before DataBind, because the ItemDataBound handler
						// adds to them while binding.
						TicketHoursPriority10=0;
						TicketHoursPriority20=0;
						TicketHoursPriority30=0;

						BtReportDataGrid gridBillingBreakdown = new BtReportDataGrid();
						gridBillingBreakdown.BorderWidth = 1;
						gridBillingBreakdown.CellPadding=3;
						gridBillingBreakdown.GridLines = GridLines.Horizontal;
						gridBillingBreakdown.BorderColor = System.Drawing.Color.Gray;
						gridBillingBreakdown.ShowHeader=false;
						gridBillingBreakdown.HeaderStyle.CssClass = "ReportColumnHeader";
						gridBillingBreakdown.ItemStyle.CssClass = "ReportColumnItem";

						// Limits the view to this ticket's rows so the grid shows only its notes;
						// e.g. ticket 42 gives the filter "TICKET_NO=42". Clearing the filter
						// after rendering restores the full row set for the outer loop.
						results.RowFilter = "TICKET_NO=" + tno;
						gridBillingBreakdown.DataSource = results;
						gridBillingBreakdown.AutoGenerateColumns = false;
						// Column order fixes the cell indexes used by
						// gridBillingBreakdown_ItemDataBound: 2 is Sev, 3 Summary, 4 Tier2 and 5
						// Effort.
						gridBillingBreakdown.Columns.Add (new BtReportBoundColumn("DATE_NOTE_ADDED"  , "Y/M/D"  , 70, "{0:yyyy/MM/dd}" ) );
						gridBillingBreakdown.Columns.Add (new BtReportBoundColumn("TICKET_NO"  , "TT#"  , 40 ) );
						gridBillingBreakdown.Columns.Add (new BtReportBoundColumn("PRIORITY_WHEN_NOTED"  , "Sev"  , 30 ) );
						gridBillingBreakdown.Columns.Add (new BtReportBoundColumn("NOTE_TEXT" , "Summary" , 320 ) );
						gridBillingBreakdown.Columns.Add (new BtReportBoundColumn("CUSTOMER_SITE" , "Tier2" , 170 ) );
						gridBillingBreakdown.Columns.Add (new BtReportBoundColumn("HRS_EFFORT_TO_ADD" , "Effort" , 90 ) );

						// Binding raises ItemDataBound once per row, which rewrites the cells and
						// adds that row's effort to the ticket, site and overall counters.
						gridBillingBreakdown.ItemDataBound += new DataGridItemEventHandler(gridBillingBreakdown_ItemDataBound);
						gridBillingBreakdown.DataBind();
						gridBillingBreakdown.RenderControl( output );
						results.RowFilter = "";

						// The per-ticket subtotal line is written only when the grid holds more
						// than one item, so a ticket with a single note gets no subtotal.
						if (gridBillingBreakdown.Items.Count>1)
						{
							pageHeaderText.Text = "<div align='left' class='ReportColumnFooter'>Sub totals for Ticket " + tno + " Low : <b>" + FormatHHMM(TicketHoursPriority10) + "</b>&nbsp;&nbsp; Medium: <b>" + FormatHHMM(TicketHoursPriority20) + "</b>&nbsp;&nbsp; High: <b>" + FormatHHMM(TicketHoursPriority30) + "</b>&nbsp;&nbsp; (sub total <b>" + FormatHHMM(TicketHoursPriority10 + TicketHoursPriority20 + TicketHoursPriority30) + "</b>) </div>" ;
							pageHeaderText.RenderControl( output );
						}
					}
				}
				// Overall customer totals.
				
				pageHeaderText.Text = "<br><div align='right'><table class='ReportFooter' cellspacing='0' cellpadding='3'><tr><td colspan='2' bgcolor='slategray'><b>Overall total for " + HttpUtility.HtmlEncode(rec["SITE_NAME"].ToString()) + "</b></td></tr>\n<tr><td>Time charged to Low Priority tickets: <b></td><td align='right'>"  + FormatHHMM(SubHoursPriority10) + "</b></td></tr>\n<tr><td>Time charged to Medium Priority tickets: <b></td><td align='right'>" +  FormatHHMM(SubHoursPriority20) + "</b></td></tr>\n<tr><td>Time charged to High Priority tickets: <b></td><td align='right'>"  + FormatHHMM(SubHoursPriority30) + "</b></td></tr>\n<tr><td>Grand total</td><td align='right'><b>"  + FormatHHMM(SubHoursPriority10+SubHoursPriority20+SubHoursPriority30) + "</b></td></tr></table></div><br>";
				// Writes the site's overall table from the site counters, which the handler summed
				// across all of this site's tickets.
				pageHeaderText.RenderControl( output );

				pageHeaderText.Text="<br>" ;
				pageHeaderText.RenderControl( output );
			}
			}
			finally
			{
				// Closing in finally releases the ticket database even when the query or rendering
				// throws.
				ticketDatabase.CloseDatabase();
			}
		}

		/// <summary>
		/// Runs for each grid item during DataBind. Header, separator and footer items carry no
		/// data row, so they are skipped. Any exception in the body is swallowed: a row whose
		/// effort can't be converted keeps the cells set so far and adds nothing to any total.
		/// </summary>
		private void gridBillingBreakdown_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			switch(e.Item.ItemType) 
			{
				case ListItemType.Header:
				case ListItemType.Separator:
				case ListItemType.Footer:
					return;
				default:
					break;
			}
		
			try
			{
				DataRowView row = (DataRowView) e.Item.DataItem;

				String noteText = row.Row["NOTE_TEXT"].ToString();
				// An empty value leaves the bound column's own cell text in place.
				if (noteText.Length>0)
				{
					e.Item.Cells[3].Text = HttpUtility.HtmlEncode(noteText);
				}
				String customerSite = row.Row["CUSTOMER_SITE"].ToString();
				if (customerSite.Length>0)
				{
					e.Item.Cells[4].Text = HttpUtility.HtmlEncode(customerSite);
				}

				String effortNotifierAsString = row.Row["PRIORITY_WHEN_NOTED"].ToString();
				String effortAsString = row.Row["HRS_EFFORT_TO_ADD"].ToString();
				// An empty or non-numeric effort throws here, and the catch below absorbs it.
				int effort = Convert.ToInt32(effortAsString);

				DataGridItem item = e.Item;
				item.Cells[5].Text = FormatHHMM(effort);

				// The priority code picks the row colour, the short label and which counters grow:
				// "10" is Low, "20" Med and "30" Hi. E.g. a "20" row with effort 90 adds 90 to
				// TicketHoursPriority20, SubHoursPriority20 and GrandTicketHoursPriority20.
				switch(effortNotifierAsString)
				{
					case "10":
						item.BackColor=System.Drawing.Color.FromArgb(212 , 255 , 212 );
						TicketHoursPriority10+=effort;
						SubHoursPriority10+=effort;
						GrandTicketHoursPriority10+=effort;
						item.Cells[2].Text="Low";
						break;

					case "20":
						item.BackColor=System.Drawing.Color.FromArgb(255 , 255 , 168 );
						TicketHoursPriority20+=effort;
						SubHoursPriority20+=effort;
						GrandTicketHoursPriority20+=effort;
						item.Cells[2].Text="Med";
						break;

					case "30":
						item.BackColor=System.Drawing.Color.FromArgb(255 , 212 , 212 );
						TicketHoursPriority30+=effort;
						SubHoursPriority30+=effort;
						GrandTicketHoursPriority30+=effort;
						item.Cells[2].Text="Hi";
						break;

					// Any other code is labelled "?" and keeps the grid's default row colour.
					default:
						TicketHoursPriority10+=effort;
						GrandTicketHoursPriority10+=effort;
						item.Cells[2].Text="?";
						break;
				}
						
			}
			catch(Exception)
			{
			}
		}

		//
		// Renders the billing breakdown as a PDF document.
		//
		public void RenderPDF(System.IO.Stream output)
		{
			//
			// Setup pdf fonts and colour.
			Paragraph gap = new Paragraph();
			// One gap paragraph is reused to add vertical space between document parts.
			gap.SpacingAfter = 5f;

			Color boxFillColor = new Color(29 , 118 , 89 );

			// White fonts are for text on the dark fills; footerFont is black and is used for the
			// note rows and empty spacer cells.
			Font headerFont = new Font(iTextSharp.text.Font.HELVETICA, 12,iTextSharp.text.Font.NORMAL, new Color(255,255,255));
			Font pageHeaderFont = new Font(iTextSharp.text.Font.HELVETICA, 16,iTextSharp.text.Font.BOLD, new Color(255,255,255));

			Color chunkBoxFill = new Color(51 , 102 , 0 );
			Color tableBoxFill = new Color(159 , 232 , 208 );
			Font bodyFont = new Font(iTextSharp.text.Font.HELVETICA, 10,iTextSharp.text.Font.NORMAL, new Color(255,255,255));
			Font boldBodyFont = new Font(iTextSharp.text.Font.HELVETICA, 10,iTextSharp.text.Font.BOLD, new Color(255,255,255));
			Color noFill = new Color(System.Drawing.Color.Transparent);
			Font footerFont = new Font(iTextSharp.text.Font.HELVETICA, 8,iTextSharp.text.Font.NORMAL, new Color(System.Drawing.Color.Black));

			// A4 landscape; width is the printable width between the margins, and every column
			// width below is scaled from it.
			Document document = new Document(PageSize.A4.Rotate());
			float width = document.PageSize.Width-document.LeftMargin-document.RightMargin;


			// Setup overall document.
			PdfWriter writer = PdfWriter.GetInstance(document, output);
			// Opening the document and adding the title happen outside the try, so a failure here
			// reaches the caller instead of the response.
			document.Open();
			document.Add( new Paragraph( "Billing Breakdown by Organisation") );
			document.Add( gap );
			
			try
			{
				UserDatabase user = new UserDatabase();
				user.OpenDatabase();
				IDbTransaction trans = user.BeginTransaction();
				IDataReader reader = user.GetCustomerList(Utils.CurrentLogin , 0 );

				String orgConstraint = this.Organisation.ToString();
				String siteConstraint = this.Customer.ToString();

				foreach ( DbDataRecord rec in reader as IEnumerable )
				{
					String oid = rec["CLIENT_ID"].ToString();
					String sid = rec["SITE_ID"].ToString();
					// Same site filter as in Render.
					if ( orgConstraint=="0" || ( Utils.Contains(oid , orgConstraint) && ( siteConstraint=="0" || ( Utils.Contains(sid , siteConstraint) && Utils.IsNumeric(sid)) )))
					{
						#region Generate page billing report for each organisation
						int clientid = Convert.ToInt32(rec["CLIENT_ID"].ToString()); 
						int siteid = Convert.ToInt32(rec["SITE_ID"].ToString());

						TicketDatabase ticketDatabase = null;
						// Each site gets its own ticket database connection and its own catch, so
						// a failure on one site drops only that site's report.
						try
						{
							ticketDatabase = new TicketDatabase();
							ticketDatabase.OpenDatabase();
			
							DataView results = ticketDatabase.ReportBillingBreakdown(Utils.CurrentLogin , StartDate , EndDate , clientid.ToString() , siteid.ToString() , 0 , "MONTH" );
							if (results==null)
							{
								throw new Exception("Access Log Results is null");
							}

							int rowCount = results.Count;
							if (rowCount>0)
							{
								Chunk[] chunks = new Chunk[2];
								chunks[0] = new Chunk( "Support schedule for " , headerFont );
								chunks[1] = new Chunk( rec["SITE_NAME"].ToString() , pageHeaderFont );

								Chunk[] subChunks = new Chunk[2];
								subChunks[0] = new Chunk( rec["CLIENT_NAME"].ToString() , boldBodyFont );
								subChunks[1] = new Chunk(" between " + StartDate.ToLongDateString() + " to " + EndDate.ToLongDateString() , bodyFont);

								//
								// Each step in the layout finds a new single
								// cell and then adds the thing to the main container
								//
								PdfPTable spreadsheet = new PdfPTable(6);
								// Column widths are shares of 650 (70+40+40+280+140+80), scaled to
								// the printable width; e.g. with a width of 780 the date column is
								// 70*780/650 = 84 points.
								spreadsheet.SetWidthPercentage(new float[]{70f*width/650 , 40f*width/650 , 40f*width/650 , 280f*width/650 , 140f*width/650, 80f*width/650 },document.PageSize);
			
								// The heading cells span all six columns, so each fills a whole
								// row.
								PdfPCell headingCell = MakeCell(chunks , boxFillColor );
								headingCell.Colspan=6;
								spreadsheet.AddCell( headingCell );

								PdfPCell headingCell1 = MakeCell(subChunks , boxFillColor );
								headingCell1.Colspan=6;
								spreadsheet.AddCell( headingCell1 );

								if ( HasOption("LETTERHEAD") )
								{
									GenerateLetterhead(spreadsheet , clientid , siteid );
								}

								String ticketCheck = "";
								int tno=0;
								foreach ( DataRowView row in results )
								{
									String ticketNo = row["TICKET_NO"].ToString();
									// Same grouping as the HTML path: a new ticket starts when
									// TICKET_NO differs from the previous row.
									if (ticketNo!=ticketCheck)
									{
										ticketCheck=ticketNo;
										tno = Convert.ToInt32(ticketNo);

										Chunk[]ch = new Chunk[5];
										Font boldFont=FontFactory.GetFont("HEVETICA" , 12, iTextSharp.text.Font.NORMAL , new Color(0,0,0));
										ch[0] = new Chunk( "Ticket ",  boldFont );
										ch[1] = new Chunk( tno + " " ,  FontFactory.GetFont("HELVETICA" , 12, iTextSharp.text.Font.BOLD , new Color(0,0,0)) );
										ch[2] = new Chunk( row["ABSTRACT"].ToString(),  boldFont );
										ch[3] = new Chunk( " opened by " + row["AUTHOR_FORENAMES"].ToString(),  FontFactory.GetFont("HELVETICA" , 8, iTextSharp.text.Font.BOLD , new Color(0,0,0)));
										ch[4] = new Chunk( " " + row["AUTHOR_LAST_NAME"].ToString(),  boldFont );
										PdfPCell subheading = MakeCell(ch , tableBoxFill );
										subheading.Colspan=6;
										spreadsheet.AddCell( subheading );

										// With the view filtered to one ticket, each note adds six
										// cells, filling exactly one row of the six-column table.
										results.RowFilter = "TICKET_NO=" + tno;
										foreach ( DataRowView onerow in results )
										{
											Color cellBack = new Color(System.Drawing.Color.White );

											String effortNotifierAsString = onerow["PRIORITY_WHEN_NOTED"].ToString();
											// The label defaults to "Low" so code "10" needs no
											// assignment; an unknown code becomes "?" on a white
											// background.
											String text = "Low";
											int effort = Convert.ToInt32(onerow["HRS_EFFORT_TO_ADD"]);

											switch(effortNotifierAsString)
											{
												case "10":
													cellBack = Color.WHITE;
													TicketHoursPriority10+=effort;
													SubHoursPriority10+=effort;
													GrandTicketHoursPriority10+=effort;
													break;

												case "20":
													cellBack = Color.PINK;
													TicketHoursPriority20+=effort;
													SubHoursPriority20+=effort;
													GrandTicketHoursPriority20+=effort;
													text ="Med";
													break;

												case "30":
													cellBack = Color.YELLOW;
													TicketHoursPriority30+=effort;
													SubHoursPriority30+=effort;
													GrandTicketHoursPriority30+=effort;
													text ="Hi";
													break;

												default:
													TicketHoursPriority10+=effort;
													GrandTicketHoursPriority10+=effort;
													text="?";
													break;
											}

											// DATE_NOTE_ADDED must convert to a DateTime; a
											// failure jumps to the per-site catch.
											DateTime rowdate = Convert.ToDateTime(onerow["DATE_NOTE_ADDED"]);
											spreadsheet.AddCell( MakeCell( rowdate.ToShortDateString() , cellBack , footerFont ) );
											spreadsheet.AddCell( MakeCell( Convert.ToString(onerow["TICKET_NO"]) , cellBack , footerFont  ) );
											spreadsheet.AddCell( MakeCell( text , cellBack , footerFont ) );
											spreadsheet.AddCell( MakeCell((onerow["NOTE_TEXT"]).ToString() , cellBack , footerFont ) );
											spreadsheet.AddCell( MakeCell((onerow["CUSTOMER_SITE"]).ToString() , cellBack , footerFont ) );
											spreadsheet.AddCell( MakeCell(FormatHHMM(effort) , cellBack , footerFont ) );
										}
										results.RowFilter = "";
									}
								}
								// The table is added only after every ticket is in, so a failure
								// part way through adds nothing for this site.
								document.Add( spreadsheet );
								document.Add( gap );

								PdfPTable subtotaltable = new PdfPTable(3);
								// These widths also add up to 650. The first column holds only
								// empty borderless cells, which push the totals to the right.
								subtotaltable.SetWidthPercentage(new float[]{325f*width/650, 245f*width/650, 80f*width/650 },document.PageSize);
								Color totalFill = new Color(51,102,102);
								Color totalHeadingFill = new Color(System.Drawing.Color.SlateGray);

								subtotaltable.AddCell( MakeCell("" , noFill , footerFont) );
								PdfPCell totalHeading = MakeCell("Overall total for " + rec["SITE_NAME"].ToString() , totalHeadingFill , pageHeaderFont );
								totalHeading.Colspan=2;
								subtotaltable.AddCell( totalHeading );

								subtotaltable.AddCell( MakeCell("" , noFill , footerFont) );
								subtotaltable.AddCell( MakeCell("Time Charged to Low Priority Tickets" , totalFill , headerFont  ) );
								// These totals read the ticket counters, which here have summed
								// every ticket of this site since the last reset.
								subtotaltable.AddCell( MakeCell(FormatHHMM(TicketHoursPriority10) , totalFill , headerFont ) );
								subtotaltable.AddCell( MakeCell("" , noFill , footerFont ) );
								subtotaltable.AddCell( MakeCell("Time Charged to Medium Priority Tickets" , totalFill , headerFont ) );
								subtotaltable.AddCell( MakeCell(FormatHHMM(TicketHoursPriority20) , totalFill , headerFont ) );
								subtotaltable.AddCell( MakeCell("" , noFill , footerFont) );
								subtotaltable.AddCell( MakeCell("Time Charged to High Priority Tickets" , totalFill , headerFont ) );
								subtotaltable.AddCell( MakeCell(FormatHHMM(TicketHoursPriority30) , totalFill , headerFont ) );
								subtotaltable.AddCell( MakeCell("" , noFill , footerFont ) );
								subtotaltable.AddCell( MakeCell("Grand Total" , totalFill , headerFont ) );
								subtotaltable.AddCell( MakeCell(FormatHHMM(TicketHoursPriority10+TicketHoursPriority20+TicketHoursPriority30) , totalFill , FontFactory.GetFont("HELVETICA" , 10, iTextSharp.text.Font.BOLD, new Color(255,255,255)) ) );
								document.Add( subtotaltable );

								document.Add( gap );

								// Zeroed so the next site's totals start from nothing.
								TicketHoursPriority10 = 0;
								TicketHoursPriority20 = 0;
								TicketHoursPriority30 = 0;

								if ( HasOption("LETTERHEAD" ) )
								{
									// With a letterhead, each site starts on a new page.
									document.NewPage();
								}
							}
						}
						catch(Exception)
						{
							// On failure the counters are zeroed so partial sums don't carry into
							// the next site.
							TicketHoursPriority10 = 0;
							TicketHoursPriority20 = 0;
							TicketHoursPriority30 = 0;
						}
						finally
						{
							// The site's ticket database is closed whether the site succeeded or
							// failed.
							ticketDatabase.CloseDatabase();
						}
						#endregion
					}
				}
				reader.Close();
				trans.Commit();
				user.CloseDatabase();
			}
			catch (Exception e)
			{
				// The error goes into the HTTP response, and the document is still closed below.
				HttpContext.Current.Response.Write("ERROR - " + e.Message + "<br>" + e.StackTrace );
			}
			// Closing the document finishes writing the PDF to the output stream.
			document.Close();
		}

		/// <summary>
		/// Builds a borderless cell with a single font and a background colour.
		/// </summary>
		private PdfPCell MakeCell(String cellText , Color useColor , Font useFont )
		{
			PdfPCell cell = new PdfPCell(new Phrase( cellText , useFont ));
			cell.BackgroundColor=useColor;
			cell.Border=0;
			return cell;
		}

		/// <summary>
		/// Keeps each chunk's own font within one cell, which the headings use to mix sizes and
		/// weights.
		/// </summary>
		private PdfPCell MakeCell(Chunk[] chunks , Color useColor )
		{
			Phrase text = new Phrase();
			text.AddRange( chunks );
			PdfPCell cell = new PdfPCell(text);
			cell.BackgroundColor=useColor;
			cell.Border=0;
			return cell;
		}
	}
}
