// Stand-in for the AeroWizard wizard control: only the members that the export wizard uses. It shows
// the title and icon, one page at a time under its Text, and Back, Next and Cancel buttons.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AeroWizard
{
    /// <summary>
    /// Hosts the pages in <see cref="Pages"/> and moves between them with Back and Next.
    /// </summary>
    public class WizardControl : Control, ISupportInitialize
    {
        private readonly PictureBox _titleIcon = new PictureBox { Dock = DockStyle.Left, Width = 40, SizeMode = PictureBoxSizeMode.CenterImage };

        private readonly Label _titleLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };

        private readonly Label _pageHeading = new Label { Dock = DockStyle.Top, Height = 32, Font = new Font(SystemFonts.DefaultFont.FontFamily, 12F) };

        private readonly Panel _content = new Panel { Dock = DockStyle.Fill };

        private readonly Button _backButton = new Button { Name = "backButton", Text = "< Back", Width = 90, Height = 30 };

        private readonly Button _nextButton = new Button { Name = "nextButton", Text = "Next >", Width = 90, Height = 30 };

        private readonly Button _cancelButton = new Button { Name = "cancelButton", Text = "Cancel", Width = 90, Height = 30 };

        private Icon _icon;

        private int _index = -1;

        public WizardControl()
        {
            Panel header = new Panel { Dock = DockStyle.Top, Height = 40 };
            header.Controls.Add(_titleLabel);
            header.Controls.Add(_titleIcon);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { _cancelButton, _nextButton, _backButton });
            Controls.Add(_content);
            Controls.Add(_pageHeading);
            Controls.Add(header);
            Controls.Add(buttons);
            _backButton.Click += (sender, e) => ShowPage(_index - 1);
            _nextButton.Click += NextButton_Click;
            _cancelButton.Click += (sender, e) => Cancelling?.Invoke(this, new CancelEventArgs());
        }

        public event CancelEventHandler Cancelling;

        public List<WizardPage> Pages { get; } = new List<WizardPage>();

        public string Title
        {
            get { return _titleLabel.Text; }
            set { _titleLabel.Text = value; }
        }

        public Icon TitleIcon
        {
            get { return _icon; }
            set { _icon = value; _titleIcon.Image = value?.ToBitmap(); }
        }

        /// <summary>
        /// Kept for the designer code; there is no taskbar progress here.
        /// </summary>
        public bool ShowProgressInTaskbarIcon { get; set; }

        public void BeginInit()
        {
        }

        /// <summary>
        /// The pages are all added by now, so they are placed and the first one is shown.
        /// </summary>
        public void EndInit()
        {
            foreach (WizardPage page in Pages)
            {
                page.Dock = DockStyle.Fill;
                page.Visible = false;
                page.NavigationChanged += (sender, e) => UpdateButtons();
                _content.Controls.Add(page);
            }
            ShowPage(0);
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            Pages[_index].RaiseCommit();
            if (_index == Pages.Count - 1)
            {
                FindForm()?.Close();
                return;
            }
            ShowPage(_index + 1);
        }

        private void ShowPage(int index)
        {
            if (_index >= 0)
            {
                Pages[_index].Visible = false;
            }
            _index = index;
            WizardPage page = Pages[index];
            _pageHeading.Text = page.Text;
            page.Visible = true;
            UpdateButtons();
            page.RaiseInitialize();
        }

        private void UpdateButtons()
        {
            WizardPage page = Pages[_index];
            _backButton.Enabled = page.AllowBack && _index > 0;
            _nextButton.Enabled = page.AllowNext;
            _nextButton.Text = _index == Pages.Count - 1 ? "Finish" : "Next >";
        }
    }
}
