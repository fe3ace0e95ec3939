/*
 * Shows the first screen of a backup-and-restore wizard, where the user picks backup or restore
 * and is handed to the matching next form. Both constructors build ApplicationParameters, one of
 * them from a string, and build the controls only when IsServer is true; otherwise they show an
 * error and ask the application to exit. Load appends the configured Version to the title. Next
 * hides this form and shows the chosen step, and closing this form closes the other open forms
 * before ending the message loop.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace JalbeRa
{
    public class AZBACKUPRESTORE : Form
    {
        /// <summary>
        /// Supplies the IsServer check made by both constructors and the Version value added to the
        /// title on load.
        /// </summary>
        AppCode.ApplicationParameters ConfigurationParameters;
        private IContainer components = null;
        private Button BACKUPRESTORENEXT;
        private RadioButton BackupRadioButton;
        private RadioButton RestoreRadioButton;
        private Panel RESTOREBACKUPFRAME;
        private Button helpbutton;

        // Constructor used when the object is invoked by process.start
        public AZBACKUPRESTORE()
        {
            this.ConfigurationParameters = new AppCode.ApplicationParameters();
            if (this.ConfigurationParameters.IsServer)
            {
                this.InitializeComponent();
            }
            else
            {
                MessageBox.Show("This tool must run on server machine", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // InitializeComponent is skipped on this path, so the controls and the Load
                // handler are never set up.
                System.Windows.Forms.Application.Exit();
            }

        }

        // Constructor used when the object is invoked manually
        public AZBACKUPRESTORE(string str)
        {
            this.ConfigurationParameters = new AppCode.ApplicationParameters(str);
            if (this.ConfigurationParameters.IsServer)
            {
                this.InitializeComponent();
            }
            else
            {
                MessageBox.Show("This tool must run on server machine", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Windows.Forms.Application.Exit();
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            this.Text = this.Text.Trim() + " " + this.ConfigurationParameters.EnvironmentParameter("Version").Trim();
        }

        /// <summary>
        /// Backup is checked at start, so any state other than Restore checked opens
        /// BackupWorkspace; it gets an empty name, so its list opens on the first workspace.
        /// </summary>
        private void BACKUPRESTORENEXT_Click(object sender, EventArgs e)
        {
            // Hiding rather than closing keeps this form alive, since closing it would also close
            // the step being opened.
            this.Hide();
            if (this.RestoreRadioButton.Checked)
            {
                RESTOREDATA restoreData = new RESTOREDATA("", "");
                restoreData.Show();
            }
            else
            {
                BackupWorkspace backupWorkspace = new BackupWorkspace("");
                backupWorkspace.Show();
            }

        }


        // we need to make sure all forms are closed
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            {
                try
                {
                    // ToList takes a snapshot first, because closing a form removes it from
                    // OpenForms and would break enumeration of the live collection. Forms whose
                    // Name equals this one, including other instances of this class, stay open.
                    foreach (Form frm in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (frm.Name != this.Name)
                        {
                            frm.Close();
                        }
                    }
                }

                catch
                {
                    // going to ignore the error
                }
                finally
                {
                    // ExitThread stops this thread's running message loop, and Exit is used when
                    // no loop is running, unless this close comes from Exit itself.
                    if (Application.MessageLoop)
                    {
                        // WinForms app
                        Application.ExitThread();
                    }
                    else if (e.CloseReason != CloseReason.ApplicationExitCall)
                    {
                        // Console / non-WinForms application
                        Application.Exit();
                    }
                }


            }
        }

        private void AZBACKUPRESTORE_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        private void AZBACKUPRESTORE_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            loadHelp();
        }
        private void helpbutton_Click(object sender, EventArgs e)
        {
            loadHelp();
        }

        private void loadHelp()
        {
            // The path is resolved one level up from the current working directory; for example, a
            // working directory X\bin gives X\Help\backupandrestore.chm.
            string helpfile = @"Help\backupandrestore.chm";
            try
            {
                // need to go back one directory
                helpfile = @"..\" + helpfile;
                helpfile = Path.GetFullPath(helpfile);
                if (File.Exists(helpfile))
                {
                    Help.ShowHelp(this, helpfile);
                }
                else
                {
                    MessageBox.Show("The help is not available", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Load help error " + ex.Message, "Help Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both radio buttons sit in RESTOREBACKUPFRAME, which makes them one exclusive group with
        /// backup checked at start; HelpRequested is wired so F1 opens help like the help button.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(AZBACKUPRESTORE));
            BACKUPRESTORENEXT = new Button();
            BackupRadioButton = new RadioButton();
            RestoreRadioButton = new RadioButton();
            RESTOREBACKUPFRAME = new Panel();
            this.helpbutton = new System.Windows.Forms.Button();
            RESTOREBACKUPFRAME.SuspendLayout();
            this.SuspendLayout();
            // 
            // BACKUPRESTORENEXT
            // 
            BACKUPRESTORENEXT.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            BACKUPRESTORENEXT.Location = new Point(265, 127);
            BACKUPRESTORENEXT.Name = "BACKUPRESTORENEXT";
            BACKUPRESTORENEXT.Size = new Size(80, 23);
            BACKUPRESTORENEXT.TabIndex = 1;
            BACKUPRESTORENEXT.Text = "Next >";
            BACKUPRESTORENEXT.UseVisualStyleBackColor = true;
            BACKUPRESTORENEXT.Click += new EventHandler(BACKUPRESTORENEXT_Click);
            // 
            // BackupRadioButton
            // 
            BackupRadioButton.AutoSize = true;
            BackupRadioButton.Checked = true;
            BackupRadioButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            BackupRadioButton.Location = new Point(30, 26);
            BackupRadioButton.Name = "BackupRadioButton";
            BackupRadioButton.Size = new Size(120, 17);
            BackupRadioButton.TabIndex = 1;
            BackupRadioButton.TabStop = true;
            BackupRadioButton.Text = "Backup Workspace";
            BackupRadioButton.UseVisualStyleBackColor = true;
            // 
            // RestoreRadioButton
            // 
            RestoreRadioButton.AutoSize = true;
            RestoreRadioButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            RestoreRadioButton.Location = new Point(30, 52);
            RestoreRadioButton.Name = "RestoreRadioButton";
            RestoreRadioButton.Size = new Size(120, 17);
            RestoreRadioButton.TabIndex = 2;
            RestoreRadioButton.Text = "Restore Workspace";
            RestoreRadioButton.UseVisualStyleBackColor = true;
            // 
            // RESTOREBACKUPFRAME
            // 
            RESTOREBACKUPFRAME.Controls.Add(RestoreRadioButton);
            RESTOREBACKUPFRAME.Controls.Add(BackupRadioButton);
            RESTOREBACKUPFRAME.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            RESTOREBACKUPFRAME.Location = new Point(5, 20);
            RESTOREBACKUPFRAME.Name = "RESTOREBACKUPFRAME";
            RESTOREBACKUPFRAME.Size = new Size(340, 90);
            RESTOREBACKUPFRAME.TabIndex = 0;
            RESTOREBACKUPFRAME.Tag = "";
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
            this.helpbutton.TabIndex = 2;
            this.helpbutton.UseVisualStyleBackColor = false;
            this.helpbutton.Click += new System.EventHandler(this.helpbutton_Click);
            // 
            // AZBACKUPRESTORE
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Gainsboro;
            ClientSize = new Size(354, 151);
            Controls.Add(this.helpbutton);
            Controls.Add(BACKUPRESTORENEXT);
            Controls.Add(RESTOREBACKUPFRAME);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AZBACKUPRESTORE";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Backup & Restore Utility";
            FormClosed += new FormClosedEventHandler(AZBACKUPRESTORE_FormClosed);
            Load += new EventHandler(Form1_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.AZBACKUPRESTORE_HelpRequested);
            RESTOREBACKUPFRAME.ResumeLayout(false);
            RESTOREBACKUPFRAME.PerformLayout();
            ResumeLayout(false);
        }
    }
}
