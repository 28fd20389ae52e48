/*
 * Keeps one Oracle connection that records outgoing messages in the MQ_MSG table, stores replies
 * through a stored procedure, and draws zero-padded sequence values, writing progress and errors
 * to a daily text log. The constructor only stores the connection string and log folder. Each data
 * method builds a fresh command on the shared connection, opens the connection if needed, and
 * closes it in its finally block, so callers need not call OpenConnection first. Database failures
 * are caught, logged with a code, and returned as null or false rather than thrown.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.IO;

namespace LanneRo
{
    public class LanneRo
    {
        /// <summary>
        /// Folder that LogMsg joins with the dated file name; it stays empty until the constructor
        /// sets it.
        /// </summary>
        private string strLogLocation = "";
        /// <summary>
        /// Shared by all methods; the data methods open it on demand and close it before returning,
        /// so it is normally closed between calls.
        /// </summary>
        OracleConnection oraCon = new OracleConnection();
        /// <summary>
        /// Each data method replaces this with a new command, and the catch blocks read its
        /// CommandText, so the log shows the SQL that was being run.
        /// </summary>
        OracleCommand oraCom = new OracleCommand();
        OracleDataAdapter oraDa = new OracleDataAdapter();


        /// <summary>
        /// Nothing is opened here, so a bad connection string only shows up on the first open.
        /// </summary>
        public LanneRo(string Ora_Con_String, string File_Location)
        {
            //Creates the Object connection and header information.
            oraCon.ConnectionString = Ora_Con_String;
            strLogLocation = File_Location;
            
        }

        public void OpenConnection()
        {
            //opens the connection and then logs info. 
            try
            {
                // Opening a connection that is already open throws, so the call is skipped in that
                // case.
                if (oraCon.State != ConnectionState.Open)
                {
                    oraCon.Open();
                }
                Console.WriteLine("Successfully Connected to DB");
                LogMsg("Successfully Connected to DB");
            }
            catch (Exception ex1)
            {
                // The failure is only logged, so a caller cannot tell from this method whether the
                // connection opened.
                LogMsg("Error Code 008: Funciton OpenConnection: , ex Source: " + ex1.Source +", Message: "+ ex1.Message);
            }
        }

        public void CloseConnection()
        {
            // With this guard, repeated closes do nothing.
            if (oraCon.State != ConnectionState.Closed)
            {
                oraCon.Close();
            }
        }

        public string GetNextRQUIDSeq()
        {
            //Returns the next sequence number as a string in the proper format for CORE comper
            try
            {
  
                string strNextSeqNum = "";
                oraCom = new OracleCommand();
                // Pads the sequence value to eight characters with leading zeros, so 42 becomes
                // "00000042".
                oraCom.CommandText  = "SELECT lpad(to_char(MQ_MSG_SEQ.nextval),8,'0' ) FROM DUAL";
                oraCom.Connection = oraCon;
                if (oraCon.State != ConnectionState.Open)
                {
                    oraCon.Open();
                }
                OracleDataReader dr = oraCom.ExecuteReader();
                dr.Read();
                // The cast holds because the query returns text from to_char and lpad.
                strNextSeqNum = (string)dr.GetValue(0);
                return strNextSeqNum;

                
            }
            catch (Exception ex1)
            {
                // Any failure returns null, so callers must check the result before using it as a
                // message id.
                LogMsg("Error: Function:  GetNextRQUIDSeq Code 001, Source:  " + ex1.Source + " , Message:" + ex1.Message + ", SQL: " + oraCom.CommandText);
                oraCon.Close();
                return null;
            }
            finally
            {
                // This runs after the return in the try block as well, so the connection is closed
                // on both paths.
                oraCon.Close();
            }
            
        }

        /// <summary>
        /// Returns true only when the procedure sets its output code to "0".
        /// </summary>
        public Boolean UpdateRcvdMsg(string strMsgRQUID, string strRcvdMsg, string strStatus)
        {
            //Updates directly to the DB. Normally this is updated with a Web_Service.
            try
            {
                LogMsg("Warning: Function:  UpdateRcvdMsg - Update Started");
                oraCom = new OracleCommand();
                //Stored proc with only 2 inputs and 1 output. to be calld direct.
                
                oraCom.CommandType = CommandType.StoredProcedure;
                oraCom.CommandText = "MQProcessor.UpdtMsgRsp";
                oraCom.Parameters.Add("p_MsgReUID",OracleType.VarChar).Direction = ParameterDirection.Input;
                oraCom.Parameters.Add("p_RcvdMsg", OracleType.VarChar).Direction = ParameterDirection.Input;
                oraCom.Parameters.Add("p_res_code",OracleType.Number).Direction = ParameterDirection.Output;
                oraCom.Parameters["p_MsgReUID"].Value = strMsgRQUID;
                oraCom.Parameters["p_RcvdMsg"].Value = strRcvdMsg;
                oraCom.Connection = oraCon;

                LogMsg("Warning: Function:  UpdateRcvdMsg - Executing the Function");
                
                if (!(oraCon.State == ConnectionState.Open))
                {
                    oraCon.Open();
                }
                oraCom.ExecuteNonQuery();
                oraCon.Close();

                LogMsg("Warning: Function:  UpdateRcvdMsg - Execution completed");

                // A DBNull code turns into an empty string and so gives false, like any non-zero
                // code.
                if (oraCom.Parameters["p_res_code"].Value.ToString() == "0")
                {
                    return true;
                }
                else
                {
                    LogMsg("Warning: Function:  UpdateRcvdMsg Code 000,  SQL: " + oraCom.CommandText+ "made no update...");
                    return false; 
                }
                
                

            }
            catch (Exception ex1)
            {
                LogMsg("Error: Function:  UpdateRcvdMsg Code 003, Source:  " + ex1.Source + " , Message:" + ex1.Message + ", SQL: " + oraCom.CommandText);
                oraCon.Close();
                return false;
            }
            finally
            {
                oraCon.Close();
            }
        }
        
        public Boolean InsertSentMsg(string strMsgRQUID, string strRecDate, string strStatus, string strServiceName, string strTimeout, string strMsgToSend)
        {
            //Inserts a new message to be sent to the CORE comper. Stores it in the table. 
            try
            {
                oraCom = new OracleCommand();
                // A message over 2000 characters keeps only its first 2000; a 2500-character
                // message loses its last 500. A null message throws here, and the catch turns that
                // into false.
                if (strMsgToSend.Length > 2000)
                    strMsgToSend = strMsgToSend.Substring(0, 2000);
                oraCom.CommandText = "INSERT INTO MQ_MSG(MSG_RQUID,RECORD_DATE,STATUS,SERVICE_NAME,TIMEOUT,MSG_TO_SEND) " +
                "VALUES ( :p_MsgRQUID, :p_RecDate, :p_Status, :p_ServiceName, :p_Timeout, :p_MsgToSend)";
                // A null argument is sent as DBNull, so the column gets NULL instead of the call
                // failing.
                oraCom.Parameters.Add("p_MsgRQUID", OracleType.VarChar).Value = (object)strMsgRQUID ?? DBNull.Value;
                oraCom.Parameters.Add("p_RecDate", OracleType.VarChar).Value = (object)strRecDate ?? DBNull.Value;
                oraCom.Parameters.Add("p_Status", OracleType.VarChar).Value = (object)strStatus ?? DBNull.Value;
                oraCom.Parameters.Add("p_ServiceName", OracleType.VarChar).Value = (object)strServiceName ?? DBNull.Value;
                oraCom.Parameters.Add("p_Timeout", OracleType.VarChar).Value = (object)strTimeout ?? DBNull.Value;
                oraCom.Parameters.Add("p_MsgToSend", OracleType.VarChar).Value = strMsgToSend;
                oraCom.Connection = oraCon;
                if (!(oraCon.State == ConnectionState.Open))
                {
                    oraCon.Open();
                }
                // Gives true only when the insert reports at least one affected row.
                if(oraCom.ExecuteNonQuery()>0)
                    return true;
                else
                    return false;
                
            }
            catch (Exception ex1)
            {
                LogMsg("Error: Function:  InsertSentMsg Code 002, Source:  " + ex1.Source + " , Message:" + ex1.Message + ", SQL: " + oraCom.CommandText);
                oraCon.Close();
                return false;
            }
            finally
            {
                oraCon.Close();
            }
        }
        /// <summary>
        /// Writes to one file per day named MQ_MSG_DB_ followed by year, two-digit month and
        /// two-digit day. There is no try/catch here, so a file error escapes even when LogMsg is
        /// called from another method's catch block.
        /// </summary>
        public void LogMsg(string _debugMsg)
        {
            //this is a generic method to take calls from all other CS and format the logging in a simple Message, line break format. 
            string strLogFileName = strLogLocation + "\\MQ_MSG_DB_" + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString().PadLeft(2, '0') + DateTime.Now.Day.ToString().PadLeft(2, '0') + ".log";
            // Each entry is the short date, the long time, " :::: ", the message and a newline.
            File.AppendAllText(strLogFileName, DateTime.Now.Date.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " :::: " + _debugMsg + System.Environment.NewLine);
        }
    }
}
