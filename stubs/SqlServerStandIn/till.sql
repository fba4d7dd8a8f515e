-- Stand-in for the till's SQL Server database: the tables that the Data layer reads, in SQL Server
-- types, and a few rows so that a first start can log in and show every screen.
-- RazdvajanjeStavkaReferenceID is left to PosSystemMigrationService.
CREATE TABLE tblArtikli (ArtikalID INT PRIMARY KEY, NazivArtikla NVARCHAR(100) NOT NULL, Cena1 DECIMAL(18,2) NOT NULL, TipArtiklaID INT NOT NULL);
CREATE TABLE tblUsers (UserID INT PRIMARY KEY, UserName NVARCHAR(50) NOT NULL, PrezimeiIme NVARCHAR(100) NULL, Sifra NVARCHAR(50) NOT NULL, Level INT NOT NULL);
CREATE TABLE tblRacuni (RacunId INT PRIMARY KEY, Datum DATETIME NOT NULL, BrojRacuna INT NOT NULL, UserId INT NOT NULL, TipRacunaID INT NOT NULL, StornoPorudzbine DECIMAL(18,2) NOT NULL DEFAULT(0));
CREATE TABLE tblRacunDetalji (StavkaId INT PRIMARY KEY, RacunId INT NOT NULL, ArtikalId INT NOT NULL, Kolicina DECIMAL(18,3) NOT NULL, Cena DECIMAL(18,2) NOT NULL, StornoUserID INT NOT NULL DEFAULT(0));
CREATE TABLE tblSto (StoID INT PRIMARY KEY, SpratID INT NOT NULL, Naziv NVARCHAR(50) NOT NULL);
CREATE TABLE tblTempPorudzbina (StavkaID INT PRIMARY KEY, StoID INT NOT NULL, ArtikalID INT NOT NULL, PorudzbinaID INT NOT NULL, UserID INT NOT NULL,
    DatumNarudzbine DATETIME NOT NULL, Kolicina DECIMAL(18,3) NOT NULL, Cena DECIMAL(18,2) NOT NULL, Stornirano INT NOT NULL DEFAULT(0),
    Grupa INT NOT NULL DEFAULT(1), Modifier INT NOT NULL DEFAULT(0), ModifikatorSlobodan NVARCHAR(100) NULL);
CREATE TABLE tblPodesavanja (Podesavanje NVARCHAR(50) NOT NULL, Vrednost NVARCHAR(250) NULL);

INSERT INTO tblArtikli (ArtikalID, NazivArtikla, Cena1, TipArtiklaID) VALUES
    (1, N'Espresso', 150, 1), (2, N'Cappuccino', 200, 1), (3, N'Mineral water', 250, 1), (4, N'Sandwich', 450, 2),
    (5, N'Menu note', 0, 1), (6, N'Deposit', 100, 0);
INSERT INTO tblUsers (UserID, UserName, PrezimeiIme, Sifra, Level) VALUES
    (1, N'Ana', N'Ana Admin', N'1111', 1), (2, N'Marko', N'Marko Waiter', N'2222', 2);
INSERT INTO tblRacuni (RacunId, Datum, BrojRacuna, UserId, TipRacunaID, StornoPorudzbine) VALUES (1, GETDATE(), 1001, 2, 1, 0);
INSERT INTO tblRacunDetalji (StavkaId, RacunId, ArtikalId, Kolicina, Cena, StornoUserID) VALUES (1, 1, 1, 2, 150, 0), (2, 1, 4, 1, 450, 0);
INSERT INTO tblSto (StoID, SpratID, Naziv) VALUES (1, 1, N'T2'), (2, 1, N'T10'), (3, 1, N'T3');
INSERT INTO tblTempPorudzbina (StavkaID, StoID, ArtikalID, PorudzbinaID, UserID, DatumNarudzbine, Kolicina, Cena, Stornirano, Grupa) VALUES
    (1, 1, 1, 10, 2, GETDATE(), 2, 150, 0, 1), (2, 1, 2, 10, 2, GETDATE(), 1, 200, 0, 2), (3, 2, 3, 11, 1, GETDATE(), 1, 250, 0, 1);
INSERT INTO tblPodesavanja (Podesavanje, Vrednost) VALUES (N'PoslovnaJedinica', N'Caffe Centar'), (N'PIB', N'123456789'), (N'SankPrinter', N'BarPrinter');
