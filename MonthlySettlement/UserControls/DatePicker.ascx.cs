using System.Web.UI.WebControls;

/// <summary>A settlement date as the page parses it: yyMMdd.</summary>
public partial class UserControls_DatePicker : System.Web.UI.UserControl
{
    protected TextBox txt_date;

    public string date
    {
        get { return txt_date.Text.Trim(); }
        set { txt_date.Text = value; }
    }
}
