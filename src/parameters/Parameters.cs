/*
 * Holds process-wide settings and fixed strings as public static fields, plus two nested record
 * types for test items and per-port state. All fields are static, so every reader and writer in
 * the process shares one copy. Callers such as csBindMacSn assign the database fields at run time.
 * The keyword constants end in "=", and DIVSTR delimits pairs, so joining them builds request
 * strings of the form "QCISN=X1;$;Result=PASS;$;".
 */
using System;
using System.Collections;

namespace parameters
{
    public class Parameters
    {
        /// <summary>
        /// The constructor does nothing, since the class holds no instance state.
        /// </summary>
        public Parameters() { }

        /// <summary>
        /// Item is a struct, so assigning or reading it copies it. Once it is boxed in an
        /// ArrayList, changing a copy leaves the stored box untouched. Setting properties through
        /// an IItem cast of the box does change it.
        /// </summary>
        public struct Item : IItem
        {
            int _ID;
            public int ID
            {
                get
                {
                    return this._ID;
                }
                set
                {
                    this._ID = value;
                }
            }

            string _ItemName;
            public string ItemName
            {
                get
                {
                    return this._ItemName;
                }
                set
                {
                    this._ItemName = value;
                }
            }

            string _strLimitLow;
            public string strLimitLow
            {
                get
                {
                    return this._strLimitLow;
                }
                set
                {
                    this._strLimitLow = value;
                }
            }

            /// <summary>
            /// The property name strLimtHight is spelled this way, and IItem declares the same
            /// name, so renaming must change both.
            /// </summary>
            string _strLimtHight;
            public string strLimtHight
            {
                get
                {
                    return this._strLimtHight;
                }
                set
                {
                    this._strLimtHight = value;
                }
            }

            string _KeyWord;
            public string KeyWord
            {
                get
                {
                    return this._KeyWord;
                }
                set
                {
                    this._KeyWord = value;
                }
            }

            string _ErrorCode;
            public string ErrorCode
            {
                get
                {
                    return this._ErrorCode;
                }
                set
                {
                    this._ErrorCode = value;
                }
            }

            string _ToolPath;
            public string ToolPath
            {
                get
                {
                    return this._ToolPath;
                }
                set
                {
                    this._ToolPath = value;
                }
            }

            string _LogPath;
            public string LogPath
            {
                get
                {
                    return this._LogPath;
                }
                set
                {
                    this._LogPath = value;
                }
            }

            string _Result;
            public string Result
            {
                get
                {
                    return this._Result;
                }
                set
                {
                    this._Result = value;
                }
            }

            string _TestValue;
            public string TestValue
            {
                get
                {
                    return this._TestValue;
                }
                set
                {
                    this._TestValue = value;
                }
            }

            string _TestString;
            public string TestString
            {
                get
                {
                    return this._TestString;
                }
                set
                {
                    this._TestString = value;
                }
            }
            
        };

        /// <summary>
        /// ComportInfo is a struct held in comportList. Writing comportList[i].Field changes the
        /// array element in place, but copying an element to a local first and editing that local
        /// does not.
        /// </summary>
        public struct ComportInfo
        {
            public int Index;
            public int Enable;
            public string BatName;
            public string CfgName;
            public string BeginBat;
            public string EndBat;
            public string SN;
            public string MBSN;
            public string MACID;
            public string Result;
            public string ErrorCode;
            public bool bFinish;
            public string DirPath;
            public string currentItemName;
            /// <summary>
            /// Defaults to null in every comportList element until assigned, so code must create it
            /// before adding items.
            /// </summary>
            public ArrayList ItemList;
        }
        /// <summary>
        /// Lists exactly the eleven properties that Item implements. A new property must be added
        /// to both, or Item no longer compiles.
        /// </summary>
        public interface IItem
        { 
             int ID { get; set; }
             string ItemName { get; set; }
             string strLimitLow { get; set; }
             string strLimtHight { get; set; }
             string KeyWord { get; set; }
             string ErrorCode { get; set; }
             string ToolPath { get; set; }
             string LogPath { get; set; }
             string Result { get; set; }
             string TestValue { get; set; }
             string TestString { get; set; }
        };
        /// <summary>
        /// These start as fixed text but are public and writable, so any code can overwrite them.
        /// </summary>
        public static string strProgram = "UIMonitor";
        public static string strVersion = "V1009";
        public static string strIniName = "";
        public static string strDebugSN = "A1234567890";

