/*
 * Turns exceptions into lines of text and handles unhandled Windows Forms UI-thread exceptions.
 * Initialize stores a mode in shared static state and subscribes ProcessThreadException to
 * Application.ThreadException. Each exception is logged to a file in the user's Personal folder.
 * In Client mode a dialog is then shown, and in Server mode the application exits.
 * BuildTextDetails is the single formatter behind the log file, the clipboard copy and, through
 * SetContext, presumably the dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using Microsoft.Win32;
using System.Xml.XPath;

namespace MSIPatchBuilder
{
    public static class GlobalExceptionHandler
    {
        public static List<string> BuildTextDetails(Exception exception, DateTime exceptionDateTime)
        {
            List<string> TextualRepresentation = new List<string>();
            // The timestamp is converted to UTC before formatting, so the header reads the same
            // whatever the machine's time zone.
            TextualRepresentation.Add(exceptionDateTime.ToUniversalTime().ToLongDateString() +
                " " + exceptionDateTime.ToUniversalTime().ToLongTimeString() + " (UTC)");
            TextualRepresentation.Add("");
            // Walks from the outermost exception to the innermost through InnerException. Each
            // level adds a type and message line, a source line, a blank line, its stack frames
            // and two blank separator lines.
            while (exception != null)
            {
                TextualRepresentation.Add("Exception of type " + exception.GetType().Name + ": " + exception.Message);
                TextualRepresentation.Add("Source: " + exception.Source);
                TextualRepresentation.Add("");
                TextualRepresentation.AddRange(ProcessStackTrace(exception.StackTrace));
                TextualRepresentation.Add("");
                TextualRepresentation.Add("");
                exception = exception.InnerException;
            }
            return TextualRepresentation;
        }

        public static void CopyToClipboard(Exception exception, DateTime exceptionDateTime)
        {
            List<string> TextualRepresentation = BuildTextDetails(exception, exceptionDateTime);
            string buffer = "";

            foreach (string line in TextualRepresentation)
            {
                // Every line, the last included, ends with CRLF.
                buffer = buffer + line + "\r\n";
            }
            Clipboard.SetText(buffer);
        }

        public enum ErrorLogLocation
        {
            BISystemErrorLog,
            File,
            UnableToBeLogged
        }

        private static void LogToLocalFile(Exception exception, DateTime exceptionDateTime)
        {
            List<string> TextualRepresentation = BuildTextDetails(exception, exceptionDateTime);

            // The file name is built from the current local time to the second, so two failures
            // within the same second share a file, the second added after the first.
            File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\MSIPatchBuilder error - " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"),
                                TextualRepresentation);
        }

        /// <summary>
        /// Any failure to write the log is swallowed and reported only as false, so the handler can
        /// still go on to show its dialog or exit.
        /// </summary>
        private static bool LogError(Exception exception, DateTime exceptionDateTime)
        {
            try
            {
                LogToLocalFile(exception, exceptionDateTime);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set by Initialize and read on each exception; before Initialize it holds Client, the
        /// enum's zero value.
        /// </summary>
        private static Mode internalMode;

        public static void ProcessThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Exception exception = e.Exception;
            DateTime exceptionDateTime = DateTime.Now;
            switch (internalMode)
            {
                case Mode.Client:
                    LogError(exception, exceptionDateTime);
                    UnhandledExceptionDisplay form = new UnhandledExceptionDisplay();
                    form.SetContext(exception, exceptionDateTime);
                    form.ShowDialog();
                    break;
                case Mode.Server:
                    LogError(exception, exceptionDateTime);
                    Application.Exit();
                    break;
                default:
                    // A mode outside Client and Server makes the handler itself throw.
                    throw new NotSupportedException();
            }
        }

        public static List<string> ProcessStackTrace(string StackTrace)
        {
            if (StackTrace == null)
            {
                return new List<string>();
            }
            // Splitting on CR and LF separately with RemoveEmptyEntries drops the empty piece that
            // would otherwise sit between each CR and LF.
            List<string> TextualRepresentation = new List<string>(StackTrace.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            for (int i = 0; i < (TextualRepresentation.Count); i++)
            {
                // Remoting marker lines are kept unchanged, because they carry no "at " prefix to
                // cut.
                if (!((TextualRepresentation[i].StartsWith("Server stack trace")) || (TextualRepresentation[i].StartsWith("Exception rethrown at"))))
                {
                    // Lines of fewer than four characters are left untouched, which keeps
                    // Substring(3) within range.
                    if (TextualRepresentation[i].Length >= 4)
                    {
                        // The line is trimmed first, so the cut below removes "at " whether the
                        // runtime indents frames with two spaces or three.
                        TextualRepresentation[i] = TextualRepresentation[i].Trim();
                        // For example, "   at Foo.Bar()" becomes "at Foo.Bar()" after trimming,
                        // then "Foo.Bar()".
                        TextualRepresentation[i] = TextualRepresentation[i].Substring(3, TextualRepresentation[i].Length - 3);
                    }
                }
            }
            return TextualRepresentation;
        }

        public enum Mode
        {
            Client,
            Server
        }

        public static void Initialize(Mode mode)
        {
            internalMode = mode;
            // Each call adds another subscription, so calling Initialize twice would handle each
            // exception twice.
            Application.ThreadException += new ThreadExceptionEventHandler(ProcessThreadException);
        }
    }
}
