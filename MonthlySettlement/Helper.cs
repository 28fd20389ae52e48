using System.Configuration;

public class Helper
{
    /// <summary>The connection string "SettlementDB" from web.config.</summary>
    public static string dbConnection()
    {
        return ConfigurationManager.ConnectionStrings["SettlementDB"].ConnectionString;
    }
}
