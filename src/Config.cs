/*
 * Supplies WCF client credentials built from a shared certificate, plus the message and code
 * strings used by the login, registration and device checks. The parameterless constructor of
 * MyClientCredentials calls ServiceInit.SetupService first and then reads ServiceInit.cert, so
 * setup must fill the certificate before it is read. The copy constructor and CloneCore let a
 * cloned instance keep the same certificates. CommonStrings holds constants only: most are text
 * for users, while a few such as S_OK, E_TIMOUT_OR_EXCEPTION and E_WCF_NOT_VALIDATED act as result
 * codes that other code compares or returns.
 */
using System;
using System.Linq;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace J2534TBAuth_CLIENT
{
    public class MyClientCredentials : ClientCredentials
    {
        public MyClientCredentials()
            : base()
        {
            // SetupService runs before cert is read on the next two lines; swapping the order
            // would assign whatever cert held before setup.
            ServiceInit.SetupService();
            // The same certificate serves as the client's own certificate and as the default
            // certificate for the service side.
            base.ClientCertificate.Certificate = ServiceInit.cert;
            base.ServiceCertificate.DefaultCertificate = ServiceInit.cert;
            base.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.None;
            base.ServiceCertificate.Authentication.RevocationMode = X509RevocationMode.NoCheck;
        }

        /// <summary>
        /// Copies both certificates from other after base(other) has copied the rest, so a clone
        /// carries the same certificate pair as its source.
        /// </summary>
        public MyClientCredentials(MyClientCredentials other)
            : base(other)
        {
            this.ServiceCertificate.DefaultCertificate = other.ServiceCertificate.DefaultCertificate;
            this.ClientCertificate.Certificate = other.ClientCertificate.Certificate;

            this.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.None;
            this.ServiceCertificate.Authentication.RevocationMode = X509RevocationMode.NoCheck;
        }

        /// <summary>
        /// WCF clones client credentials through CloneCore when a channel factory uses them;
        /// returning a MyClientCredentials keeps the subclass type and its certificates in the
        /// clone instead of a plain ClientCredentials.
        /// </summary>
        protected override ClientCredentials CloneCore()
        {
            return new MyClientCredentials(this);
        }
    }
    public class CommonStrings
    {
        public const string E_NORESULTS = "No Results";

        public const string E_LOGIN_TIMEOUT = "Login Timed Out; Please Try Again Later.";
        public const string E_LOGIN_FAILED = "Login Failed; Ensure that your password and username is correct.";
        public const string E_LOGIN_LATE_REPLY = "A reply was received too late. Please try again.";
        public const string E_WCF_NOT_VALIDATED = "E_WCF_NOT_VALIDATED";
        public const string E_TIMOUT_OR_EXCEPTION = "E_TIMEOUT|EXCEPTION";
        public const string S_SERVER_USER_VALID_CHECK = "Logging In...";
        public const string E_TOO_MANY_ATTEMPTS = "E_TOO_MANY_ATTEMPTS";
        public const string E_FIREWALLED = "E_FIREWALLED";
        public const string E_WAIT_15 = "Too many attempts to login has been done from this IP Address. Please wait 15 Minutes.";

        public const string S_SETTING_PERMISSIONS = "Setting Permissions...";

        public const string S_VALIDATING_SERIAL_NO = "Validating Serial Number...";
        public const string E_DEVICE_ALREADY_REGISTERED = "The chosen device has already been registered";
        public const string E_DATABASE_EXCEPTION = "Database Exception";
        /// <summary>
        /// Carries a {0} placeholder to be filled by string.Format with details.
        /// </summary>
        public const string E_UNKNOWN_NULL = "Unexpected Null Return; Default Value Assumed; Please call support.\r\n {0}";
        public const string E_SERVER_FAILURE = "The server timed out. This could be due to the internet connection going down, or a server side error. "
                                                    + "Please restart the toolbox and try again. If this continues to occur please call support.";


        public const string E_INVALID_SERIAL_NUMBER = "Invalid Serial Number";
        public const string E_MISSING_INFORMATION = "Missing or Invalid information; All the fields must be filled out correctly.";
        public const string E_NO_DEVICE_SELECTED = "No Device Selected.";
        public const string E_DEVICE_NOT_RESPONDING = "Device Not Responding";
        public const string E_AUTH_SERVER_DOWN = "Authorization server is not responding. Please try again later.";
        public const string E_AUTH_SERVER_TIMEOUT = "Authorization server did not respond in time. Please try again later.";
        public const string E_PREV_REGISTERED_STR = "The Email used has been registered; Use the password recovery screen to retrieve your credentials.";
        public const string E_RECAPTCHA_FAILED_STR = "The Captcha was entered incorrectly. If the image is too hard to discern hit the \"New Code\" button.";
        public const string E_USERADD_FAILURE = "The user could not be added to the database at this time. Plese try again later.";
        public const string E_USERNAME_TOO_SMALL = "The selected username does not meet the minimum length requirements.";
        public const string E_USERNAME_TAKEN = "The selected username is not available";
        public const string E_SERVER_SIDE_ERR = "An critical error occurred. Please call support and alert them of this issue.";
        public const string S_DEV_VALIDATED_OK = "Device Validated Ok; Continuing.";
        public const string S_REGISTERING = "Registering...";
        /// <summary>
        /// The username check in LoginAuth compares the service's result text against this value,
        /// so changing it alters which replies count as success.
        /// </summary>
        public const string S_OK = "S_OK";

        public const string E_USERNAME_NOT_SUPPLIED = "You must be logged in to use this feature.";
    }
}
