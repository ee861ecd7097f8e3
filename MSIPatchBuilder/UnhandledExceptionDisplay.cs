using System;
using System.Windows.Forms;

namespace MSIPatchBuilder
{
    public partial class UnhandledExceptionDisplay : Form
    {
        private Exception exception;
        private DateTime exceptionDateTime;

        public UnhandledExceptionDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the lines that GlobalExceptionHandler builds for the exception; the copy button
        /// puts the same text on the clipboard.
        /// </summary>
        public void SetContext(Exception exception, DateTime exceptionDateTime)
        {
            this.exception = exception;
            this.exceptionDateTime = exceptionDateTime;
            lbxDetails.Items.Clear();
            lbxDetails.Items.AddRange(GlobalExceptionHandler.BuildTextDetails(exception, exceptionDateTime).ToArray());
        }

        private void btnCopyToClipboard_Click(object sender, EventArgs e)
        {
            GlobalExceptionHandler.CopyToClipboard(exception, exceptionDateTime);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
