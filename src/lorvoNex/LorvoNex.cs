/*
 * Exposes static entry points that ask a remote server for a PIN, a sold-out status or an account
 * expiry date, and turn each reply into an integer result code. Each public method wraps a private
 * request method. The request method reloads the .dta settings file, builds a query string, calls
 * MakeWebRequest on the primary URL and repeats the call on the backup URL when the first reply is
 * a retryable error code. MakeWebRequest relies on the URL and timeout statics that LoadSettings
 * sets, so LoadSettings must run before it on every path. PIN requests also count calls in the
 * settings file and run an expiry check every ModCount calls. LogWriter appends timestamped lines
 * to a log file when logging is enabled in the settings.
 */
using System;

using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;



namespace selreBex
{
    public class SelreBex
    {
        /// <summary>
        /// One shared writer for every method. It stays silent until LoadSettings finds Log=TRUE in
        /// the settings file.
        /// </summary>
        static LogWriter Log = new LogWriter("");
        /// <summary>
        /// Stays false unless the settings file has UseProxy=TRUE. While false, MakeWebRequest
        /// clears the request's proxy so it connects directly.
        /// </summary>
        static bool _UseProxy = false;
        /// <summary>
        /// These are request timeouts in milliseconds. LoadSettings overwrites both on every load:
        /// a missing or unparsable TimeoutMain becomes 2000, and a missing or unparsable
        /// TimeoutBackup becomes 3000.
        /// </summary>
        static int _TimeoutMain = 2000;
        static int _TimeoutBackup = 2000;
        /// <summary>
        /// These hold the URLs from the most recent LoadSettings call. MakeWebRequest checks
        /// whether a request URL contains _BackupURL to choose between the backup and main
        /// timeouts.
        /// </summary>
        static string _RequestURL = "";
        static string _BackupURL = "";
        /// <summary>
        /// A PIN request runs CheckExpiry when _ExpiryCounter % _ExpiryMod is 0. LoadSettings
        /// reloads both from ExpCount and ModCount. With the defaults 10 and 20, the check runs
        /// when the counter reaches 20, 40 and so on.
        /// </summary>
        static int _ExpiryMod = 20;
        static int _ExpiryCounter = 10;
        /// <summary>
        /// Requests a PIN using lSize as the size and null credentials, so LoadSettings takes
        /// Cust_ID and Cust_Pass from the settings file. lVendor, lLocation and strExpiryTime are
        /// not read.
        /// </summary>
        public static int SunResult(int lVendor, int lLocation, int lSize, char[] strExpiryTime)
        {
            // This value is returned only if RequestPIN throws. RequestPIN's own codes, including
            // -227, pass through unchanged.
            int iResult = -170;
            try
            {
                iResult = RequestPIN(lSize, null, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Console.Read blocks until standard input yields a character or ends. The same
                // pattern is in every catch block here.
                Console.Read();
            }
            return iResult;
        }

        /// <summary>
        /// Runs the sold-out query and returns its code. The three arguments are not read.
        /// </summary>
        public static int Check_SoldOut_Condition(int lVendor, int lLocation, int lSize)
        {
            int iResult = 1;
            Log.LogWrite("calling check_SoldOut_Condition()");
            try
            {
                iResult = RequestSoldOut();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.Read();
            }
            return iResult;
        }

        /// <summary>
        /// Requests a PIN with the credentials from the settings file.
        /// </summary>
        public static int Get_draraTra_UserPIN(int SelectionNumber)
        {
            int iResult = -173;
            try
            {
                iResult = RequestPIN(SelectionNumber);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.Read();
            }
            return iResult;
        }

        /// <summary>
        /// Uses the caller's credentials. If either is null or empty, LoadSettings replaces it with
        /// the value from the settings file.
        /// </summary>
        public static int GetSunResultUPS(string Username, string Password, int SelectionNumber)
        {
            int iResult = -172;
            try
            {
                iResult = RequestPIN(SelectionNumber, Username, Password);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.Read();
            }
            return iResult;
        }

        public static string Get_Version()
        {
            try
            {
                // Returns " x64 " with spaces on both sides or " x32" with a leading space,
                // depending on the bitness of the host process.
                return System.Environment.Is64BitProcess ? " x64 " : " x32";
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.Read();
                MessageBox.Show(ex.ToString());
            }
            return "";
        }

        public static string Get_Path()
        {
            try
            {
                // This is the process working directory, which can differ from the assembly folder
                // where the settings and log files are kept.
                return System.Environment.CurrentDirectory;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.Read();
                MessageBox.Show(ex.ToString());
            }
            // Returned only if reading the working directory throws.
            return "Path Unknown";
        }

        public static int Get_Bradevio_PIN(int SelectionNumber)
        {
            int iResult = -175;
            try
            {
                // LoadSetting returns an empty string for a missing key. LoadSettings then falls
                // back to Cust_ID and Cust_Pass, so the Bradevio keys are optional.
                iResult = RequestPIN(SelectionNumber, LoadSetting("Bradevio_Cust_ID"), LoadSetting("Bradevio_Cust_Pass"));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.Read();
            }
            return iResult;
        }


        /* - PRIVATE METHODS - */
        private static int RequestPIN(int intSize, string strCust_ID = null, string strCust_Pass = null)
        {
            // This is the code for any exception inside the method. Settings errors (-180, -181,
            // -228) return early instead.
            int iResult = -227;
            try
            {
                string strResult = "";
                // Local time is sent unescaped in the query as the time parameter.
                string strCurrDate = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string strRequestURL = "";
                string strBackupURL = "";
                string strkeyparam = "";
                string strFull_Hostname = System.Environment.MachineName;
                int iLoadSettingsResult = 0;
                // If MachineName is empty, the code falls back to the Windows Forms computer name.
                if (String.IsNullOrEmpty(strFull_Hostname))
                {
                    strFull_Hostname = SystemInformation.ComputerName;
                }

                // Fills the credentials, only where they are empty, and both URLs. It also
                // refreshes the timeout, proxy, logging and expiry statics used below.
                iLoadSettingsResult = LoadSettings(ref strCust_ID, ref strCust_Pass, ref strRequestURL, ref strBackupURL);
                if (iLoadSettingsResult < 0)
                {
                    return (iLoadSettingsResult);
                }

                // If ModCount is set to 0 in the file, the modulo throws DivideByZeroException and
                // the method returns -227. CheckExpiry's return value is not used, so expiry
                // problems never change the PIN result.
                if ((_ExpiryCounter % _ExpiryMod) == 0)
                {
                    CheckExpiry();
                }
                _ExpiryCounter++;
                // Saving the counter after each call lets the expiry cadence carry across process
                // restarts, because LoadSettings reads ExpCount back on the next call.
                SaveSetting("ExpCount", _ExpiryCounter.ToString());

                //URL
                if (strRequestURL == "")
                {
                    strRequestURL = "http://pos.primary.example";
                }
                if (strBackupURL == "")
                {
                    strBackupURL = "http://pos.backup.example";
                }

                // build keyparameters string to pass 
                strkeyparam += ("/index.php");
                // Only the credentials are URL-escaped. Size and computer name are appended as
                // they are.
                strkeyparam += ("?cust_id=" + Uri.EscapeDataString(strCust_ID));
                strkeyparam += ("&cust_pass=" + Uri.EscapeDataString(strCust_Pass));
                strkeyparam += ("&time=" + strCurrDate);
                strkeyparam += ("&size=" + intSize.ToString());
                // The host name is cut to at most 50 characters. For example, a 60-character name
                // sends only its first 50.
                strkeyparam += ("&computer_name=" + (strFull_Hostname).Substring(0, Math.Min(50, strFull_Hostname.Length)));

                Log.LogWrite("Making WebRequest for PIN at system time = " + System.DateTime.Now.ToString("HH:mm:ss"));
                // MakeWebRequest returns a string: either the server's body or a negative code it
                // produced itself.
                strResult = MakeWebRequest(strRequestURL + strkeyparam);
                iResult = 0;

                if ((strResult.Length > 0) && (strResult.Substring(0, 1) == "-")) // negative numbers are error codes 
                {
                    iResult = Convert.ToInt32(strResult);
                }
                // A body that is not an integer (text, an empty reply or whitespace) makes
                // Convert.ToInt32 throw, and the catch returns -227.
                iResult = Convert.ToInt32(strResult);

                // retry if error
                if ((iResult > -500 && iResult <= -400) || iResult == -200) // some error happened
                {
                    Log.LogWrite("Primary Server PIN request failed with: " + strResult + " trying backup server");
                    // The backup reply replaces the primary one even when it is also an error, so
                    // the caller sees the backup's code.
                    strResult = MakeWebRequest(strBackupURL + strkeyparam);
                }


                Log.LogWrite("Returning Value: " + strResult);
                Log.LogWrite("");
                iResult = Convert.ToInt32(strResult);
            }
            catch (Exception ex)
            {
                iResult = -227;
                Console.WriteLine(ex.Message);
                Console.Read();
                Log.LogWrite("DLL Error " + iResult.ToString());
                Log.LogWrite(ex.Message);
            }
            return iResult;
        }

        /// <summary>
        /// Asks soldout.php for the sold-out state up to the end of today. It uses the same
        /// settings, retry and integer parsing as RequestPIN.
        /// </summary>
        private static int RequestSoldOut()
        {
            // Any exception in the body sets -227, so this initial value is only seen if nothing
            // in the try block replaces it.
            int iResult = -226;
            try
            {
                string strResult = "";
                string strCurrDate;
                System.DateTime dtCurrDate = (System.DateTime.Now);
                dtCurrDate = dtCurrDate.Date; // always begining of day, set time to 00:00:00
                dtCurrDate = dtCurrDate.AddDays(1); // add 1 day, so time is 00:00:00 of tomorrow
                // At any time of day this gives today at 23:59:00, for example 09:15 becomes
                // 23:59:00 on the same date.
                dtCurrDate = dtCurrDate.AddSeconds(-60); // subtract 60 seconds to have the time at 23:59 of today
                strCurrDate = dtCurrDate.ToString("yyyy-MM-dd HH:mm:ss");
                string strRequestURL = "";
                string strBackupURL = "";
                // The credentials start empty, so LoadSettings always takes them from the settings
                // file.
                string strCust_ID = "";
                string strCust_Pass = "";
                string strKeyParam = "";
                int iLoadSettingsResult = 0;
                iLoadSettingsResult = LoadSettings(ref strCust_ID, ref strCust_Pass, ref strRequestURL, ref strBackupURL);
                if (iLoadSettingsResult < 0)
                {
                    return (iLoadSettingsResult);
                }

                //URL
                if (strRequestURL == "")
                {
                    strRequestURL = "http://pos.primary.example";
                }
                if (strBackupURL == "")
                {
                    strBackupURL = "http://pos.backup.example";
                }

                // build keyparameters string to pass 
                strKeyParam += ("/soldout.php");
                strKeyParam += ("?cust_id=" + Uri.EscapeDataString(strCust_ID));
                strKeyParam += ("&cust_pass=" + Uri.EscapeDataString(strCust_Pass));
                strKeyParam += ("&time=" + strCurrDate);

                Log.LogWrite("Making WebRequest for SoldOut");
                strResult = MakeWebRequest(strRequestURL + strKeyParam);
                iResult = 0;

                if ((strResult.Length > 0) && (strResult.Substring(0, 1) == "-")) //negative numbers are error codes 
                {
                    iResult = Convert.ToInt32(strResult);
                }
                // A non-integer body throws here and ends in -227.
                iResult = Convert.ToInt32(strResult);

                // retry if error
                if ((iResult > -500 && iResult <= -400) || iResult == -200) // some error happened
                {
                    Log.LogWrite("Primary Server SoldOut request failed with: " + strResult + " trying backup server");
                    strResult = MakeWebRequest(strBackupURL + strKeyParam);
                }
                Log.LogWrite("Returning Value: " + strResult);
                Log.LogWrite("");
                iResult = Convert.ToInt32(strResult);
            }
            catch (Exception ex)
            {
                iResult = -227;
                Console.WriteLine(ex.Message);
                Console.Read();
                Log.LogWrite("DLL Error " + iResult.ToString());
                Log.LogWrite(ex.Message);
            }
            return iResult;
        }

        /// <summary>
        /// Performs one GET and returns the body as a string. Failures become negative codes: -204
        /// for a non-200 response, a negated HTTP status for 400 to 500, -408 for a timeout, -404
        /// for other web errors, and -225 for any other exception.
        /// </summary>
        private static string MakeWebRequest(string strRequestURL)
        {

            // Default if no branch below replaces it.
            string strResponseReceived = "-225"; // default to unhandled Exception
            Stopwatch RequestTimer = new Stopwatch();
            try
            {
                // The reply is decoded as Windows-1252.
                Encoding encPage = Encoding.GetEncoding(1252); // Western European (Windows)
                HttpWebRequest wrPIN = null;
                HttpWebResponse wresPIN = null;
                // The text before any '?' is used for logging, so credentials in the query are not
                // written to the log.
                string strLogURL = strRequestURL.Split('?')[0];

                Log.LogWrite("Initiating HttpWebRequest to: " + strLogURL.Substring(0, strLogURL.LastIndexOf(@"/")));
                wrPIN = WebRequest.Create(strRequestURL) as HttpWebRequest;

                // Relies on _BackupURL from the last LoadSettings call. Every caller runs
                // LoadSettings first. Otherwise the empty initial value would match any URL,
                // because IndexOf("") is 0.
                if (strRequestURL.IndexOf(_BackupURL) >= 0) //backupserver
                {
                    Log.LogWrite("using Backup Server - Timeout for this request set to " + _TimeoutBackup.ToString() + "ms");
                    Log.LogWrite("Waiting for response from Backup Server at: " + _BackupURL);
                    wrPIN.Timeout = _TimeoutBackup;
                }
                else //main server
                {
                    Log.LogWrite("using Main Server - Timeout for this request set to " + _TimeoutMain.ToString() + "ms");
                    Log.LogWrite("Waiting for response from Primary Server at: " + _RequestURL);
                    wrPIN.Timeout = _TimeoutMain;
                }

                if (!_UseProxy)
                {
                    wrPIN.Proxy = null;
                }

                RequestTimer.Start();
                // GetResponse throws WebException for 4xx and 5xx statuses and for network
                // failures, so those cases go to the catch block below.
                using (wresPIN = wrPIN.GetResponse() as HttpWebResponse)
                {
                    // Any success status other than 200, such as 204, is reported as -204.
                    if (wresPIN.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream strmResponse = wresPIN.GetResponseStream())
                        {
                            using (StreamReader srPIN = new StreamReader(strmResponse, encPage))
                            {
                                RequestTimer.Stop();
                                Log.LogWrite("Request Complete - Elapsed Time =" + RequestTimer.Elapsed);
                                strResponseReceived = srPIN.ReadToEnd();
                                srPIN.Close();
                            }
                            strmResponse.Flush();
                            strmResponse.Dispose();
                        }
                        // -193 is passed back unchanged after showing the unpaid-invoice box. It
                        // is outside the retry window, so callers do not try the backup.
                        if (strResponseReceived == "-193")
                        {
                            Log.LogWrite("-193 - A previous license invoice has not been paid");
                            ShowMessage("You have an unpaid invoice.");
                        }
                    }
                    else
                    {
                        Log.LogWrite("-204 - No Response Received from " + strLogURL);
                        strResponseReceived = "-204";
                    }

                    wresPIN.Dispose();
                }
            }
            catch (WebException wEx)
            {
                // This exception will be raised if the server didn't return 200 - OK
                // Try to retrieve more information about the network error
                //error codes can be here: http://msdn.microsoft.com/en-us/library/system.net.httpstatuscode.aspx
                if (wEx.Status == WebExceptionStatus.ProtocolError && wEx.Response != null)
                {
                    // Status 400 through 500 inclusive is returned negated, for example 403
                    // becomes "-403". Other statuses such as 503 fall through to the final return
                    // and give "-404".
                    if (wEx.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        return "-205";
                    }
                    HttpWebResponse response = (HttpWebResponse)wEx.Response;
                    Log.LogWrite(response.StatusCode.ToString() + " WebException in MakeWebRequest()");

                    if ((int)response.StatusCode >= 400 && (int)response.StatusCode <= 500) // some error happened
                    {
                        // return -HTTPSTATUSCODE
                        return (((int)response.StatusCode) * -1).ToString();
                    }
                }
                else
                {
                    Log.LogWrite("WebException - Status: " + wEx.Status.ToString());
                    Log.LogWrite("WebException - wEx:    " + wEx.ToString());
                    Log.LogWrite("WebException - StackTrace: " + wEx.StackTrace);
                    Log.LogWrite("WebException - No HTTP status code available.");
                    Log.LogWrite("WebException... Time Elapsed = " + RequestTimer.Elapsed);
                    Log.LogWrite("");
                }
                RequestTimer.Stop();
                // A timeout maps to -408 and any other web failure to -404. Both are in the
                // callers' retry window.
                if (wEx.Status == WebExceptionStatus.Timeout)
                {
                    return "-408";
                }
                else
                {
                    return "-404";
                }
            }
            catch (Exception ex)
            {
                RequestTimer.Stop();
                // Non-web failures also pop up a message box with the exception text, after
                // logging it.
                strResponseReceived = "-225";
                Console.WriteLine(ex.Message);
                Console.Read();

                Log.LogWrite("DLL Exception Error -225 = " + ex.Message);
                Log.LogWrite("Exception - StackTrace: " + ex.StackTrace);
                Log.LogWrite(ex.Message);
                ShowMessage("DLL Exception Error -225\n\r\n\r" + ex.Message);

            }
            return strResponseReceived;
        }

