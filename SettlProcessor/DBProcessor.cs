/*
 * Wraps one Oracle connection for running SQL text and stored procedures through
 * System.Data.OracleClient. Each public query method builds a fresh command on the shared
 * connection and opens it through OpenConnection if needed. All of them except
 * ExecuteNonQueryWithOutCloseForThread close the connection again in a finally block. Errors
 * inside the query methods are caught and reported as a false, zero or null result.
 * GetDataTableFromSP takes the [n,3] parameter arrays built by ConfigReader.LoadSPConfiguration,
 * converts their type names with GetOracleType and writes output values back into the caller's
 * array.
 */
using System;
using System.Data;
using System.Data.OracleClient;

namespace SettlProcessor
{
    public class DBProcessor
    {

        Logger objLogger;
        public string strConnectionString;
        public DBProcessor(string strLogLocationIN, string Ora_Con_String, string sCallerName)
        {
            strConnectionString = Ora_Con_String;
            // oraCon is declared below, but field initializers run before the constructor body, so
            // the connection already exists when its string is set here.
            oraCon.ConnectionString = Ora_Con_String;

            objLogger = new Logger(strLogLocationIN, sCallerName);

        }
        /// <summary>
        /// One connection is shared by every method of an instance, and each call replaces oraCom,
        /// so the SQL quoted in an error log is that of the latest command built.
        /// </summary>
        OracleConnection oraCon = new OracleConnection();
        OracleCommand oraCom = new OracleCommand();
        OracleDataAdapter oraDa = new OracleDataAdapter();
        /// <summary>
        /// An already open connection is left as it is, which lets the query methods call this
        /// unconditionally; a failure is logged and returned as false, not thrown.
        /// </summary>
        public bool OpenConnection()
        {
            try
            {
                if ((oraCon.State == ConnectionState.Open))
                {
                    return true;
                }
                oraCon.Open();
                return true;
            }
            catch (Exception ex)
            {
                objLogger.LogMsg("Error Code DB01: Funciton OpenConnection: , ex Source: " + ex.Source + ", Message: " + ex.Message);
                return false;

            }
        }

        /// <summary>
        /// Closes only when not already closed, so calling it twice, as ExecuteNonQueryProcedure's
        /// catch and finally do, has no further effect.
        /// </summary>
        public void CloseConnection()
        {
            if ((oraCon.State != ConnectionState.Closed))
            {
                oraCon.Close();

            }
        }


        /// <summary>
        /// Runs SQL text and returns all rows, or null after logging when the query fails; the
        /// connection is closed afterwards either way.
        /// </summary>
        public DataTable GetDataTableAgainstQuery(string SQL)
        {

            try
            {
                OpenConnection();

                oraCom = new OracleCommand();
                oraCom.CommandText = SQL;
                oraCom.Connection = oraCon;
                DataTable dtResult = new DataTable();
                OracleDataAdapter da = new OracleDataAdapter(oraCom);
                da.Fill(dtResult);
                return dtResult;
            }

            catch (Exception ex)
            {
                objLogger.LogMsg("Error Code DB02: Function:  GetNextFileID Code 001, Source:  " + ex.Source + " , Message:" + ex.Message + ", SQL: " + oraCom.CommandText);
                return null;
            }
            finally
            {
                CloseConnection();
            }
        }


