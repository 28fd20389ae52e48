/*
 * Drives the monthly settlement web page through PageClient. Each step posts a date with a button,
 * then reads the page's spans, grid rows, raw HTML or the URL it opens. Seed clears a settlement
 * date's PDF-file, summary and entry rows in TestDb and inserts a known set, so the grid values
 * and totals can be checked exactly. The tests cover search, re-processing a failed file, the
 * report buttons, entry generation and clearing the page.
 */
using System.IO;
using Xunit;

namespace Settlement.Tests
{
    /// <summary>
    /// Tests in the xUnit "Page" collection run one at a time, not in parallel with each other.
    /// </summary>
    [Collection("Page")]
    public class MonthlySettlementPageTests
    {
        // The entry grid's footer for Seed's entries: debit and credit totals, each over its VAT total.
        public const string EntryTotals = "Total AmountTotal VAT Amount|&nbsp;|&nbsp;|1,500.250.00|530.0012.50|Difference(CR-DB)|-970.25|&nbsp;|&nbsp;|&nbsp;";

        // A settlement date's PDF file, its summary (POS with a 9.50 difference, ATM with none) and
        // its entries: an auto entry, a VAT entry, a manual entry and a processed one.
        public static void Seed(string date, int fileNumber, string fileStatus)
        {
            // Clearing the date first lets Seed run again on the same date.
            TestDb.Exec("DELETE FROM mada_pdf_file WHERE file_date = @p0", date);
            TestDb.Exec("DELETE FROM span_settlement_summary WHERE settl_date = @p0", date);
            TestDb.Exec("DELETE FROM mada_settl_entry WHERE settl_date = @p0", date);
            // A status of PROCESSED lets the page show the file. FAILED makes the search ask for
            // re-processing.
            TestDb.Exec("INSERT INTO mada_pdf_file (file_number, file_date, file_name, status) VALUES (@p0, @p1, 'MADA_MS.pdf', @p2)", (decimal)fileNumber, date, fileStatus);
            // The POS amounts −600.00 and −390.50 add up to the −990.50 shown on the POS total
            // row. The stored 9.50 difference is the gap between its 1000.00 net and 990.50.
            TestDb.Exec("INSERT INTO span_settlement_summary (settl_date, file_number, category_code, code, narrative, amount, status, net_amount, difference, event_code, prd_grp_id) VALUES " +
                "(@p0, @p1, 'POS', 'P01', 'POS - Purchases', -600.00, 'PROCESSED', NULL, 0, 'EVP01', 'G1'), " +
                "(@p0, @p1, 'POS', 'P02', 'POS - Refunds', -390.50, 'Entered', NULL, 0, 'EVP02', 'G1'), " +
                "(@p0, @p1, 'SPSETSUM', 'S01', 'Total - POS', 0, NULL, 1000.00, 9.50, 'EVS01', 'G1'), " +
                "(@p0, @p1, 'ATM', 'A01', 'ATM - Withdrawals', 500.00, 'Entered', NULL, 0, 'EVA01', 'G2'), " +
                "(@p0, @p1, 'SPSETSUM', 'S02', 'Total - ATM', 0, NULL, 500.00, 0, 'EVS02', 'G2')", date, (decimal)fileNumber);
            TestDb.Exec("INSERT INTO mada_settl_entry (settl_date, file_number, event_code, description, gl_account, branch_code, debit_amt, credit_amt, narrative, status, auto_entry) VALUES " +
                "(@p0, @p1, 'EV01', 'MADA POS settlement', '1100200', '001', 1500.25, 0, 'POS', 'Entered', 'Y'), " +
                "(@p0, @p1, 'EV02', 'MADA VAT on fees', '2200300', '001', 0, 12.50, 'VAT', 'Entered', 'Y'), " +
                "(@p0, @p1, 'EV03', 'MADA manual fee', '4400100', '001', 0, 30.00, 'Fees', 'Entered', 'N'), " +
                "(@p0, @p1, 'EV04', 'MADA ATM settlement', '1100300', '001', 0, 500.00, 'ATM', 'Processed', 'Y')", date, (decimal)fileNumber);
        }

        [Fact]
        public void Search_ShowsTheSummaryWithItsTotalsAndTheEntries()
        {
            Seed("230105", 601, "PROCESSED");
            PageClient page = new PageClient();

            page.Click("230105", "Search");

            Assert.Equal("601", page.Span("lbl_File_Number"));
            Assert.Equal("Exchange Difference Limit : 50", page.Span("Lbl_Limit_Warning"));
            Assert.Equal("", page.Span("lbl_error"));
            string[] summary = page.Rows("GV_Settlement");
            // Summary rows: 0 is the header, 1 and 2 are POS, 3 is the POS total, 4 is ATM, 5 is
            // the ATM total and 6 is the footer.
            Assert.Equal("SPSETSUM|S01|Total - POS|-990.50|1000.00|9.50|", summary[3]);
            Assert.Equal("SPSETSUM|S02|Total - ATM|500.00|500.00|0.00|", summary[5]);
            // The footer adds the total rows without sign: 990.50 + 500.00 = 1,490.50, 1000.00 +
            // 500.00 = 1,500.00 and 9.50 + 0 = 9.50.
            Assert.Equal("&nbsp;|&nbsp;|Total|1,490.50|1,500.00|9.50|&nbsp;", summary[6]);
            string[] entries = page.Rows("GV_TicketEntry");
            // The six rows are the header, all four seeded entries and the totals footer.
            Assert.Equal(6, entries.Length);
            Assert.Equal(EntryTotals, entries[5]);
        }

