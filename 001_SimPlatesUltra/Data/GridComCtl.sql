-- The chart database (GridComCtl.ocx): schema and a small sample data set.
-- The build runs this script through sqlite3 to make GridComCtl.ocx beside the program.
PRAGMA journal_mode = DELETE;
BEGIN TRANSACTION;

CREATE TABLE "Settings" ("ID" INTEGER NOT NULL, "SettingKey" TEXT NOT NULL, "SettingValue" TEXT NOT NULL,
  PRIMARY KEY ("ID"), CONSTRAINT "UK_SettingKey" UNIQUE ("SettingKey" ASC));
INSERT INTO Settings (SettingKey, SettingValue) VALUES ('DataVersion', '2026.11');

CREATE TABLE DBInfo (dbiName TEXT NOT NULL PRIMARY KEY, dbiValue TEXT NOT NULL);
INSERT INTO DBInfo VALUES ('CreatedAt', '2026-11-01');

CREATE TABLE Country (CountryID INTEGER NOT NULL PRIMARY KEY, CountryName TEXT NOT NULL);
CREATE TABLE Country_Flag (CountryFlagId INTEGER NOT NULL PRIMARY KEY, CountryId INTEGER NOT NULL, FileName TEXT NOT NULL,
  hasPlates INTEGER NOT NULL DEFAULT 0, hasNavaids INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Safelog_Countries (CountryID INTEGER NOT NULL, Abbrev TEXT NOT NULL, Cou1 TEXT NOT NULL, Cou2 TEXT NOT NULL,
  Adds INTEGER NOT NULL DEFAULT 0, Canonical INTEGER NOT NULL DEFAULT 1, MasterId INTEGER NOT NULL, ViewCount INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Simplates_Countries (ID INTEGER NOT NULL PRIMARY KEY, CountryCode TEXT NOT NULL, Country TEXT NOT NULL, FlagFileName TEXT NOT NULL);

-- id, name, flag file, plates, navaids, Safelog abbreviation
INSERT INTO Country VALUES (10199, 'United States'), (10090, 'Iceland'), (10198, 'Great Britain'), (10132, 'Burma'),
  (10059, 'East Timor'), (10365, 'Macedonia'), (10038, 'Canada'), (10071, 'France'), (10079, 'Germany'), (10105, 'Japan'),
  (10013, 'Australia'), (10030, 'Brazil'), (10155, 'Norway'), (10036, 'Cayman Islands'), (10300, 'Puerto Rico');
INSERT INTO Country_Flag (CountryId, FileName, hasPlates, hasNavaids) VALUES
  (10199, 'flag_usa.png', 1, 1), (10090, 'flag_iceland.png', 1, 1), (10198, 'flag_great_britain.png', 1, 1),
  (10132, 'flag_burma.png', 1, 1), (10059, 'flag_east_timor.png', 1, 1), (10365, 'flag_macedonia.png', 1, 1),
  (10038, 'flag_canada.png', 1, 1), (10071, 'flag_france.png', 1, 1), (10079, 'flag_germany.png', 1, 1),
  (10105, 'flag_japan.png', 1, 1), (10013, 'flag_australia.png', 1, 1), (10030, 'flag_brazil.png', 1, 1),
  (10155, 'flag_norway.png', 1, 1), (10036, 'flag_cayman_islands.png', 0, 0);
INSERT INTO Safelog_Countries (CountryID, Abbrev, Cou1, Cou2, Canonical, MasterId) VALUES
  (10199, 'US', 'UNITED STATES', 'UNITED STATES', 1, 10199), (10300, 'PR', 'Puerto Rico', 'UNITED STATES', 0, 10199),
  (10090, 'IS', 'ICELAND', 'ICELAND', 1, 10090), (10198, 'GB', 'GREAT BRITAIN', 'GREAT BRITAIN', 1, 10198),
  (10132, 'BU', 'BURMA', 'BURMA', 1, 10132), (10059, 'TP', 'EAST TIMOR', 'EAST TIMOR', 1, 10059),
  (10365, 'MK', 'MACEDONIA', 'MACEDONIA', 1, 10365), (10038, 'CA', 'CANADA', 'CANADA', 1, 10038),
  (10071, 'FR', 'FRANCE', 'FRANCE', 1, 10071), (10079, 'DE', 'GERMANY', 'GERMANY', 1, 10079),
  (10105, 'JP', 'JAPAN', 'JAPAN', 1, 10105), (10013, 'AU', 'AUSTRALIA', 'AUSTRALIA', 1, 10013),
  (10030, 'BR', 'BRAZIL', 'BRAZIL', 1, 10030), (10155, 'NO', 'NORWAY', 'NORWAY', 1, 10155),
  (10036, 'KY', 'CAYMAN ISLANDS', 'CAYMAN ISLANDS', 1, 10036);
INSERT INTO Simplates_Countries (CountryCode, Country, FlagFileName) VALUES
  ('US', 'United States', 'flag_usa.png'), ('IS', 'Iceland', 'flag_iceland.png'), ('GB', 'Great Britain', 'flag_great_britain.png');

CREATE TABLE CountryStates (CountryStateID INTEGER NOT NULL PRIMARY KEY, CountryStateAbbr TEXT NOT NULL, CountryStateName TEXT NOT NULL,
  CountryStateFileName TEXT NOT NULL, CountryStateViewCount INTEGER NOT NULL DEFAULT 0);
CREATE TABLE US_State (nCode INTEGER NOT NULL DEFAULT 0, strCode TEXT NOT NULL, strName TEXT NOT NULL);
INSERT INTO CountryStates (CountryStateID, CountryStateAbbr, CountryStateName, CountryStateFileName) VALUES
  (2, 'AK', 'ALASKA', 'flag_alaska.png'), (5, 'CA', 'CALIFORNIA', 'flag_california.png'), (9, 'FL', 'FLORIDA', 'flag_florida.png'),
  (10, 'GA', 'GEORGIA', 'flag_georgia.png'), (32, 'HI', 'HAWAII', 'flag_hawaii.png'), (33, 'NY', 'NEW YORK', 'flag_new_york.png'),
  (44, 'TX', 'TEXAS', 'flag_texas.png');
INSERT INTO US_State (strCode, strName) VALUES ('AK', 'Alaska'), ('CA', 'California'), ('FL', 'Florida'), ('GA', 'Georgia'),
  ('HI', 'Hawaii'), ('NY', 'New York'), ('TX', 'Texas'), ('PR', 'Puerto Rico');

CREATE TABLE Airports (AIRPORTID INTEGER NOT NULL PRIMARY KEY, FAAAirportID TEXT NOT NULL, ICAOAirportID TEXT NOT NULL,
  IATAAIRPORTID TEXT NOT NULL, CountryID INTEGER NOT NULL, City TEXT NOT NULL, State TEXT NOT NULL, strAirport TEXT NOT NULL,
  Latitude REAL NOT NULL, Longitude REAL NOT NULL, Altitude REAL NOT NULL, URL TEXT NOT NULL);
INSERT INTO Airports VALUES
  (1, 'HNL', 'PHNL', 'HNL', 10199, 'HONOLULU', 'HI', 'DANIEL K INOUYE INTL', 21.318, -157.922, 13, 'http://www.airportinfo.example/PHNL.htm'),
  (2, 'OGG', 'PHOG', 'OGG', 10199, 'KAHULUI', 'HI', 'KAHULUI', 20.898, -156.430, 54, 'http://www.airportinfo.example/PHOG.htm'),
  (3, 'SFO', 'KSFO', 'SFO', 10199, 'SAN FRANCISCO', 'CA', 'SAN FRANCISCO INTL', 37.619, -122.375, 13, 'http://www.airportinfo.example/KSFO.htm'),
  (4, 'JFK', 'KJFK', 'JFK', 10199, 'NEW YORK', 'NY', 'JOHN F KENNEDY INTL', 40.640, -73.779, 13, 'http://www.airportinfo.example/KJFK.htm'),
  (5, 'SJU', 'TJSJ', 'SJU', 10300, 'SAN JUAN', 'PR', 'LUIS MUNOZ MARIN INTL', 18.439, -66.002, 9, 'http://www.airportinfo.example/TJSJ.htm'),
  (6, '', 'BIKF', 'KEF', 10090, 'KEFLAVIK', '', 'KEFLAVIK INTL', 63.985, -22.606, 171, 'http://www.airportinfo.example/BIKF.htm'),
  (7, '', 'BIRK', 'RKV', 10090, 'REYKJAVIK', '', 'REYKJAVIK', 64.130, -21.941, 48, 'http://www.airportinfo.example/BIRK.htm'),
  (8, '', 'BIAR', 'AEY', 10090, 'AKUREYRI', '', 'AKUREYRI', 65.660, -18.073, 6, 'http://www.airportinfo.example/BIAR.htm'),
  (9, '', 'EGLL', 'LHR', 10198, 'LONDON', '', 'HEATHROW', 51.470, -0.454, 83, 'http://www.airportinfo.example/EGLL.htm'),
  (10, '', 'LFPG', 'CDG', 10071, 'PARIS', '', 'CHARLES DE GAULLE', 49.010, 2.548, 392, 'http://www.airportinfo.example/LFPG.htm'),
  (11, '', 'CYYZ', 'YYZ', 10038, 'TORONTO', '', 'PEARSON INTL', 43.677, -79.631, 569, 'http://www.airportinfo.example/CYYZ.htm');

CREATE TABLE Plates (PlateId INTEGER NOT NULL PRIMARY KEY, AIRPORTID INTEGER NOT NULL, DESCRIPTION TEXT NOT NULL,
  VOR INTEGER NOT NULL DEFAULT 0, DME INTEGER NOT NULL DEFAULT 0, ILS INTEGER NOT NULL DEFAULT 0, MLS INTEGER NOT NULL DEFAULT 0,
  GPS INTEGER NOT NULL DEFAULT 0, RNAV INTEGER NOT NULL DEFAULT 0, VISUAL INTEGER NOT NULL DEFAULT 0, COPTER INTEGER NOT NULL DEFAULT 0,
  NDB INTEGER NOT NULL DEFAULT 0, LOC INTEGER NOT NULL DEFAULT 0, AIRPORTDIAGRAM INTEGER NOT NULL DEFAULT 0, LDA INTEGER NOT NULL DEFAULT 0,
  DEP INTEGER NOT NULL DEFAULT 0, TACAN INTEGER NOT NULL DEFAULT 0, ARR INTEGER NOT NULL DEFAULT 0, ALTMIN INTEGER NOT NULL DEFAULT 0,
  RADMIN INTEGER NOT NULL DEFAULT 0, TOMIN INTEGER NOT NULL DEFAULT 0, LAHSO INTEGER NOT NULL DEFAULT 0, PAR INTEGER NOT NULL DEFAULT 0,
  SDF INTEGER NOT NULL DEFAULT 0, PathToFile TEXT NOT NULL, isNewest INTEGER NOT NULL DEFAULT 1);
INSERT INTO Plates (PlateId, AIRPORTID, DESCRIPTION, ILS, LOC, PathToFile, isNewest) VALUES
  (1, 1, 'ILS OR LOC RWY 04R', 1, 1, 'US\HI\PHNL_ILS04R.PDF', 1),
  (7, 2, 'ILS RWY 02', 1, 0, 'US\HI\PHOG_ILS02.PDF', 0),
  (8, 6, 'ILS RWY 19', 1, 0, 'IS\BIKF_ILS19.PDF', 1),
  (11, 3, 'ILS RWY 28L', 1, 0, 'US\CA\KSFO_ILS28L.PDF', 1),
  (12, 4, 'ILS RWY 04L', 1, 0, 'US\NY\KJFK_ILS04L.PDF', 1),
  (13, 9, 'ILS RWY 27L', 1, 0, 'GB\EGLL_ILS27L.PDF', 1),
  (14, 10, 'ILS RWY 26L', 1, 0, 'FR\LFPG_ILS26L.PDF', 1),
  (15, 11, 'ILS RWY 05', 1, 0, 'CA\CYYZ_ILS05.PDF', 1),
  (16, 5, 'ILS RWY 08', 1, 0, 'US\PR\TJSJ_ILS08.PDF', 1);
INSERT INTO Plates (PlateId, AIRPORTID, DESCRIPTION, GPS, RNAV, PathToFile, isNewest) VALUES
  (2, 1, 'RNAV (GPS) RWY 08L', 1, 1, 'US\HI\PHNL_RNAV08L.PDF', 1);
INSERT INTO Plates (PlateId, AIRPORTID, DESCRIPTION, AIRPORTDIAGRAM, PathToFile, isNewest) VALUES
  (3, 1, 'AIRPORT DIAGRAM', 1, 'US\HI\PHNL_APD.PDF', 0),
  (4, 1, 'AIRPORT DIAGRAM', 1, 'US\HI\PHNL_APD2.PDF', 1);
INSERT INTO Plates (PlateId, AIRPORTID, DESCRIPTION, VOR, PathToFile, isNewest) VALUES
  (5, 1, 'VOR RWY 04L', 1, 'http://www.faaplates.example/d-tpp/PHNL_VOR04L.PDF', 1),
  (10, 7, 'VOR RWY 13', 1, 'IS\BIRK_VOR13.PDF', 1);
INSERT INTO Plates (PlateId, AIRPORTID, DESCRIPTION, PathToFile, isNewest) VALUES
  (6, 1, 'HOT SPOTS', 'US\HI\PHNL_HOT.PDF', 0);
INSERT INTO Plates (PlateId, AIRPORTID, DESCRIPTION, NDB, PathToFile, isNewest) VALUES
  (9, 6, 'NDB RWY 11', 1, 'IS\BIKF_NDB11.PDF', 1);

CREATE TABLE Navaids (NavaidId INTEGER NOT NULL PRIMARY KEY, UniqueNavaidId TEXT NOT NULL, IDENT TEXT NOT NULL, NAVT TEXT NOT NULL,
  NAME TEXT NOT NULL, City TEXT NOT NULL, State TEXT NOT NULL, Channel TEXT NOT NULL, Frequency TEXT NOT NULL,
  Latitude INTEGER NOT NULL, Longitude INTEGER NOT NULL, Altitude INTEGER NOT NULL, URL TEXT NOT NULL, CountryID INTEGER NOT NULL);
INSERT INTO Navaids VALUES
  (1, 'HNL-VORTAC-HI', 'HNL', 'VORTAC', 'HONOLULU', 'HONOLULU', 'HI', '097X', '115.00', 21, -157, 13, 'http://www.navaidinfo.example/HNL.htm', 10199),
  (2, 'OGG-VORTAC-HI', 'OGG', 'VORTAC', 'MAUI', 'KAHULUI', 'HI', '111X', '115.10', 20, -156, 57, 'http://www.navaidinfo.example/OGG.htm', 10199),
  (3, 'SFO-VORDME-CA', 'SFO', 'VOR/DME', 'SAN FRANCISCO', 'SAN FRANCISCO', 'CA', '109X', '115.80', 37, -122, 13, 'http://www.navaidinfo.example/SFO.htm', 10199),
  (4, 'KEF-VORDME-IS', 'KEF', 'VOR/DME', 'KEFLAVIK', 'KEFLAVIK', '', '117X', '112.00', 63, -22, 150, 'http://www.navaidinfo.example/KEF.htm', 10090),
  (5, 'BNN-VOR-GB', 'BNN', 'VOR', 'BOVINGDON', 'HEMEL HEMPSTEAD', '', '', '113.75', 51, 0, 525, 'http://www.navaidinfo.example/BNN.htm', 10198),
  (6, 'CDG-VORDME-FR', 'CGN', 'VOR/DME', 'CHARLES DE GAULLE', 'PARIS', '', '', '115.35', 49, 2, 390, 'http://www.navaidinfo.example/CGN.htm', 10071);

COMMIT;
