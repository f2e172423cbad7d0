using System;
using System.Drawing;
using System.Threading;
using DrewTech.Toolbox.Core.Managers;
using J2534TBAuth_CLIENT;
using J2534TBAuth_CLIENT.J2534Auth;
using StandIn;
using Xunit;

// The jobs of ../shared/jobs.md through the library, against the stand-in server in this process.
public class JobTests
{
    /// <summary>
    /// Start throws when port 8734 is taken. A throwing static constructor makes every test in the
    /// class fail with TypeInitializationException.
    /// </summary>
    static JobTests()
    {
        Program.Start();
    }

    private readonly LoginAuth auth = new LoginAuth();

    /// <summary>
    /// Uses the raw service client rather than the library. The key starts empty and is replaced
    /// through ref. The code comes from the server's dictionary, since the returned bytes are only
    /// an image.
    /// </summary>
    private static string NewCaptcha(out string code)
    {
        string key = String.Empty;
        J2534TBAuthSvcClient client = new J2534TBAuthSvcClient();
        client.GetreCAPCHA(ref key);
        client.Close();
        code = AuthService.Captchas[key];
        return key;
    }

    private string NewUser(string password)
    {
        string code, result;
        string key = NewCaptcha(out code);
        // The Guid suffix keeps names unique, because registration fails on a name any earlier
        // test already took.
        RegistrationInfo info = new RegistrationInfo { Username = "user" + Guid.NewGuid().ToString("N"), Password = password, Email = "a@b.c" };
        Assert.True(auth.SubmitRegistration(out result, info, code, key));
        Assert.Equal(CommonStrings.S_OK, result);
        return info.Username;
    }

    // Starts an asynchronous job and returns the event it raised, or null when none came.
    private ReturnResultEventArgs Reply(Action start, bool cancel = false)
    {
        ReturnResultEventArgs reply = null;
        ManualResetEvent replied = new ManualResetEvent(false);
        GenericAction onReply = (sender, e) => { reply = e; replied.Set(); };
        auth.OnLoginActionRequested += onReply;
        auth.OnUsernameAvailRequested += onReply;
        start();
        if (cancel)
            auth.CancelAsync();
        // When cancelling, no event is expected, so the wait is cut to 2 s and a timeout returns
        // null. Otherwise it allows 10 s.
        replied.WaitOne(cancel ? 2000 : 10000);
        return reply;
    }

    [Fact]
    public void AsyncLoginRaisesResultAndCancelSilencesIt()
    {
        string user = NewUser("secret");
        ReturnResultEventArgs reply = Reply(() => auth.AsyncLogin(user, "secret"));
        Assert.True(reply.ResultValue);
        Assert.Equal(CommonStrings.S_OK, reply.ReturnedResult);

        reply = Reply(() => auth.AsyncLogin(user, "wrong"));
        Assert.False(reply.ResultValue);
        Assert.Equal(CommonStrings.E_LOGIN_FAILED, reply.ReturnedResult);

        // Cancelling right after starting must suppress the event, so this Reply times out and
        // returns null.
        Assert.Null(Reply(() => auth.AsyncLogin(user, "secret"), cancel: true));
    }

    [Fact]
    public void ForumLoginNeedsTheCaptchaOnce()
    {
        string user = NewUser("secret"), code;
        string key = NewCaptcha(out code);
        Assert.True(auth.Login(user, "secret", code, key));
        // The first Login consumed the key on the server, so the same code and key now fail.
        Assert.False(auth.Login(user, "secret", code, key));
    }

    [Fact]
    public void UsernameCheckTellsFreeTakenAndTooShort()
    {
        ReturnResultEventArgs reply = Reply(() => auth.AsyncUserCheck("free" + Guid.NewGuid().ToString("N")));
        Assert.True(reply.ResultValue);
        Assert.Equal(CommonStrings.S_OK, reply.ReturnedResult);

        string user = NewUser("secret");
        reply = Reply(() => auth.AsyncUserCheck(user));
        Assert.False(reply.ResultValue);
        Assert.Equal(CommonStrings.E_USERNAME_TAKEN, reply.ReturnedResult);

        // Three characters are expected to be refused as too short.
        reply = Reply(() => auth.AsyncUserCheck("abc"));
        Assert.False(reply.ResultValue);
        Assert.Equal(CommonStrings.E_USERNAME_TOO_SMALL, reply.ReturnedResult);
    }

