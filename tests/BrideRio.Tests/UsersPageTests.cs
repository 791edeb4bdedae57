/*
 * Tests the users page of the export wizard by filtering its list, assigning profiles through its
 * combo box, and checking the results in the temporary database copy and in the migration info.
 * The wizard's private fields are read once the export page shows. Filter, Select and Rows are the
 * only ways the tests touch the list. Rows flattens the list into one string that each WaitFor
 * compares. Each test opens its own WizardSession, whose disposal closes the wizard and deletes
 * the copy.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Databases.Model;
using Xunit;

namespace BrideRio.Tests
{
    public class UsersPageTests
    {
        [Fact]
        public void FilterAssignAndSaveProfiles()
        {
            using (WizardSession wizard = new WizardSession())
            {
                wizard.ConfigureInternalCdr();
                wizard.Next();
                // The list holds four users before any filter; the later full-list check relies on
                // the same count.
                wizard.WaitFor(() => wizard.Control<ListView>("listViewUserList").Items.Count == 4, "the user list");
                // The mixed-case text is expected to keep two rows, so the test assumes matching
                // that ignores case.
                Filter(wizard, "bE");
                wizard.WaitFor(() => Rows(wizard) == "Bernd Kurz:VelvodexOn Basic|Berta Lang:Reception", "the filtered list");
                Select(wizard, 0);
                // With exactly one row selected, the combo is expected to show that row's profile.
                wizard.WaitFor(() => wizard.Control<ComboBox>("comboBoxFeatureProfileForView").SelectedIndex == 1, "the combo to show the row's profile");
                // Selecting both rows first makes the next combo change apply to each of them.
                Select(wizard, 0, 1);
                wizard.Ui(() => wizard.Control<ComboBox>("comboBoxFeatureProfileForView").SelectedIndex = 3);
                wizard.WaitFor(() => Rows(wizard) == "Bernd Kurz:VelvodexOn Premium|Berta Lang:VelvodexOn Premium", "both rows on Premium");
                Select(wizard, 0);
                // Index 0 in the combo is expected to be stored on the row as Deactivated.
                wizard.Ui(() => wizard.Control<ComboBox>("comboBoxFeatureProfileForView").SelectedIndex = 0);
                wizard.WaitFor(() => Rows(wizard) == "Bernd Kurz:Deactivated|Berta Lang:VelvodexOn Premium", "None to give Deactivated");
                Filter(wizard, "");
                wizard.WaitFor(() => wizard.Control<ListView>("listViewUserList").Items.Count == 4, "the whole list");
                // The query orders by user name, so each entry is one user's profile as saved in
                // the copy, not only as shown in the list.
                Assert.Equal(new[] { "Standard", "Deactivated", "VelvodexOn Premium", "VelvodexOn Basic" }, WizardSession.Column(wizard.Copy, "SELECT f.Name FROM Users u JOIN FeatureProfiles f ON f.FeatureProfileId = u.FeatureProfileId ORDER BY u.Name"));
                wizard.Next();
                wizard.WaitForPage("wizardPageExportFile");
                MigrationInfo info = wizard.Get<MigrationInfo>("_migrationInfo");
                Assert.Equal("VelvodexOn Basic", info.DefaultFeatureProfile.Name);
                // Amount is the number of users on each additional profile; the default's own
                // count is checked separately.
                Assert.Equal("Standard:0 Reception:0 Deactivated:1 VelvodexOn Professional:0 VelvodexOn Premium:1", string.Join(" ", info.AdditionalFeatureProfiles.Select(p => p.Name + ":" + p.Amount)));
                Assert.Equal(1, info.DefaultFeatureProfile.Amount);
            }
        }

        [Fact]
        public void DeactivatedDefaultGivesWayToTheFirstOtherProfile()
        {
            using (WizardSession wizard = new WizardSession())
            {
                wizard.ConfigureInternalCdr();
                // Index 0 of the default combo is expected to be Deactivated, which the wizard
                // replaces with the first other profile, Standard.
                wizard.Ui(() => wizard.Control<ComboBox>("comboBoxDefaultFeatureProfile").SelectedIndex = 0);
                wizard.Next();
                wizard.WaitFor(() => wizard.Control<ListView>("listViewUserList").Items.Count == 4, "the user list");
                wizard.Next();
                wizard.WaitForPage("wizardPageExportFile");
                MigrationInfo info = wizard.Get<MigrationInfo>("_migrationInfo");
                Assert.Equal("Standard", info.DefaultFeatureProfile.Name);
                // Two users end up on Deactivated: the one already on it and the one that would
                // have had the rejected default.
                Assert.Equal(2, info.AdditionalFeatureProfiles.Single(p => p.Name == "Deactivated").Amount);
            }
        }

        /// <summary>
        /// OnLeave is protected, so it is invoked by reflection to raise Leave as if focus had
        /// moved away; setting Text alone raises only TextChanged.
        /// </summary>
        private static void Filter(WizardSession wizard, string text)
        {
            wizard.Ui(() =>
            {
                TextBox filter = wizard.Control<TextBox>("textBoxUserFilter");
                filter.Text = text;
                typeof(Control).GetMethod("OnLeave", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(filter, new object[] { EventArgs.Empty });
            });
        }

        private static void Select(WizardSession wizard, params int[] rows)
        {
            wizard.Ui(() =>
            {
                ListView list = wizard.Control<ListView>("listViewUserList");
                // Clearing first makes the selection exactly the given rows; the indexes refer to
                // the rows currently shown, after filtering.
                list.SelectedItems.Clear();
                Array.ForEach(rows, row => list.Items[row].Selected = true);
            });
        }

        /// <summary>
        /// Called inside WaitFor's condition, so it already runs on the UI thread and Control's
        /// Invoke runs inline. Two rows give a string such as "A:P1|B:P2", taking the profile from
        /// the second column.
        /// </summary>
        private static string Rows(WizardSession wizard)
        {
            return string.Join("|", wizard.Control<ListView>("listViewUserList").Items.Cast<ListViewItem>().Select(item => item.Text + ":" + item.SubItems[1].Text));
        }
    }
}
