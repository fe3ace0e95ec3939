using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace JalbeRa.Tests
{
    /// <summary>The command line, run as a user runs it: mono JalbeRa.exe from the folder with Broker.ini.</summary>
    public class CommandLineTests
    {
        [Fact]
        public void HelpIsPrintedForQuestionMarkAndWrongCounts()
        {
            using (var place = new Workplace(false))
            {
                Assert.Contains("JalbeRa.exe backup /?", place.Run("/?"));
                Assert.Contains("/all \tBackup all the active WS", place.Run("backup", "/?"));
                // The backup verb with no further arguments prints the same help as backup /?.
                Assert.Contains("/all \tBackup all the active WS", place.Run("backup"));
                // Restore given only the archive path prints help that names the missing second
                // parameter.
                Assert.Contains("Second parameter: \"Folder path to restore\"", place.Run("restore", "only.abebkp"));
            }
        }

        [Fact]
        public void BackupWritesEveryTableAndOneFilePerBlob()
        {
            using (var place = new Workplace())
            {
                place.Seed("WS1");
                // A fourth blob row with a NULL Datum is added on top of Seed's three blobs, so
                // the archive must show how a NULL blob is written.
                place.Execute("WS1", "INSERT INTO tblZDatumBlob170(BlobID, InUse, Datum) VALUES (4, 1, NULL)");

                Assert.Contains("The Workspace Backup has successfully completed", place.Run("backup", "WS1", "out"));

                using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(place.Folder, "out", "WS1.abebkp")))
                {
                    // The expected archive holds one .txt entry per table and one
                    // Binary<BlobID>_1.bin entry per blob row. Names are sorted before comparing,
                    // so the order in which the program writes entries does not matter.
                    Assert.Equal(new[] { "Binary1_1.bin", "Binary2_1.bin", "Binary3_1.bin", "Binary4_1.bin", "DisplayNameToOid.txt", "OidToClassNames.txt",
                        "tblZAttributes130.txt", "tblZDatumBlob170.txt", "tblZDatumOverflow130.txt" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
                    // A NULL blob still gets an entry, but that entry is empty.
                    Assert.Equal(0, archive.GetEntry("Binary4_1.bin").Length);
                    using (var reader = new StreamReader(archive.GetEntry("tblZAttributes130.txt").Open()))
                    {
                        // Rows are separated by CRLF. The 200 lines match the 200 rows Seed puts
                        // into tblZAttributes130.
                        string[] lines = reader.ReadToEnd().Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
                        Assert.Equal(200, lines.Length);
                        Assert.Equal("4\u001fAttr4\u001f1\u001fA\u001d4\u001bnext\u001fNull\u001f1004", lines[3]);
                    }
                    var blob = new MemoryStream();
                    archive.GetEntry("Binary2_1.bin").Open().CopyTo(blob);
                    // Blob 2 comes back as the six bytes Seed wrote, with 10, 13 and 39 unchanged.
                    Assert.Equal(new byte[] { 10, 13, 39, 0, 2, 255 }, blob.ToArray());
                }
            }
        }

        [Fact]
        public void BackupToANamedFileWritesThatFile()
        {
            using (var place = new Workplace())
            {
                place.Seed("WS1");

                // A target that ends in .abebkp names the archive itself, so the file is
                // out\named.abebkp and not a WS1.abebkp inside a folder.
                place.Run("backup", "WS1", @"out\named.abebkp");

                using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(place.Folder, "out", "named.abebkp")))
                {
                    // There are only three blob entries because this test adds no NULL blob.
                    Assert.Equal(new[] { "Binary1_1.bin", "Binary2_1.bin", "Binary3_1.bin", "DisplayNameToOid.txt", "OidToClassNames.txt",
                        "tblZAttributes130.txt", "tblZDatumBlob170.txt", "tblZDatumOverflow130.txt" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
                }
            }
        }

        [Fact]
        public void BackupTakesTheWorkspaceUdlConnectionWhenTheBrokerLoginFails()
        {
            using (var place = new Workplace())
            {
                // The broker file gets the wrong password, so the first login fails. Only the
                // Workspace.udl written next holds working credentials.
                place.WriteBroker("127.0.0.1," + place.Port, Workplace.User, "wrong");
                File.WriteAllText(Path.Combine(place.Folder, "Workspaces", "WS1", "Workspace.udl"), "Provider=SQLOLEDB.1;Data Source=127.0.0.1," + place.Port +
                    ";Initial Catalog=WS1;User ID=" + Workplace.User + ";Password=" + Workplace.Password + ";Persist Security Info=True\n");

                string output = place.Run("backup", "WS1", "out");

                Assert.Contains("Retrying with Workspace.udl configuration", output);
                Assert.Contains("The Workspace Backup has successfully completed", output);
            }
        }

        [Fact]
        public void BackupAllWritesOneArchivePerActiveWorkspace()
        {
            using (var place = new Workplace())
            {
                // No Seed is done here, so the archives come from empty databases.
                place.Run("backup", "/all", "out");

                // Workspaces.lst marks WS3 Inactive, so exactly two archives are expected.
                Assert.Equal(new[] { "WS1.abebkp", "WS2.abebkp" }, Directory.GetFiles(Path.Combine(place.Folder, "out")).Select(Path.GetFileName).OrderBy(n => n));
            }
        }

        [Fact]
        public void RestoreGivesBackWhatWasBackedUp()
        {
            using (var place = new Workplace())
            {
                place.Seed("WS1");
                string before = place.Dump("WS1");
                place.Run("backup", "WS1", "out");
                // These changes are made after the backup: rows are deleted, a column is changed
                // and blob 9 is added. The restore must undo all of them, including removing a
                // blob that the archive never held.
                place.Execute("WS1", "DELETE FROM DisplayNameToOid WHERE OID > 100; UPDATE tblZAttributes130 SET DatumB = 'changed'; " +
                    "INSERT INTO tblZDatumBlob170(BlobID, InUse, Datum) VALUES (9, 1, @p0)", new byte[] { 1 });

                // The paths are relative because Run starts the program with place.Folder as its
                // working directory.
                Assert.Contains("The Workspace Restore has successfully completed", place.Run("restore", @"out\WS1.abebkp", @"Workspaces\WS1"));

                Assert.Equal(before, place.Dump("WS1"));
            }
        }

        [Fact]
        public void RestoreRefusesAWrongFileOrAnInactiveWorkspace()
        {
            using (var place = new Workplace(false))
            {
                // This Workplace has no server. An empty WS3.abebkp lets the third call pass the
                // extension and existence checks and reach the active-workspace check.
                Directory.CreateDirectory(Path.Combine(place.Folder, "out"));
                File.WriteAllText(Path.Combine(place.Folder, "out", "WS3.abebkp"), "");

                // The three calls reach the extension check, then the existence check, then the
                // check that the workspace is active.
                Assert.Contains("The file must have the .abebkp extension", place.Run("restore", @"out\WS3.zip", @"Workspaces\WS3"));
                Assert.Contains("doesn't exist", place.Run("restore", @"out\missing.abebkp", @"Workspaces\WS3"));
                Assert.Contains("The WS WS3 is not active", place.Run("restore", @"out\WS3.abebkp", @"Workspaces\WS3"));
            }
        }
    }
}