    [Fact]
    public void RegistrationRefusesWrongCaptchaAndTakenName()
    {
        string user = NewUser("secret"), code, result;
        string key = NewCaptcha(out code);
        RegistrationInfo info = new RegistrationInfo { Username = user, Password = "other", Email = "a@b.c" };
        // Appending "X" guarantees a mismatch. The failed check still removes the key, which is
        // why a fresh captcha is fetched before the next attempt.
        Assert.False(auth.SubmitRegistration(out result, info, code + "X", key));
        Assert.Equal(CommonStrings.E_RECAPTCHA_FAILED_STR, result);

        key = NewCaptcha(out code);
        Assert.False(auth.SubmitRegistration(out result, info, code, key));
        Assert.Equal(CommonStrings.E_USERNAME_TAKEN, result);
    }

    [Fact]
    public void DeviceIsRegisteredOnceToAKnownUser()
    {
        string user = NewUser("secret"), err;
        // A random serial keeps the server's "serial/type" key, here "serial/3", unlikely to clash
        // with earlier runs in the same process.
        int serial = new Random().Next();
        // An unregistered device still reports S_OK as its error string; only the bool says no.
        Assert.False(auth.IsDeviceRegistered(serial, 3, out err));
        Assert.Equal(CommonStrings.S_OK, err);

        // A name that was never registered is refused with E_USERNAME_NOT_SUPPLIED, not just a
        // null name.
        Assert.False(auth.RegisterDevice("nobody" + serial, serial, 3, out err, new SysObject()));
        Assert.Equal(CommonStrings.E_USERNAME_NOT_SUPPLIED, err);
        Assert.True(auth.RegisterDevice(user, serial, 3, out err, new SysObject()));
        Assert.Equal(CommonStrings.S_OK, err);
        Assert.True(auth.IsDeviceRegistered(serial, 3, out err));

        Assert.False(auth.RegisterDevice(user, serial, 3, out err, new SysObject()));
        Assert.Equal(CommonStrings.E_DEVICE_ALREADY_REGISTERED, err);
    }

    [Fact]
    public void CaptchaControlShowsCodeAndVerifiesInput()
    {
        // Under Mono, a blocking service call on a thread with the WinForms context sometimes waits out its timeout.
        System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
        reCAPTCHActl captcha = new reCAPTCHActl();
        Assert.True(captcha.GenerateAndDisplay());
        using (Bitmap shown = new Bitmap(captcha.Width, captcha.Height))
        {
            captcha.DrawToBitmap(shown, new Rectangle(0, 0, shown.Width, shown.Height));
            bool codeShown = false;
            // Looks for any dark pixel, red below 64, inside the outermost one-pixel edge, as
            // evidence the black code text was drawn on white.
            for (int x = 1; x < shown.Width - 1; x++)
                for (int y = 1; y < shown.Height - 1; y++)
                    codeShown |= shown.GetPixel(x, y).R < 64;
            Assert.True(codeShown);
        }
        string code = AuthService.Captchas[captcha.challengeKey];
        // A fresh control has not fetched this key, so it must fail. The following assert shows
        // that this failure leaves the first control's key usable.
        Assert.False(new reCAPTCHActl().Verify(code));
        Assert.True(captcha.Verify(code));
    }

    [Fact]
    public void PermissionsAreRefusedOrUnreachable()
    {
        SystemInformationMgr.Instance.ReportingServer = Program.ReportingServer;
        long permissions;
        Assert.False(new J2534TBAuthSvcClientRest().syncGetDevicePermissions(3, "1234", out permissions));
        Assert.Equal(0, permissions);

        SystemInformationMgr.Instance.ReportingServer = "http://localhost:8799/ToolboxService";
        Assert.False(new J2534TBAuthSvcClientRest().syncGetDevicePermissions(3, "1234", out permissions));
        Assert.Equal(-1, permissions);
    }

    [Fact]
    public void EveryClientCarriesTheClientCertificate()
    {
        J2534TBAuthSvcClient client = new J2534TBAuthSvcClient();
        // The generated client constructor replaces the default ClientCredentials behaviour with
        // MyClientCredentials.
        Assert.IsType<MyClientCredentials>(client.ClientCredentials);
        Assert.True(client.ClientCredentials.ClientCertificate.Certificate.HasPrivateKey);
        Assert.Equal(ServiceInit.cert, client.ClientCredentials.ClientCertificate.Certificate);
    }
}
