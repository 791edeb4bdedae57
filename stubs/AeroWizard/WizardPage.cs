// Stand-in for the AeroWizard wizard page: only the members that the export wizard uses.
using System;
using System.Windows.Forms;

namespace AeroWizard
{
    /// <summary>
    /// One page of a <see cref="WizardControl"/>. Its Text is shown as the page heading.
    /// </summary>
    public class WizardPage : Panel
    {
        private bool _allowBack = true;

        private bool _allowNext = true;

        public event EventHandler<WizardPageInitEventArgs> Initialize;

        public event EventHandler<WizardPageConfirmEventArgs> Commit;

        /// <summary>
        /// Raised when AllowBack or AllowNext changes, so the wizard control updates its buttons.
        /// </summary>
        internal event EventHandler NavigationChanged;

        public bool AllowBack
        {
            get { return _allowBack; }
            set { _allowBack = value; NavigationChanged?.Invoke(this, EventArgs.Empty); }
        }

        public bool AllowNext
        {
            get { return _allowNext; }
            set { _allowNext = value; NavigationChanged?.Invoke(this, EventArgs.Empty); }
        }

        internal void RaiseInitialize()
        {
            Initialize?.Invoke(this, new WizardPageInitEventArgs());
        }

        internal void RaiseCommit()
        {
            Commit?.Invoke(this, new WizardPageConfirmEventArgs());
        }
    }

    /// <summary>
    /// Stand-in: the data of a page's Initialize event.
    /// </summary>
    public class WizardPageInitEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Stand-in: the data of a page's Commit event.
    /// </summary>
    public class WizardPageConfirmEventArgs : EventArgs
    {
    }
}