        [Fact]
        public void Search_AnswersForAnEmptyDateAndADateWithNoFile()
        {
            PageClient page = new PageClient();

            page.Click("", "Search");
            Assert.Equal("Please Enter the Transaction Date", page.Span("lbl_error"));

            // This date is never seeded, so no PDF-file row exists for it.
            page.Click("230301", "Search");
            Assert.Equal("No MADA PDF file for 230301", page.Span("lbl_error"));
            Assert.DoesNotContain("GV_Settlement", page.Html);
        }

        [Fact]
        public void Reprocess_ProcessesTheFailedFileAndShowsIt()
        {
            Seed("230106", 602, "FAILED");
            PageClient page = new PageClient();
            page.Click("230106", "Search");
            Assert.Equal("MADA PDF file of 230106 is not processed, use Re-Process", page.Span("lbl_error"));

            page.Click("230106", "Re-Process");

            Assert.Equal("Re-Process Completed Successfully!!", page.Span("lbl_error"));
            Assert.Equal("PROCESSED", TestDb.Scalar("SELECT status FROM mada_pdf_file WHERE file_number = 602"));
            Assert.Equal("SPSETSUM|S01|Total - POS|-990.50|1000.00|9.50|", page.Rows("GV_Settlement")[3]);
        }

        [Fact]
        public void ReportButtons_OpenTheirReports()
        {
            // Both parameters are emptied first, so the checks below show that the Claim Report
            // button writes them.
            TestDb.Exec("UPDATE sys_param SET param_value = NULL WHERE param_id IN (310, 311)");
            PageClient page = new PageClient();

            page.Click("240229", "Summary Report");
            Assert.Equal("../Reports/Default.aspx?rpt=1010&p1=240229", page.WindowOpen());
            page.Click("240229", "Settlement Report");
            Assert.Equal("../Reports/Default.aspx?rpt=1005&p1=240229", page.WindowOpen());
            page.Click("240229", "Claim Report");
            // The second parameter is the day after the first, across the month's end.
            Assert.Equal("../Reports/Default.aspx?rpt=1004&p1=240229&p2=240301", page.WindowOpen());
            Assert.Equal("240229", TestDb.Scalar("SELECT param_value FROM sys_param WHERE param_id = 310"));
            Assert.Equal("240301", TestDb.Scalar("SELECT param_value FROM sys_param WHERE param_id = 311"));
            page.Click("240229", "Print Entries");
            Assert.Equal("../Reports/Default.aspx?rpt=222&p1=240229&p2=1001", page.WindowOpen());
        }

        [Fact]
        public void Generate_ShowsTheEntriesAndClearEmptiesThePage()
        {
            Seed("230107", 603, "PROCESSED");
            TestDb.Exec("INSERT INTO span_settlement_summary (settl_date, file_number, category_code, code, narrative, amount, status, event_code, prd_grp_id) VALUES ('230107', 603, 'FEE', 'F01', 'FEE - Pending', 0, 'Entered', 'EVF01', 'G3')");
            PageClient page = new PageClient();
            page.Click("230107", "Search");
            Assert.Contains("value=\"Generate\"", page.Html);
            // The description changes after the search, and Generate must show the new text, so
            // the entry grid is read again from the table.
            TestDb.Exec("UPDATE mada_settl_entry SET description = 'MADA POS settlement (corrected)' WHERE settl_date = '230107' AND event_code = 'EV01'");

            page.Post("230107", "btn_Generate", "Generate");
            Assert.StartsWith("MADA POS settlement (corrected)|", page.Rows("GV_TicketEntry")[1]);
            Assert.Equal(EntryTotals, page.Rows("GV_TicketEntry")[5]);

            page.Click("230107", "Clear");
            // The date box is rendered without a value attribute, so Clear left it empty; neither
            // grid is rendered.
            Assert.Contains("name=\"dtp_filter_sttlDate$txt_date\" id=\"dtp_filter_sttlDate_txt_date\" placeholder", page.Html);
            Assert.DoesNotContain("GV_Settlement", page.Html);
            Assert.DoesNotContain("GV_TicketEntry", page.Html);
        }
    }
}
