// Stand-in for the Simple MAPI wrapper that BuildProgress's "Send this build error" button uses.
// No mail client is reached: Send writes the composed message as one .eml file into the folder
// "MAPI Outbox" in the user's home folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Win32Mapi
{
    public class Mapi
    {
        private List<string> recipients = new List<string>();
        private List<string> copies = new List<string>();
        private List<string> attachments = new List<string>();

        private static string outbox = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MAPI Outbox");

        public bool Logon(IntPtr hwnd)
        {
            return true;
        }

        public void Attach(string path)
        {
            attachments.Add(path);
        }

        /// <summary>
        /// A recipient given without an address is addressed by its name.
        /// </summary>
        public void AddRecip(string name, string address, bool cc)
        {
            string recipient = address == null ? name : name + " <" + address + ">";
            (cc ? copies : recipients).Add(recipient);
        }

        /// <summary>
        /// Writes the message with its attachments as one MIME file.
        /// </summary>
        public void Send(string subject, string text)
        {
            string boundary = "=_" + Guid.NewGuid().ToString("N");
            StringBuilder mail = new StringBuilder();
            mail.Append("To: " + string.Join(", ", recipients) + "\r\n");
            if (copies.Count > 0)
            {
                mail.Append("Cc: " + string.Join(", ", copies) + "\r\n");
            }
            mail.Append("Subject: " + subject + "\r\n");
            mail.Append("Date: " + DateTime.Now.ToString("r") + "\r\n");
            mail.Append("MIME-Version: 1.0\r\n");
            mail.Append("Content-Type: multipart/mixed; boundary=\"" + boundary + "\"\r\n\r\n");
            mail.Append("--" + boundary + "\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + text + "\r\n");
            foreach (string path in attachments)
            {
                string name = path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                mail.Append("--" + boundary + "\r\n");
                mail.Append("Content-Type: application/octet-stream; name=\"" + name + "\"\r\n");
                mail.Append("Content-Disposition: attachment; filename=\"" + name + "\"\r\n");
                mail.Append("Content-Transfer-Encoding: base64\r\n\r\n");
                mail.Append(Convert.ToBase64String(File.ReadAllBytes(path), Base64FormattingOptions.InsertLineBreaks) + "\r\n");
            }
            mail.Append("--" + boundary + "--\r\n");

            Directory.CreateDirectory(outbox);
            string fileName = Path.Combine(outbox, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff") + ".eml");
            File.WriteAllText(fileName, mail.ToString());
        }

        public void Logoff()
        {
            recipients.Clear();
            copies.Clear();
            attachments.Clear();
        }
    }
}
