-- The plug-in's own tables, in the ERP's database t.
-- Column order matters: KKDbManager.AddNewProjectToTheList inserts by position.
CREATE TABLE KvalitetsKontrollProjectLink (
    ProjectRef int NOT NULL PRIMARY KEY,
    SyncActive int NOT NULL,
    SyncDate datetime NULL,
    gnr varchar(50) NULL,
    bnr varchar(50) NULL,
    fnr varchar(50) NULL,
    snr varchar(50) NULL,
    tiltakshaver varchar(100) NULL,
    byggnr varchar(50) NULL,
    bolignr varchar(50) NULL,
    kommune varchar(100) NULL,
    adresse varchar(100) NULL,
    postnr varchar(10) NULL,
    poststed varchar(100) NULL,
    DeviationHandling smallint NOT NULL,
    DeviationOrderRef int NOT NULL,
    DeviationCustomerRef int NOT NULL
);

CREATE TABLE KvalitetsKontrollDeviations (
    DeviationRef int NOT NULL PRIMARY KEY,
    ProjectRef int NOT NULL,
    OrderRef int NOT NULL,
    CustomerRef int NOT NULL,
    DeviationTitle varchar(150) NULL,
    TrackingID int NOT NULL,
    Status smallint NOT NULL,
    DeviationNumber int NOT NULL,
    RegistrationDate varchar(14) NULL,
    Closed smallint NULL,
    ClosedDate datetime NULL
);
