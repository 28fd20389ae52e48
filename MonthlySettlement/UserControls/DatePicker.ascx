<%@ Control Language="C#" Inherits="UserControls_DatePicker" %>
<asp:TextBox ID="txt_date" runat="server" MaxLength="6" Columns="8" placeholder="yyMMdd" />