        /// <summary>
        /// Fetches the account expiry date from expiry.php and warns the user when it is 30 days
        /// away or less. It returns 0 on success, a negative server or settings code, or -2291 on
        /// an exception.
        /// </summary>
        private static int CheckExpiry()
        {
            int iResult = -229;
            try
            {
                DateTime dtCurrDate = System.DateTime.Now;
                DateTime dtExpiry = System.DateTime.Now;
                TimeSpan ExpiresIn;
                string strRequestResult = "";
                string strRequestURL = "";
                string strBackupURL = "";
                string strCust_ID = "";
                string strCust_Pass = "";
                string strKeyParam = "";
                string warncount = "";
                int nWarnCount = 0;
                int iLoadSettingsResult = 0;
                iLoadSettingsResult = LoadSettings(ref strCust_ID, ref strCust_Pass, ref strRequestURL, ref strBackupURL);
                if (iLoadSettingsResult < 0)
                {
                    return (iLoadSettingsResult);
                }

                //URL
                if (strRequestURL == "")
                {
                    strRequestURL = "http://pos.primary.example";
                }
                if (strBackupURL == "")
                {
                    strBackupURL = "http://pos.backup.example";
                }

                // build keyparameters string to pass 
                strKeyParam += ("/expiry.php");
                // Unlike the PIN and sold-out requests, the credentials are appended here without
                // URL escaping.
                strKeyParam += ("?cust_id=" + strCust_ID);
                strKeyParam += ("&cust_pass=" + strCust_Pass);

                Log.LogWrite("Sending Request for Expiry Date for " + strCust_ID);

                strRequestResult = MakeWebRequest(strRequestURL + strKeyParam);
                iResult = 0;

                // Only replies starting with '-' are parsed here. A date reply leaves iResult at
                // 0, so it is not treated as a retryable error.
                if ((strRequestResult.Length > 0) && (strRequestResult.Substring(0, 1) == "-")) //negative numbers are error codes 
                {
                    iResult = Convert.ToInt32(strRequestResult);
                }

                // retry if error
                if ((iResult > -500 && iResult <= -400) || iResult == -200) // some error happened
                {
                    Log.LogWrite("Primary Server Expired Account Request Failed with : " + strRequestResult + ", trying backup server");
                    strRequestResult = MakeWebRequest(strBackupURL + strKeyParam);
                }

                // deal with error
                if ((strRequestResult.Length > 0) && (strRequestResult.Substring(0, 1) == "-")) //negative numbers are error codes 
                {
                    Log.LogWrite("Returning Negative Value: " + strRequestResult);
                    Log.LogWrite("");
                    iResult = Convert.ToInt32(strRequestResult);
                }
                else
                {
                    // If parsing fails, dtExpiry becomes DateTime.MinValue, which equals 1/1/0001.
                    // The check below then skips all warnings.
                    DateTime.TryParse(strRequestResult, out dtExpiry);
                    if (dtExpiry != new DateTime(1, 1, 1))
                    {
                        // ExpiresIn.Days counts whole days and truncates, and the messages add 1.
                        // For example, an expiry 10.5 days away gives Days = 10 and the text says
                        // 11 days.
                        ExpiresIn = (dtExpiry - dtCurrDate);
                        Log.LogWrite("Expiry Test returned: " + dtExpiry.ToString() + ".... Expires in " + (ExpiresIn.Days + 1).ToString() + " days");
                        if (ExpiresIn.Days <= 30)
                        {
                            nWarnCount = 0;
                            warncount = LoadSetting("WarnCount");
                            if (String.IsNullOrEmpty(warncount)) { warncount = "0"; }
                            Int32.TryParse(warncount, out nWarnCount);
                            nWarnCount = 0;
                            // If WarnCount is 0, show Warning and messsagebox
                            if (nWarnCount <= 0)
                            {
                                // The warning is shown only while at least one whole day remains.
                                // On or after expiry, only the expired message below is shown.
                                if (ExpiresIn.Days > 0) // dont show red multiple lines
                                {
                                    Log.LogWrite("ShowMessage - Warning: your e-Range POS account expires in " + (ExpiresIn.Days + 1).ToString() + " days.");
                                    ShowMessage("Warning:\r\n Your e-Range POS account expires in " + (ExpiresIn.Days + 1).ToString() + " days.");
                                }
                                // The remaining day count is stored as WarnCount in the settings
                                // file by the SaveSetting call below.
                                nWarnCount = ExpiresIn.Days;
                            }
                            else
                            {
                                nWarnCount -= 1;
                            }
                            SaveSetting("WarnCount", nWarnCount.ToString());
                            // Days is 0 or negative from less than one day before expiry onward,
                            // for example 12 hours left gives 0 and shows the expired message.
                            if (ExpiresIn.Days <= 0)
                            {
                                Log.LogWrite("Showmsgbox = Expired e-Range account as of " + dtExpiry.ToShortDateString());
                                ShowMessage("Expired e-Range account\r\n as of " + dtExpiry.ToShortDateString());
                            }
                        }
                    }
                    Log.LogWrite("Returned Value: " + dtExpiry.ToString());
                    Log.LogWrite("");
                }
            }
            catch (Exception ex)
            {
                iResult = -2291;
                Log.LogWrite("DLL Error in Check Expiry = " + iResult.ToString());
                Log.LogWrite(ex.Message);
            }
            return iResult;
        }

