/*
 * Builds T-SQL statement text for backing up and restoring five tables, plus a server-version
 * query and a login-connection count. The Select methods turn each row into one text line: columns
 * joined by a configured separator character and ended by CR LF, with single quotes, CR and LF
 * swapped for other configured character codes so that one row stays on one line. The BulkInsert
 * methods take such a line back, split it, check the numeric fields and undo the swaps to emit an
 * INSERT. The constructor loads every code from configuration, and each method overwrites the
 * shared Instruction field with the statement it returns.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using JalbeRa.Structures;

namespace JalbeRa.AppCode
{
    public class SQLSentences
    {
        #region "Declare"

        /// <summary>
        /// Shared buffer that each builder clears and refills; it holds only the statement built by
        /// the most recent call.
        /// </summary>
        string Instruction = string.Empty;

        /// <summary>
        /// Fields named ASCII... hold configured character codes as numeric text for SQL CHAR(...);
        /// the others hold the single character made from that code.
        /// </summary>
        string ASCIIFieldSeparator = string.Empty;
        string ASCIIFieldSeparatorBlob = string.Empty;
        string ASCIILinefeedReplace = string.Empty;
        string LineFeed = string.Empty;
        string FieldSeparator = string.Empty;
        string FieldSeparatorBlob = string.Empty;
        string SingleQuoteReplace = string.Empty;
        string ASCIISingleQuote = string.Empty;
        string ASCIISingleQuoteReplace = string.Empty;
        string ASCIIEnter = string.Empty;
        string ASCIIEnterReplace = string.Empty;
        string EnterReplace = string.Empty;
        string LineFeedReplace = string.Empty;
        ApplicationParameters ConfigurationParameters = new ApplicationParameters();
        /// <summary>
        /// Swap rules in a fixed order (single quote, then CR, then LF); replaceSymbols4Restore
        /// reads them by index 0, 1 and 2, so that order must not change.
        /// </summary>
        private List<ReplaceMapSymbol> specialcharacter = new List<ReplaceMapSymbol>();

        #endregion


        #region "special symbols management"
        /// <summary>
        /// Pairs each original character code with its replacement code, read from configuration
        /// and trimmed, in the order the restore side indexes them.
        /// </summary>
        protected void InitializeSymbolList()
        {
            ReplaceMapSymbol SingleQuote = new ReplaceMapSymbol();
            SingleQuote.OriginalSymbol = ConfigurationParameters.EnvironmentParameter("ASCIISingleQuote").Trim();
            SingleQuote.MappSymbol = ConfigurationParameters.EnvironmentParameter("SingleQuoteReplace").Trim();
            this.specialcharacter.Add(SingleQuote);

            ReplaceMapSymbol Enter = new ReplaceMapSymbol();
            Enter.OriginalSymbol = ConfigurationParameters.EnvironmentParameter("ASCIIEnter").Trim();
            Enter.MappSymbol = ConfigurationParameters.EnvironmentParameter("EnterReplace").Trim();
            this.specialcharacter.Add(Enter);

            ReplaceMapSymbol LineFeed = new ReplaceMapSymbol();
            LineFeed.OriginalSymbol = ConfigurationParameters.EnvironmentParameter("ASCIILinefeed").Trim();
            LineFeed.MappSymbol = ConfigurationParameters.EnvironmentParameter("ASCIILinefeedReplace").Trim();
            this.specialcharacter.Add(LineFeed);

        }

        /// <summary>
        /// Wraps a column expression in one nested REPLACE per rule, each wrapping the last. With
        /// rules (a→b), (c→d), (e→f) and DisplayName this gives REPLACE (REPLACE (REPLACE
        /// (DisplayName, CHAR(a), CHAR(b)), CHAR(c), CHAR(d)), CHAR(e), CHAR(f)). With no rules the
        /// result is an empty string.
        /// </summary>
        protected string replaceSymbols4Backup(string sourcestring)
        {
            string return_value = string.Empty;

            foreach (ReplaceMapSymbol ch in specialcharacter)
            {
                return_value = "REPLACE (" + sourcestring + ", CHAR(" + ch.OriginalSymbol + "), CHAR(" + ch.MappSymbol + "))";
                sourcestring = return_value;
            }

            return return_value;
        }
        /// <summary>
        /// Turns a backed-up field into text fit for a quoted SQL literal by reversing the Backup
        /// swaps.
        /// </summary>
        protected string replaceSymbols4Restore(string sourceString)
        {
            string return_value = string.Empty;
            // Convert.ToInt16 throws if the configured replacement code is not numeric text; the
            // cast then makes the one character searched for in the data.
            string SingleQuote = Convert.ToString((char)Convert.ToInt16(this.specialcharacter[0].MappSymbol));
            string Enter = Convert.ToString((char)Convert.ToInt16(this.specialcharacter[1].MappSymbol));
            string LineFeed = Convert.ToString((char)Convert.ToInt16(this.specialcharacter[2].MappSymbol));

            // Doubling existing quotes has to come first, because the last step adds its own
            // apostrophes to close and reopen the literal. Mapped LF becomes a real newline, and
            // mapped CR is dropped rather than restored. Example: ab<Q>c becomes ab'+ CHAR(q) +'c,
            // which the caller's quotes turn into 'ab'+ CHAR(q) +'c'.
            sourceString = sourceString.Replace("'", "''").Replace(LineFeed, "\n").Replace(Enter, "")
                       .Replace(SingleQuote, "'+ CHAR(" + this.specialcharacter[0].OriginalSymbol + ") +'");//SingleQuote
            return sourceString;


        }

        /// <summary>
        /// Returns true only if every value parses as a long; a null value fails, and no values at
        /// all returns true. Callers use it on fields that go into the INSERT without quotes.
        /// </summary>
        private static bool AreIntegers(params string[] values)
        {
            long number;
            foreach (string value in values)
            {
                if (!long.TryParse(value, out number))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region "Constructor"
        /// <summary>
        /// Reads every code from configuration. Each Convert.ToInt16 throws FormatException or
        /// OverflowException if a setting is not numeric text within Int16 range, so construction
        /// fails on bad settings.
        /// </summary>
        public SQLSentences()
        {
            ASCIIFieldSeparator = ConfigurationParameters.EnvironmentParameter("ASCIIFieldSeparator").Trim();
            ASCIIFieldSeparatorBlob = ConfigurationParameters.EnvironmentParameter("ASCIIFieldSeparatorBlob").Trim();
            ASCIILinefeedReplace = ConfigurationParameters.EnvironmentParameter("ASCIILinefeedReplace").Trim();
            LineFeedReplace = Convert.ToString((char)Convert.ToInt16(ConfigurationParameters.EnvironmentParameter("ASCIILinefeedReplace").Trim()));
            LineFeed = Convert.ToString((char)Convert.ToInt16(ConfigurationParameters.EnvironmentParameter("ASCIILinefeed").Trim()));
            FieldSeparator = Convert.ToString((char)Convert.ToInt16(ConfigurationParameters.EnvironmentParameter("ASCIIFieldSeparator").Trim()));
            FieldSeparatorBlob = Convert.ToString((char)Convert.ToInt16(ConfigurationParameters.EnvironmentParameter("ASCIIFieldSeparatorBlob").Trim()));
            SingleQuoteReplace = Convert.ToString((char)Convert.ToInt16(ConfigurationParameters.EnvironmentParameter("SingleQuoteReplace").Trim()));
            ASCIISingleQuoteReplace = ConfigurationParameters.EnvironmentParameter("SingleQuoteReplace").Trim();
            ASCIISingleQuote = ConfigurationParameters.EnvironmentParameter("ASCIISingleQuote").Trim();
            ASCIIEnterReplace = ConfigurationParameters.EnvironmentParameter("EnterReplace").Trim();
            ASCIIEnter = ConfigurationParameters.EnvironmentParameter("ASCIIEnter").Trim();
            EnterReplace = Convert.ToString((char)Convert.ToInt16(ConfigurationParameters.EnvironmentParameter("EnterReplace").Trim()));

            // Fills the swap list used by both directions; without it, replaceSymbols4Backup emits
            // nothing and replaceSymbols4Restore throws on index 0.
            this.InitializeSymbolList();
        }

        #endregion

        public string SelectSQLServerVersion()
        {
            Instruction = string.Empty;

            Instruction = " SELECT @@VERSION AS SQLVersion ";

            return Instruction;
        }

        /// <summary>
        /// Takes the broker entry whose NameVariable equals the configured admin-user setting;
        /// First throws InvalidOperationException if there is none.
        /// </summary>
        public string CheckActiveLogIns(List<BrokerContent> pBrokerIniContent, string pWorkSpaceName)
        {
            Instruction = string.Empty;

            string userDB = pBrokerIniContent.Where(x => x.NameVariable == ConfigurationParameters.EnvironmentParameter("SQLServerAdminUserName").Trim()).First().ValueVariable.Trim();
            Instruction += "SELECT convert(varchar(10), number_of_connections) ";
            Instruction += "FROM( ";
            Instruction += "SELECT @@ServerName AS server,";
            Instruction += "   LOGINAME AS LoginName,";
            Instruction += "   COUNT(STATUS) AS number_of_connections,";
            Instruction += "   DB_NAME() AS DBName,";
            Instruction += "   GETDATE() AS timestamp,";
            Instruction += "   sp.cmd as command ";
            Instruction += "FROM sys.databases sd ";
            Instruction += "LEFT JOIN sys.sysprocesses sp ON sd.database_id = sp.dbid ";
            // Database ids 1 to 4 are the SQL Server system databases, so only user databases are
            // counted.
            Instruction += "WHERE database_id NOT BETWEEN 1 AND 4 ";
            Instruction += "AND LOGINAME IS NOT NULL ";
            // Apostrophes in the login name are doubled so they stay inside the string literal.
            Instruction += "AND LOGINAME = '" + userDB.Replace("'", "''") + "' ";
            Instruction += "GROUP BY NAME, LOGINAME, sp.cmd ";
            Instruction += ") DATACONNECTION ";
            // Keeps only the connection groups that are sitting idle waiting for a command; the
            // count is returned as varchar text.
            Instruction += "WHERE command = 'AWAITING COMMAND'  ";
            return Instruction;
        }
        public string SelectDisplayNameToOid()
        {
            Instruction = string.Empty;

            // Each row comes back as one string: OID, separator character, DisplayName with the
            // swaps applied, then CR LF.
            Instruction = "SELECT               CONVERT(varchar(20), OID) + CHAR(" + ASCIIFieldSeparator + ") + ";
            // The C# escapes put real CR and LF characters inside the SQL literal, so each row
            // ends with a line break.
            Instruction += replaceSymbols4Backup("DisplayName") + " + '\r\n' ";
            Instruction += "FROM dbo.DisplayNameToOid WITH (NOLOCK) ";

            return Instruction;
        }
        public string SelectOidToClassNames()
        {
            Instruction = string.Empty;

            Instruction = "SELECT               CONVERT(varchar(20), OID) + CHAR(" + ASCIIFieldSeparator + ") + ";
            // Only LF and CR are swapped here; single quotes in ClassName are left as they are.
            Instruction += " REPLACE(REPLACE(ClassName,CHAR(10), CHAR(" + ASCIILinefeedReplace + ")),CHAR(13), CHAR(" + ASCIIEnterReplace + ")) + '\r\n' ";
            Instruction += "FROM dbo.OidToClassNames WITH (NOLOCK) ";

            return Instruction;
        }
        public string SelectABEAttributes()
        {
            Instruction = string.Empty;

            // Six fields per row in the order OID, Attribute, CaseID, DatumA, DatumB, AttributeID,
            // the same order BulkInsertAttributes reads.
            Instruction = "SELECT               CONVERT(varchar(20), OID) + CHAR(" + ASCIIFieldSeparator + ") + ";
            Instruction += "       Attribute + CHAR(" + ASCIIFieldSeparator + ") + ";
            Instruction += "       CONVERT(varchar(20),CaseID) + CHAR(" + ASCIIFieldSeparator + ") + ";
            Instruction += replaceSymbols4Backup("DatumA") + " + CHAR(" + ASCIIFieldSeparator + ") + ";
            // A NULL DatumB is written as the text Null, which BulkInsertAttributes turns back
            // into SQL Null.
            Instruction += "       CASE WHEN DatumB IS NULL THEN 'Null' ELSE " + replaceSymbols4Backup("DatumB") + " END + CHAR(" + ASCIIFieldSeparator + ") + ";
            Instruction += "       CONVERT(VARCHAR(20),AttributeID) + '\r\n' ";
            Instruction += "FROM dbo.tblZAttributes130 WITH (NOLOCK) ";

            return Instruction;
        }
        public string SelectABEDatumOverflow()
        {
            Instruction = string.Empty;

            Instruction = "SELECT               CONVERT(varchar(20), OverflowID) + CHAR(" + ASCIIFieldSeparator + ") + ";
            Instruction += "       CONVERT(varchar(20), InUse) + CHAR(" + ASCIIFieldSeparator + ") + ";
            // Datum is converted to VARCHAR(MAX) before the REPLACE calls are applied to it.
            Instruction += replaceSymbols4Backup(" CONVERT(VARCHAR(MAX),Datum)") + "  + '\r\n' ";
            Instruction += "FROM dbo.tblZDatumOverflow130 WITH (NOLOCK) ";

            return Instruction;
        }

        public string SelectABEDatumBlob()
        {
            Instruction = string.Empty;
            string BinaryFileExtension = ConfigurationParameters.EnvironmentParameter("BinaryFileExtension").Trim();
            // Returns four columns: a line made of BlobID, blob separator and InUse; a file name;
            // then BlobID and InUse alone. The binary Datum is not selected here.
            Instruction = "SELECT               CONVERT(varchar(20), BlobID) + CHAR(" + ASCIIFieldSeparatorBlob + ") + ";
            Instruction += "       CONVERT(varchar(20), InUse) + '\r\n', ";
            // Example: BlobID 7 and InUse 1 give Binary7_1 followed by the configured extension.
            Instruction += "       'Binary' + CONVERT(varchar(20), BlobID) + '_' + CONVERT(varchar(20), InUse) + '" + BinaryFileExtension + "', ";
            Instruction += "       CONVERT(varchar(20), BlobID),  CONVERT(varchar(20), InUse) ";
            Instruction += "FROM dbo.tblZDatumBlob170 WITH (NOLOCK) ";

            return Instruction;
        }

        /// <summary>
        /// Fetches the binary Datum of one row. Both arguments go into the statement unquoted after
        /// Trim, so they must be integer text, such as the BlobID and InUse columns from
        /// SelectABEDatumBlob.
        /// </summary>
        public string RecoverDatumBlob(string pBlobID, string pInUse)
        {
            Instruction = string.Empty;
            Instruction = "SELECT      Datum ";
            Instruction += "FROM dbo.tblZDatumBlob170 WITH (NOLOCK) ";
            Instruction += "WHERE BlobID = " + pBlobID.Trim() + " ";
            Instruction += "  AND InUse = " + pInUse.Trim();

            return Instruction;
        }

        #region " Delete "

        public string DeleteABEDisplayNameToOid()
        {
            Instruction = string.Empty;

            // TRUNCATE removes every row, emptying the table before a restore.
            Instruction = "TRUNCATE TABLE dbo.DisplayNameToOid; ";

            return Instruction;
        }
        public string DeleteABEOidToClassNames()
        {
            Instruction = string.Empty;

            Instruction = "TRUNCATE TABLE dbo.OidToClassNames; ";

            return Instruction;
        }
        public string DeleteABEAttributes()
        {
            Instruction = string.Empty;

            Instruction = "TRUNCATE TABLE dbo.tblZAttributes130; ";

            return Instruction;
        }
        public string DeleteABEDatumOverflow()
        {
            Instruction = string.Empty;

            Instruction = "TRUNCATE TABLE dbo.tblZDatumOverflow130; ";

            return Instruction;
        }
        public string DeleteABEDatumBlob()
        {
            Instruction = string.Empty;

            Instruction = "TRUNCATE TABLE dbo.tblZDatumBlob170; ";

            return Instruction;
        }
        #endregion

        #region "bulk insert"

        /// <summary>
        /// Convert.ToChar throws unless the trimmed separator is exactly one character.
        /// </summary>
        public string BulkInsertDisplayNameToOid(string pValor)
        {
            string[] ArraySeparator = pValor.Split(Convert.ToChar(FieldSeparator.Trim()));

            // Needs exactly two fields with an integer OID; otherwise returns the sentinel
            // ErrorTransaction instead of SQL, and the caller has to check for it. Example:
            // 12<sep>Pump A gives INSERT ... VALUES ( 12, 'Pump A'  );
            if (ArraySeparator.Count() != 2 || !AreIntegers(ArraySeparator[0]))
            {
                return "ErrorTransaction";
            }

            Instruction = string.Empty;
            Instruction = "INSERT INTO dbo.DisplayNameToOid(OID, DisplayName) ";
            Instruction += "VALUES ( ";
            Instruction += ArraySeparator[0] + ", ";
            Instruction += "'" + replaceSymbols4Restore(ArraySeparator[1]) + "' ";
            // The trailing newline keeps each statement on its own line when several are joined
            // into one batch.
            Instruction += " ); \n";

            return Instruction;
        }

        public string BulkInsertOidToClassNames(string pValor)
        {
            string[] ArraySeparator = pValor.Split(Convert.ToChar(FieldSeparator.Trim()));

            if (ArraySeparator.Count() != 2 || !AreIntegers(ArraySeparator[0]))
            {
                return "ErrorTransaction";
            }

            Instruction = string.Empty;
            Instruction = "INSERT INTO dbo.OidToClassNames(OID, ClassName) ";
            Instruction += "VALUES ( ";
            Instruction += ArraySeparator[0] + ", ";
            Instruction += "'" + replaceSymbols4Restore(ArraySeparator[1]) + "' ";
            Instruction += " ); \n";

            return Instruction;
        }

        public string BulkInsertAttributes(string pValor)
        {
            string[] ArraySeparator = pValor.Split(Convert.ToChar(FieldSeparator.Trim()));
            Instruction = string.Empty;
            // Needs at least four fields, with OID and CaseID as integers; AttributeID is checked
            // below only when it is present.
            if (ArraySeparator.Count() < 4 || !AreIntegers(ArraySeparator[0], ArraySeparator[2]))
            {
                return "ErrorTransaction";
            }
            if (ArraySeparator.Count() > 5 && !AreIntegers(ArraySeparator[5]))
            {
                return "ErrorTransaction";
            }

            Instruction = "INSERT INTO dbo.tblZAttributes130(OID, Attribute, CaseID, DatumA, DatumB, AttributeID) ";
            Instruction += "VALUES ( ";
            Instruction += ArraySeparator[0] + ", ";
            // Attribute only gets its quotes doubled, matching the backup side, which does not
            // swap symbols in that column.
            Instruction += "'" + ArraySeparator[1].Replace("'", "''") + "', ";
            Instruction += ArraySeparator[2] + ", ";
            ArraySeparator[3] = replaceSymbols4Restore(ArraySeparator[3]);
            Instruction += "'" + ArraySeparator[3] + "', ";
            // Four fields leave DatumB and AttributeID as Null. Five fields set DatumB, or Null
            // for the text Null, and leave AttributeID Null. Six or more also set AttributeID from
            // field 5, and any extra fields are ignored. Example: 5|Name|0|abc|Null|9 gives VALUES
            // ( 5, 'Name', 0, 'abc', Null, 9 );
            if (ArraySeparator.Count() == 4)
            {
                Instruction += "Null, Null ";
            }
            else if (ArraySeparator.Count() == 5)
            {
                if (ArraySeparator[4].Trim() != "Null")
                {
                    ArraySeparator[4] = replaceSymbols4Restore(ArraySeparator[4]);
                    Instruction += "'" + ArraySeparator[4] + "', ";
                }
                else
                {
                    Instruction += "Null, ";
                }
                Instruction += "Null ";
            }
            else
            {
                if (ArraySeparator[4].Trim() != "Null")
                {
                    Instruction += "'" + replaceSymbols4Restore(ArraySeparator[4]) + "', ";
                }
                else
                {
                    Instruction += "Null, ";
                }
                // AttributeID goes in unquoted, which the AreIntegers check above allows.
                Instruction += ArraySeparator[5];
            }
            Instruction += " ); \n";

            return Instruction;
        }

        public string BulkInsertOverflow(string pValor)
        {
            string[] ArraySeparator = pValor.Split(Convert.ToChar(FieldSeparator.Trim()));

            // Needs exactly three fields, with OverflowID and InUse both integers.
            if (ArraySeparator.Count() != 3 || !AreIntegers(ArraySeparator[0], ArraySeparator[1]))
            {
                return "ErrorTransaction";
            }

            Instruction = string.Empty;
            Instruction = "INSERT INTO dbo.tblZDatumOverflow130(OverflowID, InUse, Datum) ";
            Instruction += "VALUES ( ";
            Instruction += ArraySeparator[0] + ", ";
            Instruction += ArraySeparator[1] + ", ";
            ArraySeparator[2] = replaceSymbols4Restore(ArraySeparator[2]);
            Instruction += "'" + ArraySeparator[2] + "' ";
            Instruction += " ); \n";

            return Instruction;
        }

        public string BulkInsertBlobData()
        {
            Instruction = string.Empty;
            Instruction = "INSERT INTO dbo.tblZDatumBlob170(BlobID, InUse, Datum) ";
            Instruction += "VALUES ( ";
            Instruction += "@BlobID, ";
            Instruction += "@InUse, ";
            Instruction += "@Datum ";
            Instruction += " ); ";

            return Instruction;
        }

        #endregion
    }
}
