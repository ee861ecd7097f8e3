/*
 * Runs one patch build in a modal dialog and shows its progress as eight status rows, each an icon
 * box beside a label, above a log list. Build stores the configuration, creates a PatchBuilder,
 * subscribes to its status event and shows the form; the build itself starts only from the Shown
 * handler. Each status event marks the step just finished with the success icon, bolds the label
 * of the active step and appends the event's log lines. The last status received is kept so the
 * action button can tell whether to cancel or close, and after a failure a second button offers to
 * mail the build log.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MSIPatchBuilder
{
    public partial class BuildProgress : Form
    {
        /// <summary>
        /// Last status reported by the builder; btnActionButton_Click reads it to choose between
        /// cancelling and closing.
        /// </summary>
        private PatchBuilder.BuildProgress progress;
        /// <summary>
        /// Created in Build and null before it, so the Shown handler depends on Build having run
        /// first.
        /// </summary>
        private PatchBuilder patchBuilder;
        private PatchBuilderConfiguration patchBuilderConfiguration;

        /// <summary>
        /// Replaces the designer's in-progress wording with plain step names in regular weight, so
        /// the rows read as pending until the builder reports them.
        /// </summary>
        public BuildProgress()
        {
            InitializeComponent();
            // The designer gives this button DialogResult.Cancel, which would end ShowDialog on
            // any click; None leaves closing to the click handler.
            btnActionButton.DialogResult = DialogResult.None;

            lblStatus1.Font = new Font(lblStatus1.Font, FontStyle.Regular);
            lblStatus1.Text = "Prepare temporary build environment";

            lblStatus2.Font = new Font(lblStatus2.Font, FontStyle.Regular);
            lblStatus2.Text = "Create patch from image(s)";

            lblStatus3.Font = new Font(lblStatus3.Font, FontStyle.Regular);
            lblStatus3.Text = "Create patch to image";

            lblStatus4.Font = new Font(lblStatus4.Font, FontStyle.Regular);
            lblStatus4.Text = "Build MSI patch template";

            lblStatus5.Font = new Font(lblStatus5.Font, FontStyle.Regular);
            lblStatus5.Text = "Build Patch";

            lblStatus6.Font = new Font(lblStatus6.Font, FontStyle.Regular);
            lblStatus6.Text = "Package patch into redistributable";

            lblStatus7.Font = new Font(lblStatus6.Font, FontStyle.Regular);
            lblStatus7.Text = "Copy output files";

            lblStatus8.Font = new Font(lblStatus8.Font, FontStyle.Regular);
            lblStatus8.Text = "Clean up temporary build environment";

            // Row eight ends up with no text until SetComplete or SetError fills it in.
            lblStatus8.Font = new Font(lblStatus6.Font, FontStyle.Regular);
            lblStatus8.Text = "";
        }

        /// <summary>
        /// Does not return until the dialog closes, because ShowDialog is modal; the handler is
        /// attached before the form is shown so no status raised by StartBuild is missed.
        /// </summary>
        public void Build(PatchBuilderConfiguration patchBuilderConfiguration)
        {
            this.patchBuilderConfiguration = patchBuilderConfiguration;
            patchBuilder = new PatchBuilder();
            patchBuilder.BuildStatusUpdateEvent += new PatchBuilder.BuildProgressEvent(PatchBuilder_BuildStatusUpdate);

            ShowDialog();
        }

        /// <summary>
        /// Only the label changes here; row one gets its icon when the next step reports in.
        /// </summary>
        private void SetPreparingTemporaryBuildEnvironment()
        {
            lblStatus1.Font = new Font(lblStatus1.Font, FontStyle.Bold);
            lblStatus1.Text = "Preparing temporary build environment...";
        }

        /// <summary>
        /// Image index 3 is the entry keyed "agt_action_success.png"; Current 2 and Total 7 give
        /// the label "Creating patch from image(s) 2 of 7...". Each call reapplies row one's done
        /// state and rewrites the counter.
        /// </summary>
        private void SetCreatingPatchFromImages(int Current, int Total)
        {
            pbxStatus1.Image = imageList.Images[3];
            lblStatus1.Font = new Font(lblStatus1.Font, FontStyle.Regular);
            lblStatus1.Text = "Prepared temporary build environment";

            lblStatus2.Font = new Font(lblStatus2.Font, FontStyle.Bold);
            lblStatus2.Text = "Creating patch from image(s) " + Current.ToString() + " of " + Total.ToString() + "...";
        }

        /// <summary>
        /// Same pattern as the other step setters: success icon and regular text on the previous
        /// row, bold text on this one.
        /// </summary>
        private void SetCreatingPatchToImage()
        {
            pbxStatus2.Image = imageList.Images[3];
            lblStatus2.Font = new Font(lblStatus2.Font, FontStyle.Regular);
            lblStatus2.Text = "Created patch from image(s)";
            lblStatus3.Font = new Font(lblStatus3.Font, FontStyle.Bold);
            lblStatus3.Text = "Creating patch to image...";
        }

        private void SetBuildingMSIPatchTemplate()
        {
            pbxStatus3.Image = imageList.Images[3];
            lblStatus3.Font = new Font(lblStatus3.Font, FontStyle.Regular);
            lblStatus3.Text = "Created patch to image";
            lblStatus4.Font = new Font(lblStatus4.Font, FontStyle.Bold);
            lblStatus4.Text = "Building MSI patch template...";
        }

        private void SetBuildingPatch()
        {
            pbxStatus4.Image = imageList.Images[3];
            lblStatus4.Font = new Font(lblStatus4.Font, FontStyle.Regular);
            lblStatus4.Text = "Built MSI patch template";
            lblStatus5.Font = new Font(lblStatus5.Font, FontStyle.Bold);
            lblStatus5.Text = "Building Patch...";
        }
        
        private void SetPackagingPatchIntoRedistributable()
        {
            pbxStatus5.Image = imageList.Images[3];
            lblStatus5.Font = new Font(lblStatus5.Font, FontStyle.Regular);
            lblStatus5.Text = "Built Patch";
            lblStatus6.Font = new Font(lblStatus6.Font, FontStyle.Bold);
            lblStatus6.Text = "Packaging patch into redistributable...";
        }

        private void SetCopyingOutputFiles()
        {
            pbxStatus6.Image = imageList.Images[3];
            lblStatus6.Font = new Font(lblStatus6.Font, FontStyle.Regular);
            lblStatus6.Text = "Packaged patch into redistributable";
            lblStatus7.Font = new Font(lblStatus7.Font, FontStyle.Bold);
            lblStatus7.Text = "Copying output files...";
        }

        /// <summary>
        /// Rows seven and eight both get the success icon here, and the button text becomes Close;
        /// progress is Complete by now, so the next click closes the dialog.
        /// </summary>
        private void SetComplete()
        {
            pbxStatus7.Image = imageList.Images[3];
            lblStatus7.Font = new Font(lblStatus8.Font, FontStyle.Regular);
            lblStatus7.Text = "Copied output files";
            pbxStatus8.Image = imageList.Images[3];
            lblStatus8.Font = new Font(lblStatus8.Font, FontStyle.Regular);
            lblStatus8.Text = "Build complete";
            btnActionButton.Text = "Close";
        }

        /// <summary>
        /// Puts image index 2, keyed "Cancel.ICO", on each row that still has no icon, so finished
        /// steps keep their success icon. For a failure during BuildingPatch, rows one to four keep
        /// success and rows five to eight get index 2.
        /// </summary>
        private void SetError()
        {
            if (pbxStatus1.Image == null)
            {
                pbxStatus1.Image = imageList.Images[2];
            }
            if (pbxStatus2.Image == null)
            {
                pbxStatus2.Image = imageList.Images[2];
            }
            if (pbxStatus3.Image == null)
            {
                pbxStatus3.Image = imageList.Images[2];
            }
            if (pbxStatus3.Image == null)
            {
                pbxStatus3.Image = imageList.Images[2];
            }
            if (pbxStatus4.Image == null)
            {
                pbxStatus4.Image = imageList.Images[2];
            }
            if (pbxStatus5.Image == null)
            {
                pbxStatus5.Image = imageList.Images[2];
            }
            if (pbxStatus6.Image == null)
            {
                pbxStatus6.Image = imageList.Images[2];
            }
            if (pbxStatus7.Image == null)
            {
                pbxStatus7.Image = imageList.Images[2];
            }
            pbxStatus8.Image = imageList.Images[2];
            lblStatus8.Font = new Font(lblStatus8.Font, FontStyle.Regular);
            lblStatus8.Text = "Build failed";
            btnActionButton.Text = "Close";
            // The report button appears only once a build has failed.
            btnReportBuildError.Visible = true;
        }

        /// <summary>
        /// Updates the status rows first, then appends the log lines carried by the same event.
        /// </summary>
        private void PatchBuilder_BuildStatusUpdate(Object Sender, PatchBuilderEventArgs e)
        {
            // Stored before the switch, so the button sees the new status even if the switch
            // throws for an unlisted value.
            progress = e.Status;

            switch ( e.Status )
            {
                case PatchBuilder.BuildProgress.PreparingTemporaryBuildEnvironment:
                    SetPreparingTemporaryBuildEnvironment();
                    break;

                case PatchBuilder.BuildProgress.CreatingPatchFromImage:
                    SetCreatingPatchFromImages(e.CurrentPatchFromImage, e.TotalPatchFromImage);
                    break;

                case PatchBuilder.BuildProgress.CreatingPatchToImage:
                    SetCreatingPatchToImage();
                    break;

                case PatchBuilder.BuildProgress.BuildingMSIPatchTemplate:
                    SetBuildingMSIPatchTemplate();
                    break;

                case PatchBuilder.BuildProgress.BuildingPatch:
                    SetBuildingPatch();
                    break;

                case PatchBuilder.BuildProgress.PackagingPatchIntoRedistributable:
                    SetPackagingPatchIntoRedistributable();
                    break;

                case PatchBuilder.BuildProgress.CopyingOutputFiles:
                    SetCopyingOutputFiles();
                    break;

                case PatchBuilder.BuildProgress.Complete:
                    SetComplete();
                    break;

                case PatchBuilder.BuildProgress.Error:
                    SetError();
                    break;

                default:
                    // An unlisted status throws before any log line of this event is added.
                    throw new System.NotSupportedException();
            }

            // Keeps the last item added so the list scrolls only once, to the newest line.
            ListViewItem viewItem = null;
            
            // BeginUpdate batches the additions into one redraw; the finally block makes sure
            // EndUpdate runs even when an unknown log type throws.
            ltvOutput.BeginUpdate();
            try
            {
                ListViewItem item;

                // Every line in one event shares e.LogType, so the whole batch gets one icon:
                // Information 0, Error 1, Warning 2. The first column shows only the icon and the
                // text goes into a sub-item under Description.
                foreach ( String entry in e.Log )
                {
                    item = new ListViewItem();
                    switch (e.LogType)
                    {
                        case PatchBuilder.LogType.Information:
                            item.ImageIndex = 0;
                            item.SubItems.Add(entry);
                            break;

                        case PatchBuilder.LogType.Error:
                            item.ImageIndex = 1;
                            item.SubItems.Add(entry);
                            break;

                        case PatchBuilder.LogType.Warning:
                            item.ImageIndex = 2;
                            item.SubItems.Add(entry);
                            break;

                        default:
                            throw new System.NotSupportedException();

                    }
                    ltvOutput.Items.Add(item);
                    viewItem = item;
                }
            }
            finally
            {
                // Null when e.Log was empty or its first line threw, in which case nothing is
                // scrolled.
                if ( viewItem != null )
                    viewItem.EnsureVisible();
                ltvOutput.EndUpdate();
            }
        }

        /// <summary>
        /// Starting here rather than in Build lets the window appear before the first status
        /// arrives.
        /// </summary>
        private void BuildProgress_Shown(object sender, EventArgs e)
        {
            patchBuilder.StartBuild(patchBuilderConfiguration);
        }

        /// <summary>
        /// After Complete or Error the button closes the dialog with OK; before that it asks the
        /// builder to cancel and the dialog stays open, since the constructor takes away the Cancel
        /// result that the designer gives this button, so only this handler decides.
        /// </summary>
        private void btnActionButton_Click(object sender, EventArgs e)
        {
            if ( progress == PatchBuilder.BuildProgress.Complete || progress == PatchBuilder.BuildProgress.Error )
            {
                Close();
                DialogResult = DialogResult.OK; 
                return;
            }
            // The button keeps the text Cancel; only SetComplete and SetError change it to Close.
            patchBuilder.CancelBuild();
            DialogResult = DialogResult.None;
        }

        /// <summary>
        /// Asks for confirmation, then sends the build log through MAPI; choosing No does nothing.
        /// </summary>
        private void btnReportBuildError_Click(object sender, EventArgs e)
        {
            string message = "A new e-mail addressed to support@helpdesk.example will be automatically created and be ready\n" +
                                "to send.  The latest build log of this project will be attached.\n\n" +
                                "No personnel information other then your reply e-mail address will be sent.\n\n" +
                                "Would you like to continue?";

            DialogResult result = MessageBox.Show(message, "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                // The MAPI session is tied to this window's handle at logon.
                Win32Mapi.Mapi mapi = new Win32Mapi.Mapi();

                // If logon fails, nothing is attached or sent and the user gets no further
                // message.
                if (mapi.Logon(this.Handle))
                {
                    // The log path is the output directory, a backslash, the output file name and
                    // "Log.txt"; directory "C:\Out" with file name "Patch" gives
                    // "C:\Out\PatchLog.txt".
                    mapi.Attach(patchBuilderConfiguration.PatchOutputDirectory + "\\" +
                                patchBuilderConfiguration.PatchOutputFileName + "Log.txt");
                    mapi.AddRecip("support@helpdesk.example", null, false);
                    mapi.Send("MSIPatchBuilder build error",
                              "Please review the attached MSIPatchBuilder build log and advise how to resolve this error.");

                    // Logoff runs only after a successful logon and send.
                    mapi.Logoff();
                }
            }
        }
    }
}
