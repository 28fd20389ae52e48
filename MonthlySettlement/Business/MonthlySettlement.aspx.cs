/*
 * Drives a review page for one settlement date in yyMMdd form. Search loads the exchange
 * difference limit and the day's file status, and on a "Successful" reply it fills a summary grid
 * and an entry grid. Row-bound handlers build running totals in page fields during DataBind, and
 * the loaders write those totals into the footers after the bind. Row commands open reports, book
 * a difference entry or delete an entry. The approval buttons send a status code to a submission
 * procedure and then reload both grids. Each database call opens its own connection and reads
 * outputs after closing it.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.IO;
using System.Data.OracleClient;
using SettlProcessor;

public partial class Business_MonthlySettlement : System.Web.UI.Page
{
    #region Variables
    /// <summary>
    /// These fields are filled from the clicked row's cells by the "diff" row command and read by
    /// the difference-booking call in the same request. ASP.NET builds a new page instance for
    /// every request, so they carry nothing between postbacks.
    /// </summary>
    private string settl_date;
    private string file_number;
    private string settl_category;
    private string diff_sum_amt;
    private string amt_sign;
    private string evnt_code;
    private string grp_id;
    /// <summary>
    /// Two methods share this field. The adjustment lookup writes "true", "false" or "EXCEPTION" to
    /// it, and the difference-booking call writes the procedure's message to it.
    /// </summary>
    private string response;
    /// <summary>
    /// Running total of amounts on summary rows since the last SPSETSUM row. It starts at zero on
    /// each request and returns to zero after each SPSETSUM row.
    /// </summary>
    public decimal spsetsum = new decimal();
    /// <summary>
    /// Footer totals for the summary grid, built only from SPSETSUM rows while the grid binds.
    /// loadResult writes them into the footer after DataBind returns.
    /// </summary>
    public decimal amtsum = new decimal();
    public decimal netsum = new decimal();
    /// <summary>
    /// Adds every summary data row's difference cell, read after that row's difference has been
    /// recomputed.
    /// </summary>
    public decimal diffsum = new decimal();
    /// <summary>
    /// Debit, credit and VAT totals for the entry grid. loadMTicketEntry resets them to zero before
    /// each bind, so a second load in the same request does not count rows twice.
    /// </summary>
    public decimal dbamtsum = new decimal();
    public decimal cramtsum = new decimal();
    public decimal vatdbsum = new decimal();
    public decimal vatcrsum = new decimal();
    #endregion

    #region Common Functions
    protected void Page_Load(object sender, EventArgs e)
    {
        // Only the first GET hides the results panel. On postbacks, the handlers and view state
        // decide what is visible.
        if (!IsPostBack)
        {
            pnl_result.Visible = false;
        }
    }
    /// <summary>
    /// Writes one system parameter through the parameter-editor procedure, as the current user with
    /// language "EN". The three result outputs are declared but never read. The caller learns of a
    /// failure only if ExecuteNonQuery throws.
    /// </summary>
    private void setParam(int ID, string newValue)
    {

        string connectionString = Helper.dbConnection();
        OracleConnection connection = new OracleConnection(connectionString);

        // The connection is opened before the try block. If Open throws, nothing is left open and
        // the exception reaches the caller.
        connection.Open();

        OracleCommand command = new OracleCommand();

        command.Connection = connection;

        command.CommandType = CommandType.StoredProcedure;

        command.CommandText = "SYSTEM_PARAM_EDITOR.edit_parameter";
        command.Parameters.Add("p_current_uid", OracleType.Number).Direction = ParameterDirection.Input;
        command.Parameters.Add("p_param_id", OracleType.Number).Direction = ParameterDirection.Input;
        command.Parameters.Add("p_new_value", OracleType.VarChar).Direction = ParameterDirection.Input;
        command.Parameters.Add("p_lang", OracleType.VarChar).Direction = ParameterDirection.Input;

        command.Parameters.Add("p_res_code", OracleType.Number).Direction = ParameterDirection.Output;
        command.Parameters.Add("p_res_type", OracleType.VarChar, 250).Direction = ParameterDirection.Output;
        command.Parameters.Add("p_res_msg", OracleType.VarChar, 250).Direction = ParameterDirection.Output;


        command.Parameters["p_lang"].Value = "EN";
        // Every stored-procedure call needs Session["uid"], which must be set, or ToString throws.
        command.Parameters["p_current_uid"].Value = Session["uid"].ToString();
        command.Parameters["p_param_id"].Value = ID;
        command.Parameters["p_new_value"].Value = newValue;



        try
        {
            // The finally block closes the connection whether or not the call throws. An exception
            // still goes on to the click handler.
            command.ExecuteNonQuery();
        }
        finally
        {
            connection.Close();
        }

    }

    protected void btnSummaryRPT_Click(object sender, EventArgs e)
    {
        // Opens report 1010 in a window named "Report", with the selected date as p1. Every report
        // button registers its script under the same "new window" key.
        string file_date = dtp_filter_sttlDate.date;
        string UrlString = "rpt=1010&p1=" + file_date;
        ScriptManager.RegisterClientScriptBlock(this, typeof(string), "new window", "window.open('../Reports/Default.aspx?" + UrlString + "','Report')", true);
    }

    protected void btnClaimReport_Click(object sender, EventArgs e)
    {
        // The claim report needs a date range. The selected date is the start, and the next day is
        // the end.
        string file_date = dtp_filter_sttlDate.date;
        // + 1 Day
        DateTime dt = DateTime.ParseExact(file_date, "yyMMdd", null);
        // Report end date is the next calendar day in yyMMdd. Example: 240131 gives 240201. The
        // date must be exactly six digits or ParseExact throws.
        string file_dateDt = dt.AddDays(1).ToString("yyMMdd"); 

        //SET PARAMETERS 
        setParam(310, file_date);
        // Both system parameters are written before the report window opens, because the claim
        // report reads its date range from them.
        setParam(311, file_dateDt);

        // The same two dates that were written to the system parameters are also passed as p1 and
        // p2 in the report URL.
        string UrlString = "rpt=1004&p1=" + file_date + "&p2=" + file_dateDt;
        ScriptManager.RegisterClientScriptBlock(this, typeof(string), "new window", "window.open('../Reports/Default.aspx?" + UrlString + "','Report')", true);
    }
    protected void btnGenReport_Click(object sender, EventArgs e)
    {
        // Start and end log entries bracket the script registration, so a missing "End" entry
        // shows where the handler failed.
        ExceptionUtility.LogEvent_Errors(0, "", "btnGenReport_Click", "Start");
        string file_date = dtp_filter_sttlDate.date;
        // Report 1005 receives only the selected date, with no range and no user.
        string UrlString = "rpt=1005&p1=" + file_date;
        ScriptManager.RegisterClientScriptBlock(this, typeof(string), "new window", "window.open('../Reports/Default.aspx?" + UrlString + "','Report')", true);
        ExceptionUtility.LogEvent_Errors(0, "", "btnGenReport_Click", "End");
    }

    private string getNumber(string amount)
    {
        // Strips thousands separators. Example: "1,234.50" gives "1234.50".
        return amount.Replace(",", "");
    }

    protected void btnSearch_Click(object sender, EventArgs e)
    {
        // Clearing first means that a search with no valid results leaves empty grids and hidden
        // panels, not the grids from an earlier date.
        Clear();
        Search();
    }

    protected void btn_Reprocess_Click(object sender, EventArgs e)
    {
        // Reprocessing runs only when a date has been chosen. An empty date shows a prompt and
        // calls no procedure.
        if (dtp_filter_sttlDate.date != "")
        {
            Clear();
            ReProcess();
        }
        else
        {
            lbl_error.Text = "Please Enter the Transaction Date";
        }
    }

    /// <summary>
    /// Asks the loader procedure to reprocess the selected date's file, with an empty file number.
    /// A non-empty reply is stored in lbl_FSResponse, the same label loadResult checks. On
    /// "Successful", the summary is reloaded with a page size of 50. Any other reply is shown as
    /// the error text.
    /// </summary>
    public void ReProcess()
    {

        string connectionString = Helper.dbConnection();
        OracleConnection connection = new OracleConnection(connectionString);

        connection.Open();

        OracleCommand command = new OracleCommand();

        command.Connection = connection;

        command.CommandType = CommandType.StoredProcedure;

        command.CommandText = "MADA_PDF_Loader_Processor.REPROCESS_MMPDF";

        command.Parameters.Add("P_FILE_DATE", OracleType.VarChar).Direction = ParameterDirection.Input;
        command.Parameters.Add("P_FILE_NUMBER", OracleType.VarChar).Direction = ParameterDirection.Input;

        command.Parameters.Add("P_RSP", OracleType.VarChar, 250).Direction = ParameterDirection.Output;


        command.Parameters["P_FILE_DATE"].Value = dtp_filter_sttlDate.date;

        // Reprocess Failed Files->ex.(033020402-03-38-WT.pdf.584.A)
        command.Parameters["P_FILE_NUMBER"].Value = "";

        try
        {
            command.ExecuteNonQuery();
        }
        finally
        {
            connection.Close();
        }

        // An output left as DBNull turns into "" through ToString. The page then changes nothing,
        // so the earlier grids and labels stay as they were.
        if (command.Parameters["P_RSP"].Value.ToString() != "")
        {
            lbl_FSResponse.Text = command.Parameters["P_RSP"].Value.ToString();

            if (lbl_FSResponse.Text == "Successful")
            {                
                loadResult(50, 1);
                lbl_error.Text = "Re-Process Completed Successfully!!";
            }
            else
            {
                lbl_error.Text = lbl_FSResponse.Text;
            }
        }
    }

    public void Search()
    {
        // The log entries use the button's name as the source even when Search is reached another
        // way.
        ExceptionUtility.LogEvent_Errors(0, "", "btnSearch_Click", "Start Search");
        if (dtp_filter_sttlDate.date != "")
        {
            // The limit has to be loaded first, because binding the summary grid compares each row
            // against the limit label.
            MM_Exchg_Limit();           // Load Exchange Limit
            Get_MADA_FileInfo();        // Load Cs Clearing File
        }
        else
        {
            Clear();
            lbl_error.Text = "Please Enter the Transaction Date";
        }
        ExceptionUtility.LogEvent_Errors(0, "", "btnSearch_Click", "End Search");
    }
    public void Clear()
    {
        // Resets both grids and panels and the error text. lbl_FSResponse and the chosen date are
        // not touched, so a later loadResult still follows the last file-status reply.
        GV_Settlement.DataSource = null;
        GV_Settlement.DataBind();
        GV_TicketEntry.DataSource = null;
        GV_TicketEntry.DataBind();

        pnl_result.Visible = false;
        pnlResult_TicketEntry.Visible = false;

        lbl_error.Text = "";
    }

    protected void btn_Generate_Click(object sender, EventArgs e)
    {
        // Both panels are made visible even when loadResult found no data or the file was not
        // processed.
        ExceptionUtility.LogEvent_Errors(0, "", "btn_Generate_Click", "Start");
        // The entry grid is loaded here, and loadResult loads it again when the summary has rows;
        // each load totals its rows anew.
        loadMTicketEntry(500, 1);
        loadResult(500, 1);
        pnl_result.Visible = true;
        pnlResult_TicketEntry.Visible = true;
        ExceptionUtility.LogEvent_Errors(0, "", "btn_Generate_Click", "End");
    }
    protected void btn_clear_Click(object sender, EventArgs e)
    {
        // Clears the date and both grids but leaves the labels, including lbl_FSResponse and
        // lbl_File_Number, with their last values.
        dtp_filter_sttlDate.date = "";
        pnl_result.Visible = false;
        pnlResult_TicketEntry.Visible = false;
        GV_Settlement.DataSource = null;
        GV_Settlement.DataBind();
        GV_TicketEntry.DataSource = null;
        GV_TicketEntry.DataBind();
    }

    protected void btn_print_Click(object sender, EventArgs e)
    {
        // Report 222 gets the date and the current user id. A missing Session["uid"] throws here
        // before any script is registered.
        ScriptManager.RegisterClientScriptBlock(this, typeof(string), "new window", "window.open('../Reports/Default.aspx?rpt=222&p1=" + dtp_filter_sttlDate.date + "&p2=" + Session["uid"].ToString() + "','Report')", true);
    }
    protected void GV_TicketEntry_RowCreated(object sender, GridViewRowEventArgs e)
    {
        // Only header and data rows are handled here. The footer's matching cells are hidden in
        // loadMTicketEntry, and only when rows exist.
        if (e.Row.RowType == DataControlRowType.Header || e.Row.RowType == DataControlRowType.DataRow)
        {
            // Hidden event code and file number cells are still read by the delete command.
            e.Row.Cells[7].Visible = false;
            e.Row.Cells[8].Visible = false;
        }
    }
    protected void GV_Settlement_RowCreated(object sender, GridViewRowEventArgs e)
    {
        // Footer rows are not handled here, so loadResult hides footer cells 0, 1, 8 and 9 itself
        // after the bind.
        if (e.Row.RowType == DataControlRowType.Header || e.Row.RowType == DataControlRowType.DataRow)
        {
            // These cells are hidden, but they stay in the row, and the diff and report commands
            // read date, file number, event code and group id from them.
            e.Row.Cells[0].Visible = false;
            e.Row.Cells[1].Visible = false;
            e.Row.Cells[8].Visible = false;
            e.Row.Cells[9].Visible = false;
        }
    }
    protected void GV_Settlement_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // Relies on this cell layout: 0 date, 1 file number, 2 category code, 4 category text, 5
        // amount, 6 status or net amount, 7 difference, 8 event code, 9 group id. On SPSETSUM
        // rows, cell 6 is read as a decimal net amount; on other rows it is compared as a status
        // word.
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            // Each data row overwrites this, so the last bound row decides whether Generate is
            // shown.
            if (e.Row.Cells[6].Text != "Entered")
            {
                btn_Generate.Visible = false;
            }
            else if (e.Row.Cells[6].Text == "Entered")
            {
                btn_Generate.Visible = true;
            }

            // Only "PROCESSED" turns green. "N" and "NOT PROCESSED" turn red, and any other text,
            // including numbers, keeps its default color.
            if (e.Row.Cells[6].Text == "PROCESSED")
            {
                e.Row.Cells[6].ForeColor = System.Drawing.Color.Green;
            }
            else if (e.Row.Cells[6].Text == "N" || e.Row.Cells[6].Text == "NOT PROCESSED")
            {
                e.Row.Cells[6].ForeColor = System.Drawing.Color.Red;
            }

            //To Sum SPAN Amount
            if (e.Row.Cells[2].Text != "SPSETSUM")
            {
                // A non-summary row's amount text must parse as a decimal. Example: amounts 100.00
                // and 250.50 leave spsetsum at 350.50, and the next SPSETSUM row then shows
                // 350.50.
                spsetsum += Convert.ToDecimal(e.Row.Cells[5].Text);
            }
            else
            {
                // If nothing has built up since the last SPSETSUM row, the summary row keeps the
                // amount it came with from the data and is not overwritten with zero.
                if (spsetsum != 0)
                {
                    e.Row.Cells[5].Text = spsetsum.ToString("n2");
                }
                spsetsum = 0;
            }

            // Only SPSETSUM rows can show the difference and report buttons, and adjustment rows
            // hide them again. Every other row hides both in the else branch below.
            if (e.Row.Cells[2].Text == "SPSETSUM")
            {
                if (e.Row.Cells[4].Text.Contains("SPAN Adjustment"))
                {
                    // FindControl must find both template buttons in every data row. If either is
                    // missing, the cast result is null and setting Visible throws.
                    ImageButton img_Summary = (ImageButton)e.Row.FindControl("Chk_Diff");
                    img_Summary.Visible = false;

                    ImageButton img_RPT = (ImageButton)e.Row.FindControl("RPT_Summary");
                    img_RPT.Visible = false;
                }
                else
                {
                    ImageButton img_Summary = (ImageButton)e.Row.FindControl("Chk_Diff");
                    img_Summary.Visible = true;

                    ImageButton img_RPT = (ImageButton)e.Row.FindControl("RPT_Summary");
                    img_RPT.Visible = true;
                }

                // The sign is stripped, so the footer amount total adds magnitudes: -990.50 adds
                // 990.50.
                amtsum += Convert.ToDecimal(e.Row.Cells[5].Text.Replace("-", ""));
                // The net amount is added with its sign kept, unlike the amount, so the footer
                // difference compares a signed net total with the total of magnitudes.
                netsum += Convert.ToDecimal(e.Row.Cells[6].Text);

                //Limit Exchanges Checking
                if (Convert.ToDecimal(e.Row.Cells[7].Text) >= Convert.ToInt32(Lbl_Exchg_Limit.Text))
                {
                    e.Row.Cells[7].ForeColor = System.Drawing.Color.Red;
                    e.Row.Cells[2].BackColor = System.Drawing.Color.DarkTurquoise;
                    e.Row.Cells[3].BackColor = System.Drawing.Color.DarkTurquoise;
                    e.Row.Cells[4].BackColor = System.Drawing.Color.DarkTurquoise;
                    e.Row.Cells[5].BackColor = System.Drawing.Color.DarkTurquoise;
                    e.Row.Cells[6].BackColor = System.Drawing.Color.DarkTurquoise;
                    e.Row.Cells[7].BackColor = System.Drawing.Color.DarkTurquoise;
                    // Nothing on this page sets this button back to enabled. One row over the
                    // limit during any bind leaves submission disabled.
                    btn_SubmitForApproval.Enabled = false;
                }
                else
                {
                    //Different Color for Negative Difference
                    if (Convert.ToDecimal(e.Row.Cells[7].Text) <= -1)
                    {
                        e.Row.Cells[7].ForeColor = System.Drawing.Color.Red;
                    }

                    e.Row.Cells[2].BackColor = System.Drawing.Color.SkyBlue;        //Span Sum
                    e.Row.Cells[5].BackColor = System.Drawing.Color.SkyBlue;
                    e.Row.Cells[6].BackColor = System.Drawing.Color.SkyBlue;
                    e.Row.Cells[7].BackColor = System.Drawing.Color.SkyBlue;
                }


                // Only the exact text "0" skips the recompute. A net amount of "0.00" still goes
                // through it.
                if (e.Row.Cells[6].Text != "0")
                {
                    // Difference = net minus the absolute amount. Example: net 1,000.00 and amount
                    // -990.50 give 9.50.
                    e.Row.Cells[7].Text = (Convert.ToDecimal(e.Row.Cells[6].Text) - Math.Abs(Convert.ToDecimal(e.Row.Cells[5].Text))).ToString("n2");

                    // The recomputed difference is compared again, so a row whose net equals the
                    // amount's magnitude, for example 990.50 against -990.50, skips the adjustment
                    // lookup.
                    if (Convert.ToDecimal(e.Row.Cells[7].Text) != 0)
                    {

                        // A nonzero difference that already has a matching "Adj Difference In"
                        // summary row is shown as booked, and the difference button is disabled so
                        // it cannot be booked twice.
                        string adjCntr = GetAdjDifference(e.Row.Cells[4].Text, e.Row.Cells[7].Text);
                        // A reply of "false" or "EXCEPTION" leaves the row in its limit colors
                        // with the difference button enabled.
                        if (adjCntr == "true")
                        {
                            e.Row.Cells[2].BackColor = System.Drawing.Color.SandyBrown;
                            e.Row.Cells[5].BackColor = System.Drawing.Color.SandyBrown;
                            e.Row.Cells[6].BackColor = System.Drawing.Color.SandyBrown;
                            e.Row.Cells[7].BackColor = System.Drawing.Color.SandyBrown;
                            ImageButton img_Summary = (ImageButton)e.Row.FindControl("Chk_Diff");
                            img_Summary.Enabled = false;
                        }
                    }
                }
            }
            else
            {
                ImageButton img_Summary = (ImageButton)e.Row.FindControl("Chk_Diff");
                img_Summary.Visible = false;

                ImageButton img_RPT = (ImageButton)e.Row.FindControl("RPT_Summary");
                img_RPT.Visible = false;

            }
            //Different Color for Negative Difference
            if (e.Row.Cells[5].Text.Contains("-"))
            {
                e.Row.Cells[5].ForeColor = System.Drawing.Color.Red;
            }
            else
            {
                e.Row.Cells[5].ForeColor = System.Drawing.Color.Green;
            }

            // A data row whose amount cell holds the column title text is set back to black.
            if (e.Row.Cells[5].Text == "Amount")
            {
                e.Row.Cells[5].ForeColor = System.Drawing.Color.Black;
            }
            // Reads the difference after any recompute above, so it adds the displayed value.
            diffsum += Convert.ToDecimal(e.Row.Cells[7].Text);
        }
    }

    protected void GV_Settlement_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        // Command "r" opens summary report 1012 for the clicked row. CommandArgument is the row
        // index within the grid's current rows.
        if (e.CommandName.Equals("r"))
        {
            int rowIndex = int.Parse(e.CommandArgument.ToString());
            GridViewRow currRowInGrid = GV_Settlement.Rows[rowIndex];

            string categoryName = currRowInGrid.Cells[2].Text;
            ExceptionUtility.LogEvent_Errors(0, "", "MADA " + categoryName + " Summary Report", "Start");
            // Date and file number come from hidden cells 0 and 1, which stay in the row even
            // though they are not rendered.
            string settlementDate = currRowInGrid.Cells[0].Text;
            string fileNumber = currRowInGrid.Cells[1].Text;
            string SettlementCategory = categoryName;
            // The amount goes into the URL exactly as displayed. Example: an SPSETSUM row
            // recomputed to 350.50 sends "350.50" as p4.
            string amountTotal = currRowInGrid.Cells[5].Text;

            string UrlString = "rpt=1012&p1=" + settlementDate + "&p2=" + fileNumber + "&p3=" + SettlementCategory + "&p4=" + amountTotal;

            ScriptManager.RegisterClientScriptBlock(this, typeof(string), "new window", "window.open('../Reports/Default.aspx?" + UrlString + "','Report')", true);
            ExceptionUtility.LogEvent_Errors(0, "", "MADA " + categoryName + " Summary Report", "End");
        }
        else if (e.CommandName.Equals("diff"))
        {

            // Command "diff" copies the clicked row into the page fields and books the difference
            // at once, in the same request.
            int rowIndex = int.Parse(e.CommandArgument.ToString());
            GridViewRow currRowInGrid = GV_Settlement.Rows[rowIndex];
            settl_date = currRowInGrid.Cells[0].Text;
            file_number = currRowInGrid.Cells[1].Text;
            // Same hyphen rule as the adjustment lookup: the category must be "prefix - name", and
            // only the trimmed name is sent.
            settl_category = currRowInGrid.Cells[4].Text.Split('-')[1].TrimStart();
            // The difference is the displayed, possibly recomputed value. Example: net 1,000.00
            // and amount -990.50 give "9.50", which is booked as a credit.
            diff_sum_amt = currRowInGrid.Cells[7].Text;
            // The sign is taken from the displayed text: a minus sign books a debit, anything else
            // a credit. The amount is sent with its sign still in it.
            if (currRowInGrid.Cells[7].Text.Contains("-"))
            {
                amt_sign = "DR";
            }
            else
            {
                amt_sign = "CR";
            }
            // Event code and group id come from hidden cells 8 and 9, so the grid's column order
            // must keep them there.
            evnt_code = currRowInGrid.Cells[8].Text;
            grp_id = currRowInGrid.Cells[9].Text;

            Process_MADA_Diff_Summary();
        }
    }
    #endregion
    #region Event Handlers
    public void OnConfirm_Click(object sender, System.EventArgs e)
    {
        lbl_error.Text = "1";
        Response.Redirect("http://www.google.com");

    }
    public string GetAdjDifference(string settl_category, string diff_summary)
    {
        // The category text must contain a hyphen, because the part after the first hyphen is what
        // the narrative is matched on. With an empty category or a zero difference, no query runs
        // and the shared response field is returned as it stands.
        if (settl_category != "" && Convert.ToDecimal(diff_summary) != 0)
        {
            // Runs once for each SPSETSUM row with a nonzero difference while the summary grid
            // binds, so each such row costs one query.
            DataTable gv_tranSearch = new DataTable();

            try
            {
                string connectionString = Helper.dbConnection();
                OracleConnection connection = new OracleConnection(connectionString);

                OracleCommand command = new OracleCommand();
                // Example: category "04 - POS" becomes "POS", and rows match on the same date, an
                // AMOUNT equal to the difference text, and a narrative starting with "Adj
                // Difference In POS".
                command.CommandText = "SELECT * FROM SPAN_SETTLEMENT_SUMMARY WHERE SETTL_DATE = :p_settl_date AND AMOUNT = :p_amount AND NARRATIVE LIKE 'Adj Difference In ' || :p_category || '%'";
                command.Parameters.Add("p_settl_date", OracleType.VarChar).Value = dtp_filter_sttlDate.date;
                command.Parameters.Add("p_amount", OracleType.VarChar).Value = diff_summary;
                // Split and TrimStart run inside the try block. A category with no hyphen raises
                // an index error, which is caught, shown in lbl_error and returned as "EXCEPTION".
                command.Parameters.Add("p_category", OracleType.VarChar).Value = settl_category.Split('-')[1].TrimStart();
                command.Connection = connection;

                OracleDataAdapter da = new OracleDataAdapter(command);
                // The command's connection is never opened here. The adapter's Fill opens a closed
                // connection itself and closes it again when done.
                da.Fill(gv_tranSearch);

                if (gv_tranSearch.Rows.Count > 0)
                {
                    response = "true";
                }
                else
                {
                    response = "false";
                }
            }
            catch (Exception ex)
            {
                // The error message replaces lbl_error's text, so during a bind the last failing
                // row's message is the one shown.
                lbl_error.Text = ex.Message;
                response = "EXCEPTION";
            }
        }
        return response;
    }
    /// <summary>
    /// Books the difference for the row chosen by the "diff" command, as the current user, from the
    /// page fields filled just before. Success is judged by the message output, not the result
    /// code. On "Successful", the summary reloads with a page size of 50 and the panel is shown;
    /// any other non-empty message is shown as the error.
    /// </summary>
    private void Process_MADA_Diff_Summary()
    {
        string connectionString = Helper.dbConnection();
        OracleConnection connection = new OracleConnection(connectionString);

        connection.Open();

        OracleCommand command = new OracleCommand();

        command.Connection = connection;

        command.CommandType = CommandType.StoredProcedure;

        command.CommandText = "MADA_PDF_Loader_Processor.add_exchangediff_entry";
        command.Parameters.Add("p_current_uid", OracleType.Number).Direction = ParameterDirection.Input;

        command.Parameters.Add("P_Settl_Date", OracleType.VarChar).Direction = ParameterDirection.Input;
        command.Parameters.Add("P_File_Number", OracleType.VarChar).Direction = ParameterDirection.Input;
        command.Parameters.Add("P_Evnt_code", OracleType.VarChar).Direction = ParameterDirection.Input;
        command.Parameters.Add("P_Prd_grp_id", OracleType.VarChar).Direction = ParameterDirection.Input;
        command.Parameters.Add("P_Amt", OracleType.VarChar).Direction = ParameterDirection.Input;
        command.Parameters.Add("P_Amt_Sign", OracleType.VarChar).Direction = ParameterDirection.Input;
        command.Parameters.Add("P_Settle_Category", OracleType.VarChar).Direction = ParameterDirection.Input;

        command.Parameters.Add("p_res_code", OracleType.VarChar, 250).Direction = ParameterDirection.Output;
        command.Parameters.Add("p_res_type", OracleType.VarChar, 250).Direction = ParameterDirection.Output;
        command.Parameters.Add("p_res_msg", OracleType.VarChar, 250).Direction = ParameterDirection.Output;


        command.Parameters["p_current_uid"].Value = Session["uid"].ToString();
        command.Parameters["P_Settl_Date"].Value = settl_date;
        command.Parameters["P_File_Number"].Value = file_number;
        command.Parameters["P_Evnt_code"].Value = evnt_code;
        command.Parameters["P_Prd_grp_id"].Value = grp_id;
        command.Parameters["P_Amt"].Value = diff_sum_amt;
        command.Parameters["P_Amt_Sign"].Value = amt_sign;
        command.Parameters["P_Settle_Category"].Value = settl_category;
        try
        {
            command.ExecuteNonQuery();
        }
        finally
        {
            connection.Close();
        }

        // A DBNull message becomes "" and the page shows nothing at all, not even a failure.
        if (command.Parameters["p_res_msg"].Value.ToString() != "")
        {
            response = command.Parameters["p_res_msg"].Value.ToString();

            if (response == "Successful")
            {
                loadResult(50, 1);
                pnl_result.Visible = true;
                lbl_error.Text = "Process Completed Successfully!!";
            }
            else
            {
                lbl_error.Text = response;
            }
        }
    }

    /// <summary>
    /// Asks the loader procedure for the status of the file on the selected date. The file number
    /// output is declared but only P_RSP is read. The reply is stored in lbl_FSResponse, and
    /// loadResult binds only while that label reads "Successful".
    /// </summary>
    private void Get_MADA_FileInfo()
    {

        string connectionString = Helper.dbConnection();
        OracleConnection connection = new OracleConnection(connectionString);

        connection.Open();

        OracleCommand command = new OracleCommand();

        command.Connection = connection;

        command.CommandType = CommandType.StoredProcedure;

        command.CommandText = "MADA_PDF_Loader_Processor.GET_MM_FileInfo";

        command.Parameters.Add("P_FILE_DATE", OracleType.VarChar).Direction = ParameterDirection.Input;

        command.Parameters.Add("P_FILE_NUMBER", OracleType.Number).Direction = ParameterDirection.Output;

        command.Parameters.Add("P_RSP", OracleType.VarChar, 250).Direction = ParameterDirection.Output;

        command.Parameters["P_FILE_DATE"].Value = dtp_filter_sttlDate.date;

        try
        {
            command.ExecuteNonQuery();
        }
        finally
        {
            connection.Close();
        }

        // An empty or null reply leaves lbl_FSResponse with its earlier text, so loadResult is not
        // called and the earlier grids stay cleared.
        if (command.Parameters["P_RSP"].Value.ToString() != "")
        {
            lbl_FSResponse.Text = command.Parameters["P_RSP"].Value.ToString();

            if (lbl_FSResponse.Text == "Successful")
            {
                loadResult(50, 1);
            }
            else
            {
                // The non-successful reply stays in lbl_FSResponse. Later reloads, such as those
                // after approval, then hide both grids and report that the file is not processed.
                lbl_error.Text = lbl_FSResponse.Text;
            }
        }

    }
    //Generate GL File
    protected void ButtonGenerateGL_Click(object sender, EventArgs e)
    {
        //Parameters
        string resPath = "";

        //converting date format
        string sDate = dtp_filter_sttlDate.date;
        // Parsing and reformatting the same pattern checks that the date is yyMMdd. Anything else
        // throws before generation starts.
        string file_date = DateTime.ParseExact(sDate, "yyMMdd", null).ToString("yyMMdd");

        // The generator is given the configured output folder, a fixed scheme name and the checked
        // date, and it returns a path in resPath that this handler does not show.
        SettlFileGenerator gen = new SettlFileGenerator();
        // AppSettings returns null for a missing key, so a missing "Gen_settle_location" setting
        // throws here when ToString is called.
        gen.Gen_Settl(System.Configuration.ConfigurationManager.AppSettings["Gen_settle_location"].ToString(), "MADA", file_date, out resPath);
    }
    //Delete Match CS Entry
    private Boolean Delete_CS_Entry(string event_code, int File_no, ref string error)
    {

        // Deletes one entry, selected by file number and event code, through the settlement-entry
        // editor procedure. It returns true only when the result code is "0". The procedure's
        // message is always copied into the caller's error string, whatever the result.
        string connectionString = Helper.dbConnection();
        OracleConnection connection = new OracleConnection(connectionString);

        connection.Open();

        OracleCommand command = new OracleCommand();

        command.Connection = connection;

        command.CommandType = CommandType.StoredProcedure;

        command.CommandText = "VISA_SETTL_INFO_EDITOR.Delete_SettlEntry";

        command.Parameters.Add("p_current_uid", OracleType.Number).Direction = ParameterDirection.Input;
        command.Parameters.Add("p_File_no", OracleType.Number).Direction = ParameterDirection.Input;
        command.Parameters.Add("p_event_code", OracleType.VarChar).Direction = ParameterDirection.Input;

        command.Parameters.Add("p_res_code", OracleType.Number).Direction = ParameterDirection.Output;
        command.Parameters.Add("p_res_type", OracleType.VarChar, 250).Direction = ParameterDirection.Output;
        command.Parameters.Add("p_res_msg", OracleType.VarChar, 250).Direction = ParameterDirection.Output;


        command.Parameters["p_current_uid"].Value = Session["uid"].ToString();
        // The file number is passed as a decimal to match the Number parameter type.
        command.Parameters["p_File_no"].Value = Convert.ToDecimal(File_no);
        command.Parameters["p_event_code"].Value = event_code;

        try
        {
            command.ExecuteNonQuery();
        }
        finally
        {
            connection.Close();
        }

        string result = command.Parameters["p_res_code"].Value.ToString();
        error = command.Parameters["p_res_msg"].Value.ToString();

        // The result code is compared as text. A DBNull code becomes "" and counts as failure.
        if (result == "0")
        {
            return true;
        }
        else
        {
            return false;
        }

    }

    //Load Exchange Limit 
    public void MM_Exchg_Limit()
    {
        // Reads system parameter 320 through the lookup function into Lbl_Exchg_Limit, whose text
        // the summary row handler converts to an integer limit for every SPSETSUM row.
        OracleConnection connection = null;
        try
        {
            string connectionString = Helper.dbConnection();
            connection = new OracleConnection(connectionString);

            connection.Open();

            OracleCommand command = new OracleCommand();

            command.Connection = connection;

            command.CommandType = CommandType.Text;

            // Selecting from DUAL returns one row when the query succeeds, so normally the first
            // branch below runs.
            command.CommandText = "SELECT Lookup_Getter.get_sys_param(320) AS MM_PDF_EXCHG_LIMIT FROM DUAL";

            OracleDataAdapter da = new OracleDataAdapter(command);
            DataSet ds = new DataSet();
            da.Fill(ds);
            // When no row comes back, the limit becomes 0, and then any non-negative difference is
            // flagged as over the limit.
            if (ds.Tables[0].Rows.Count != 0)
            {
                Lbl_Exchg_Limit.Text = ds.Tables[0].Rows[0]["MM_PDF_EXCHG_LIMIT"].ToString();
                Lbl_Limit_Warning.Text = "Exchange Difference Limit : " + Lbl_Exchg_Limit.Text;
            }
            else
            {
                Lbl_Exchg_Limit.Text = "0";
                Lbl_Limit_Warning.Text = "";
            }

            // Closing here and again in the finally block is harmless, because Close on a closed
            // connection does nothing.
            connection.Close();
        }
        catch (Exception ex)
        {
            // After a failure, the limit label keeps whatever text it already had, and the search
            // still goes on to load the file info.
            ExceptionUtility.LogException(ex);
            lbl_error.Text = ex.Message;
        }
        finally
        {
            if (connection != null)
                connection.Close();
        }
    }
    //Load Settlement Search 
    private void loadResult(int pageSize, int pageNumber)
    {
        // Loads one page of the settlement summary for the selected date and binds it only while
        // lbl_FSResponse reads "Successful". A bind also loads the entry grid and fills the
        // summary footer. Otherwise, both grids are cleared. Any exception is logged and shown,
        // not thrown.
        ExceptionUtility.LogEvent_Errors(0, "", "loadResult", "Start");
        OracleConnection connection = null;
        try
        {
            string connectionString = Helper.dbConnection();


            connection = new OracleConnection(connectionString);

            connection.Open();

            OracleCommand command = new OracleCommand();

            command.Connection = connection;

            command.CommandType = CommandType.StoredProcedure;

            command.CommandText = "MADA_PDF_Loader_Processor.Get_MM_Settl_Summary";

            command.Parameters.Add("p_current_uid", OracleType.Number).Direction = ParameterDirection.Input;
            command.Parameters.Add("p_date", OracleType.VarChar).Direction = ParameterDirection.Input;
            command.Parameters.Add("p_page_size", OracleType.Number).Direction = ParameterDirection.Input;
            command.Parameters.Add("p_page_num", OracleType.Number).Direction = ParameterDirection.Input;
            command.Parameters.Add("p_lang", OracleType.VarChar).Direction = ParameterDirection.Input;
            command.Parameters.Add("p_Evnt_Code", OracleType.VarChar).Direction = ParameterDirection.Input;

            command.Parameters.Add("p_res_code", OracleType.Number).Direction = ParameterDirection.Output;
            command.Parameters.Add("p_res_type", OracleType.VarChar, 250).Direction = ParameterDirection.Output;
            command.Parameters.Add("p_res_msg", OracleType.VarChar, 250).Direction = ParameterDirection.Output;
            command.Parameters.Add("p_output", OracleType.Cursor).Direction = ParameterDirection.Output;
            command.Parameters.Add("p_total_pages", OracleType.Number).Direction = ParameterDirection.Output;

            command.Parameters["p_date"].Value = dtp_filter_sttlDate.date;
            command.Parameters["p_page_size"].Value = pageSize;
            command.Parameters["p_page_num"].Value = pageNumber;
            command.Parameters["p_lang"].Value = "EN";
            command.Parameters["p_current_uid"].Value = Session["uid"].ToString();
            // The event code is sent as a database NULL rather than an empty string.
            command.Parameters["p_Evnt_Code"].Value = OracleString.Null;

            OracleDataAdapter da = new OracleDataAdapter(command);
            DataSet ds = new DataSet();

            da.Fill(ds);

            // Int32.Parse throws on an empty or null page count. The catch below shows that error,
            // and the grid is not bound.
            Int32 totalPages = Int32.Parse(command.Parameters["p_total_pages"].Value.ToString());

            connection.Close();


            // Binding happens only after a file-info or reprocess call has set this label to
            // "Successful". The label keeps its text across postbacks, so later reloads depend on
            // the last such call.
            if (lbl_FSResponse.Text == "Successful")
            {

                // With no rows, only "No Data Found" is shown. The panels keep their earlier
                // visibility, and the grid keeps its earlier contents.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // The footer is filled after DataBind because the row-bound handler builds
                    // amtsum and netsum during the bind.
                    GV_Settlement.DataSource = ds;
                    GV_Settlement.DataBind();
                    pnl_result.Visible = true;
                    
                    // The entry grid loads after the summary bind and before the summary footer is
                    // filled. Its totals use separate fields, so the summary totals are not
                    // affected.
                    loadMTicketEntry(500, 1);     //Load Ticket Entry 
                    pnlResult_TicketEntry.Visible = true;

                    GV_Settlement.FooterRow.BackColor = System.Drawing.Color.DarkGray;
                    GV_Settlement.FooterRow.ForeColor = System.Drawing.Color.Black;

                    // Footer cells line up with the hidden data columns, so the same four indexes
                    // are hidden to keep the footer aligned.
                    GV_Settlement.FooterRow.Cells[0].Visible = false;
                    GV_Settlement.FooterRow.Cells[1].Visible = false;
                    GV_Settlement.FooterRow.Cells[8].Visible = false;
                    GV_Settlement.FooterRow.Cells[9].Visible = false;

                    //for “Total” word to be appear in a footer.
                    GV_Settlement.FooterRow.Cells[4].Text = "Total";
                    GV_Settlement.FooterRow.Cells[4].Font.Bold = true;

                    // Example: SPSETSUM amounts -990.50 and 989.50 give an amount total of
                    // 1,980.00, and net amounts 1,000.00 and 1,000.00 give 2,000.00.
                    GV_Settlement.FooterRow.Cells[5].Text = amtsum.ToString("N2");
                    GV_Settlement.FooterRow.Cells[5].HorizontalAlign = HorizontalAlign.Right;

                    GV_Settlement.FooterRow.Cells[6].Text = netsum.ToString("N2");
                    GV_Settlement.FooterRow.Cells[6].HorizontalAlign = HorizontalAlign.Right;

                    // Footer difference = net total minus the magnitude total. Example: 2,000.00 -
                    // 1,980.00 gives 20.00.
                    GV_Settlement.FooterRow.Cells[7].Text = (netsum - amtsum).ToString("N2");
                    GV_Settlement.FooterRow.Cells[7].HorizontalAlign = HorizontalAlign.Right;

                    // The amount total only ever adds magnitudes, so its cell is always colored
                    // dark green unless the N2 text shows a minus sign.
                    if (GV_Settlement.FooterRow.Cells[5].Text.Contains("-"))
                    {
                        GV_Settlement.FooterRow.Cells[5].ForeColor = System.Drawing.Color.DarkRed;
                    }
                    else
                    {
                        GV_Settlement.FooterRow.Cells[5].ForeColor = System.Drawing.Color.DarkGreen;
                    }

                    if (GV_Settlement.FooterRow.Cells[6].Text.Contains("-"))
                    {
                        GV_Settlement.FooterRow.Cells[6].ForeColor = System.Drawing.Color.DarkRed;
                    }
                    else
                    {
                        GV_Settlement.FooterRow.Cells[6].ForeColor = System.Drawing.Color.DarkGreen;
                    }

                    if (GV_Settlement.FooterRow.Cells[7].Text.Contains("-"))
                    {
                        GV_Settlement.FooterRow.Cells[7].ForeColor = System.Drawing.Color.DarkRed;
                    }
                    else
                    {
                        GV_Settlement.FooterRow.Cells[7].ForeColor = System.Drawing.Color.DarkGreen;
                    }
                }
                else
                {
                    lbl_error.Text = "No Data Found";
                }
            }
            else
            {
                // Any reply other than "Successful" clears both grids, even after a successful
                // search. The error message tells the user that the file has not been processed.
                GV_Settlement.DataSource = null;
                GV_Settlement.DataBind();
                GV_TicketEntry.DataSource = null;
                GV_TicketEntry.DataBind();
                pnl_result.Visible = false;
                pnlResult_TicketEntry.Visible = false;
                lbl_error.Text = "Pdf File is not Processed";
            }
        }
        catch (Exception ex)
        {
            ExceptionUtility.LogException(ex);
            lbl_error.Text = ex.Message;
        }
        finally
        {
            if (connection != null)
                connection.Close();
        }
        ExceptionUtility.LogEvent_Errors(0, "", "loadResult", "End");
    }

    /// <summary>
    /// Loads the entry grid for the selected date with its own stored procedure and totals. The
    /// footer and the file-number and status labels are written only when rows come back. With no
    /// rows, the labels keep their earlier values while the session keys are cleared. Errors are
    /// logged and shown in lbl_error.
    /// </summary>
    private void loadMTicketEntry(int pageSize, int pageNumber)
    {
        OracleConnection connection = null;
        try
        {
            string connectionString = Helper.dbConnection();
            connection = new OracleConnection(connectionString);

            connection.Open();

            OracleCommand command = new OracleCommand();

            command.Connection = connection;

            command.CommandType = CommandType.StoredProcedure;

            command.CommandText = "MADA_PDF_Loader_Processor.GET_MM_SETTL_ENTRY";

            command.Parameters.Add("p_current_uid", OracleType.Number).Direction = ParameterDirection.Input;
            command.Parameters.Add("p_date", OracleType.VarChar).Direction = ParameterDirection.Input;
            command.Parameters.Add("p_page_size", OracleType.Number).Direction = ParameterDirection.Input;
            command.Parameters.Add("p_page_num", OracleType.Number).Direction = ParameterDirection.Input;
            command.Parameters.Add("p_lang", OracleType.VarChar).Direction = ParameterDirection.Input;

            command.Parameters.Add("p_res_code", OracleType.Number).Direction = ParameterDirection.Output;
            command.Parameters.Add("p_res_type", OracleType.VarChar, 250).Direction = ParameterDirection.Output;
            command.Parameters.Add("p_res_msg", OracleType.VarChar, 250).Direction = ParameterDirection.Output;
            command.Parameters.Add("p_output", OracleType.Cursor).Direction = ParameterDirection.Output;
            command.Parameters.Add("p_total_pages", OracleType.Number).Direction = ParameterDirection.Output;

            command.Parameters["p_date"].Value = dtp_filter_sttlDate.date;
            command.Parameters["p_page_size"].Value = pageSize;
            command.Parameters["p_page_num"].Value = pageNumber;
            command.Parameters["p_lang"].Value = "EN";
            command.Parameters["p_current_uid"].Value = Session["uid"].ToString();

            OracleDataAdapter da = new OracleDataAdapter(command);
            DataSet ds = new DataSet();

            da.Fill(ds);

            // As in loadResult, an empty page-count output throws here. The catch then skips the
            // bind and the footer.
            Int32 totalPages = Int32.Parse(command.Parameters["p_total_pages"].Value.ToString());

            connection.Close();

            // The row-bound handler totals the rows afresh for this bind.
            dbamtsum = cramtsum = vatdbsum = vatcrsum = 0;
            GV_TicketEntry.DataSource = ds;
            GV_TicketEntry.DataBind();

            // These session values are cleared on every entry load, and the labels below are set
            // only when rows exist.
            Session["File_Number"] = "";
            Session["CS_GL_CODE"] = "";

            // An empty result leaves the footer unfilled. The row check comes first, because the
            // footer is written only when rows exist.
            if (ds.Tables[0].Rows.Count > 0)
            {
                GV_TicketEntry.FooterRow.BackColor = System.Drawing.Color.DarkGray;
                GV_TicketEntry.FooterRow.ForeColor = System.Drawing.Color.Black;

                // The "</br>" text is emitted as markup in the cell, so each footer cell shows the
                // amount total on one line and the VAT total under it.
                GV_TicketEntry.FooterRow.Cells[0].Text = "Total Amount</br>Total VAT Amount";

                GV_TicketEntry.FooterRow.Cells[3].HorizontalAlign = HorizontalAlign.Right;
                // The debit column's footer shows the debit VAT total, as the credit column's shows the
                // credit VAT total.
                GV_TicketEntry.FooterRow.Cells[3].Text = dbamtsum.ToString("N2") + "</br>" + vatdbsum.ToString("N2");

                GV_TicketEntry.FooterRow.Cells[4].HorizontalAlign = HorizontalAlign.Right;
                GV_TicketEntry.FooterRow.Cells[4].Text = cramtsum.ToString("N2") + "</br>" + vatcrsum.ToString("N2");
                GV_TicketEntry.FooterRow.Cells[5].Text = "Difference(CR-DB)";
                // Example: debit total 500.00 and credit total 480.00 give -20.00, shown in dark
                // red. A credit surplus shows in dark green.
                GV_TicketEntry.FooterRow.Cells[6].Text = (cramtsum - dbamtsum).ToString("N2");
                if (GV_TicketEntry.FooterRow.Cells[6].Text.Contains("-"))
                {
                    GV_TicketEntry.FooterRow.Cells[6].ForeColor = System.Drawing.Color.DarkRed;
                }
                else
                {
                    GV_TicketEntry.FooterRow.Cells[6].ForeColor = System.Drawing.Color.DarkGreen;
                }



                // Footer cells 7 and 8 are hidden to match the event code and file number columns
                // hidden in RowCreated.
                GV_TicketEntry.FooterRow.Cells[7].Visible = false;
                GV_TicketEntry.FooterRow.Cells[8].Visible = false;


                // File number and GL status come from the first entry row, and the approval
                // buttons use this file number.
                lbl_File_Number.Text = ds.Tables[0].Rows[0]["File_Number"].ToString();
                // lbl_File_Number must hold an integer for the approval buttons, which convert it
                // with Convert.ToInt32.
                lbl_Status.Text = ds.Tables[0].Rows[0]["CS_GL_CODE"].ToString();

            }
        }
        catch (Exception ex)
        {
            ExceptionUtility.LogException(ex);
            lbl_error.Text = ex.Message;
        }
        finally
        {
            if (connection != null)
                connection.Close();
        }
    }

    protected void GV_TicketEntry_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // Cell 0 decides the bucket. Example: a "VAT" row with debit 15.00 adds 15.00 to vatdbsum,
        // a "FEES SUM" row adds nothing, and any other row with debit 100.00 and credit 0.00 adds
        // 100.00 to dbamtsum.
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            // VAT rows are totalled separately, and FEES SUM rows count in neither total, so they
            // don't add to the debit and credit sums.
            if (e.Row.Cells[0].Text.Contains("VAT"))
            {
                vatdbsum += Convert.ToDecimal(e.Row.Cells[3].Text);
                vatcrsum += Convert.ToDecimal(e.Row.Cells[4].Text);
            }
            else if (!e.Row.Cells[0].Text.Contains("FEES SUM"))
            {
                dbamtsum += Convert.ToDecimal(e.Row.Cells[3].Text);
                cramtsum += Convert.ToDecimal(e.Row.Cells[4].Text);
            }
        }

    }
    protected void GV_TicketEntry_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        // Command "d" deletes the clicked entry. The row index from CommandArgument selects both
        // the data key and the cells read below.
        if (e.CommandName.Equals("d"))
        {
            int rowIndex = int.Parse(e.CommandArgument.ToString());
            string key = GV_TicketEntry.DataKeys[rowIndex].Value.ToString();
            string evntCode = GV_TicketEntry.Rows[rowIndex].Cells[7].Text;
            // Convert.ToInt16 limits file numbers here to 32767.
            int file_No = Convert.ToInt16(GV_TicketEntry.Rows[rowIndex].Cells[8].Text);
            string error = "";

            // Status and auto-entry flag are read from cells 9 and 10, which this grid shows.
            string status = GV_TicketEntry.Rows[rowIndex].Cells[9].Text;
            string autoEntry = GV_TicketEntry.Rows[rowIndex].Cells[10].Text;

            // Only cancelled or entered rows may be deleted, and only auto entries (flag "Y"). The
            // status check reads the first six characters, so the status text must be at least
            // that long.
            if (status.Substring(0, 6).ToLower().Equals("cancel") || status.ToLower().Equals("entered"))
            {
                if (autoEntry.ToUpper().Equals("Y"))
                {
                    // The event code and file number come from hidden cells 7 and 8, which stay in
                    // the row.
                    Boolean res = Delete_CS_Entry(evntCode, file_No, ref error);
                    if (res)
                    {
                        // After a deletion, only the entry grid and its totals reload. The summary
                        // grid keeps its current rows.
                        loadMTicketEntry(500, 1);
                        lbl_error.ForeColor = System.Drawing.Color.DarkGreen;
                        lbl_error.Text = "Successfuly deleted Entry";
                    }
                    else
                    {
                        // On failure, the procedure's message is shown in the error label's
                        // existing color.
                        lbl_error.Text = error;
                    }
                }
                else
                {
                    lbl_error.Text = "Deletion Failed - Auto Entry cannot be  deleted";
                }
            }
            else
            {
                lbl_error.Text = "Deletion Failed - Entry can be deleted only when status is Entered/Caneled";
            }

        }

    }

    /// <summary>
    /// Sends a status change for the selected date and file number to the submission procedure as
    /// the current user. It reports the outcome through lbl_error and returns whether the result
    /// code was "0".
    /// </summary>
    private Boolean Approval_Reject_GenerateGl(string settleDate, int file_number, string status)
    {
        //this method recall  the approval and reject operation is CS recon method (Visa)
        string connectionString = Helper.dbConnection();
        OracleConnection connection = new OracleConnection(connectionString);

        connection.Open();

        OracleCommand command = new OracleCommand();

        command.Connection = connection;

        command.CommandType = CommandType.StoredProcedure;

        command.CommandText = "SAMA_SETTL_OPERATIONS.SUBMITFORAPRVL";

        command.Parameters.Add("p_current_uid", OracleType.Number).Direction = ParameterDirection.Input;
        command.Parameters.Add("p_date", OracleType.VarChar).Direction = ParameterDirection.Input;
        command.Parameters.Add("p_status", OracleType.VarChar).Direction = ParameterDirection.Input;
        command.Parameters.Add("p_file_number", OracleType.Number).Direction = ParameterDirection.Input;

        command.Parameters.Add("p_res_code", OracleType.Number).Direction = ParameterDirection.Output;
        command.Parameters.Add("p_res_type", OracleType.VarChar, 250).Direction = ParameterDirection.Output;
        command.Parameters.Add("p_res_msg", OracleType.VarChar, 250).Direction = ParameterDirection.Output;

        command.Parameters["p_status"].Value = status;
        command.Parameters["p_file_number"].Value = file_number;
        command.Parameters["p_date"].Value = settleDate;
        command.Parameters["p_current_uid"].Value = Session["uid"].ToString();

        OracleDataAdapter da = new OracleDataAdapter(command);

        try
        {
            // The procedure runs through ExecuteNonQuery on the connection opened above. The
            // adapter takes no part in the call.
            command.ExecuteNonQuery();
        }
        finally
        {
            connection.Close();
        }
        // A DBNull result code becomes "" and is treated as failure, with the message shown in the
        // label's existing color.
        string result = command.Parameters["p_res_code"].Value.ToString();

        // A result code of "0" means success. The procedure's message is shown either way, in
        // green on success.
        if (result == "0")
        {
            lbl_error.ForeColor = System.Drawing.Color.DarkGreen;
            lbl_error.Text = command.Parameters["p_res_msg"].Value.ToString();
            return true;
        }
        else
        {
            lbl_error.Text = command.Parameters["p_res_msg"].Value.ToString();
            return false;
        }

    }

    protected void ButtonSubmitForApproval_Click(object sender, EventArgs e)
    {
        ExceptionUtility.LogEvent_Errors(0, "", "ButtonSubmitForApproval_Click", "Start");
        // An empty file-number label makes Convert.ToInt32 throw a FormatException. No handler
        // here catches it, so the request fails before the procedure is called.
        int file_number = Convert.ToInt32(lbl_File_Number.Text);
        // Status "001" submits for approval, "008" rejects, and "002" approves and generates the
        // ledger. Each one needs lbl_File_Number to hold an integer loaded by the entry grid.
        if (Approval_Reject_GenerateGl(dtp_filter_sttlDate.date, file_number, "001"))
        {
            // After success, the entry grid reloads first and then the summary. The summary
            // reloads only while lbl_FSResponse still reads "Successful", and then it loads the
            // entry grid again itself.
            loadMTicketEntry(500, 1);
            loadResult(500, 1);
        }
        ExceptionUtility.LogEvent_Errors(0, "", "ButtonSubmitForApproval_Click", "End");
    }

    protected void ButtonRejectForApproval_Click(object sender, EventArgs e)
    {
        ExceptionUtility.LogEvent_Errors(0, "", "ButtonRejectForApproval_Click", "Start");
        // Rejection sends status "008" for the same date and file number that submission uses.
        int file_number = Convert.ToInt32(lbl_File_Number.Text);
        if (Approval_Reject_GenerateGl(dtp_filter_sttlDate.date, file_number, "008"))
        {
            loadMTicketEntry(500, 1);
            loadResult(500, 1);
            
        }
        ExceptionUtility.LogEvent_Errors(0, "", "ButtonRejectForApproval_Click", "End");
    }

    protected void bttn_ApproveAndCreateGL(object sender, EventArgs e)
    {
        ExceptionUtility.LogEvent_Errors(0, "", "bttn_ApproveAndCreateGL", "Start");
        int file_number = Convert.ToInt32(lbl_File_Number.Text);
        // Approval sends status "002". What the procedure does with it happens in the database,
        // and the page only reloads both grids when the result code is "0".
        if (Approval_Reject_GenerateGl(dtp_filter_sttlDate.date, file_number, "002"))
        {
            loadMTicketEntry(500, 1);
            loadResult(500, 1);
        }
        ExceptionUtility.LogEvent_Errors(0, "", "bttn_ApproveAndCreateGL", "End");
    }

    #endregion
}
