/*
 * These tests drive the Monthly Settlement page through PageClient against the host shared by the
 * "Page" collection. Each test seeds its own date and file number through
 * MonthlySettlementPageTests.Seed with status PROCESSED, opens the page and searches before
 * acting, so tests do not touch each other's rows. Within a test the order matters, because each
 * postback is built from the hidden fields of the previous reply. Results are checked both in the
 * returned HTML and directly in the span_settlement_summary and mada_settl_entry tables.
 */
using System.IO;
using Xunit;

namespace Settlement.Tests
{
    [Collection("Page")]
    public class SettlementApprovalPageTests
    {
        [Fact]
        public void Difference_IsBookedAndShownBooked()
        {
            MonthlySettlementPageTests.Seed("230201", 701, "PROCESSED");
            PageClient page = new PageClient();
            page.Click("230201", "Search");

            // The row control is found as an image input by the end of its name and posted as a
            // click. The test expects a 9.50 "Adj Difference In POS" summary row, an EVS01-ADJ
            // entry credited 9.50, the row shaded SandyBrown and the control disabled afterwards.
            page.Click("230201", "ctl04$Chk_Diff");

            Assert.Equal("Process Completed Successfully!!", page.Span("lbl_error"));
            Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM span_settlement_summary WHERE settl_date = '230201' AND narrative = 'Adj Difference In POS' AND amount = 9.50"));
            Assert.Equal(9.50m, TestDb.Scalar("SELECT credit_amt FROM mada_settl_entry WHERE settl_date = '230201' AND event_code = 'EVS01-ADJ'"));
            Assert.Contains("<td style=\"background-color:SandyBrown;\">SPSETSUM</td><td>S01</td>", page.Html);
            Assert.Contains("name=\"GV_Settlement$ctl04$Chk_Diff\" disabled=\"disabled\"", page.Html);
        }

        [Fact]
        public void RowReport_OpensWithTheRowsValuesAndConfirmRedirects()
        {
            MonthlySettlementPageTests.Seed("230202", 702, "PROCESSED");
            PageClient page = new PageClient();
            page.Click("230202", "Search");

            page.Click("230202", "ctl04$RPT_Summary");
            // The report URL carries the seeded date as p1 and the file number as p2, followed by
            // the row's code and amount.
            Assert.Equal("../Reports/Default.aspx?rpt=1012&p1=230202&p2=702&p3=SPSETSUM&p4=-990.50", page.WindowOpen());

            // The post imitates a link through __EVENTTARGET; because PageClient does not follow
            // redirects, the 302 itself is checked.
            page.Post("230202", "__EVENTTARGET", "btnOnConfirm");
            Assert.Equal(302, (int)page.Response.StatusCode);
        }

        [Fact]
        public void Delete_RemovesAnAutoEntryAndRefusesTheOthers()
        {
            MonthlySettlementPageTests.Seed("230203", 703, "PROCESSED");
            PageClient page = new PageClient();
            page.Click("230203", "Search");

            // The ctl02 link belongs to the first data row, whose EV01 entry is deleted, so the
            // next row moves up to index 1 of the grid.
            page.Post("230203", "__EVENTTARGET", "GV_TicketEntry$ctl02$ctl00");
            Assert.Equal("Successfuly deleted Entry", page.Span("lbl_error"));
            Assert.Equal(0L, TestDb.Scalar("SELECT count(*) FROM mada_settl_entry WHERE settl_date = '230203' AND event_code = 'EV01'"));
            Assert.StartsWith("MADA VAT on fees|", page.Rows("GV_TicketEntry")[1]);

            // The next two rows are refused with different messages, and three entries remain for
            // the date, which shows that only EV01 was removed.
            page.Post("230203", "__EVENTTARGET", "GV_TicketEntry$ctl03$ctl00");
            Assert.Equal("Deletion Failed - Auto Entry cannot be  deleted", page.Span("lbl_error"));
            page.Post("230203", "__EVENTTARGET", "GV_TicketEntry$ctl04$ctl00");
            Assert.Equal("Deletion Failed - Entry can be deleted only when status is Entered/Caneled", page.Span("lbl_error"));
            Assert.Equal(3L, TestDb.Scalar("SELECT count(*) FROM mada_settl_entry WHERE settl_date = '230203'"));
        }

        [Fact]
        public void Approval_SubmitRejectApproveAndTheGlFile()
        {
            MonthlySettlementPageTests.Seed("230204", 704, "PROCESSED");
            File.Delete("/tmp/MADA_SETTL_20230204.TXT");
            PageClient page = new PageClient();
            page.Click("230204", "Search");

            page.Click("230204", "Approve and Create GL");
            // Approving before submitting is refused, and the message names the seeded file
            // number.
            Assert.Equal("File 704 is not submitted for approval", page.Span("lbl_error"));
            page.Click("230204", "Submit for Approval");
            Assert.Equal("Submitted for approval", page.Span("lbl_error"));
            Assert.Equal("001", page.Span("lbl_Status"));
            // Row 5 of the entry grid must match the totals line that MonthlySettlementPageTests
            // defines.
            Assert.Equal(MonthlySettlementPageTests.EntryTotals, page.Rows("GV_TicketEntry")[5]);
            page.Click("230204", "Reject");
            Assert.Equal("Rejected", page.Span("lbl_error"));
            // Rejecting sets cs_gl_code to '008'; the DISTINCT query expects one code shared by
            // the whole date.
            Assert.Equal("008", TestDb.Scalar("SELECT DISTINCT cs_gl_code FROM mada_settl_entry WHERE settl_date = '230204'"));
            page.Click("230204", "Submit for Approval");
            page.Click("230204", "Approve and Create GL");
            Assert.Equal("Approved, GL entries created", page.Span("lbl_error"));
            // After a second submission, approval moves the date's rows to '002', the code the
            // file generator writes.
            Assert.Equal("002", TestDb.Scalar("SELECT DISTINCT cs_gl_code FROM mada_settl_entry WHERE settl_date = '230204'"));

            page.Click("230204", "Generate GL File");

            // The file was deleted at the start of the test; with the header at index 0 and the
            // trailer at index 5 there are four body lines, matching the four rows marked with the
            // file name.
            string[] lines = File.ReadAllLines("/tmp/MADA_SETTL_20230204.TXT");
            Assert.Equal("STLH58884520230204", lines[0]);
            Assert.Equal("230204|704|EV01|1100200|001|SAR|1500.25|0.00|MADA POS settlement", lines[1]);
            Assert.Equal("STLT5888452023020400000004", lines[5]);
            Assert.Equal(4L, TestDb.Scalar("SELECT count(*) FROM mada_settl_entry WHERE settl_date = '230204' AND gl_file_name = 'MADA_SETTL_20230204.TXT'"));
        }
    }
}
