/*
 * Talks to the authorisation service for login, username, device and registration requests, and
 * reads device permissions over a plain HTTP GET. J2534TBAuthSvcClientRest builds a request URL
 * from the configured reporting server or a built-in default, decodes the reply and parses a
 * permission number from it. LoginAuth shares one proxy field among its methods: each call creates
 * a J2534TBAuthSvcClient when the field is null and closes or aborts it in finally, so no proxy
 * outlives a single call. AsyncLogin and AsyncUserCheck run the blocking calls on BackgroundWorker
 * threads and report back through OnLoginActionRequested and OnUsernameAvailRequested with a
 * ReturnResultEventArgs holding a flag and a text.
 */
using System;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

using J2534TBAuth_CLIENT.J2534Auth;

using DrewTech.Toolbox.Core.Managers;
using DrewTechGlobal.ExtLib.Utilities;

namespace J2534TBAuth_CLIENT
{
    public class J2534TBAuthSvcClientRest
    {
        #region REST API
        /// <summary>
        /// Fallback base address used when SystemInformationMgr.Instance.ReportingServer is null or
        /// empty.
        /// </summary>
        private static readonly String _reportingServer = "https://toolbox.service.example/ToolboxService";
        /// <summary>
        /// Returns true only when the decoded reply starts with 'T' and the text from its third
        /// character parses as a long. Permissions ends as the parsed value on success, 0 for a
        /// reply of two characters or fewer or one not starting with 'T', -2 when parsing fails,
        /// and -1 on a WebException; other exceptions are logged to a file and also return false.
        /// </summary>
        public bool syncGetDevicePermissions(int DeviceType, String SerialNumber, out long Permissions)
        {
            Permissions = 0;

            String funcName = "syncGetDevicePermissions";

            // The URL is base/syncGetDevicePermissions/DeviceType/SerialNumber; for DeviceType 3
            // and SerialNumber A1 the path ends in /syncGetDevicePermissions/3/A1.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri((!String.IsNullOrEmpty(SystemInformationMgr.Instance.ReportingServer) ? SystemInformationMgr.Instance.ReportingServer : _reportingServer) + "/" + funcName + "/"
                                                                                        + DeviceType.ToString() + "/" + SerialNumber));
            request.AllowWriteStreamBuffering = false;

            request.Method = "GET";

            // Both limits are in milliseconds, so waiting for the response and reading it each get
            // 10 seconds.
            request.ReadWriteTimeout = 10000;
            request.Timeout = 10000;

            request.Proxy = WebRequest.GetSystemWebProxy();

            try
            {
                WebResponse response = request.GetResponse();
                Stream dataStream = response.GetResponseStream();
                String responseString = String.Empty;

                using (StreamReader sr = new StreamReader(dataStream))
                {
                    responseString = sr.ReadToEnd();
                }
                responseString = XORObfuscate.decrypt(responseString, new Byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }, true);

