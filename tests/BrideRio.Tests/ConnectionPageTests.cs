/*
 * Tests the connection page: the welcome page and Cancel, the log of connection checks, the
 * refusal of unsupported production databases, and the fallback to typed credentials when
 * integrated login fails. Some tests first change shared state, either a production row or the
 * registry's database server value, and restore it in finally so later tests see the original.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace BrideRio.Tests
{
    public class ConnectionPageTests
    {
        [Fact]
        public void WizardOpensOnWelcomeThenNextAndCancel()
        {
            using (WizardSession wizard = new WizardSession())
            {
                Assert.True(wizard.Ui(() => wizard.Control<Control>("wizardPageWelcome").Visible));
                Assert.Contains("Migration Export", wizard.Ui(() => wizard.Get<AeroWizard.WizardControl>("wizardExportControl").Title));
                Assert.Contains("migration", wizard.Text("richTextBoxWelcome"));
                wizard.Next();
                wizard.WaitForPage("wizardPageConnectDatabase");
                wizard.Click("cancelButton");
                wizard.WaitFor(() => !wizard.Form.Visible, "the window to close");
            }
        }

        [Fact]
        public void ConnectionChecksPassAndOfferStart()
        {
            using (WizardSession wizard = new WizardSession())
            {
                wizard.Next();
                // Waiting for the last check's line ensures the whole log is present before it is
                // read. Fields are separated by the tabs the page writes.
                wizard.WaitForText("textBoxLogConnection", "Language:");
                string log = wizard.Text("textBoxLogConnection");
                Assert.Contains("Database connection:\tOK", log);
                Assert.Contains("Version supported:\t\tOK", log);
                Assert.Contains("Server type:\t\t\tOnPremises", log);
                Assert.Contains("Language:\t\t\ten-US", log);
                Assert.True(wizard.Ui(() => wizard.Control<Button>("buttonCopyStart").Enabled));
            }
        }

        [Theory]
        [InlineData("UPDATE SchemaVersion SET DatabaseVersion = 999999", "UPDATE SchemaVersion SET DatabaseVersion = 1000042", "Version supported:\t\tFailed")]
        [InlineData("UPDATE SchemaVersion SET ProductVersion = '12.25.0.0'", "UPDATE SchemaVersion SET ProductVersion = '12.24.1.7'", "Only Version 15.00 is supported")]
        [InlineData("UPDATE Configuration SET Value = '1' WHERE Name = 'ServerType'", "UPDATE Configuration SET Value = '0' WHERE Name = 'ServerType'", "Tenant database is not supported")]
        public void UnsupportedProductionStopsTheChecks(string change, string restore, string message)
        {
            // The change goes straight into production before the wizard starts, so the checks
            // read the altered value. The restore statement puts back the value the other tests
            // rely on, even when an assertion fails.
            WizardSession.Column(WizardSession.Production, change);
            try
            {
                using (WizardSession wizard = new WizardSession())
                {
                    wizard.Next();
                    wizard.WaitForText("textBoxLogConnection", message);
                    // The checks stop at the failing one, so the language line never appears and
                    // Start stays disabled.
                    Assert.DoesNotContain("Language:", wizard.Text("textBoxLogConnection"));
                    Assert.False(wizard.Ui(() => wizard.Control<Button>("buttonCopyStart").Enabled));
                }
            }
            finally
            {
                WizardSession.Column(WizardSession.Production, restore);
            }
        }

        [Fact]
        public void FailedIntegratedLoginAsksForCredentials()
        {
            // The key is opened writable, and the current server name is kept so it can be written
            // back in finally.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\VelvodexWare", true);
            string server = (string)key.GetValue("DatabaseServer");
            // With the server set to localhost, the integrated login is expected to fail, as the
            // next assertions check.
            key.SetValue("DatabaseServer", "localhost");
            try
            {
                using (WizardSession wizard = new WizardSession())
                {
                    wizard.Next();
                    wizard.WaitForText("textBoxLogConnection", "Database connection:");
                    Assert.DoesNotContain("Database connection:\tOK", wizard.Text("textBoxLogConnection"));
                    Assert.False(wizard.Ui(() => wizard.Control<CheckBox>("checkBoxconnection").Checked));
                    // A wrong password comes first, so the credentials line appears without OK.
                    // The correct pair then lets the checks run to the end.
                    EnterCredentials(wizard, "pbxadmin", "wrong");
                    wizard.WaitForText("textBoxLogConnection", "SQL Credentials:\t");
                    Assert.DoesNotContain("OK", wizard.Text("textBoxLogConnection"));
                    EnterCredentials(wizard, "pbxadmin", "pbxadmin");
                    wizard.WaitForText("textBoxLogConnection", "Language:");
                    Assert.Contains("SQL Credentials:\t\t\tOK", wizard.Text("textBoxLogConnection"));
                    Assert.Contains("Database connection:\tOK", wizard.Text("textBoxLogConnection"));
                }
            }
            finally
            {
                key.SetValue("DatabaseServer", server);
            }
        }

        /// <summary>
        /// Opens the credentials dialog, waits for it among the open forms, then fills and submits
        /// it on the UI thread. Controls.Find searches child controls by their designer names.
        /// </summary>
        private static void EnterCredentials(WizardSession wizard, string user, string password)
        {
            wizard.Click("buttonEnterCredentials");
            wizard.WaitFor(() => Application.OpenForms.OfType<SqlCredentials>().Any(), "the credentials dialog");
            wizard.Ui(() =>
            {
                Form dialog = Application.OpenForms.OfType<SqlCredentials>().Single();
                dialog.Controls.Find("textBoxUserName", true)[0].Text = user;
                dialog.Controls.Find("textBoxPassword", true)[0].Text = password;
                ((Button)dialog.Controls.Find("buttonOk", true)[0]).PerformClick();
            });
        }
    }
}
