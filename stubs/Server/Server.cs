// Stand-in server program, listening on localhost only. It stands for:
// - the authorization service (a sign-in service): a plain in-memory stand-in of the
//   contract in src/J2534Auth/, answering with the strings of CommonStrings;
// - the reporting server's permissions address: device permissions are a licence, and
//   this stand-in of a licence server always refuses.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using DrewTechGlobal.ExtLib.Utilities;
using J2534TBAuth_CLIENT;
using J2534TBAuth_CLIENT.J2534Auth;

namespace StandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AuthService : IJ2534TBAuthSvc
    {
        // Issued captcha codes by challenge key; users' passwords by username; registered devices.
        public static readonly ConcurrentDictionary<string, string> Captchas = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> Users = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> Devices = new ConcurrentDictionary<string, string>();
        private static readonly Random random = new Random();

        public byte[] GetreCAPCHA(ref string ChallengeKey)
        {
            ChallengeKey = Guid.NewGuid().ToString("N");
            char[] code = new char[5];
            lock (random)
                for (int i = 0; i < code.Length; i++)
                    code[i] = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[random.Next(32)];
            Captchas[ChallengeKey] = new string(code);
            using (Bitmap image = new Bitmap(300, 57))
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericMonospace, 28, FontStyle.Bold))
            using (MemoryStream png = new MemoryStream())
            {
                g.Clear(Color.White);
                g.DrawString(new string(code), font, Brushes.Black, 60, 6);
                image.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        // A key is good for one check, right or wrong.
        public bool ValidatereCAPTCHA(string Input, string ChallengeKey)
        {
            string code;
            return ChallengeKey != null && Captchas.TryRemove(ChallengeKey, out code) && code == Input;
        }

        public bool SubmitRegistration(out string Result, RegistrationInfo RInfo, string Input, string Challenge)
        {
            if (!ValidatereCAPTCHA(Input, Challenge))
                Result = CommonStrings.E_RECAPTCHA_FAILED_STR;
            else if (!Users.TryAdd(RInfo.Username, RInfo.Password))
                Result = CommonStrings.E_USERNAME_TAKEN;
            else
                Result = CommonStrings.S_OK;
            return Result == CommonStrings.S_OK;
        }

        public bool IsUserNameAvailable(out string ErrCode, string Username)
        {
            ErrCode = CommonStrings.S_OK;
            return Username != null && !Users.ContainsKey(Username);
        }

        public bool ToolboxLogin(out string Result, string Username, string Password)
        {
            string stored;
            bool ok = Username != null && Users.TryGetValue(Username, out stored) && stored == Password;
            Result = ok ? CommonStrings.S_OK : CommonStrings.E_LOGIN_FAILED;
            return ok;
        }

        public bool phpBBLogin(string Username, string Password, string Input, string ChallengeKey)
        {
            string result;
            return ValidatereCAPTCHA(Input, ChallengeKey) && ToolboxLogin(out result, Username, Password);
        }

        public bool IsRegistered(out string ErrCode, int SerialNumber, int DeviceType)
        {
            ErrCode = CommonStrings.S_OK;
            return Devices.ContainsKey(SerialNumber + "/" + DeviceType);
        }

        public bool RegisterNewDevice(out string ErrCode, string Username, int SerialNumber, int DeviceType, SysObject VCode)
        {
            if (Username == null || !Users.ContainsKey(Username))
                ErrCode = CommonStrings.E_USERNAME_NOT_SUPPLIED;
            else if (!Devices.TryAdd(SerialNumber + "/" + DeviceType, Username))
                ErrCode = CommonStrings.E_DEVICE_ALREADY_REGISTERED;
            else
                ErrCode = CommonStrings.S_OK;
            return ErrCode == CommonStrings.S_OK;
        }
    }

    public static class Program
    {
        public const string ServiceAddress = "http://localhost:8734/J2534TBAuthSvc";
        public const string ReportingServer = "http://localhost:8734/ToolboxService";

        // Starts both services; throws when the port is taken.
        public static void Start()
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.HostNameComparisonMode = HostNameComparisonMode.Exact;
            ServiceHost host = new ServiceHost(new AuthService(), new Uri(ServiceAddress));
            host.AddServiceEndpoint(typeof(IJ2534TBAuthSvc), binding, "");
            host.Open();

            HttpListener reporting = new HttpListener();
            reporting.Prefixes.Add(ReportingServer + "/");
            reporting.Start();
            new Thread(() => { while (true) AnswerReporting(reporting.GetContext()); }) { IsBackground = true }.Start();
        }

        // Every permissions request is refused ("F", no permissions), encoded as XORObfuscate.decrypt reads it.
        private static void AnswerReporting(HttpListenerContext context)
        {
            using (HttpListenerResponse response = context.Response)
            {
                if (!context.Request.Url.AbsolutePath.StartsWith("/ToolboxService/syncGetDevicePermissions/"))
                {
                    response.StatusCode = 404;
                    return;
                }
                string refusal = XORObfuscate.decrypt("F:0", new byte[6], false);
                byte[] body = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(refusal)));
                response.OutputStream.Write(body, 0, body.Length);
            }
        }

        public static int Main()
        {
            try
            {
                Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Not started (is it running already?): " + e.Message);
                return 1;
            }
            Console.WriteLine("Stand-in server on " + ServiceAddress + " and " + ReportingServer);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
