/*
 * An end-to-end test takes the wizard from the configuration page to a saved migration file. It
 * opens the file as a zip, deserializes MigrationInfo.xml and reads the users table back from the
 * packed database dump with pg_restore. It also checks that saving drops the copy from the server
 * and that Next then closes the wizard.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using Databases.Model;
using Npgsql;
using Xunit;

namespace BrideRio.Tests
{
    public class ExportFilePageTests
    {
        [Fact]
        public void SaveWritesTheMigrationFileThenDropsTheCopy()
        {
            string path = Path.Combine(Path.GetTempPath(), "BrideRioTest.migration");
            string folder = Path.Combine(Path.GetTempPath(), "BrideRioTest");
            using (WizardSession wizard = new WizardSession())
            {
                wizard.ConfigureInternalCdr();
                // An empty fax box is exported as amount 0, which the feature list check confirms
                // later.
                wizard.Ui(() => wizard.Control<System.Windows.Forms.TextBox>("textBoxFaxServerChannels").Text = "");
                wizard.Next();
                wizard.WaitForPage("wizardPageUserList");
                wizard.Next();
                wizard.WaitForPage("wizardPageExportFile");
                wizard.Ui(() =>
                {
                    wizard.Control<System.Windows.Forms.TextBox>("textBoxName").Text = "Tenant A";
                    wizard.Control<System.Windows.Forms.TextBox>("textBoxExportFileName").Text = path;
                });
                // The copy's database name is read before saving, because saving drops the copy
                // and this name is also the dump's file name inside the archive.
                string copy = new NpgsqlConnectionStringBuilder(wizard.Copy).Database;
                wizard.Click("buttonSaveExport");
                wizard.WaitForText("textBoxMigrationFile", "Export written to " + path);
                // Back is disabled once the copy is dropped.
                wizard.WaitFor(() => wizard.Control<System.Windows.Forms.Button>("nextButton").Enabled && !wizard.Control<System.Windows.Forms.Button>("backButton").Enabled, "the copy to be dropped");
                Assert.Contains("Default Feature Bundle:\t'VelvodexOn Basic'\tAmount: 2", wizard.Text("textBoxMigrationFile"));
                Assert.Contains("Feature Bundle:\t\t'VelvodexOn Premium'\t Amount: 0", wizard.Text("textBoxMigrationFile"));
                Assert.DoesNotContain(copy, WizardSession.Column(WizardSession.Production, "SELECT datname FROM pg_database"));

                // Removes an extract folder left by an earlier run, since ExtractToDirectory
                // throws on files that already exist.
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                ZipFile.ExtractToDirectory(path, folder);
                // Ordinal ordering keeps the comparison independent of the current culture.
                Assert.Equal(new[] { "MigrationInfo.xml", copy + ".bacpac" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name, System.StringComparer.Ordinal));
                MigrationInfo info;
                using (FileStream xml = File.OpenRead(Path.Combine(folder, "MigrationInfo.xml")))
                {
                    info = (MigrationInfo)new XmlSerializer(typeof(MigrationInfo)).Deserialize(xml);
                }
                Assert.Equal("Tenant A", info.Name);
                Assert.Equal("en-US", info.PbxLanguage);
                Assert.Equal(copy + ".bacpac", info.DacpacFileName);
                Assert.Equal("ConferenceRooms:3 FaxServerChannels:0 GroupVoiceTranscription:1", string.Join(" ", info.TenantFeatures.Select(f => f.Name + ":" + f.Amount)));
                Assert.Equal("VelvodexOn Basic", info.DefaultFeatureProfile.Name);
                // Five additional profiles: the six in the copy minus the one chosen as default.
                Assert.Equal(5, info.AdditionalFeatureProfiles.Count);

                // With --file=-, pg_restore prints the users table data as SQL to standard output.
                // The output is read to the end before WaitForExit, so a full pipe cannot stall
                // the process.
                Process restore = Process.Start(new ProcessStartInfo("pg_restore", $"--file=- --data-only --table=users \"{Path.Combine(folder, copy + ".bacpac")}\"") { UseShellExecute = false, RedirectStandardOutput = true });
                string users = restore.StandardOutput.ReadToEnd();
                restore.WaitForExit();
                Assert.Equal(0, restore.ExitCode);
                Assert.Contains("Anna Berg", users);
                // The deleted internal service user must not appear in the exported data.
                Assert.DoesNotContain("VelvodexInternalServiceUser", users);

                wizard.Next();
                wizard.WaitFor(() => !wizard.Form.Visible, "Finish to close the wizard");
            }
        }
    }
}
