/*
 * Runs the export wizard on a dedicated STA thread with its own message loop and gives tests
 * blocking helpers that marshal every control access through Form.Invoke. Waits poll a condition
 * every 100 ms and fail after 60 seconds, quoting the connection log. CopyDatabase and
 * ConfigureInternalCdr chain clicks and waits in the wizard's page order, so each must start from
 * the page it expects. Dispose closes the form, waits for the thread and deletes the temporary
 * database, whose connection string comes from a private wizard field. Column queries any database
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Databases;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrideRio.Tests
{
    /// <summary>
    /// Runs the real ExportWizard on a UI thread of its own and drives it as a user would, through
    /// its controls and the wizard control's buttons. Needs a display and the PBX stand-in.
    /// </summary>
    internal sealed class WizardSession : IDisposable
    {
        public const string Production = "Host=/var/run/postgresql;Database=velvodexware";

        /// <summary>
        /// Runs Application.Run for the form; Dispose joins it once the form closes.
        /// </summary>
        private readonly Thread _thread;

        public WizardSession()
        {
            // The constructor blocks until Shown fires, so Form is set and its handle exists
            // before any Invoke or BeginInvoke.
            ManualResetEventSlim shown = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                Form = new ExportWizard();
                Form.Shown += (sender, e) => shown.Set();
                Application.Run(Form);
            });
            // Windows Forms needs a single-threaded apartment, and it must be set before Start.
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            Assert.True(shown.Wait(TimeSpan.FromSeconds(30)), "the wizard did not open");
        }

        public ExportWizard Form { get; private set; }

        /// <summary>
        /// The connection string of the temporary copy; it stays null until a copy has been made.
        /// </summary>
        public string Copy => Get<string>("_temporaryDatabaseConnection");

        public T Get<T>(string field)
        {
            // A missing field name makes GetField return null and throw here, and a wrong T fails
            // the cast. The read is not marshalled to the UI thread.
            return (T)typeof(ExportWizard).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Form);
        }

        public T Ui<T>(Func<T> read)
        {
            // Invoke blocks until the delegate has run on the UI thread and returns its result as
            // object.
            return (T)Form.Invoke(read);
        }

        public void Ui(Action action)
        {
            Form.Invoke(action);
        }

        public T Control<T>(string name) where T : Control
        {
            // Find searches nested controls too; Single throws unless exactly one control has the
            // name.
            return Ui(() => (T)Form.Controls.Find(name, true).Single());
        }

        public string Text(string name)
        {
            return Ui(() => Control<Control>(name).Text);
        }

        /// <summary>
        /// Clicks without waiting for the click to return, since a click may open a modal dialog.
        /// </summary>
        public void Click(string name)
        {
            Button button = Control<Button>(name);
            // BeginInvoke only queues the click, so a modal dialog opened by it cannot block the
            // test thread.
            Form.BeginInvoke(new Action(button.PerformClick));
        }

        public void WaitFor(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition runs on the UI thread each time; if it throws, the test fails at once
            // rather than retrying.
            while (!Ui(condition))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out waiting for " + what + "; connection log:\n" + Text("textBoxLogConnection"));
                Thread.Sleep(100);
            }
        }

        public void WaitForText(string name, string text)
        {
            WaitFor(() => Control<Control>(name).Text.Contains(text), text);
        }

        public void WaitForPage(string page)
        {
            WaitFor(() => Control<Control>(page).Visible, page);
        }

        public void WaitForNext()
        {
            WaitFor(() => Control<Button>("nextButton").Enabled, "Next");
        }

        public void Next()
        {
            WaitForNext();
            // Waiting for the button to be enabled first keeps a click from being lost on a
            // disabled button.
            Click("nextButton");
        }

        /// <summary>
        /// Welcome, the connection checks and Start: the copy exists and Next is allowed.
        /// </summary>
        public void CopyDatabase()
        {
            Next();
            WaitForStart();
            // The copy is complete when Next becomes enabled again.
            Click("buttonCopyStart");
            WaitForNext();
        }

        public void WaitForStart()
        {
            WaitFor(() => Control<Button>("buttonCopyStart").Enabled, "Start");
        }

        /// <summary>
        /// The configuration page's checks have logged and finished, so its combos act again.
        /// </summary>
        public void WaitForConfigurationChecks(string result)
        {
            // Both the logged result and a false _disableUpdate are needed, since the log line can
            // appear before the combos take changes again.
            WaitFor(() => Control<TextBox>("textBoxCheckConfig").Text.Contains("Configuration:\t\t" + result) && !Get<bool>("_disableUpdate"), "the configuration checks");
        }

        /// <summary>
        /// On to the configuration page with the call detail records set to Internal.
        /// </summary>
        public void ConfigureInternalCdr()
        {
            CopyDatabase();
            Next();
            // The checks report Failed until the record mode is chosen; index 1 is Internal, which
            // then enables Next.
            WaitForConfigurationChecks("Failed");
            Ui(() => Control<ComboBox>("comboBoxCdrMode").SelectedIndex = 1);
            WaitForNext();
        }

        public void Dispose()
        {
            // The connection string is captured before closing so that the copy can still be
            // deleted once the wizard thread has ended.
            string copy = Copy;
            if (!Form.IsDisposed)
            {
                // Closing the main form ends Application.Run, which lets the thread finish.
                Form.BeginInvoke(new Action(Form.Close));
            }
            // The join is limited to 30 seconds, and cleanup continues even if the thread is still
            // running.
            _thread.Join(TimeSpan.FromSeconds(30));
            if (copy != null)
            {
                new Export().DeleteTemporaryDatabase(copy);
            }
        }

        public static List<string> Column(string connection, string sql)
        {
            // The user name is replaced by the current operating system user, whatever the
            // connection string holds.
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(connection) { Username = Environment.UserName };
            using (NpgsqlConnection db = new NpgsqlConnection(builder.ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, db))
            {
                db.Open();
                List<string> values = new List<string>();
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only the first column is read, and each value is converted to a string
                        // in row order.
                        values.Add(Convert.ToString(reader.GetValue(0)));
                    }
                }
                return values;
            }
        }
    }
}
