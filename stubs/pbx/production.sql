-- Stand-in for the PBX's production database: its schema with a few sample rows.
CREATE TABLE SchemaVersion (DatabaseVersion int NOT NULL, ProductVersion varchar(50));
INSERT INTO SchemaVersion VALUES (1000042, '12.24.1.7');

CREATE TABLE Configuration (Name varchar(200) PRIMARY KEY, Value varchar(1000));
INSERT INTO Configuration VALUES
    ('ServerType', '0'),
    ('CallDetailRecords', 'External'),
    ('FaxServerChannels', '4'),
    ('CdrRetentionDays', '365'),
    ('MailboxQuotaMB', '2000'),
    ('DCFProvisioningUrlAutoDetect', 'False'),
    ('SccUrlNeedsUpdate', 'False'),
    ('RemoteConnector.Server', 'rc.example.local'),
    ('RemoteConnector.Port', '9100'),
    ('Scst.Enabled', 'True'),
    ('FileDataManager.Location', 'Database'),
    ('AudioCodes.Gateway', 'gw1');

CREATE TABLE FeatureProfiles (FeatureProfileId serial PRIMARY KEY, Name varchar(100) NOT NULL);
INSERT INTO FeatureProfiles (Name) VALUES ('Standard'), ('Reception');

CREATE TABLE Users (UserId serial PRIMARY KEY, Name varchar(100) NOT NULL, FeatureProfileId int NULL);
INSERT INTO Users (Name, FeatureProfileId) VALUES
    ('Anna Berg', 1),
    ('Bernd Kurz', NULL),
    ('Berta Lang', 2),
    ('Carl Wendt', NULL),
    ('VelvodexInternalServiceUser', NULL);

CREATE TABLE UserNtAccounts (UserId int NOT NULL, NtAccount varchar(100) NOT NULL);
INSERT INTO UserNtAccounts VALUES (1, 'OFFICE\anna'), (3, 'OFFICE\berta');

CREATE TABLE AdminUsers (AdminUserId serial PRIMARY KEY, Name varchar(100) NOT NULL);
INSERT INTO AdminUsers (Name) VALUES ('admin'), ('helpdesk');

CREATE TABLE AdminProfiles (AdminProfileId serial PRIMARY KEY, Name varchar(100) NOT NULL, IsSystemAdmin boolean NOT NULL);
INSERT INTO AdminProfiles (Name, IsSystemAdmin) VALUES ('System Administrator', true), ('User Administrator', false);

CREATE TABLE Licenses (LicenseId serial PRIMARY KEY, Feature varchar(100) NOT NULL, Amount int NOT NULL);
INSERT INTO Licenses (Feature, Amount) VALUES ('Users', 50), ('Fax', 4);

CREATE TABLE ConferenceRooms (ConferenceRoomId serial PRIMARY KEY, Name varchar(100) NOT NULL);
INSERT INTO ConferenceRooms (Name) VALUES ('Board'), ('Sales'), ('Support');

CREATE TABLE Groups (GroupId serial PRIMARY KEY, Name varchar(100) NOT NULL, VoiceTranscription boolean NOT NULL);
INSERT INTO Groups (Name, VoiceTranscription) VALUES ('Sales', true), ('Support', false);

CREATE TABLE Files (FileId serial PRIMARY KEY, Name varchar(200) NOT NULL, Category varchar(50) NOT NULL, Data bytea NULL, Path varchar(500) NULL);
INSERT INTO Files (Name, Category, Data) VALUES ('welcome.wav', 'Announcement', '\x52494646'), ('fax1.tif', 'Fax', '\x49492a00');

GRANT SELECT ON ALL TABLES IN SCHEMA public TO pbxservice;