        /// <summary>
        /// Shows a message box with a fixed caption and 8000 passed as the third argument. Any
        /// exception from showing it is swallowed, so a UI failure cannot change a request's
        /// result.
        /// </summary>
        private static void ShowMessage(string strMessage)
        {
            string strCaption = "draraTra POS Integration Error";
            try
            {
                AutoClosingMessageBox.Show(strMessage + "\r\n", strCaption, 8000);
            }
            catch (Exception) { } // do nothing
        }
        /// <summary>
        /// Reads the .dta settings file next to the application base directory on every call. It
        /// fills the ref arguments and refreshes the static URL, timeout, logging, proxy and expiry
        /// fields. It returns 0, -180 if the customer ID is empty, -181 if the password is empty
        /// (this wins when both are empty), or -228 on an exception.
        /// </summary>
        private static int LoadSettings(ref string strCust_ID, ref string strCust_Pass, ref string strRequestURL, ref string strBackupURL)
        {
            int iResult = 0;
            try
            {
                IniFile ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "draraTraSUNDLL.dta"));
                string strResult = "";
                string strExpCount = "";
                string strExpMod = "";
                int intResult = 0;

                Log.LogWrite("Reading .dta settings again");
                // The file value is used only when the caller passed null or empty, so explicit
                // credentials take precedence.
                strCust_ID = (String.IsNullOrEmpty(strCust_ID) ? ini.IniReadValue("Settings", "Cust_ID") : strCust_ID);
                strCust_Pass = (String.IsNullOrEmpty(strCust_Pass) ? ini.IniReadValue("Settings", "Cust_Pass") : strCust_Pass);
                strRequestURL = ini.IniReadValue("Settings", "RequestURL");
                strBackupURL = ini.IniReadValue("Settings", "BackupURL");
                if (strRequestURL == "") { strRequestURL = "http://pos.primary.example"; }
                if (strBackupURL == "") { strBackupURL = "http://pos.backup.example"; }

