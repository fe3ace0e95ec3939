/*
 * Calls the program's ControlBackup, ManageFiles and SQLSentences classes directly inside the test
 * process. It covers reading Broker.ini, reading the workspace list, choosing the connection text,
 * parsing Workspace.udl and checking bulk-insert lines. Each test makes a Workplace(false) only
 * for its folder, its Broker.ini and the broker path it registers with ApplicationParameters. No
 * server is started, so none of these calls may need a database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JalbeRa.AppCode;
using JalbeRa.Structures;
using Xunit;

namespace JalbeRa.Tests
{
    /// <summary>The rules under the jobs that need no database.</summary>
    public class RulesTests
    {
        [Fact]
        public void ReadBrokerIniTakesNameValueLinesAndFailsOnOthers()
        {
            using (var place = new Workplace(false))
            {
                var broker = new List<BrokerContent>();
                // The list is filled through the ref argument. Its eight entries match the eight
                // lines WriteBroker writes, and the first is SQLServerName.
                new ControlBackup().ReadBrokerIni(ref broker);
                Assert.Equal(8, broker.Count);
                Assert.Equal("127.0.0.1," + place.Port, broker[0].ValueVariable);

                // A single line without a name=value form makes the whole read fail, not just skip
                // that line.
                File.AppendAllText(place.Broker, "no separator here\n");
                // A fresh list is used so that entries from the first read cannot hide the
                // failure.
                var again = new List<BrokerContent>();
                Exception failure = Assert.Throws<Exception>(() => new ControlBackup().ReadBrokerIni(ref again));
                Assert.StartsWith("Problem to open the Broker File", failure.Message);
            }
        }

        [Fact]
        public void GetActiveWorkspacesKeepsOnlyActiveLinesAndCountsThem()
        {
            using (var place = new Workplace(false))
            {
                string list = Path.Combine(place.Folder, "Workspaces", "Workspaces.lst");
                List<WorkSpaces> active = new ManageFiles().GetActiveWorkspaces(list);
                // Index counts active entries only, from 0 in file order. WS1 gets 0 even though
                // the inactive WS3 line comes before it.
                Assert.Equal(new[] { "WS1:0", "WS2:1" }, active.ConvertAll(w => w.Name + ":" + w.Index));

                // A WS line with only a name and no status makes the whole list fail to parse.
                File.AppendAllText(list, "WS \"WS4\"\n");
                Assert.StartsWith("Error Getting the active WS", Assert.Throws<Exception>(() => new ManageFiles().GetActiveWorkspaces(list)).Message);
            }
        }

        [Fact]
        public void GetConnectionTextPrefersLocalDbThenSqlServerThenOracleThenTheUdlFile()
        {
            using (var place = new Workplace(false))
            {
                string wsFolder = Path.Combine(place.Folder, "Workspaces", "WS1");
                // This udl file opens with an [oledb] line before the provider line, and the last
                // assertion still expects its values.
                File.WriteAllText(Path.Combine(wsFolder, "Workspace.udl"),
                    "[oledb]\nProvider=SQLOLEDB.1;Data Source=udlhost;Initial Catalog=UdlDb;User ID=udluser;Password=udlpass;Persist Security Info=True\n");
                // An ABE.mdf in the workspace folder, even an empty one, is enough to choose
                // LocalDB over the SQL Server named in Broker.ini.
                File.WriteAllText(Path.Combine(wsFolder, "ABE.mdf"), "");
                // Every call re-reads Broker.ini, so each WriteBroker below changes the next
                // result.
                Func<string> text = () =>
                {
                    var broker = new List<BrokerContent>();
                    var control = new ControlBackup();
                    control.ReadBrokerIni(ref broker);
                    return control.GetConnectionText(broker, "WS1");
                };

                Assert.StartsWith("Data Source = (localdb)", text());
                File.Delete(Path.Combine(wsFolder, "ABE.mdf"));
                // With no ABE.mdf, the Broker.ini SQL Server is taken next.
                Assert.StartsWith("Server=127.0.0.1," + place.Port + "; Database=WS1; user id = sa", text());
                place.WriteBroker("", "", "", "orcl");
                // With the SQL Server fields empty and Oracle set to orcl, the Oracle text ends
                // with that password and a timeout of 0.
                Assert.EndsWith("password = orcl; Connection Timeout=0", text());
                place.WriteBroker("", "", "");
                // With every broker field empty, the values come from Workspace.udl, with a
                // timeout of 10.
                Assert.Equal("Server=udlhost; Database=UdlDb; user id = udluser; password = udlpass; Connection Timeout=10", text());
            }
        }

        [Fact]
        public void ReadSpecificConnectionAttributesIsEmptyForOtherProvidersShortLinesUserFalseAndNoFile()
        {
            using (var place = new Workplace(false))
            {
                string udl = Path.Combine(place.Folder, "Workspaces", "WS1", "Workspace.udl");
                var broker = new List<BrokerContent>();
                var control = new ControlBackup();
                control.ReadBrokerIni(ref broker);
                // Each line should give an empty result for a different reason: a provider other
                // than SQLOLEDB.1, a line without Persist Security Info, and a User ID of False.
                foreach (string line in new[]
                {
                    "Provider=MSOLEDBSQL;Data Source=h;Initial Catalog=d;User ID=u;Password=p;Persist Security Info=True",
                    "Provider=SQLOLEDB.1;Data Source=h;Initial Catalog=d;User ID=u;Password=p",
                    "Provider=SQLOLEDB.1;Data Source=h;Initial Catalog=d;User ID=False;Password=p;Persist Security Info=True"
                })
                {
                    File.WriteAllText(udl, line);
                    Assert.Equal("", control.ReadSpecificConnectionAttributes(broker, "WS1"));
                }
                File.Delete(udl);
                Assert.Equal("", control.ReadSpecificConnectionAttributes(broker, "WS1"));
            }
        }

        [Fact]
        public void BulkInsertLinesAnswerErrorTransactionForMalformedRows()
        {
            using (new Workplace(false))
            {
                var sentences = new SQLSentences();
                // This is the same field separator that the backup's table files use.
                const char s = '\u001f';

                // One field where two are expected.
                Assert.Equal("ErrorTransaction", sentences.BulkInsertDisplayNameToOid("12"));
                // A non-numeric OID.
                Assert.Equal("ErrorTransaction", sentences.BulkInsertDisplayNameToOid("x" + s + "name"));
                // Three fields where two are expected.
                Assert.Equal("ErrorTransaction", sentences.BulkInsertOidToClassNames("1" + s + "a" + s + "b"));
                // Two, then four, fields where six are expected.
                Assert.Equal("ErrorTransaction", sentences.BulkInsertAttributes("1" + s + "attr"));
                Assert.Equal("ErrorTransaction", sentences.BulkInsertAttributes("1" + s + "attr" + s + "case" + s + "a"));
                // Six fields, but with a non-numeric AttributeID.
                Assert.Equal("ErrorTransaction", sentences.BulkInsertAttributes("1" + s + "attr" + s + "2" + s + "a" + s + "b" + s + "id"));
                // A non-numeric InUse value is rejected.
                Assert.Equal("ErrorTransaction", sentences.BulkInsertOverflow("1" + s + "x" + s + "datum"));
                // The same row with InUse 0 is accepted and becomes an INSERT.
                Assert.StartsWith("INSERT INTO dbo.tblZDatumOverflow130", sentences.BulkInsertOverflow("1" + s + "0" + s + "datum"));
            }
        }
    }
}
