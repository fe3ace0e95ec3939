/*
 * Drives the backup and restore wizards in process, setting named controls and clicking named
 * buttons as a user would, then checks the archive, the log text, the message box texts and the
 * database dump. Each step is looked up as the last visible open form of its type, so the tests
 * rely on Next hiding the current step and showing the next one, and on Previous or Close doing
 * the reverse. A MessageBoxes instance records and answers modal boxes from a timer so that clicks
 * which open them can return. Disposing the test class disposes every open form, so no step
 * carries over into the next test.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace JalbeRa.Tests
{
    /// <summary>
    /// The wizards, driven in this process under Xvfb as a user drives them. The first screen is
    /// opened as Program opens it for a broker path, from a folder that holds no Broker.ini.
    /// </summary>
    public class WizardTests : IDisposable
    {
        [Fact]
        public void BackupWizardWritesTheArchiveAndLogsIt()
        {
            using (var place = new Workplace())
            using (var boxes = new MessageBoxes())
            {
                place.Seed("WS1");
                new AZBACKUPRESTORE(place.Broker).Show();
                Click(Step<AZBACKUPRESTORE>(), "BACKUPRESTORENEXT");
                Assert.Equal(new[] { "WS1", "WS2" }, Get<ComboBox>(Step<BackupWorkspace>(), "WORKSPACESELECTION").Items.Cast<string>());
                Click(Step<BackupWorkspace>(), "BACKUPRESTORENEXT");

                TextBox file = Get<TextBox>(Step<BACKUPTO>(), "BackupFile");
                string proposed = file.Text;
                Assert.Equal(Path.Combine(place.Folder, "Workspaces") + @"\WS1\WS1.abebkp", proposed);
                // A text of only a space is rejected like an empty one, and the wizard stays on
                // this step until the proposed path is put back.
                file.Text = " ";
                Click(Step<BACKUPTO>(), "BACKUPRESTORENEXT");
                Assert.Equal(new[] { "Please select a Backup FileName" }, boxes.Texts);
                file.Text = proposed;
                Click(Step<BACKUPTO>(), "BACKUPRESTORENEXT");

                Backup backup = Step<Backup>();
                Click(backup, "EXECUTERESTORE");
                TextBox log = Get<TextBox>(backup, "TXTLOG");
                Assert.Contains("The Workspace Backup has successfully completed", log.Text);
                using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(place.Folder, "Workspaces", "WS1", "WS1.abebkp")))
                {
                    // The backup is written to the proposed path, which is why the archive is
                    // opened there, and the number of entries it holds is checked.
                    Assert.Equal(8, archive.Entries.Count);
                }
                Click(backup, "COPYTRACE");
                // COPYTRACE puts exactly the log text on the clipboard.
                Assert.Equal(log.Text, Clipboard.GetText());
                Click(backup, "CLEARTRACE");
                Assert.Equal("", log.Text);
                // Previous hides the Backup step and shows BACKUPTO again, still holding the path
                // chosen before.
                Click(backup, "RESTOREPREVIOUS");
                Assert.False(backup.Visible);
                Assert.Equal(proposed, Get<TextBox>(Step<BACKUPTO>(), "BackupFile").Text);

                // Closing a step goes back one step and leaves the wizard running.
                Step<BACKUPTO>().Close();
                Assert.Equal("WS1", Get<ComboBox>(Step<BackupWorkspace>(), "WORKSPACESELECTION").Text);
                Step<BackupWorkspace>().Close();
                Assert.True(Get<RadioButton>(Step<AZBACKUPRESTORE>(), "BackupRadioButton").Checked);
            }
        }

        [Fact]
        public void RestoreWizardPutsTheArchiveBack()
        {
            using (var place = new Workplace())
            using (var boxes = new MessageBoxes("Yes"))
            {
                place.Seed("WS1");
                // The dump is taken before the backup and the deletions, so after the restore it
                // must match the seeded data exactly.
                string before = place.Dump("WS1");
                place.Run("backup", "WS1", "out");
                place.Execute("WS1", "DELETE FROM tblZAttributes130; DELETE FROM tblZDatumBlob170");

                Restore restore = OpenRestore(place, Path.Combine(place.Folder, "out", "WS1.abebkp"), boxes);
                Click(restore, "EXECUTERESTORE");

                Assert.Contains("The Workspace Restore has successfully completed", Get<TextBox>(restore, "TXTLOG").Text);
                // The last box, shown after the restore, is an OK box, so no queued answer is used
                // for it.
                Assert.Equal("Please close JalbeRa tool before opening the restored Workspace", boxes.Texts.Last());
                Assert.Equal(before, place.Dump("WS1"));
            }
        }

        [Fact]
        public void RestoreWizardAsksAboutIdleSessionsAndChangesNothingOnNo()
        {
            using (var place = new Workplace())
            using (var boxes = new MessageBoxes("Yes", "No"))
            using (var idle1 = new SqlConnection(place.ConnectionString("WS1") + "; Application Name=idle"))
            using (var idle2 = new SqlConnection(place.ConnectionString("WS1") + "; Application Name=idle"))
            {
                place.Seed("WS1");
                place.Run("backup", "WS1", "out");
                place.Execute("WS1", "DELETE FROM tblZAttributes130");
                // Here the dump is taken after the deletion, so an equal dump at the end shows
                // that answering No restored nothing.
                string before = place.Dump("WS1");
                // The two open connections give the restore idle sessions on the workspace to ask
                // about.
                idle1.Open();
                idle2.Open();

                Click(OpenRestore(place, Path.Combine(place.Folder, "out", "WS1.abebkp"), boxes), "EXECUTERESTORE");

                Assert.Contains("connections to current workspace", boxes.Texts[0]);
                Assert.StartsWith("Any data in the specified workspace will be overwritten.", boxes.Texts[1]);
                Assert.Equal(2, boxes.Texts.Count);
                Assert.Equal(before, place.Dump("WS1"));
            }
        }

        /// <summary>First screen, RESTOREDATA and RESTOREDATAFILE, up to the Restore screen.</summary>
        static Restore OpenRestore(Workplace place, string archive, MessageBoxes boxes)
        {
            new AZBACKUPRESTORE(place.Broker).Show();
            Get<RadioButton>(Step<AZBACKUPRESTORE>(), "RestoreRadioButton").Checked = true;
            Click(Step<AZBACKUPRESTORE>(), "BACKUPRESTORENEXT");

            RESTOREDATA folder = Step<RESTOREDATA>();
            // Next stays disabled until a workspace folder is entered.
            Assert.False(Get<Button>(folder, "BACKUPRESTORENEXT").Enabled);
            Get<TextBox>(folder, "WorkspaceFolder").Text = Path.Combine(place.Folder, "Workspaces", "WS1");
            Click(folder, "BACKUPRESTORENEXT");

            // The file comes back from RESTOREDATAFILE's Previous as the user chose it there.
            RESTOREDATAFILE file = Step<RESTOREDATAFILE>();
            // A file with the archive's name but a .zip extension is offered first, and the wizard
            // rejects it with a message before the real archive is given.
            Get<TextBox>(file, "BackupFile").Text = Path.ChangeExtension(archive, ".zip");
            Click(file, "RESTOREPREVIOUS");
            Click(Step<RESTOREDATA>(), "BACKUPRESTORENEXT");
            Assert.True(Get<Button>(Step<RESTOREDATAFILE>(), "BACKUPRESTORENEXT").Enabled);
            Click(Step<RESTOREDATAFILE>(), "BACKUPRESTORENEXT");
            Assert.Equal("Please select one Backup File", boxes.Texts.Single());
            boxes.Texts.Clear();

            Get<TextBox>(Step<RESTOREDATAFILE>(), "BackupFile").Text = archive;
            Click(Step<RESTOREDATAFILE>(), "BACKUPRESTORENEXT");
            return Step<Restore>();
        }

        /// <summary>
        /// Forms hidden by earlier steps stay in OpenForms, so only visible ones count. Last throws
        /// if no form of that type is visible.
        /// </summary>
        static T Step<T>() where T : Form => Application.OpenForms.OfType<T>().Last(f => f.Visible);

        /// <summary>
        /// The search covers nested child controls. A missing name throws on the index, and a
        /// control of another type throws on the cast.
        /// </summary>
        static T Get<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        static void Click(Form form, string name) => Get<Button>(form, name).PerformClick();

        public void Dispose()
        {
            // The list is copied first, because disposing a form removes it from OpenForms while
            // it is being enumerated.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Dispose();
            }
        }

        /// <summary>Answers the questions that open, in order, closes the other message boxes with OK, and keeps their texts.</summary>
        sealed class MessageBoxes : IDisposable
        {
            /// <summary>
            /// The timer is a Windows Forms timer, so its ticks run on the UI thread and keep
            /// firing inside a modal box's message loop.
            /// </summary>
            readonly Timer timer = new Timer { Interval = 100 };
            readonly Queue<string> answers;
            readonly HashSet<Form> answered = new HashSet<Form>();
            public readonly List<string> Texts = new List<string>();

            public MessageBoxes(params string[] answers)
            {
                this.answers = new Queue<string>(answers);
                timer.Tick += (sender, e) =>
                {
                    // answered.Add is true only the first time a box is seen, so a box that is
                    // still open on a later tick is not read or clicked twice.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && answered.Add(f)).ToList())
                    {
                        // The text is read from a non-public field of the box form. If that field
                        // is missing, GetField returns null and the call throws.
                        Texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        List<Button> buttons = box.Controls.OfType<Button>().ToList();
                        // Boxes with several buttons take the next queued answer, and Dequeue
                        // throws once the queue is empty. A single-button box gets OK, and First
                        // throws if no button has the chosen text.
                        string answer = buttons.Count > 1 ? this.answers.Dequeue() : "OK";
                        buttons.First(b => b.Text == answer).PerformClick();
                    }
                };
                timer.Start();
            }

            /// <summary>
            /// Disposing the timer stops it, so no boxes are answered after the test ends.
            /// </summary>
            public void Dispose() => timer.Dispose();
        }
    }
}
