/*
 * Tests the copy step. Start must copy production into a separate database and rewrite only that
 * copy. A second pass over the copy must handle a file added outside the database. The size limit
 * must keep Next blocked. Assertions read tables directly through WizardSession.Column on either
 * the copy or production.
 */
using System.Windows.Forms;
using Xunit;

namespace BrideRio.Tests
{
    public class CopyDatabaseTests
    {
        [Fact]
        public void StartCopiesAndCleansUpOnlyTheCopy()
        {
            using (WizardSession wizard = new WizardSession())
            {
                wizard.CopyDatabase();
                // When every check passed, the size check is the last line of the log.
                Assert.EndsWith("Checking size:\t\t\tOK", wizard.Text("textBoxLogConnection").TrimEnd());
                foreach (string box in new[] { "checkBoxDatabaseCopied", "checkBoxFaxFiles", "checkBoxFileSize" })
                {
                    Assert.True(wizard.Ui(() => wizard.Control<CheckBox>(box).Checked), box);
                }
                string copy = wizard.Copy;
                // The four added profiles follow the two existing ones in id order.
                Assert.Equal(new[] { "Standard", "Reception", "Deactivated", "VelvodexOn Basic", "VelvodexOn Professional", "VelvodexOn Premium" }, WizardSession.Column(copy, "SELECT Name FROM FeatureProfiles ORDER BY FeatureProfileId"));
                Assert.Equal("53d3a25e-3545-4579-a800-19f91770a686", WizardSession.Column(copy, "SELECT FeatureProfileGuidId FROM FeatureProfiles WHERE Name = 'Deactivated'")[0]);
                // No table privilege for that role is left in the copy.
                Assert.Empty(WizardSession.Column(copy, "SELECT grantee FROM information_schema.table_privileges WHERE grantee = 'pbxservice'"));
                foreach (string table in new[] { "UserNtAccounts", "AdminUsers", "SchemaVersion" })
                {
                    Assert.Equal("0", WizardSession.Column(copy, "SELECT COUNT(*) FROM " + table)[0]);
                }
                Assert.Equal("0", WizardSession.Column(copy, "SELECT COUNT(*) FROM AdminProfiles WHERE IsSystemAdmin")[0]);
                Assert.Equal("0", WizardSession.Column(copy, "SELECT COUNT(*) FROM Configuration WHERE Name LIKE 'RemoteConnector.%' OR Name LIKE 'Scst.%' OR Name LIKE 'FileDataManager.%' OR Name LIKE 'AudioCodes.%'")[0]);
                Assert.Empty(WizardSession.Column(copy, "SELECT Name FROM Users WHERE Name = 'VelvodexInternalServiceUser'"));
                // Descending name order gives ServerType, SccUrlNeedsUpdate, then
                // DCFProvisioningUrlAutoDetect, so the first value is the server type.
                Assert.Equal(new[] { "1", "True", "True" }, WizardSession.Column(copy, "SELECT Value FROM Configuration WHERE Name IN ('ServerType', 'DCFProvisioningUrlAutoDetect', 'SccUrlNeedsUpdate') ORDER BY Name DESC"));
                // The same facts read on production stay unchanged, showing the cleanup touched
                // only the copy: admin users, schema version, server type and Scst entries all
                // remain.
                Assert.Equal(new[] { "2", "1", "0", "1" }, WizardSession.Column(WizardSession.Production, "SELECT COUNT(*)::text FROM AdminUsers UNION ALL SELECT COUNT(*)::text FROM SchemaVersion UNION ALL SELECT MIN(Value) FROM Configuration WHERE Name = 'ServerType' UNION ALL SELECT COUNT(*)::text FROM Configuration WHERE Name LIKE 'Scst.%'"));
            }
        }

        [Fact]
        public void RerunOnTheCopyWarnsOfFilesOutsideTheDatabase()
        {
            using (WizardSession wizard = new WizardSession())
            {
                wizard.CopyDatabase();
                // A file row with a path but no data is exactly what the file check looks for.
                WizardSession.Column(wizard.Copy, "INSERT INTO Files (Name, Category, Path) VALUES ('fax2.tif', 'Fax', '/srv/fax/fax2.tif')");
                wizard.Next();
                wizard.WaitFor(() => wizard.Control<Control>("backButton").Enabled, "Back");
                // Going back reruns the preparation on the existing copy. It must warn about the
                // file, delete its row and not duplicate any profile.
                wizard.Click("backButton");
                wizard.WaitForText("textBoxLogConnection", "Some file are not stored in database.");
                wizard.WaitForNext();
                Assert.False(wizard.Ui(() => wizard.Control<CheckBox>("checkBoxFaxFiles").Checked));
                Assert.Equal("0", WizardSession.Column(wizard.Copy, "SELECT COUNT(*) FROM Files WHERE Data IS NULL")[0]);
                // There are still four profiles with a GUID, so the guarded insert added nothing
                // on the second run.
                Assert.Equal("4", WizardSession.Column(wizard.Copy, "SELECT COUNT(*) FROM FeatureProfiles WHERE FeatureProfileGuidId IS NOT NULL")[0]);
            }
        }

        [Fact]
        public void ExportAtOrAboveMaxMigrationSizeKeepsNextBlocked()
        {
            // The settings instance is shared by the whole process, so the old maximum is put back
            // in finally.
            System.Configuration.ApplicationSettingsBase settings = (System.Configuration.ApplicationSettingsBase)typeof(ExportWizard).Assembly.GetType("BrideRio.Properties.Settings").GetProperty("Default").GetValue(null);
            object maximum = settings["MaxMigrationSize"];
            // A limit of 1 makes any real export reach or exceed it.
            settings["MaxMigrationSize"] = 1L;
            try
            {
                using (WizardSession wizard = new WizardSession())
                {
                    wizard.Next();
                    wizard.WaitForStart();
                    wizard.Click("buttonCopyStart");
                    wizard.WaitForText("textBoxLogConnection", "Size of migration is not supported.");
                    Assert.False(wizard.Ui(() => wizard.Control<Button>("nextButton").Enabled));
                    // The admin user is still in the copy, so the cleanup did not run after the
                    // size check failed.
                    Assert.Equal("1", WizardSession.Column(wizard.Copy, "SELECT COUNT(*) FROM AdminUsers WHERE Name = 'admin'")[0]);
                }
            }
            finally
            {
                settings["MaxMigrationSize"] = maximum;
            }
        }
    }
}
