namespace JalbeRa
{
    partial class BACKUPTO
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BACKUPTO));
            this.FrameTitle = new System.Windows.Forms.Label();
            this.RESTOREFRAME = new System.Windows.Forms.Panel();
            this.BROWSEBACKUP = new System.Windows.Forms.Button();
            this.BackupFile = new System.Windows.Forms.TextBox();
            this.BACKUPPREVIOUS = new System.Windows.Forms.Button();
            this.BACKUPRESTORENEXT = new System.Windows.Forms.Button();
            this.helpbutton = new System.Windows.Forms.Button();
            this.RESTOREFRAME.SuspendLayout();
            this.SuspendLayout();
            // 
            // FrameTitle
            // 
            this.FrameTitle.AutoSize = true;
            this.FrameTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FrameTitle.Location = new System.Drawing.Point(8, 0);
            this.FrameTitle.Name = "FrameTitle";
            this.FrameTitle.Size = new System.Drawing.Size(107, 13);
            this.FrameTitle.TabIndex = 17;
            this.FrameTitle.Text = "Backup File Location";
            // 
            // RESTOREFRAME
            // 
            this.RESTOREFRAME.Controls.Add(this.FrameTitle);
            this.RESTOREFRAME.Controls.Add(this.BROWSEBACKUP);
            this.RESTOREFRAME.Controls.Add(this.BackupFile);
            this.RESTOREFRAME.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RESTOREFRAME.Location = new System.Drawing.Point(5, 20);
            this.RESTOREFRAME.Name = "RESTOREFRAME";
            this.RESTOREFRAME.Size = new System.Drawing.Size(340, 90);
            this.RESTOREFRAME.TabIndex = 16;
            this.RESTOREFRAME.Tag = "";
            // 
            // BROWSEBACKUP
            // 
            this.BROWSEBACKUP.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BROWSEBACKUP.Location = new System.Drawing.Point(262, 29);
            this.BROWSEBACKUP.Name = "BROWSEBACKUP";
            this.BROWSEBACKUP.Size = new System.Drawing.Size(75, 23);
            this.BROWSEBACKUP.TabIndex = 8;
            this.BROWSEBACKUP.Text = "Browse...";
            this.BROWSEBACKUP.UseVisualStyleBackColor = true;
            this.BROWSEBACKUP.Click += new System.EventHandler(this.BROWSEBACKUP_Click);
            // 
            // BackupFile
            // 
            this.BackupFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BackupFile.Location = new System.Drawing.Point(11, 31);
            this.BackupFile.Name = "BackupFile";
            this.BackupFile.Size = new System.Drawing.Size(245, 20);
            this.BackupFile.TabIndex = 0;
            // 
            // BACKUPPREVIOUS
            // 
            this.BACKUPPREVIOUS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BACKUPPREVIOUS.Location = new System.Drawing.Point(181, 125);
            this.BACKUPPREVIOUS.Name = "BACKUPPREVIOUS";
            this.BACKUPPREVIOUS.Size = new System.Drawing.Size(75, 23);
            this.BACKUPPREVIOUS.TabIndex = 20;
            this.BACKUPPREVIOUS.Text = "< Previous";
            this.BACKUPPREVIOUS.UseVisualStyleBackColor = true;
            this.BACKUPPREVIOUS.Click += new System.EventHandler(this.BACKUPPREVIOUS_Click);
            // 
            // BACKUPRESTORENEXT
            // 
            this.BACKUPRESTORENEXT.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BACKUPRESTORENEXT.Location = new System.Drawing.Point(262, 125);
            this.BACKUPRESTORENEXT.Name = "BACKUPRESTORENEXT";
            this.BACKUPRESTORENEXT.Size = new System.Drawing.Size(80, 23);
            this.BACKUPRESTORENEXT.TabIndex = 18;
            this.BACKUPRESTORENEXT.Text = "Next >";
            this.BACKUPRESTORENEXT.UseVisualStyleBackColor = true;
            this.BACKUPRESTORENEXT.Click += new System.EventHandler(this.BACKUPRESTORENEXT_Click);
            // 
            // helpbutton
            // 
            this.helpbutton.BackColor = System.Drawing.Color.Transparent;
            this.helpbutton.FlatAppearance.BorderSize = 0;
            this.helpbutton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.helpbutton.Image = global::JalbeRa.Properties.Resources.HelpIcon;
            this.helpbutton.Location = new System.Drawing.Point(325, 0);
            this.helpbutton.Name = "helpbutton";
            this.helpbutton.Size = new System.Drawing.Size(35, 25);
            this.helpbutton.TabIndex = 21;
            this.helpbutton.UseVisualStyleBackColor = false;
            this.helpbutton.Click += new System.EventHandler(this.helpbutton_Click);
            // 
            // BACKUPTO
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.ClientSize = new System.Drawing.Size(354, 151);
            this.Controls.Add(this.helpbutton);
            this.Controls.Add(this.RESTOREFRAME);
            this.Controls.Add(this.BACKUPPREVIOUS);
            this.Controls.Add(this.BACKUPRESTORENEXT);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BACKUPTO";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Backup & Restore Utility";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.BACKUPTO_FormClosed);
            this.Load += new System.EventHandler(this.BACKUPTO_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.BACKUPTO_HelpRequested);
            this.RESTOREFRAME.ResumeLayout(false);
            this.RESTOREFRAME.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label FrameTitle;
        private System.Windows.Forms.Panel RESTOREFRAME;
        private System.Windows.Forms.Button BROWSEBACKUP;
        private System.Windows.Forms.TextBox BackupFile;
        private System.Windows.Forms.Button BACKUPPREVIOUS;
        private System.Windows.Forms.Button BACKUPRESTORENEXT;
        private System.Windows.Forms.Button helpbutton;
    }
}
