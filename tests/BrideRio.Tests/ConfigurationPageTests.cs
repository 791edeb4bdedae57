/*
 * xUnit tests drive the wizard's configuration page through WizardSession and check both the
 * controls and the rows in the database copy. They cover how the call detail record mode blocks
 * Next until it is internal or disabled, how Next hands the chosen default profile to users, and
 * how a non-digit in a count box is refused.
 */
using System.Linq;
using System.Windows.Forms;
using Databases.Model;
using Xunit;

namespace BrideRio.Tests
{
    public class ConfigurationPageTests
    {
        [Theory]
        [InlineData(1, "Internal")]
        [InlineData(2, "Disabled")]
        public void ExternalCdrBlocksNextUntilChanged(int index, string mode)
        {
            using (WizardSession wizard = new WizardSession())
            {
                wizard.CopyDatabase();
                wizard.Next();
                // The copy's CDR mode is neither internal nor disabled, so the checks first fail.
                // By then the count boxes are filled from the copy and the license and quota
                // changes have already run.
                wizard.WaitForConfigurationChecks("Failed");
                Assert.Equal(new[] { "3", "4", "1" }, wizard.Ui(() => new[] { "textBoxConfRooms", "textBoxFaxServerChannels", "textBox_NumberGroupVoiceTrascription" }.Select(name => wizard.Control<TextBox>(name).Text).ToArray()));
                Assert.False(wizard.Ui(() => wizard.Control<Button>("nextButton").Enabled));
                Assert.Equal("0", WizardSession.Column(wizard.Copy, "SELECT COUNT(*) FROM Licenses")[0]);
                Assert.Equal(new[] { "90", "500" }, WizardSession.Column(wizard.Copy, "SELECT Value FROM Configuration WHERE Name IN ('CdrRetentionDays', 'MailboxQuotaMB') ORDER BY Name"));
                // Index 1 stands for "Internal" and 2 for "Disabled", as the InlineData pairs
                // them. Choosing one reruns the checks, which now pass, and the mode then shows up
                // in the copy's Configuration row.
                wizard.Ui(() => wizard.Control<ComboBox>("comboBoxCdrMode").SelectedIndex = index);
                wizard.WaitForConfigurationChecks("OK");
                wizard.WaitForNext();
                Assert.Equal(mode, WizardSession.Column(wizard.Copy, "SELECT Value FROM Configuration WHERE Name = 'CallDetailRecords'")[0]);
                // The selection must survive the change of page.
                Assert.Equal(index, wizard.Ui(() => wizard.Control<ComboBox>("comboBoxCdrMode").SelectedIndex));
            }
        }

        [Fact]
        public void NextGivesTheDefaultProfileOnlyToUsersWithoutOne()
        {
            using (WizardSession wizard = new WizardSession())
            {
                wizard.ConfigureInternalCdr();
                // The profile at index 3 is expected to go only to users who had none.
                wizard.Ui(() => wizard.Control<ComboBox>("comboBoxDefaultFeatureProfile").SelectedIndex = 3);
                wizard.Next();
                wizard.WaitFor(() => wizard.Control<ListView>("listViewUserList").Items.Count > 0, "the user list");
                // Users who already had a profile keep it, and the two without one get the chosen
                // default.
                Assert.Equal(new[] { "Anna Berg:Standard", "Bernd Kurz:VelvodexOn Premium", "Berta Lang:Reception", "Carl Wendt:VelvodexOn Premium" }, wizard.Get<System.Collections.Generic.List<UserInfo>>("_userList").Select(user => user.Name + ":" + user.SelectedFeatureProfileInfo.Name));
            }
        }

        [Fact]
        public void LetterInACountBoxIsRefused()
        {
            using (WizardSession wizard = new WizardSession())
            {
                wizard.Ui(() => wizard.Control<TextBox>("textBoxConfRooms").Text = "12");
                // BeginInvoke queues the change instead of waiting for it, because the handler
                // opens a modal message box that would block a synchronous Ui call.
                wizard.Form.BeginInvoke(new System.Action(() => wizard.Control<TextBox>("textBoxConfRooms").Text = "12x"));
                wizard.WaitFor(() => Application.OpenForms.Count > 1, "the message box");
                wizard.Ui(() => Application.OpenForms[1].Close());
                // After the message box closes, the text falls back to the last valid value.
                wizard.WaitFor(() => wizard.Control<TextBox>("textBoxConfRooms").Text == "12", "the letter to be removed");
            }
        }
    }
}