                _RequestURL = strRequestURL;
                _BackupURL = strBackupURL;

                strResult = ini.IniReadValue("Settings", "TimeoutMain");
                if (String.IsNullOrEmpty(strResult)) { _TimeoutMain = 2000; }
                else if (Int32.TryParse(strResult, out intResult)) { _TimeoutMain = intResult; }
                else { _TimeoutMain = 2000; }

                intResult = 0;
                strResult = ini.IniReadValue("Settings", "TimeoutBackup");
                if (String.IsNullOrEmpty(strResult)) { _TimeoutBackup = 3000; }
                else if (Int32.TryParse(strResult, out intResult)) { _TimeoutBackup = intResult; }
                else { _TimeoutBackup = 3000; }


                // Comparison is case-insensitive through ToUpper, so "true" or "True" also turn
                // logging on. The shown code never sets Enabled back to false.
                if (ini.IniReadValue("Settings", "Log").ToUpper() == "TRUE")
                {
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "draraTraSUNDLL.dll"));
                    Log.Enabled = true;
                    Log.LogWrite("Settings Loaded from .dta using DLL Version " + fvi.FileVersion);
                }

                if (ini.IniReadValue("Settings", "UseProxy").ToUpper() == "TRUE")
                {
                    _UseProxy = true;
                    Log.LogWrite("Auto Detect Proxy ON");
                }

                //read expiry count
                strExpCount = ini.IniReadValue("Settings", "ExpCount");
                if (String.IsNullOrEmpty(strExpCount)) { _ExpiryCounter = 0; }
                else if (Int32.TryParse(strExpCount, out intResult))
                {
                    _ExpiryCounter = intResult;
                }
                // The counter is reset to 0 and saved once it gets within 100 of int.MaxValue, so
                // the increment in RequestPIN cannot overflow.
                if (_ExpiryCounter >= 2147483547) { _ExpiryCounter = 0; SaveSetting("ExpCount", "0"); } //just in case the int32 limit is approached..
                //read expiry moduler
                strExpMod = ini.IniReadValue("Settings", "ModCount");
                // An unparsable ModCount keeps the previous modulus. A value of 0 is accepted and
                // makes RequestPIN's modulo throw.
                if (String.IsNullOrEmpty(strExpMod)) { _ExpiryMod = 20; }
                else if (Int32.TryParse(strExpMod, out intResult)) { _ExpiryMod = intResult; }

                if (String.IsNullOrEmpty(strCust_ID)) { iResult = -180; }
                if (String.IsNullOrEmpty(strCust_Pass)) { iResult = -181; }

                if (strRequestURL.Length >= 4 && strRequestURL.Substring(0, 4) != "http") { strRequestURL = "http://" + strRequestURL; }
                if (strBackupURL.Length >= 4 && strBackupURL.Substring(0, 4) != "http") { strBackupURL = "http://" + strBackupURL; }
            }
            catch (Exception ex)
            {
                iResult = -228;
                Console.WriteLine(ex.Message);
                Console.Read();
            }
            return iResult;
        }

        /// <summary>
        /// Returns a single value from the [Settings] section of the .dta file, or "-232" if
        /// opening or reading it throws.
        /// </summary>
        private static string LoadSetting(string strSetting)
        {
            string strResult = "-232";
            try
            {
                IniFile ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "draraTraSUNDLL.dta"));
                strResult = ini.IniReadValue("Settings", strSetting);
            }
            catch (Exception ex)
            {
                strResult = "-232";
                Console.WriteLine(ex.Message);
                Console.Read();
            }
            return strResult;
        }

        /// <summary>
        /// Writes one key to the [Settings] section. An empty name or value is silently skipped,
        /// and write errors are caught.
        /// </summary>
        private static void SaveSetting(string strSetting, string strValue)
        {
            try
            {
                if (string.IsNullOrEmpty(strSetting) || string.IsNullOrEmpty(strValue)) { return; }
                IniFile ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "draraTraSUNDLL.dta"));
                ini.IniWriteValue("Settings", strSetting, strValue);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.Read();
            }
        }
    }

    /// <summary>
    /// Appends lines to a log file in the folder of the executing assembly. It does nothing while
    /// Enabled is false.
    /// </summary>
    public class LogWriter
    {
        public bool Enabled = false;
        string m_dllPath = string.Empty;
        /// <summary>
        /// Enabled is still false when this body runs, so a message passed here is dropped by the
        /// early return in LogWrite.
        /// </summary>
        public LogWriter(string logMessage = "")
        {
            if (!string.IsNullOrEmpty(logMessage))
            {
                LogWrite(logMessage);
            }
        }

        public void LogWrite(string logMessage)
        {
            if (!Enabled) { return; }
            // The folder is looked up on every write, and the file is opened and closed for each
            // line. Any I/O error is ignored, so logging cannot affect results.
            m_dllPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            try
            {
                using (StreamWriter w = File.AppendText(Path.Combine(m_dllPath, "draraTraSUNDLL.log")))
                {
                    Log(logMessage, w);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Log(string logMessage, TextWriter txtWriter)
        {
            try
            {
                // The timestamp uses a 12-hour clock with milliseconds and an AM/PM marker, for
                // example "2:05:07.123 PM" shown as "02:05:07.123 PM".
                txtWriter.WriteLine("{0} - {1}", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fff tt"), logMessage);
            }
            catch (Exception)
            {

            }
        }
    }
}
