namespace MSIPatchBuilder
{
    partial class BuildProgress
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BuildProgress));
            this.ltvOutput = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.lblStatus2 = new System.Windows.Forms.Label();
            this.pbxStatus2 = new System.Windows.Forms.PictureBox();
            this.lblStatus3 = new System.Windows.Forms.Label();
            this.pbxStatus3 = new System.Windows.Forms.PictureBox();
            this.pbxStatus1 = new System.Windows.Forms.PictureBox();
            this.lblStatus1 = new System.Windows.Forms.Label();
            this.pbxStatus5 = new System.Windows.Forms.PictureBox();
            this.lblStatus5 = new System.Windows.Forms.Label();
            this.pbxStatus6 = new System.Windows.Forms.PictureBox();
            this.lblStatus6 = new System.Windows.Forms.Label();
            this.btnActionButton = new System.Windows.Forms.Button();
            this.pbxStatus4 = new System.Windows.Forms.PictureBox();
            this.lblStatus4 = new System.Windows.Forms.Label();
            this.lblStatus7 = new System.Windows.Forms.Label();
            this.pbxStatus7 = new System.Windows.Forms.PictureBox();
            this.lblStatus8 = new System.Windows.Forms.Label();
            this.pbxStatus8 = new System.Windows.Forms.PictureBox();
            this.btnReportBuildError = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus8)).BeginInit();
            this.SuspendLayout();
            // 
            // ltvOutput
            // 
            this.ltvOutput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ltvOutput.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.ltvOutput.FullRowSelect = true;
            this.ltvOutput.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.ltvOutput.LargeImageList = this.imageList;
            this.ltvOutput.Location = new System.Drawing.Point(12, 222);
            this.ltvOutput.Name = "ltvOutput";
            this.ltvOutput.Size = new System.Drawing.Size(878, 243);
            this.ltvOutput.SmallImageList = this.imageList;
            this.ltvOutput.TabIndex = 1;
            this.ltvOutput.UseCompatibleStateImageBehavior = false;
            this.ltvOutput.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "";
            this.columnHeader1.Width = 24;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Description";
            this.columnHeader2.Width = 1000;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "information.ICO");
            this.imageList.Images.SetKeyName(1, "error.png");
            this.imageList.Images.SetKeyName(2, "Cancel.ICO");
            this.imageList.Images.SetKeyName(3, "agt_action_success.png");
            // 
            // lblStatus2
            // 
            this.lblStatus2.AutoSize = true;
            this.lblStatus2.Location = new System.Drawing.Point(34, 37);
            this.lblStatus2.Name = "lblStatus2";
            this.lblStatus2.Size = new System.Drawing.Size(180, 13);
            this.lblStatus2.TabIndex = 2;
            this.lblStatus2.Text = "Creating patch from image(s) 1 of 7...";
            // 
            // pbxStatus2
            // 
            this.pbxStatus2.Location = new System.Drawing.Point(12, 37);
            this.pbxStatus2.Name = "pbxStatus2";
            this.pbxStatus2.Size = new System.Drawing.Size(16, 16);
            this.pbxStatus2.TabIndex = 3;
            this.pbxStatus2.TabStop = false;
            // 
            // lblStatus3
            // 
            this.lblStatus3.AutoSize = true;
            this.lblStatus3.Location = new System.Drawing.Point(34, 61);
            this.lblStatus3.Name = "lblStatus3";
            this.lblStatus3.Size = new System.Drawing.Size(128, 13);
            this.lblStatus3.TabIndex = 4;
            this.lblStatus3.Text = "Creating patch to image...";
            // 
            // pbxStatus3
            // 
            this.pbxStatus3.Location = new System.Drawing.Point(12, 61);
            this.pbxStatus3.Name = "pbxStatus3";
            this.pbxStatus3.Size = new System.Drawing.Size(16, 18);
            this.pbxStatus3.TabIndex = 5;
            this.pbxStatus3.TabStop = false;
            // 
            // pbxStatus1
            // 
            this.pbxStatus1.Location = new System.Drawing.Point(12, 14);
            this.pbxStatus1.Name = "pbxStatus1";
            this.pbxStatus1.Size = new System.Drawing.Size(16, 16);
            this.pbxStatus1.TabIndex = 7;
            this.pbxStatus1.TabStop = false;
            // 
            // lblStatus1
            // 
            this.lblStatus1.AutoSize = true;
            this.lblStatus1.Location = new System.Drawing.Point(34, 14);
            this.lblStatus1.Name = "lblStatus1";
            this.lblStatus1.Size = new System.Drawing.Size(196, 13);
            this.lblStatus1.TabIndex = 6;
            this.lblStatus1.Text = "Preparing temporary build environment...";
            // 
            // pbxStatus5
            // 
            this.pbxStatus5.Location = new System.Drawing.Point(12, 113);
            this.pbxStatus5.Name = "pbxStatus5";
            this.pbxStatus5.Size = new System.Drawing.Size(16, 18);
            this.pbxStatus5.TabIndex = 9;
            this.pbxStatus5.TabStop = false;
            // 
            // lblStatus5
            // 
            this.lblStatus5.AutoSize = true;
            this.lblStatus5.Location = new System.Drawing.Point(34, 113);
            this.lblStatus5.Name = "lblStatus5";
            this.lblStatus5.Size = new System.Drawing.Size(83, 13);
            this.lblStatus5.TabIndex = 8;
            this.lblStatus5.Text = "Building patch...";
            // 
            // pbxStatus6
            // 
            this.pbxStatus6.Location = new System.Drawing.Point(12, 139);
            this.pbxStatus6.Name = "pbxStatus6";
            this.pbxStatus6.Size = new System.Drawing.Size(16, 18);
            this.pbxStatus6.TabIndex = 10;
            this.pbxStatus6.TabStop = false;
            // 
            // lblStatus6
            // 
            this.lblStatus6.AutoSize = true;
            this.lblStatus6.Location = new System.Drawing.Point(34, 139);
            this.lblStatus6.Name = "lblStatus6";
            this.lblStatus6.Size = new System.Drawing.Size(185, 13);
            this.lblStatus6.TabIndex = 11;
            this.lblStatus6.Text = "Packaging patch into redistributable...";
            // 
            // btnActionButton
            // 
            this.btnActionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnActionButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnActionButton.Location = new System.Drawing.Point(815, 471);
            this.btnActionButton.Name = "btnActionButton";
            this.btnActionButton.Size = new System.Drawing.Size(75, 23);
            this.btnActionButton.TabIndex = 12;
            this.btnActionButton.Text = "Cancel";
            this.btnActionButton.UseVisualStyleBackColor = true;
            this.btnActionButton.Click += new System.EventHandler(this.btnActionButton_Click);
            // 
            // pbxStatus4
            // 
            this.pbxStatus4.Location = new System.Drawing.Point(12, 87);
            this.pbxStatus4.Name = "pbxStatus4";
            this.pbxStatus4.Size = new System.Drawing.Size(16, 18);
            this.pbxStatus4.TabIndex = 16;
            this.pbxStatus4.TabStop = false;
            // 
            // lblStatus4
            // 
            this.lblStatus4.AutoSize = true;
            this.lblStatus4.Location = new System.Drawing.Point(34, 87);
            this.lblStatus4.Name = "lblStatus4";
            this.lblStatus4.Size = new System.Drawing.Size(148, 13);
            this.lblStatus4.TabIndex = 15;
            this.lblStatus4.Text = "Building MSI patch template...";
            // 
            // lblStatus7
            // 
            this.lblStatus7.AutoSize = true;
            this.lblStatus7.Location = new System.Drawing.Point(34, 165);
            this.lblStatus7.Name = "lblStatus7";
            this.lblStatus7.Size = new System.Drawing.Size(108, 13);
            this.lblStatus7.TabIndex = 18;
            this.lblStatus7.Text = "Copying output files...";
            // 
            // pbxStatus7
            // 
            this.pbxStatus7.Location = new System.Drawing.Point(12, 165);
            this.pbxStatus7.Name = "pbxStatus7";
            this.pbxStatus7.Size = new System.Drawing.Size(16, 18);
            this.pbxStatus7.TabIndex = 17;
            this.pbxStatus7.TabStop = false;
            // 
            // lblStatus8
            // 
            this.lblStatus8.AutoSize = true;
            this.lblStatus8.Location = new System.Drawing.Point(34, 191);
            this.lblStatus8.Name = "lblStatus8";
            this.lblStatus8.Size = new System.Drawing.Size(82, 13);
            this.lblStatus8.TabIndex = 20;
            this.lblStatus8.Text = "Build completed";
            // 
            // pbxStatus8
            // 
            this.pbxStatus8.Location = new System.Drawing.Point(12, 191);
            this.pbxStatus8.Name = "pbxStatus8";
            this.pbxStatus8.Size = new System.Drawing.Size(16, 18);
            this.pbxStatus8.TabIndex = 19;
            this.pbxStatus8.TabStop = false;
            // 
            // btnReportBuildError
            // 
            this.btnReportBuildError.Image = global::MSIPatchBuilder.Properties.Resources.email;
            this.btnReportBuildError.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReportBuildError.Location = new System.Drawing.Point(599, 471);
            this.btnReportBuildError.Name = "btnReportBuildError";
            this.btnReportBuildError.Size = new System.Drawing.Size(210, 23);
            this.btnReportBuildError.TabIndex = 21;
            this.btnReportBuildError.Text = "Send this build error to get assistance";
            this.btnReportBuildError.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnReportBuildError.UseVisualStyleBackColor = true;
            this.btnReportBuildError.Visible = false;
            this.btnReportBuildError.Click += new System.EventHandler(this.btnReportBuildError_Click);
            // 
            // BuildProgress
            // 
            this.AcceptButton = this.btnActionButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnActionButton;
            this.ClientSize = new System.Drawing.Size(902, 506);
            this.ControlBox = false;
            this.Controls.Add(this.btnReportBuildError);
            this.Controls.Add(this.lblStatus8);
            this.Controls.Add(this.pbxStatus8);
            this.Controls.Add(this.lblStatus7);
            this.Controls.Add(this.pbxStatus7);
            this.Controls.Add(this.pbxStatus4);
            this.Controls.Add(this.lblStatus4);
            this.Controls.Add(this.btnActionButton);
            this.Controls.Add(this.lblStatus6);
            this.Controls.Add(this.pbxStatus6);
            this.Controls.Add(this.pbxStatus5);
            this.Controls.Add(this.lblStatus5);
            this.Controls.Add(this.pbxStatus1);
            this.Controls.Add(this.lblStatus1);
            this.Controls.Add(this.pbxStatus3);
            this.Controls.Add(this.lblStatus3);
            this.Controls.Add(this.pbxStatus2);
            this.Controls.Add(this.lblStatus2);
            this.Controls.Add(this.ltvOutput);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BuildProgress";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Build Progress";
            this.Shown += new System.EventHandler(this.BuildProgress_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbxStatus8)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView ltvOutput;
        private System.Windows.Forms.Label lblStatus2;
        private System.Windows.Forms.PictureBox pbxStatus2;
        private System.Windows.Forms.Label lblStatus3;
        private System.Windows.Forms.PictureBox pbxStatus3;
        private System.Windows.Forms.PictureBox pbxStatus1;
        private System.Windows.Forms.Label lblStatus1;
        private System.Windows.Forms.PictureBox pbxStatus5;
        private System.Windows.Forms.Label lblStatus5;
        private System.Windows.Forms.PictureBox pbxStatus6;
        private System.Windows.Forms.Label lblStatus6;
        private System.Windows.Forms.Button btnActionButton;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.PictureBox pbxStatus4;
        private System.Windows.Forms.Label lblStatus4;
        private System.Windows.Forms.Label lblStatus7;
        private System.Windows.Forms.PictureBox pbxStatus7;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Label lblStatus8;
        private System.Windows.Forms.PictureBox pbxStatus8;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Button btnReportBuildError;
    }
}
