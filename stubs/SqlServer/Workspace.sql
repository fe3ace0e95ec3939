-- The five tables of a workspace database, made in every new database of the SQL Server stand-in.
CREATE TABLE DisplayNameToOid (OID INT NOT NULL, DisplayName NVARCHAR(255));
CREATE TABLE OidToClassNames (OID INT NOT NULL, ClassName NVARCHAR(255));
CREATE TABLE tblZAttributes130 (OID INT NOT NULL, Attribute NVARCHAR(255), CaseID INT, DatumA NVARCHAR(4000), DatumB NVARCHAR(4000), AttributeID INT);
CREATE TABLE tblZDatumOverflow130 (OverflowID INT NOT NULL, InUse BIT, Datum NVARCHAR);
CREATE TABLE tblZDatumBlob170 (BlobID INT NOT NULL, InUse BIT, Datum BLOB);
