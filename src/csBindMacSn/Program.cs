/*
 * A command-line tool that looks up or stores a key value for a board serial number, using
 * database settings from the SF section of csBindMacSn.ini. The argument count picks the mode. Two
 * arguments (type and SN) fill the static parameters.Parameters database fields and ask
 * SqlDataAccess for the value through the GetData step, then print it. Three arguments (type,
 * value and SN) open a SqlConnection directly and call the stored procedure named by the SP key
 * with the SaveKeyValue step. Only "BT" and "MAC" are accepted as the type. The process exit code
 * is 0 on success and 1 on any failure.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using IniConfig;
using sqlDataAccess;

namespace csBindMacSn
{
    class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("*******************************************************");
            Console.WriteLine("csBindMacSn - V1.0.0.3 2015/04/23 By ALMETRO SDT");
            Console.WriteLine("Command line: ");
            Console.WriteLine("cdBindMacSn.exe 'BT' MAC SN  ==> Bind BTMac");
            Console.WriteLine("cdBindMacSn.exe  'BT' SN   ==> Get BTMac");
            Console.WriteLine("cdBindMacSn.exe 'MAC' MAC SN  ==> Bind MacID");
            Console.WriteLine("cdBindMacSn.exe  'MAC' SN   ==> Get MacID");
            Console.WriteLine("Return code:");
            Console.WriteLine("  -  0 for pass, 1 for fail.");
            Console.WriteLine("*******************************************************");
            
            SqlConnection sqlconn;
            string BTMAC, SN;
           
            // The INI path is relative, so settings are read from the file beside the current
            // working directory.
            IniFile iniCfg = new IniFile(".\\csBindMacSn.ini");

            // Any argument count other than 2 or 3 falls to default and returns 1 without touching
            // the database.
            switch (args.Length)
            {
                case 2:
                    string Username, Password, Res, Statusmsg, SPMessage;
                    string KeyWordStr;

                    SN = args[1];

                    // These static settings are assigned before SqlDataAccess is constructed. Case
                    // 3 reads the same keys into locals instead, plus SP, which this branch never
                    // reads.
                    parameters.Parameters.DBServer = iniCfg.IniReadValue("SF", "IP");
                    parameters.Parameters.User = iniCfg.IniReadValue("SF", "uid");
                    parameters.Parameters.Password = iniCfg.IniReadValue("SF", "pwd");
                    parameters.Parameters.DBName = iniCfg.IniReadValue("SF", "Catalog");
                    String BU = iniCfg.IniReadValue("SF", "BU");
                    String Station = iniCfg.IniReadValue("SF", "Station");

                    SqlDataAccess sf = new SqlDataAccess();
                    // String.Compare is case-sensitive here, so "bt" or "Bt" ends in the
                    // wrong-arguments branch.
                    if (String.Compare(args[0],"BT") == 0)
                    {
                        // For SN "A1" this builds "MB_NUM=A1;$;Type=BTMAC;$;StationGroup=FCT;$;",
                        // with each pair ended by the ";$;" delimiter.
                        KeyWordStr = "MB_NUM=" + SN + ";$;Type=BTMAC;$;StationGroup=FCT;$;";
                        // A false return exits with 1 and prints nothing here. A true return still
                        // needs the status check below.
                        if (!(sf.GetMacIDViaSNFromSF(BU, Station, "GetData", KeyWordStr, out Username, out Password, out Res, out Statusmsg, out SPMessage)))
                        {
                            return 1;
                        }
                        //Get Info 
                        if (Password == "PASS")		//valid user
                        {
                            Console.WriteLine("BTMAC=" + SPMessage);
                        }
                        else
                        {
                            Console.WriteLine("UserName or Password error");
                            return 1;
                        }
                    }
                    else if (String.Compare(args[0], "MAC") == 0)
                    {
                        // Same request as the BT branch, differing only in Type=MAC.
                        KeyWordStr = "MB_NUM=" + SN + ";$;Type=MAC;$;StationGroup=FCT;$;";
                        if (!(sf.GetMacIDViaSNFromSF(BU, Station, "GetData", KeyWordStr, out Username, out Password, out Res, out Statusmsg, out SPMessage)))
                        {
                            return 1;
                        }
                        //Get Info 
                        if (Password == "PASS")		//valid user
                        {
                            Console.WriteLine("MACID=" + SPMessage);
                        }
                        else
                        {
                            Console.WriteLine("UserName or Password error");
                            return 1;
                        }
                    }
                    else
                    {
                        Console.WriteLine("Error: Wrong Arguments!!");
                        return 1;
                    }

                    break;
                case 3:
                    String IP = "", SF_Catalog = "", SF_uid = "", SF_pwd = "", connect;
                    String SF_SP = "",str,str1;
                    
                    // In this mode args[1] is the value to store for either type, even though the
                    // variable is named BTMAC.
                    BTMAC = args[1];
                    SN = args[2];
                    IP = iniCfg.IniReadValue("SF", "IP");
                    SF_Catalog = iniCfg.IniReadValue("SF", "Catalog");
                    SF_uid = iniCfg.IniReadValue("SF", "uid");
                    SF_pwd = iniCfg.IniReadValue("SF", "pwd");
                    SF_SP = iniCfg.IniReadValue("SF", "SP");
                    BU = iniCfg.IniReadValue("SF", "BU");
                    Station = iniCfg.IniReadValue("SF", "Station");
                    try
                    {
                        // The tcp: prefix selects TCP/IP. Connect Timeout is in seconds, so Open waits up
                        // to 30 seconds.
                        connect = "Data Source=tcp:" + IP + ";Initial Catalog=" + SF_Catalog + ";uid=" + SF_uid + ";pwd=" + SF_pwd + ";Connect Timeout=30";
                        // Echoes the connection string without the pwd part.
                        Console.WriteLine("Data Source=tcp:" + IP + ";Initial Catalog=" + SF_Catalog + ";uid=" + SF_uid + ";Connect Timeout=30");
                        sqlconn = new SqlConnection(connect);
                        sqlconn.Open();
                        SqlCommand oCommand = new SqlCommand();
                        // The procedure name comes from the SP key. An empty key leaves
                        // CommandText empty.
                        oCommand.CommandType = CommandType.StoredProcedure;
                        oCommand.CommandText = SF_SP;
                        oCommand.Connection = sqlconn;
                        oCommand.Parameters.Add("@BU", SqlDbType.VarChar, 50);
                        oCommand.Parameters.Add("@Station", SqlDbType.VarChar, 50);
                        oCommand.Parameters.Add("@Step", SqlDbType.VarChar, 50);
                        oCommand.Parameters.Add("@InPutStr", SqlDbType.VarChar, 6000);
                        // The procedure reports its verdict through this 6000-character output
                        // parameter, read after ExecuteNonQuery.
                        oCommand.Parameters.Add("@OutPutStr", SqlDbType.VarChar, 6000);
                        oCommand.Parameters["@OutPutStr"].Direction = ParameterDirection.Output;
                        oCommand.Parameters["@BU"].Value = BU;
                        oCommand.Parameters["@Station"].Value = Station;
                        oCommand.Parameters["@Step"].Value = "SaveKeyValue";
                        if (String.Compare(args[0], "BT") == 0)
                        {
                            // For SN "A1" and value "V9":
                            // "MB_NUM=A1;$;StationGroup=FCT;$;Key_Type=BTMAC;$;Key_Value=V9;$;".
                            oCommand.Parameters["@InPutStr"].Value = "MB_NUM=" + SN + ";$;StationGroup=FCT;$;Key_Type=BTMAC;$;Key_Value=" + BTMAC + ";$;";
                            oCommand.ExecuteNonQuery();
                            // The output is upper-cased and searched for "PASS" anywhere, so
                            // "pass" or "Passed" succeed. A DBNull output converts to an empty
                            // string and fails.
                            str = oCommand.Parameters["@OutPutStr"].Value.ToString().ToUpper();
                            if (str.IndexOf("PASS") < 0)
                            {
                                Console.WriteLine("Bind BTMac and SN Fail!");
                                return 1;
                            }
                        }
                        else if (String.Compare(args[0], "MAC") == 0)
                        {
                            // Same as the BT branch except for Key_Type=Mac. An unknown type still
                            // reaches the else branch only after the connection is opened.
                            oCommand.Parameters["@InPutStr"].Value = "MB_NUM=" + SN + ";$;StationGroup=FCT;$;Key_Type=Mac;$;Key_Value=" + BTMAC + ";$;";
                            oCommand.ExecuteNonQuery();
                            str1 = oCommand.Parameters["@OutPutStr"].Value.ToString().ToUpper();
                            if (str1.IndexOf("PASS") < 0)
                            {
                                Console.WriteLine("Bind Mac and SN Fail!");
                                return 1;
                            }
                        }
                        else
                        {
                           Console.WriteLine("Error: Wrong Arguments!!");
                           return 1;
                        }
                    }
                    catch (SqlException Myerror)
                    {
                        Console.WriteLine("An SQL exception has been thrown!");
                        Console.WriteLine(Myerror.ToString());
                        return 1;
                    }

                    // Reached only when one of the two bind branches found "PASS".
                    Console.WriteLine("Bind Mac and SN OK!");
                    break;
                default:
                    Console.WriteLine("Error: Wrong Arguments!!");
                    return 1;
    }

            return 0;
        }
    }
}