        /// <summary>
        /// Each Parameters entry is a pair: element 0 is the name and element 1 the string value.
        /// When outParameterName is given, an Int32 output parameter is added and its result
        /// returned; otherwise outParameterValue is 0. Returns false, with the value 0, on any
        /// error.
        /// </summary>
        public bool ExecuteNonQuery(string sqlStatement, string[][] Parameters, string outParameterName, out int outParameterValue)
        {
            try
            {
                oraCom = new OracleCommand();
                oraCom.Connection = oraCon;

                oraCom.CommandText = sqlStatement;
                if (Parameters != null)
                {
                    foreach (string[] param in Parameters)
                    {
                        oraCom.Parameters.Add(new OracleParameter(param[0], param[1]));
                    }
                }


                if (!string.IsNullOrWhiteSpace(outParameterName))
                    oraCom.Parameters.Add(new OracleParameter
                    {
                        ParameterName = outParameterName,
                        OracleType = OracleType.Int32,
                        Direction = ParameterDirection.Output
                    });

                OpenConnection();
                oraCom.ExecuteNonQuery();

                // The output is read through its string form, so a database null gives an empty
                // string that Convert.ToInt32 cannot parse, and the call ends as a failure.
                if (!string.IsNullOrWhiteSpace(outParameterName))
                    outParameterValue = Convert.ToInt32(oraCom.Parameters[outParameterName].Value.ToString());
                else
                    outParameterValue = 0;

                return true;

            }

            catch (Exception ex)
            {
                objLogger.LogMsg("Error Code DB03: Function:  ExecuteNonQueryProcedure Code 015, Source:  " + ex.Source + " , Message:" + ex.Message + ", SQL: " + oraCom.CommandText);
                oraCon.Close();
                outParameterValue = 0;
                return false;

            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Binds parameters as ExecuteNonQuery does but returns the affected row count and leaves
        /// the connection open on success; later calls reuse it, since OpenConnection skips an open
        /// connection. It is closed only when an error occurs. A return of 0 comes both from a
        /// statement that changed no rows and from an error.
        /// </summary>
        public int ExecuteNonQueryWithOutCloseForThread(string sqlStatement, string[][] Parameters, string outParameterName, out int outParameterValue)
        {
            int rowsAffected = 0;
            try
            {
                oraCom = new OracleCommand();
                oraCom.Connection = oraCon;

                oraCom.CommandText = sqlStatement;
                if (Parameters != null)
                {
                    foreach (string[] param in Parameters)
                    {
                        oraCom.Parameters.Add(new OracleParameter(param[0], param[1]));
                    }
                }


                if (!string.IsNullOrWhiteSpace(outParameterName))
                    oraCom.Parameters.Add(new OracleParameter
                    {
                        ParameterName = outParameterName,
                        OracleType = OracleType.Int32,
                        Direction = ParameterDirection.Output
                    });
                OpenConnection();
                rowsAffected = oraCom.ExecuteNonQuery();


                if (!string.IsNullOrWhiteSpace(outParameterName))
                    outParameterValue = Convert.ToInt32(oraCom.Parameters[outParameterName].Value.ToString());
                else
                    outParameterValue = 0;

                return rowsAffected;

            }

            catch (Exception ex)
            {
                objLogger.LogMsg("Error Code DB03: Function:  ExecuteNonQueryProcedure Code 015, Source:  " + ex.Source + " , Message:" + ex.Message + ", SQL: " + oraCom.CommandText);
                oraCon.Close();
                outParameterValue = 0;
                return 0;

            }

        }

        /// <summary>
        /// Runs a stored procedure with string input pairs as in ExecuteNonQuery and no output
        /// parameters; true on success, false after logging the procedure name and the error.
        /// </summary>
        public bool ExecuteNonQueryProcedure(string procName, string[][] Parameters)
        {
            try
            {
                oraCom = new OracleCommand();
                oraCom.CommandType = CommandType.StoredProcedure;
                oraCom.Connection = oraCon;
                oraCom.CommandText = procName;
                if (Parameters != null)
                {
                    foreach (string[] param in Parameters)
                    {
                        oraCom.Parameters.Add(new OracleParameter(param[0], param[1]));
                    }
                }

                OpenConnection();
                oraCom.ExecuteNonQuery();

                return true;

            }

            catch (Exception ex)
            {
                objLogger.LogMsg("Error Code DB04: Function:  ExecuteNonQueryProcedure" + procName);
                objLogger.LogMsg("Error Code DB05: Function:  ExecuteNonQueryProcedure Code 015, Source:  " + ex.Source + " , Message:" + ex.Message + ", SQL: " + oraCom.CommandText);
                CloseConnection();
                return false;
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Maps a config type name, ignoring case, to an OracleType; any other name, such as DATE,
        /// falls back to VarChar.
        /// </summary>
        public OracleType GetOracleType(string type)
        {
            if (type.ToUpper() == "NUMBER")
                return OracleType.Number;
            else if (type.ToUpper() == "VARCHAR")
                return OracleType.VarChar;
            else if (type.ToUpper() == "CURSOR")
                return OracleType.Cursor;
            else if (type.ToUpper() == "CLOB")
                return OracleType.Clob;


            return OracleType.VarChar;
        }

        /// <summary>
        /// Gives the typed null that GetDataTableFromSP sends for an empty input value: NUMBER gets
        /// OracleNumber.Null and every other type gets OracleString.Null.
        /// </summary>
        public object GetOracleNullType(string type)
        {
            if (type.ToUpper() == "NUMBER")
                return OracleNumber.Null;

            return OracleString.Null;

        }
        /// <summary>
        /// Calls a stored procedure with typed parameters from the [n,3] arrays and fills a
        /// DataTable from what it returns, such as a CURSOR output. On success ResponseMessage is
        /// "Successful", and returned VARCHAR and NUMBER outputs are written into column 2 of
        /// outParameters, so the caller reads them from its own array. On error the message is
        /// printed to the console and returned in ResponseMessage, and the result is null.
        /// </summary>
        public DataTable GetDataTableFromSP(string procName, string[,] inParameters, string[,] outParameters, out string ResponseMessage)
        {

            try
            {
                // This local command hides the oraCom field, which therefore keeps whatever an
                // earlier method left in it.
                OracleCommand oraCom = new OracleCommand();
                OpenConnection();

                oraCom.Connection = oraCon;
                oraCom.CommandText = procName;
                oraCom.CommandType = CommandType.StoredProcedure;

                if (inParameters != null)
                {
                    for (int i = 0; i < inParameters.GetLength(0); i++)
                    {
                        // An empty input value is sent as a typed database null rather than an
                        // empty string; for example, a NUMBER parameter with value "" is bound as
                        // OracleNumber.Null.
                        oraCom.Parameters.Add(new OracleParameter()
                        {
                            ParameterName = inParameters[i, 0],
                            OracleType = GetOracleType(inParameters[i, 1]),


                            Value = (inParameters[i, 2] == "" ? GetOracleNullType(inParameters[i, 1]) : inParameters[i, 2]),

                            Direction = ParameterDirection.Input
                        });
                    }
                }

                if (outParameters != null)
                {
                    for (int i = 0; i < outParameters.GetLength(0); i++)
                    {
                        // VARCHAR outputs need a buffer size, fixed at 2500; other types such as
                        // NUMBER, CURSOR or CLOB are added without one.
                        if (outParameters[i, 1].ToUpper() == "VarChar".ToUpper())
                        {
                            oraCom.Parameters.Add(new OracleParameter()
                            {
                                ParameterName = outParameters[i, 0],
                                OracleType = GetOracleType(outParameters[i, 1]),
                                Size = 2500,
                                Direction = ParameterDirection.Output
                            });
                        }
                        else
                        {
                            oraCom.Parameters.Add(new OracleParameter()
                            {
                                ParameterName = outParameters[i, 0],
                                OracleType = GetOracleType(outParameters[i, 1]),

                                Direction = ParameterDirection.Output
                            });
                        }
                    }
                }

                DataTable results = new DataTable();
                OracleDataAdapter adapter = new OracleDataAdapter(oraCom);
                // Fill executes the command, so output parameter values exist only after this
                // line.
                adapter.Fill(results);

                if (outParameters != null)
                {
                    for (int i = 0; i < outParameters.GetLength(0); i++)
                    {
                        // Only VARCHAR and NUMBER outputs are copied back; CURSOR outputs reach
                        // the caller as the DataTable rows, and other types leave their column 2
                        // null.
                        if (outParameters[i, 1].ToUpper() == "VarChar".ToUpper() || outParameters[i, 1].ToUpper() == "Number".ToUpper())
                            outParameters[i, 2] = oraCom.Parameters[outParameters[i, 0]].Value.ToString();
                    }
                }



                ResponseMessage = "Successful";

                return results;

            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message);
                ResponseMessage = ex.Message;
                return null;
            }
            finally
            {
                CloseConnection();
            }
       }
    }
}
