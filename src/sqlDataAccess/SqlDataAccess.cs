/*
 * Runs one stored procedure through SqlClient with connection settings and names taken from the
 * static Parameters class, then splits the text it returns into keyed pieces. The caller gets the
 * raw reply plus two values picked out of it by keyword prefix. A false return means only that the
 * database call raised a SqlException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using parameters;

namespace sqlDataAccess
{
    public class SqlDataAccess
    {
        public SqlDataAccess() { }

        /// <summary>
        /// Calls the SF procedure Parameters.SP_NAME with the database settings held in Parameters.
        /// Password gets the reply's Result value and SPMessage its Message value; Res is the whole
        /// reply. Returns false, with the error in Statusmsg, when the SF could not be asked.
        /// </summary>
        public bool GetMacIDViaSNFromSF(string BU, string Station, string Step, string InPutStr, out string Username, out string Password, out string Res, out string Statusmsg, out string SPMessage)
        {
            // Username is always the configured database login, never anything from the reply; the
            // other outputs start empty so every return path leaves them assigned.
            Username = Parameters.User;
            Password = "";
            Res = "";
            Statusmsg = "";
            SPMessage = "";
            try
            {
                String connect = "Data Source=tcp:" + Parameters.DBServer + ";Initial Catalog=" + Parameters.DBName + ";uid=" + Parameters.User + ";pwd=" + Parameters.Password + ";Connect Timeout=30";
                using (SqlConnection sqlconn = new SqlConnection(connect))
                {
                    sqlconn.Open();
                    SqlCommand oCommand = new SqlCommand(Parameters.SP_NAME, sqlconn);
                    oCommand.CommandType = CommandType.StoredProcedure;
                    oCommand.Parameters.Add("@BU", SqlDbType.VarChar, 50).Value = BU;
                    oCommand.Parameters.Add("@Station", SqlDbType.VarChar, 50).Value = Station;
                    oCommand.Parameters.Add("@Step", SqlDbType.VarChar, 50).Value = Step;
                    oCommand.Parameters.Add("@InPutStr", SqlDbType.VarChar, 6000).Value = InPutStr;
                    // The reply comes back only through this output parameter, up to 6000
                    // characters, and is read as text after the call.
                    oCommand.Parameters.Add("@OutPutStr", SqlDbType.VarChar, 6000).Direction = ParameterDirection.Output;
                    oCommand.ExecuteNonQuery();
                    Res = oCommand.Parameters["@OutPutStr"].Value.ToString();
                }
            }
            catch (SqlException Myerror)
            {
                // Only SqlException is caught here; any other exception reaches the caller.
                Console.WriteLine("An SQL exception has been thrown!");
                Console.WriteLine(Myerror.ToString());
                Statusmsg = Myerror.Message;
                return false;
            }

            // The reply is key=value pairs, each ended by Parameters.DIVSTR.
            foreach (String pair in Regex.Split(Res, Parameters.SEPERATOR))
            {
                // Parameters.SEPERATOR is used as a regex pattern. A later matching piece
                // overwrites an earlier one, and a missing key leaves its output empty: with
                // separator ";" and prefix "Result=", "Result=abc;Message=ok" gives Password
                // "abc".
                if (pair.StartsWith(Parameters.KEYWORD_RESULT))
                {
                    Password = pair.Substring(Parameters.KEYWORD_RESULT.Length);
                }
                else if (pair.StartsWith(Parameters.KEYWORD_MESSAGE))
                {
                    SPMessage = pair.Substring(Parameters.KEYWORD_MESSAGE.Length);
                }
            }
            // True means the procedure ran, even when the reply held neither keyword.
            return true;
        }
    }
}