                // A reply needs at least three characters: a 'T' flag, one skipped character and
                // the digits. For example 'T' plus any separator plus '42' gives Substring(2) =
                // '42' and Permissions = 42, while 'T' plus a separator plus 'x' sets -2.
                if(responseString.Length > 2)
                {
                    if (responseString[0] == 'T') //dump the password and username check
                    {
                        if (Int64.TryParse(responseString.Substring(2), out Permissions))
                        {
                            return true;
                        }
                        else
                        {
                            Permissions = -2;
                            return false;
                        }
                    }
                    return false;
                }
                return false;
            }
            catch(WebException)
            {
                // Network failures, including the 10 second timeouts, arrive as WebException and
                // are marked with -1 so callers can tell them from a bad reply.
                Permissions = -1;
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure is written to a new .err file named by the current tick count
                // in a ToolboxException folder under the temp path; the file holds the message,
                // source and up to two levels of inner messages.
                String path = Path.Combine(Path.GetTempPath(), @"ToolboxException");

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                using (StreamWriter fileWriter = new StreamWriter(File.Open(Path.Combine(path, DateTime.Now.Ticks.ToString()) + ".err", FileMode.CreateNew)))
                {
                    String ExceptionText = ex.Message + "\r\n" + ex.Source + "\r\n" + ((ex.InnerException != null) ? ex.InnerException.Message + "\r\n" + ((ex.InnerException.InnerException != null) ? ex.InnerException.InnerException.Message : String.Empty) : String.Empty);
                    fileWriter.Write(ExceptionText);
                    fileWriter.Close();
                }
                return false;
            }
        }
        #endregion
    }
    public class LoginAuth
    {
        private Boolean DebugSwitch = false;
        #region Events
        public event GenericAction OnLoginActionRequested;
        public event GenericAction OnUsernameAvailRequested;
        #endregion
        public LoginAuth() { }

        public LoginAuth(Boolean Debug)
        {
            DebugSwitch = Debug;
        }
        
        #region Event Handlers
        protected virtual void OnLoginAction(ReturnResultEventArgs e)
        {
            if (OnLoginActionRequested != null)
            {
                OnLoginActionRequested(this, e);
            }
        }
        protected virtual void OnUsernameAvailableAction(ReturnResultEventArgs e)
        {
            if (OnUsernameAvailRequested != null)
                OnUsernameAvailRequested(this, e);
        }
        #endregion

        #region Login Overloads
        /// <summary>
        /// Unlike the private overload this one catches nothing: any exception from phpBBLogin
        /// reaches the caller after finally has closed the proxy.
        /// </summary>
        public Boolean Login(String _Username, String _Password, String _Input, String _ChallengeKey)
        {
            try
            {
                if(client == null)
                    client = new J2534TBAuthSvcClient();
                return client.phpBBLogin(_Username, _Password, _Input, _ChallengeKey);
            }
            finally
            {
                // Close can throw on a faulted channel, so its errors are swallowed; nulling the
                // field makes the next call build a fresh proxy.
                try
                {
                    client.Close();
                }
                catch { }
                client = null;
            }
        }
        /// <summary>
        /// Each call builds a new worker and overwrites AsyncBGW_Login, so CancelAsync reaches only
        /// the most recent login. The two strings travel to DoWork as a String array.
        /// </summary>
        public void AsyncLogin(String _Username, String _Password)
        {
            AsyncBGW_Login = new BackgroundWorker();
            AsyncBGW_Login.DoWork += new DoWorkEventHandler(AsyncBGW_Login_DoWork);
            AsyncBGW_Login.WorkerSupportsCancellation = true;
            AsyncBGW_Login.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AsyncBGW_Login_RunWorkerCompleted);
            AsyncBGW_Login.RunWorkerAsync(new String[] { _Username, _Password });//called async
        }

        private void AsyncBGW_Login_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reading Result on a cancelled worker throws, so this return must come before the
            // Result check.
            if (e.Cancelled)
                return;

            if (e.Result == null) //Server timeout did not respond - Moved to server side
            {
                OnLoginAction(new ReturnResultEventArgs(false, CommonStrings.E_LOGIN_TIMEOUT));
                return;
            }

            // DoWork packs the outcome as a two element object array; index 0 is the Boolean
            // result and index 1 the text from the service or the local error code.
            Object[] _LoginResult = (object[])e.Result;
            OnLoginAction(new ReturnResultEventArgs((Boolean)_LoginResult[0], (String)_LoginResult[1]));
        }

        private void AsyncBGW_Login_DoWork(object sender, DoWorkEventArgs e)
        {
            string _LoginResult;
            // Three arguments with an out parameter bind to the private Login overload, which
            // turns exceptions into E_WCF_NOT_VALIDATED or E_TIMOUT_OR_EXCEPTION instead of
            // throwing.
            Boolean _LoginResultBool = Login(((String[])e.Argument)[0], ((String[])e.Argument)[1], out _LoginResult);
            e.Result = new Object[] { _LoginResultBool, _LoginResult};
            // Marking the result cancelled when a cancel was requested during the call makes the
            // completed handler discard it.
            e.Cancel = ((BackgroundWorker)sender).CancellationPending;
        }
        #endregion

        public void AsyncUserCheck(String _Username)
        {
            AsyncUsernameAvailCheck = new BackgroundWorker();
            AsyncUsernameAvailCheck.DoWork += new DoWorkEventHandler(AsyncUsernameAvailCheck_DoWork);
            AsyncUsernameAvailCheck.WorkerSupportsCancellation = true;
            AsyncUsernameAvailCheck.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AsyncUsernameAvailCheck_RunWorkerCompleted);
            AsyncUsernameAvailCheck.RunWorkerAsync(new String[] { _Username });
        }

        private void AsyncUsernameAvailCheck_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (((BackgroundWorker)sender).CancellationPending)
                return;

            if (e.Result == null) //Server timeout did not respond - Moved to server side
            {
                OnLoginAction(new ReturnResultEventArgs(false, CommonStrings.E_UNKNOWN_NULL));
                return;
            }

            AsyncUsernameCheckResult _CheckResult = (AsyncUsernameCheckResult)e.Result;
            OnUsernameAvailableAction(new ReturnResultEventArgs(_CheckResult.Result, _CheckResult.ResultTxt));
        }

        private void AsyncUsernameAvailCheck_DoWork(object sender, DoWorkEventArgs e)
        {
            String _Username = ((String[])e.Argument)[0];
            String _ResultString = String.Empty;

            AsyncUsernameCheckResult _CheckResult = new AsyncUsernameCheckResult();
            _CheckResult.Result = true;
            _CheckResult.ResultTxt = CommonStrings.S_OK;

            // e.Result holds a reference to _CheckResult, so the changes made after this
            // assignment, including on the early return, still reach the completed handler.
            e.Result = _CheckResult;
            // Names shorter than four characters are refused without contacting the service; 'abc'
            // yields E_USERNAME_TOO_SMALL and false.
            if (_Username.Length < 4)
            {
                _CheckResult.ResultTxt = CommonStrings.E_USERNAME_TOO_SMALL;
                _CheckResult.Result = false;
                return;
            }

            Boolean _Availability;

            try
            {
                _Availability = IsUsernameAvailable(_Username, out _ResultString);
            }
            catch
            {
                // A thrown call is folded into a fixed message so the switch below reports it
                // through the default branch.
                _Availability = false;
                _ResultString = "Server Timed Out Or Failed To Be Contacted";
                
            }
            // Only an S_OK result text lets the availability flag decide: S_OK with true keeps
            // success, S_OK with false becomes E_USERNAME_TAKEN, and any other text is passed
            // through as the failure message.
            switch (_ResultString)
            {
                case CommonStrings.S_OK:
                    if (!_Availability)
                    {
                        _CheckResult.ResultTxt = CommonStrings.E_USERNAME_TAKEN;
                        _CheckResult.Result = false;
                    }
                    break;
                default:
                    _CheckResult.ResultTxt = _ResultString;
                    _CheckResult.Result = false;
                    break;
            }
        }

        /// <summary>
        /// Signals only the login worker; an absent worker is skipped by the null check.
        /// </summary>
        public void CancelAsync()
        {
            try
            {
                if(AsyncBGW_Login != null)
                    AsyncBGW_Login.CancelAsync();
            }
            catch (Exception ex)
            {
                if (DebugSwitch)
                    MessageBox.Show(ex.Message + "\r\n" + ex.InnerException.Message, "Exception Hit", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private Boolean Login(String _Username, String _Password, out String Result)
        {
            try
            {
                if(client == null)
                    client = new J2534TBAuthSvcClient();
                return client.ToolboxLogin(out Result, _Username, _Password);
            }
            catch (Exception ex)
            {
                // This specific inner message is turned into E_WCF_NOT_VALIDATED after telling the
                // user this build cannot log in; when called from AsyncLogin the message box is
                // raised on the worker thread.
                if (ex.InnerException != null && ex.InnerException.Message.Equals("The specified network password is not correct."))
                {
                    MessageBox.Show("This version of the Toolbox can not log in.", "Exception Hit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Result = CommonStrings.E_WCF_NOT_VALIDATED;
                    return false;
                }
                
                // Debug message boxes appear only when the Debug constructor argument was true.
                if (DebugSwitch)
                {
                    if (ex.InnerException != null)
                        MessageBox.Show(ex.Message + "\r\n" + ex.InnerException.Message, "Exception Hit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show(ex.Message + "\r\nNo Addition Exception Information Stored.", "Exception Hit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Every other exception collapses to this code, so callers cannot tell a timeout
                // from other failures.
                Result = CommonStrings.E_TIMOUT_OR_EXCEPTION;
                return false;
            }
            finally
            {
                try
                {
                    client.Close();
                }
                catch { }
                client = null;
            }
        }
        public Boolean IsDeviceRegistered(Int32 SerialNumber, Int32 DeviceType, out String ErrCode)
        {
            try
            {
                if(client == null)
                    client = new J2534TBAuthSvcClient();
                // Exceptions here and in IsUsernameAvailable are rethrown after the optional debug
                // box, so callers must handle them; AsyncUsernameAvailCheck_DoWork does.
                return client.IsRegistered(out ErrCode, SerialNumber, DeviceType);
            }
            catch (Exception ex)
            {
                if (DebugSwitch)
                    MessageBox.Show(ex.Message + "\r\n" + ((ex.InnerException != null) ? ex.InnerException.Message : String.Empty), "Exception Hit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw ex;
            }
            finally
            {
                try
                {
                    client.Close();
                }
                catch { }
                client = null;
            }
        }
        public Boolean IsUsernameAvailable(String Username, out String ErrCode)
        {
            try
            {
                if(client == null)
                    client = new J2534TBAuthSvcClient();
                return client.IsUserNameAvailable(out ErrCode, Username);
            }
            catch (Exception ex)
            {
                if (DebugSwitch) MessageBox.Show(ex.Message + "\r\n" + ((ex.InnerException != null) ? ex.InnerException.Message : String.Empty), "Exception Hit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw ex;
            }
            finally
            {
                try
                {
                    client.Close();
                }
                catch { }
                client = null;
            }
        }
        public Boolean SubmitRegistration(out String Result, RegistrationInfo RInfo, String Input, String Challenge)
        {
            try
            {
                if(client == null)
                    client = new J2534TBAuthSvcClient();
                // A TimeoutException gives 'TIMEOUT EXCEPTION' and any other exception 'EXCEPTION'
                // in Result, both with false; the more specific catch has to come first.
                return client.SubmitRegistration(out Result, RInfo, Input, Challenge);
            }
            catch (System.TimeoutException ex)
            {
                if (DebugSwitch) MessageBox.Show(ex.Message + "\r\n" + ((ex.InnerException != null) ? ex.InnerException.Message : String.Empty), "Exception Hit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Result = "TIMEOUT EXCEPTION";
                return false;
            }
            catch (Exception ex)
            {
                if (DebugSwitch)
                    MessageBox.Show(ex.Message + "\r\n" + ((ex.InnerException != null) ? ex.InnerException.Message : String.Empty), "Exception Hit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Result = "EXCEPTION";
                return false;
            }
            finally
            {
                try
                {
                    // Registration calls end with Abort rather than Close, which tears the channel
                    // down without a graceful shutdown.
                    client.Abort();
                }
                catch { }
                client = null;
            }
        }

        public Boolean RegisterDevice(String Username, Int32 SerialNumber, Int32 DeviceType, out String _ErrCode, SysObject VCode)
        {
            try
            {
                if(client == null)
                    client = new J2534TBAuthSvcClient();
                // Same outcome codes as SubmitRegistration: false with 'TIMEOUT EXCEPTION' or
                // 'EXCEPTION' in _ErrCode when the call throws.
                return client.RegisterNewDevice(out _ErrCode, Username, SerialNumber, DeviceType, VCode);
            }
            catch (System.TimeoutException ex)
            {
                if (DebugSwitch) MessageBox.Show(ex.Message + "\r\n" + ((ex.InnerException != null) ? ex.InnerException.Message : String.Empty), "Exception Hit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _ErrCode = "TIMEOUT EXCEPTION";
                return false;
            }
            catch (Exception ex)
            {
                if (DebugSwitch) MessageBox.Show(ex.Message + "\r\n" + ((ex.InnerException != null) ? ex.InnerException.Message : String.Empty), "Exception Hit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _ErrCode = "EXCEPTION";
                return false;
            }
            finally
            {
                try
                {
                    client.Abort();
                }
                catch { }
                client = null;
            }
        }

        private BackgroundWorker AsyncBGW_Login = null;
        private BackgroundWorker AsyncUsernameAvailCheck = null;
        /// <summary>
        /// Shared by every service call in this class and reset to null after each one.
        /// </summary>
        private J2534TBAuthSvcClient client = null;
    }

    /// <summary>
    /// Result object handed from the username worker to its completed handler.
    /// </summary>
    internal class AsyncUsernameCheckResult
    {
        internal Boolean Result { get; set; }
        internal String ResultTxt { get; set; }
    }

    /// <summary>
    /// Payload for both events: ResultValue is the success flag and ReturnedResult the text or code
    /// explaining it.
    /// </summary>
    public class ReturnResultEventArgs : EventArgs
    {
        public ReturnResultEventArgs(Boolean ResultOfLogin, String ReturnedResult)
        {
            this.ResultValue = ResultOfLogin;
            this.ReturnedResult = ReturnedResult;
        }
        public Boolean ResultValue { get; set; }
        public String ReturnedResult { get; set; }
    }

    public class ObjectID<T>
    {
        public T Obj { get; set; }
        public Int32 IDX { get; set; }
    }
}
