using System;
using System.Windows.Forms;
using AeroWizard;

namespace BrideRio
{
    /// <summary>
    /// Control updates that the wizard makes from worker tasks. Each runs on the UI thread of the
    /// control's form and returns when it is done, so the caller can read the control right after.
    /// </summary>
    public static class DialogExtensions
    {
        public static void ClearText(this TextBox textBox)
        {
            OnUiThread(textBox, textBox.Clear);
        }

        public static void SetTextBoxText(this TextBox textBox, string text)
        {
            OnUiThread(textBox, () => textBox.Text = text);
        }

        public static void SetBoxChecked(this CheckBox checkBox, bool isChecked)
        {
            OnUiThread(checkBox, () => checkBox.Checked = isChecked);
        }

        public static void SetIndex(this ComboBox comboBox, int index)
        {
            OnUiThread(comboBox, () => comboBox.SelectedIndex = index);
        }

        public static void SetEnabled(this Control control, bool enabled)
        {
            OnUiThread(control, () => control.Enabled = enabled);
        }

        /// <summary>
        /// Appends one line to a log box.
        /// </summary>
        public static void AddLog(this TextBox textBox, string line)
        {
            OnUiThread(textBox, () => textBox.AppendText(line + Environment.NewLine));
        }

        public static void SetPageNavigation(this WizardPage page, bool allowNext, bool allowBack)
        {
            OnUiThread(page, delegate
            {
                page.AllowNext = allowNext;
                page.AllowBack = allowBack;
            });
        }

        /// <summary>
        /// Pages that were never shown have no window of their own, so the form is asked whether
        /// the call must be marshalled.
        /// </summary>
        private static void OnUiThread(Control control, Action action)
        {
            Control owner = control.TopLevelControl ?? control;
            if (owner.InvokeRequired)
            {
                owner.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
