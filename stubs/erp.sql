-- Stand-in for the ERP's databases c, t and y (schemas here) with only the tables and columns that
-- the plug-in's SQL names, and the SQL Server built-ins it uses that PostgreSQL lacks.
CREATE SCHEMA c;
CREATE SCHEMA t;
CREATE SCHEMA y;

CREATE DOMAIN datetime AS timestamp;
CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS 'SELECT localtimestamp';
CREATE FUNCTION isnull(a anyelement, b anycompatible) RETURNS anyelement LANGUAGE plpgsql AS
'BEGIN IF a IS NULL THEN RETURN b; END IF; RETURN a; END';
CREATE FUNCTION dateadd(unit text, n integer, d timestamp) RETURNS timestamp LANGUAGE sql AS
'SELECT d + n * (''1 '' || unit)::interval';

CREATE TABLE c.OrderContract (Dim1 int, Name varchar(100), Description varchar(255), MainCustomerNo int);
CREATE TABLE c.ORDRE (Ordrenr int PRIMARY KEY, dim1 int, Kundenr int, Fritekst varchar(255),
    Kommentarer varchar(255), Ordredato datetime, LastEdit datetime);
CREATE TABLE c.DEBITOR (Kontonr int PRIMARY KEY, NameID int, Ikke_Aktiv smallint);
CREATE TABLE c.c_Name (ID int PRIMARY KEY, Name varchar(100));
CREATE TABLE c.c_Phone (NameLink int, Phone varchar(30), standard smallint, phonetype int);
CREATE TABLE c.c_Email (NameLink int, mailadr varchar(100), standard smallint);
CREATE TABLE c.c_Address (NameLink int, Address varchar(100), City varchar(100), Postal_code varchar(10), mail smallint);
CREATE TABLE c.VARER (Varenr varchar(30) PRIMARY KEY);
CREATE TABLE c.VARELNORDRE (Ordrenr int, itemnr int, Varenr varchar(30), Varetekst varchar(255),
    TrackingID int, anbudtype smallint, Antall numeric, Pris numeric);
CREATE TABLE c.tl_Employee (EmployeeNumber int PRIMARY KEY, NameID int, LastEdit datetime);

CREATE TABLE y.Dimensjon (DimTall int, DimType int, LastEdit datetime, Ended smallint);
CREATE TABLE y.LN_EmployeeDetails (EmpNo int, EmpStatus smallint);

CREATE TABLE t.SyncTypes (ID int PRIMARY KEY, Name varchar(50));
CREATE TABLE t.SyncSettings (ID serial PRIMARY KEY, SyncTypeRef int, Enable smallint, ConnectionInfo text);
INSERT INTO t.SyncTypes VALUES (10010, 'KvalitetsKontroll');