        // SF information
        public static string DBServer = "";
        /// <summary>
        /// Start empty, so code that reads them before they are assigned gets empty strings, not
        /// null.
        /// </summary>
        public static string DBName = "";
        public static string User = "";
        public static string Password = "";
        public static string PU = "";
        public static string TypeFlag = "";

        public static int IsUseScanner = 0;
        public static int IsUploadFailResult = 0;
        public static int SNLenth = 0;

        public static string strOperatorID = "";
        public static string strFixtureID = "";
        public static string strQCISN = "";
        public static string strMACID = "";
        public static string strBTMACID = "";
        public static string strWIFIMACID = "";
        public static string strCUSTOMERID = "";

        public static string strComputerName = "";
        public static string strStationName = "";
        public static string strLineName = "";

        public static string inputStr_Head = "";
        public static string Response_Head = "";

        /*the split symbol between two key word*/
        public static string DIVSTR = ";$;";

        /// <summary>
        /// Holds the DIVSTR text with the dollar sign escaped, ";\$;". As a regular-expression
        /// pattern it matches the literal delimiter, because an unescaped $ would mean end of
        /// input.
        /// </summary>
        public static string SEPERATOR = ";\\$;";

        /// <summary>
        /// Eight elements, indexes 0 to 7, all zero- and null-initialised. Enable is 0 and bFinish
        /// is false until set.
        /// </summary>
        public static ComportInfo[] comportList = new ComportInfo[8];

        /// <summary>
        /// STEP_GETDATA holds the same "GetData" text that csBindMacSn passes as a literal.
        /// </summary>
        public static string SP_NAME = "MonitorPortal";
        public static string STEP_LOGIN = "Login";
        public static string STEP_GETDUT = "DUT";
        public static string STEP_CHECKROUTING = "CheckRouting";
        public static string STEP_SAVETESTITEM = "SaveTestItem";
        public static string STEP_SAVERESULT = "SaveResult";
        public static string STEP_GETDATA = "GetData";

        //Public Parameters
        //All Module

        public static string STRING_MORE = "...";
        public static string STRING_THREADEXIT = "Thread is exited";
        public static string STRING_TESTITEM = "Test Items";

        /// <summary>
        /// STATUS_PASS matches the "PASS" text that csBindMacSn tests for.
        /// </summary>
        public static string STATUS_WAITING = "Waiting";
        public static string STATUS_TESTING = "Testing";
        public static string STATUS_PASS = "PASS";
        public static string STATUS_FAIL = "FAIL";
        public static string STATUS_DUT = "DUT";
        public static string STATUS_EXCEPTION = "EXCEPTION";

        public static string LOGIN_RESULT = "LoginResult.bat";
        public static string REQUEST = "Request.bat";
        public static string RESPONSE = "Response.bat";
        /// <summary>
        /// Each keyword ends in "=", so appending a value gives a pair, for example KEYWORD_MAC +
        /// "V9" gives "MACID=V9". Some carry a "SET " prefix, so KEYWORD_SN and KEYWORD_SN2 differ
        /// only by it.
        /// </summary>
        public static string KEYWORD_QCISN = "QCISN=";
        public static string KEYWORD_RESULT = "Result=";
        public static string KEYWORD_MESSAGE = "Message=";
        public static string KEYWORD_MAC = "MACID=";
        public static string KEYWORD_SN = "SET SN=";
        public static string KEYWORD_MSG = "MSG=";
        public static string KEYWORD_BTMAC = "BTMACID=";
        public static string KEYWORD_MODE = "Model=";
        public static string KEYWORD_WIFICOUNTRYCODE = "WIFICountryCode=";
        public static string KEYWORD_CSN = "CSN=";
        public static string KEYWORD_SN2 = "SN=";
        public static string KEYWORD_SHIPIMAGE = "ShipImage=";
        public static string KEYWORD_IMGVER = "ImgVer=";
        public static string KEYWORD_IMAGETYPE = "imagetype=";
        public static string KEYWORD_SOFTLOAD = "SoftLoad=";
        public static string KEYWORD_BNAME = "BNAME=";

        // For Mix Line
        public static string KEYWORD_MACID = "SET MACID=";
        /// <summary>
        /// Holds the same text as LOGIN_PASS below. Changing one without the other makes them
        /// differ.
        /// </summary>
        public static string KEYWORD_LOGIN_PASS = "LoginResult=PASS";
        public static string KEYWORD_MBSN = "SET MBSN=";

        public static string LOGIN_PASS = "LoginResult=PASS";
        public static string BEGIN_BAT = "begin.bat";
        public static string END_BAT = "end.bat";

    }
}
