<%@ Page Language="C#" Inherits="Business_MonthlySettlement" %>
<%@ Register TagPrefix="uc" TagName="DatePicker" Src="~/UserControls/DatePicker.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Monthly Settlement</title>
    <style>
        body { font-family: Arial, sans-serif; font-size: 13px; }
        table.grid { border-collapse: collapse; margin: 8px 0; }
        table.grid th, table.grid td { border: 1px solid #999; padding: 3px 6px; }
        table.grid th { background: #ddd; }
        td.num { text-align: right; }
    </style>
</head>
<body>
<form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <h2><asp:Label ID="Label1" runat="server" Text="Monthly Settlement" /></h2>

    <asp:Panel ID="pnl_searchCriteria" runat="server">
        Settlement date (yyMMdd): <uc:DatePicker ID="dtp_filter_sttlDate" runat="server" />
        <asp:Button ID="btn_search" runat="server" Text="Search" OnClick="btnSearch_Click" />
        <asp:Button ID="btn_Reprocess" runat="server" Text="Re-Process" OnClick="btn_Reprocess_Click" />
        <asp:Button runat="server" Text="Clear" OnClick="btn_clear_Click" />
        <br />
        <asp:Button ID="btn_SummaryRPT" runat="server" Text="Summary Report" OnClick="btnSummaryRPT_Click" />
        <asp:Button ID="btnGenReport" runat="server" Text="Settlement Report" OnClick="btnGenReport_Click" />
        <asp:Button runat="server" Text="Claim Report" OnClick="btnClaimReport_Click" />
        <asp:Button runat="server" Text="Print Entries" OnClick="btn_print_Click" />
        <br />
        File number: <asp:Label ID="lbl_File_Number" runat="server" />
        &nbsp; GL status: <asp:Label ID="lbl_Status" runat="server" />
        &nbsp; File: <asp:Label ID="lbl_FSResponse" runat="server" />
        <asp:Label ID="Lbl_Exchg_Limit" runat="server" Visible="false" />
        &nbsp; <asp:Label ID="Lbl_Limit_Warning" runat="server" />
        <br />
        <asp:Label ID="lbl_error" runat="server" ForeColor="Red" />
        <asp:Label ID="Lbl_MannualDif" runat="server" />
    </asp:Panel>

    <asp:Panel ID="pnl_result" runat="server">
        <asp:GridView ID="GV_Settlement" runat="server" CssClass="grid" AutoGenerateColumns="false" ShowFooter="true"
            OnRowCreated="GV_Settlement_RowCreated" OnRowDataBound="GV_Settlement_RowDataBound" OnRowCommand="GV_Settlement_RowCommand">
            <Columns>
                <asp:BoundField DataField="SETTL_DATE" HeaderText="Date" />
                <asp:BoundField DataField="FILE_NUMBER" HeaderText="File" />
                <asp:BoundField DataField="CATEGORY_CODE" HeaderText="Category" />
                <asp:BoundField DataField="CODE" HeaderText="Code" />
                <asp:BoundField DataField="NARRATIVE" HeaderText="Narrative" />
                <asp:BoundField DataField="AMOUNT" HeaderText="Amount" ItemStyle-CssClass="num" />
                <asp:BoundField DataField="NET_OR_STATUS" HeaderText="Net Amount / Status" ItemStyle-CssClass="num" />
                <asp:BoundField DataField="DIFFERENCE" HeaderText="Difference" ItemStyle-CssClass="num" />
                <asp:BoundField DataField="EVENT_CODE" HeaderText="Event" />
                <asp:BoundField DataField="PRD_GRP_ID" HeaderText="Group" />
                <asp:TemplateField>
                    <ItemTemplate>
                        <asp:ImageButton ID="Chk_Diff" runat="server" ImageUrl="~/images/diff.svg" AlternateText="Book difference" ToolTip="Book difference"
                            CommandName="diff" CommandArgument="<%# Container.DataItemIndex %>" />
                        <asp:ImageButton ID="RPT_Summary" runat="server" ImageUrl="~/images/report.svg" AlternateText="Summary report" ToolTip="Summary report"
                            CommandName="r" CommandArgument="<%# Container.DataItemIndex %>" />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
        <asp:LinkButton ID="btnOnConfirm" runat="server" Text="Confirm" OnClick="OnConfirm_Click" />
        <asp:Button ID="btn_Generate" runat="server" Text="Generate" OnClick="btn_Generate_Click" />
    </asp:Panel>

    <asp:Panel ID="pnlResult_TicketEntry" runat="server">
        <asp:GridView ID="GV_TicketEntry" runat="server" CssClass="grid" AutoGenerateColumns="false" ShowFooter="true" DataKeyNames="ENTRY_ID"
            OnRowCreated="GV_TicketEntry_RowCreated" OnRowDataBound="GV_TicketEntry_RowDataBound" OnRowCommand="GV_TicketEntry_RowCommand">
            <Columns>
                <asp:BoundField DataField="DESCRIPTION" HeaderText="Description" />
                <asp:BoundField DataField="GL_ACCOUNT" HeaderText="GL Account" />
                <asp:BoundField DataField="BRANCH_CODE" HeaderText="Branch" />
                <asp:BoundField DataField="DEBIT_AMT" HeaderText="Debit" ItemStyle-CssClass="num" />
                <asp:BoundField DataField="CREDIT_AMT" HeaderText="Credit" ItemStyle-CssClass="num" />
                <asp:BoundField DataField="CURRENCY" HeaderText="Currency" />
                <asp:BoundField DataField="NARRATIVE" HeaderText="Narrative" />
                <asp:BoundField DataField="EVENT_CODE" HeaderText="Event" />
                <asp:BoundField DataField="FILE_NUMBER" HeaderText="File" />
                <asp:BoundField DataField="STATUS" HeaderText="Status" />
                <asp:BoundField DataField="AUTO_ENTRY" HeaderText="Auto" />
                <asp:TemplateField>
                    <ItemTemplate>
                        <asp:LinkButton runat="server" Text="Delete" CommandName="d" CommandArgument="<%# Container.DataItemIndex %>" />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
        <asp:Button ID="btn_SubmitForApproval" runat="server" Text="Submit for Approval" OnClick="ButtonSubmitForApproval_Click" />
        <asp:Button ID="btn_RejectForApproval" runat="server" Text="Reject" OnClick="ButtonRejectForApproval_Click" />
        <asp:Button ID="btn_ApproveAndCreateGL" runat="server" Text="Approve and Create GL" OnClick="bttn_ApproveAndCreateGL" />
        <asp:Button runat="server" Text="Generate GL File" OnClick="ButtonGenerateGL_Click" />
    </asp:Panel>
</form>
</body>
</html>
