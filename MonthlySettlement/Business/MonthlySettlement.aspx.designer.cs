using System.Web.UI.WebControls;

public partial class Business_MonthlySettlement
{
    protected Label Label1;
    protected Label lbl_error;
    protected UserControls_DatePicker dtp_filter_sttlDate;
    protected Label lbl_File_Number;
    protected Label lbl_Status;
    protected Label lbl_FSResponse;
    protected Button btn_search;
    protected Button btn_Reprocess;
    protected Button btn_SummaryRPT;
    protected Button btnGenReport;
    protected Label Lbl_Exchg_Limit;
    protected Label Lbl_Limit_Warning;
    protected Panel pnl_searchCriteria;
    protected GridView GV_Settlement;
    protected LinkButton btnOnConfirm;
    protected Button btn_Generate;
    protected Panel pnl_result;
    protected GridView GV_TicketEntry;
    protected Button btn_SubmitForApproval;
    protected Button btn_ApproveAndCreateGL;
    protected Button btn_RejectForApproval;
    protected Panel pnlResult_TicketEntry;
    protected Label Lbl_MannualDif;
}
