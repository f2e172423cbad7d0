// The host program's part: points the reporting server at the stand-in, runs one job and
// prints its result and the message the library gave back.
using System;
using System.Drawing;
using System.Threading;
using DrewTech.Toolbox.Core.Managers;
using J2534TBAuth_CLIENT;
using J2534TBAuth_CLIENT.J2534Auth;

/// <summary>
/// Command-line driver that runs one library job, chosen by the first argument, and prints its
/// outcome. Both asynchronous events share one handler, which stores the event arguments and then
/// signals a ManualResetEvent. The synchronous jobs fill result and message directly. "available"
/// and "login" only start a call, so Main blocks on that event afterwards and copies ResultValue
/// and ReturnedResult from the stored reply. An unknown or missing command prints the usage and
/// returns 2. Every completed job returns 0, whatever its result.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        SystemInformationMgr.Instance.ReportingServer = "http://localhost:8734/ToolboxService";
        // Under Mono, a blocking service call on a thread with the WinForms context sometimes waits out its timeout.
        System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
        LoginAuth auth = new LoginAuth();
        ReturnResultEventArgs reply = null;
        ManualResetEvent replied = new ManualResetEvent(false);
        // The reply is stored before Set, so the main thread reads it only after WaitOne returns.
        // Each run starts at most one asynchronous job, so at most one reply is expected.
        GenericAction onReply = (sender, e) => { reply = e; replied.Set(); };
        auth.OnLoginActionRequested += onReply;
        auth.OnUsernameAvailRequested += onReply;

        bool result = false;
        string message = null;
        reCAPTCHActl captcha = null;
        // With no arguments this falls to default and returns before args[0] is read below. Too
        // few arguments for a chosen command throw IndexOutOfRangeException.
        switch (args.Length > 0 ? args[0] : String.Empty)
        {
            case "captcha":
                captcha = new reCAPTCHActl();
                result = captcha.GenerateAndDisplay();
                // Renders the control off-screen at its current size. The image is saved to the
                // working directory, because the code is only readable from the picture.
                using (Bitmap shown = new Bitmap(captcha.Width, captcha.Height))
                {
                    captcha.DrawToBitmap(shown, new Rectangle(0, 0, captcha.Width, captcha.Height));
                    shown.Save("captcha.png");
                }
                message = "key " + captcha.challengeKey + ", code image in captcha.png";
                break;
            case "verify":
                captcha = new reCAPTCHActl();
                captcha.challengeKey = args[1];
                result = captcha.Verify(args[2]);
                break;
            case "register":
                RegistrationInfo info = new RegistrationInfo { Username = args[1], Password = args[2], Email = args[3] };
                // The code (args[5]) goes before the key (args[4]), the reverse of the usage
                // text's order, matching the library's input-then-challenge parameters.
                result = auth.SubmitRegistration(out message, info, args[5], args[4]);
                break;
            case "available":
                auth.AsyncUserCheck(args[1]);
                break;
            case "login":
                auth.AsyncLogin(args[1], args[2]);
                break;
            case "forumlogin":
                // Same reordering as register: code args[4], then key args[3].
                result = auth.Login(args[1], args[2], args[4], args[3]);
                break;
            case "device":
                // Int32.Parse throws FormatException on a non-numeric serial or type, ending the
                // program.
                result = auth.IsDeviceRegistered(Int32.Parse(args[1]), Int32.Parse(args[2]), out message);
                break;
            case "adddevice":
                result = auth.RegisterDevice(args[1], Int32.Parse(args[2]), Int32.Parse(args[3]), out message, new SysObject());
                break;
            case "permissions":
                long permissions;
                // Per the tests, a refusal gives false with permissions 0, and an unreachable
                // reporting server gives false with -1.
                result = new J2534TBAuthSvcClientRest().syncGetDevicePermissions(Int32.Parse(args[1]), args[2], out permissions);
                message = "permissions " + permissions;
                break;
            default:
                Console.Error.WriteLine("commands: captcha | verify KEY CODE | register USER PASS EMAIL KEY CODE | available USER | login USER PASS"
                    + " | forumlogin USER PASS KEY CODE | device SERIAL TYPE | adddevice USER SERIAL TYPE | permissions TYPE SERIAL");
                return 2;
        }
        if (args[0] == "available" || args[0] == "login")
        {
            // Waits with no timeout, so the program hangs if the library never raises either
            // event.
            replied.WaitOne();
            result = reply.ResultValue;
            message = reply.ReturnedResult;
        }
        // Prints, for example, "True: <message>", or just "False" when no message was set, as in
        // verify.
        Console.WriteLine(result + (message != null ? ": " + message : String.Empty));
        return 0;
    }
}
