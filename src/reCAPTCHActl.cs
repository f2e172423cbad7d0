/*
 * Shows a challenge image fetched from the authorisation service and checks the user's answer
 * against it. GenerateAndDisplay stores the image and the key the service returns by ref in
 * challengeKey; Verify sends the typed text with that key, so it must follow a successful
 * GenerateAndDisplay. Each method builds a proxy when needed and closes or aborts it before
 * returning.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using J2534TBAuth_CLIENT.J2534Auth;
using System.Drawing.Imaging;

namespace J2534TBAuth_CLIENT
{
    public class reCAPTCHActl : Control
    {
        public reCAPTCHActl()
        {
            this.Size = new Size(300, 57);
            BackColor = Color.White;
        }

        public bool GenerateAndDisplay()
        {
            if(client == null) client = new J2534TBAuthSvcClient();

            byte[] CAPTCHABytes = null;
            try
            {
                // challengeKey is passed by ref and replaced by the key for this image; on failure
                // the old image stays and the method returns false.
                CAPTCHABytes = client.GetreCAPCHA(ref challengeKey);
            }
            catch (Exception)
            {
                this.Invalidate();
                client.Abort();
                client = null;
                return false;
            }

            if (mStream != null)
            {
                mStream.Close();
                mStream.Dispose();
                mStream = null;
            }

            mStream = new MemoryStream(CAPTCHABytes);
            if (captchaImage != null)
                captchaImage.Dispose();
            captchaImage = Image.FromStream(mStream);

            this.Invalidate();
            client.Close();
            client = null;
            return true;
        }

        public bool Verify(String input)
        {
            if(client == null)client = new J2534TBAuthSvcClient();

            // With no key yet, nothing is sent and the answer counts as wrong.
            if (challengeKey == String.Empty)
            {
                client.Close();
                client = null;
                return false;
            }

            bool ret;
            try
            {
                ret = client.ValidatereCAPTCHA(input, challengeKey);
            }
            catch (Exception)
            {
                client.Abort();
                client = null;
                throw;
            }
            client.Close();
            client = null;
            return ret;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (captchaImage != null)
            {
                Image previousImage = captchaImage;
                // Every paint replaces the image with a copy scaled to the current width and
                // height and disposes the previous one.
                captchaImage = captchaImage.GetThumbnailImage(this.Width, this.Height, null,IntPtr.Zero);
                previousImage.Dispose();
                e.Graphics.DrawImage(this.captchaImage, 0, 0);
            }
            Rectangle borderRectangle = new Rectangle(base.ClientRectangle.Location, new Size(base.Width - 1, base.Height - 1));
            using (Pen borderPen = new Pen(Color.DarkGray, 1.0f))
                e.Graphics.DrawRectangle(borderPen, borderRectangle);
            base.OnPaint(e);
            // Image.FromStream needs its stream for the image's lifetime; by this point the
            // stream-backed image has been replaced by the scaled copy, so the stream can be
            // released.
            if (mStream != null)
            {
                mStream.Close();
                mStream.Dispose();
                mStream = null;
            }
        }

        public String challengeKey = String.Empty;

        private J2534TBAuthSvcClient client = null;
        private Image captchaImage = null;
        private MemoryStream mStream = null;
    }
}
