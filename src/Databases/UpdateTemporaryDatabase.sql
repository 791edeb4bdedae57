-- Gives the copy of the production database the tenant schema. Every statement can run again.
ALTER TABLE FeatureProfiles ADD COLUMN IF NOT EXISTS FeatureProfileGuidId uuid NULL;

CREATE TABLE IF NOT EXISTS TenantFeatures
(
    FeatureId uuid PRIMARY KEY,
    Name varchar(100) NOT NULL UNIQUE
);

INSERT INTO TenantFeatures (FeatureId, Name) VALUES
    ('0c6f3a8e-5d0b-4f3e-9a51-6a2d7c1b9e01', 'ConferenceRooms'),
    ('0c6f3a8e-5d0b-4f3e-9a51-6a2d7c1b9e02', 'FaxServerChannels'),
    ('0c6f3a8e-5d0b-4f3e-9a51-6a2d7c1b9e03', 'GroupVoiceTranscription')
ON CONFLICT DO NOTHING;
