/*
 * Guides a user through exporting a telephony database into a single migration file, using a
 * five-page wizard form. The connection page checks the production database and its version,
 * exports it to a bacpac and imports it as a temporary copy. That copy's connection string then
 * feeds every later page. The configuration page reads counts and call record settings from the
 * copy and picks a default feature profile. The users page assigns profiles per user, and the
 * export page writes the modified copy and a MigrationInfo into the output file. Slow database
 * work runs through Task.Run, and control updates from those tasks go through the DialogExtensions
 * helpers or Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Databases;
using Databases.DataAdapter;
using Databases.Model;
using BrideRio.Properties;
using static BrideRio.DialogExtensions;

namespace BrideRio
{
    public class ExportWizard : Form
    {
        /// <summary>
        /// Works against the production database: connection checks, credentials, bacpac export and
        /// import, and deleting the temporary copy once the file is written.
        /// </summary>
        private readonly Export _export = new Export();

        /// <summary>
        /// Collects the output metadata across pages: language on the connection page, default and
        /// additional profiles on the users commit, and file name, tenant name, export version and
        /// tenant features in DoExport.
        /// </summary>
        private readonly MigrationInfo _migrationInfo = new MigrationInfo();

        /// <summary>
        /// Connection string of the imported temporary copy. It stays empty until CopyDatabase
        /// succeeds, and every TenantDataAdapter on later pages is built from it, so those pages
        /// depend on the copy having been made first.
        /// </summary>
        private string _temporaryDatabaseConnection;

        /// <summary>
        /// Length in bytes of the production bacpac, compared with
        /// Settings.Default.MaxMigrationSize. It keeps the value from the last successful export
        /// when a later CopyDatabase call skips the export.
        /// </summary>
        private long _fileSize;

        /// <summary>
        /// Profile given to users that have none. It is set by the default profile combo and read
        /// by the configuration commit and the users commit.
        /// </summary>
        public FeatureProfileInfo _defaultFeatureProfile;

        /// <summary>
        /// Feature profiles read from the temporary copy, reloaded each time the configuration page
        /// is entered and counted into Amount on the users commit.
        /// </summary>
        private List<FeatureProfileInfo> _profiles;

        /// <summary>
        /// Users of the temporary copy, loaded when the configuration page commits. List view rows
        /// point back to these objects through Tag, so edits in the view change them directly.
        /// </summary>
        private List<UserInfo> _userList;

        private IContainer components;

        private AeroWizard.WizardControl wizardExportControl;
        private AeroWizard.WizardPage wizardPageConnectDatabase;
        private AeroWizard.WizardPage wizardPageCheckConfiguration;
        private AeroWizard.WizardPage wizardPageUserList;
        private CheckBox checkBoxFileSize;
        private CheckBox checkBoxFaxFiles;
        private CheckBox checkBoxVersion;
        private CheckBox checkBoxDatabaseCopied;
        private CheckBox checkBoxconnection;
        private Button buttonEnterCredentials;
        private TextBox textBoxLogConnection;
        private ComboBox comboBoxDefaultFeatureProfile;
        private ComboBox comboBoxCdrMode;
        private TextBox textBoxCheckConfig;
        private CheckBox checkBoxCdrConfig;
        private TextBox textBoxUserFilter;
        private ListView listViewUserList;
        private ColumnHeader columnHeaderName;
        private ColumnHeader columnHeaderProfile;
        private ComboBox comboBoxFeatureProfileForView;
        private Label label1;
        private AeroWizard.WizardPage wizardPageExportFile;
        private Button buttonSelectFile;
        private TextBox textBoxExportFileName;
        private TextBox textBoxMigrationFile;
        private TextBox textBoxName;
        private AeroWizard.WizardPage wizardPageWelcome;
        private Button buttonSaveExport;
        private Button buttonCopyStart;
        private ProgressBar progressBarCopyDatabase;
        private Label label2;
        private TextBox textBoxFaxServerChannels;
        private TextBox textBoxConfRooms;
        private Label label3;
        private RichTextBox richTextBoxWelcome;
        private Label label5;
        private Label label4;
        private Label label6;
        private Label label8;
        private Label label7;
        private TextBox textBox_NumberGroupVoiceTrascription;
        private Label label9;
        /// <summary>
        /// Set while DoCheckConfiguration writes controls, so the two combo handlers ignore those
        /// changes. Without it, setting the call record combo would run its handler, which calls
        /// DoCheckConfiguration again.
        /// </summary>
        private bool _disableUpdate;

        public ExportWizard()
        {
            InitializeComponent();
        }

        private void ExportWizard_Load(object sender, EventArgs e)
        {
            // Hidden until a copy is started with the Start button.
            progressBarCopyDatabase.Visible = false;
        }

        private void wizardExportControl_Cancelling(object sender, CancelEventArgs e)
        {
            // Cancel on any page closes the form; the form has no control box, so this is the way
            // to leave it.
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires their events. The order of Pages.Add fixes the page order,
        /// and the three count boxes share TextChangedOnlyDigits.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExportWizard));
            this.wizardExportControl = new AeroWizard.WizardControl();
            this.wizardPageWelcome = new AeroWizard.WizardPage();
            this.richTextBoxWelcome = new System.Windows.Forms.RichTextBox();
            this.wizardPageConnectDatabase = new AeroWizard.WizardPage();
            this.progressBarCopyDatabase = new System.Windows.Forms.ProgressBar();
            this.buttonCopyStart = new System.Windows.Forms.Button();
            this.textBoxLogConnection = new System.Windows.Forms.TextBox();
            this.checkBoxFileSize = new System.Windows.Forms.CheckBox();
            this.checkBoxFaxFiles = new System.Windows.Forms.CheckBox();
            this.checkBoxVersion = new System.Windows.Forms.CheckBox();
            this.checkBoxDatabaseCopied = new System.Windows.Forms.CheckBox();
            this.checkBoxconnection = new System.Windows.Forms.CheckBox();
            this.buttonEnterCredentials = new System.Windows.Forms.Button();
            this.wizardPageCheckConfiguration = new AeroWizard.WizardPage();
            this.textBox_NumberGroupVoiceTrascription = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.textBoxFaxServerChannels = new System.Windows.Forms.TextBox();
            this.textBoxConfRooms = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxDefaultFeatureProfile = new System.Windows.Forms.ComboBox();
            this.comboBoxCdrMode = new System.Windows.Forms.ComboBox();
            this.textBoxCheckConfig = new System.Windows.Forms.TextBox();
            this.checkBoxCdrConfig = new System.Windows.Forms.CheckBox();
            this.wizardPageUserList = new AeroWizard.WizardPage();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxUserFilter = new System.Windows.Forms.TextBox();
            this.listViewUserList = new System.Windows.Forms.ListView();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderProfile = new System.Windows.Forms.ColumnHeader();
            this.comboBoxFeatureProfileForView = new System.Windows.Forms.ComboBox();
            this.wizardPageExportFile = new AeroWizard.WizardPage();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.buttonSaveExport = new System.Windows.Forms.Button();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.buttonSelectFile = new System.Windows.Forms.Button();
            this.textBoxExportFileName = new System.Windows.Forms.TextBox();
            this.textBoxMigrationFile = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.wizardExportControl)).BeginInit();
            this.wizardPageWelcome.SuspendLayout();
            this.wizardPageConnectDatabase.SuspendLayout();
            this.wizardPageCheckConfiguration.SuspendLayout();
            this.wizardPageUserList.SuspendLayout();
            this.wizardPageExportFile.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizardExportControl
            // 
            this.wizardExportControl.BackColor = System.Drawing.Color.White;
            this.wizardExportControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardExportControl.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.wizardExportControl.Location = new System.Drawing.Point(0, 0);
            this.wizardExportControl.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.wizardExportControl.Name = "wizardExportControl";
            this.wizardExportControl.Pages.Add(this.wizardPageWelcome);
            this.wizardExportControl.Pages.Add(this.wizardPageConnectDatabase);
            this.wizardExportControl.Pages.Add(this.wizardPageCheckConfiguration);
            this.wizardExportControl.Pages.Add(this.wizardPageUserList);
            this.wizardExportControl.Pages.Add(this.wizardPageExportFile);
            this.wizardExportControl.ShowProgressInTaskbarIcon = true;
            this.wizardExportControl.Size = new System.Drawing.Size(861, 663);
            this.wizardExportControl.TabIndex = 0;
            this.wizardExportControl.Title = "VelvodexWare OnPremises Migration Export 15.0 (VelvodexWare 15.00)";
            this.wizardExportControl.TitleIcon = ((System.Drawing.Icon)(resources.GetObject("wizardExportControl.TitleIcon")));
            this.wizardExportControl.Cancelling += new CancelEventHandler(this.wizardExportControl_Cancelling);
            // 
            // wizardPageWelcome
            // 
            this.wizardPageWelcome.AllowBack = false;
            this.wizardPageWelcome.Controls.Add(this.richTextBoxWelcome);
            this.wizardPageWelcome.Name = "wizardPageWelcome";
            this.wizardPageWelcome.Size = new System.Drawing.Size(814, 489);
            this.wizardPageWelcome.TabIndex = 4;
            this.wizardPageWelcome.Text = "Welcome";
            // 
            // richTextBoxWelcome
            // 
            this.richTextBoxWelcome.Location = new System.Drawing.Point(12, 15);
            this.richTextBoxWelcome.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.richTextBoxWelcome.Name = "richTextBoxWelcome";
            this.richTextBoxWelcome.ReadOnly = true;
            this.richTextBoxWelcome.Size = new System.Drawing.Size(760, 514);
            this.richTextBoxWelcome.TabIndex = 0;
            this.richTextBoxWelcome.Text = resources.GetString("richTextBoxWelcome.Text");
            // 
            // wizardPageConnectDatabase
            // 
            this.wizardPageConnectDatabase.AllowNext = false;
            this.wizardPageConnectDatabase.Controls.Add(this.progressBarCopyDatabase);
            this.wizardPageConnectDatabase.Controls.Add(this.buttonCopyStart);
            this.wizardPageConnectDatabase.Controls.Add(this.textBoxLogConnection);
            this.wizardPageConnectDatabase.Controls.Add(this.checkBoxFileSize);
            this.wizardPageConnectDatabase.Controls.Add(this.checkBoxFaxFiles);
            this.wizardPageConnectDatabase.Controls.Add(this.checkBoxVersion);
            this.wizardPageConnectDatabase.Controls.Add(this.checkBoxDatabaseCopied);
            this.wizardPageConnectDatabase.Controls.Add(this.checkBoxconnection);
            this.wizardPageConnectDatabase.Controls.Add(this.buttonEnterCredentials);
            this.wizardPageConnectDatabase.Name = "wizardPageConnectDatabase";
            this.wizardPageConnectDatabase.Size = new System.Drawing.Size(820, 511);
            this.wizardPageConnectDatabase.TabIndex = 0;
            this.wizardPageConnectDatabase.Text = "Configuration";
            this.wizardPageConnectDatabase.Initialize += new EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizardPageConnectDatabase_Initialize);
            // 
            // progressBarCopyDatabase
            // 
            this.progressBarCopyDatabase.Location = new System.Drawing.Point(535, 96);
            this.progressBarCopyDatabase.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.progressBarCopyDatabase.Name = "progressBarCopyDatabase";
            this.progressBarCopyDatabase.Size = new System.Drawing.Size(133, 28);
            this.progressBarCopyDatabase.TabIndex = 9;
            // 
            // buttonCopyStart
            // 
            this.buttonCopyStart.Enabled = false;
            this.buttonCopyStart.Location = new System.Drawing.Point(443, 97);
            this.buttonCopyStart.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonCopyStart.Name = "buttonCopyStart";
            this.buttonCopyStart.Size = new System.Drawing.Size(67, 28);
            this.buttonCopyStart.TabIndex = 8;
            this.buttonCopyStart.Text = "Start";
            this.buttonCopyStart.UseVisualStyleBackColor = true;
            this.buttonCopyStart.Click += new EventHandler(this.buttonCopyStart_Click);
            // 
            // textBoxLogConnection
            // 
            this.textBoxLogConnection.Location = new System.Drawing.Point(16, 222);
            this.textBoxLogConnection.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.textBoxLogConnection.Multiline = true;
            this.textBoxLogConnection.Name = "textBoxLogConnection";
            this.textBoxLogConnection.ReadOnly = true;
            this.textBoxLogConnection.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxLogConnection.Size = new System.Drawing.Size(665, 202);
            this.textBoxLogConnection.TabIndex = 7;
            this.textBoxLogConnection.WordWrap = false;
            // 
            // checkBoxFileSize
            // 
            this.checkBoxFileSize.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxFileSize.Enabled = false;
            this.checkBoxFileSize.Location = new System.Drawing.Point(16, 172);
            this.checkBoxFileSize.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkBoxFileSize.Name = "checkBoxFileSize";
            this.checkBoxFileSize.Size = new System.Drawing.Size(413, 23);
            this.checkBoxFileSize.TabIndex = 6;
            this.checkBoxFileSize.Text = "Migration Size Confirmed";
            this.checkBoxFileSize.UseVisualStyleBackColor = true;
            // 
            // checkBoxFaxFiles
            // 
            this.checkBoxFaxFiles.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxFaxFiles.Enabled = false;
            this.checkBoxFaxFiles.Location = new System.Drawing.Point(16, 134);
            this.checkBoxFaxFiles.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkBoxFaxFiles.Name = "checkBoxFaxFiles";
            this.checkBoxFaxFiles.Size = new System.Drawing.Size(413, 23);
            this.checkBoxFaxFiles.TabIndex = 5;
            this.checkBoxFaxFiles.Text = "Location of Fax Files Confirmed";
            this.checkBoxFaxFiles.UseVisualStyleBackColor = true;
            // 
            // checkBoxVersion
            // 
            this.checkBoxVersion.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxVersion.Enabled = false;
            this.checkBoxVersion.Location = new System.Drawing.Point(16, 59);
            this.checkBoxVersion.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkBoxVersion.Name = "checkBoxVersion";
            this.checkBoxVersion.Size = new System.Drawing.Size(413, 23);
            this.checkBoxVersion.TabIndex = 4;
            this.checkBoxVersion.Text = "Version Supported";
            this.checkBoxVersion.UseVisualStyleBackColor = true;
            // 
            // checkBoxDatabaseCopied
            // 
            this.checkBoxDatabaseCopied.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxDatabaseCopied.Enabled = false;
            this.checkBoxDatabaseCopied.Location = new System.Drawing.Point(16, 97);
            this.checkBoxDatabaseCopied.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkBoxDatabaseCopied.Name = "checkBoxDatabaseCopied";
            this.checkBoxDatabaseCopied.Size = new System.Drawing.Size(413, 23);
            this.checkBoxDatabaseCopied.TabIndex = 3;
            this.checkBoxDatabaseCopied.Text = "Database Copied";
            this.checkBoxDatabaseCopied.UseVisualStyleBackColor = true;
            // 
            // checkBoxconnection
            // 
            this.checkBoxconnection.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxconnection.Enabled = false;
            this.checkBoxconnection.Location = new System.Drawing.Point(16, 22);
            this.checkBoxconnection.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkBoxconnection.Name = "checkBoxconnection";
            this.checkBoxconnection.Size = new System.Drawing.Size(413, 23);
            this.checkBoxconnection.TabIndex = 2;
            this.checkBoxconnection.Text = "Database Connection Confirmed";
            this.checkBoxconnection.UseVisualStyleBackColor = true;
            // 
            // buttonEnterCredentials
            // 
            this.buttonEnterCredentials.Enabled = false;
            this.buttonEnterCredentials.Location = new System.Drawing.Point(443, 22);
            this.buttonEnterCredentials.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonEnterCredentials.Name = "buttonEnterCredentials";
            this.buttonEnterCredentials.Size = new System.Drawing.Size(67, 23);
            this.buttonEnterCredentials.TabIndex = 1;
            this.buttonEnterCredentials.Text = "...";
            this.buttonEnterCredentials.UseVisualStyleBackColor = true;
            this.buttonEnterCredentials.Click += new EventHandler(this.buttonEnterCredentials_Click);
            // 
            // wizardPageCheckConfiguration
            // 
            this.wizardPageCheckConfiguration.Controls.Add(this.textBox_NumberGroupVoiceTrascription);
            this.wizardPageCheckConfiguration.Controls.Add(this.label9);
            this.wizardPageCheckConfiguration.Controls.Add(this.textBoxFaxServerChannels);
            this.wizardPageCheckConfiguration.Controls.Add(this.textBoxConfRooms);
            this.wizardPageCheckConfiguration.Controls.Add(this.label3);
            this.wizardPageCheckConfiguration.Controls.Add(this.label2);
            this.wizardPageCheckConfiguration.Controls.Add(this.label1);
            this.wizardPageCheckConfiguration.Controls.Add(this.comboBoxDefaultFeatureProfile);
            this.wizardPageCheckConfiguration.Controls.Add(this.comboBoxCdrMode);
            this.wizardPageCheckConfiguration.Controls.Add(this.textBoxCheckConfig);
            this.wizardPageCheckConfiguration.Controls.Add(this.checkBoxCdrConfig);
            this.wizardPageCheckConfiguration.Name = "wizardPageCheckConfiguration";
            this.wizardPageCheckConfiguration.Size = new System.Drawing.Size(814, 489);
            this.wizardPageCheckConfiguration.TabIndex = 1;
            this.wizardPageCheckConfiguration.Text = "Configuration";
            this.wizardPageCheckConfiguration.Commit += new EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizardPageCheckConfiguration_Commit);
            this.wizardPageCheckConfiguration.Initialize += new EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizardPageCheckConfiguration_Initialize);
            // 
            // textBox_NumberGroupVoiceTrascription
            // 
            this.textBox_NumberGroupVoiceTrascription.Location = new System.Drawing.Point(457, 136);
            this.textBox_NumberGroupVoiceTrascription.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.textBox_NumberGroupVoiceTrascription.Name = "textBox_NumberGroupVoiceTrascription";
            this.textBox_NumberGroupVoiceTrascription.Size = new System.Drawing.Size(108, 27);
            this.textBox_NumberGroupVoiceTrascription.TabIndex = 25;
            this.textBox_NumberGroupVoiceTrascription.TextChanged += new EventHandler(this.TextChangedOnlyDigits);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(19, 136);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(355, 20);
            this.label9.TabIndex = 24;
            this.label9.Text = "Number of Groups with Voice Message Transcription";
            // 
            // textBoxFaxServerChannels
            // 
            this.textBoxFaxServerChannels.Location = new System.Drawing.Point(457, 101);
            this.textBoxFaxServerChannels.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.textBoxFaxServerChannels.Name = "textBoxFaxServerChannels";
            this.textBoxFaxServerChannels.Size = new System.Drawing.Size(108, 27);
            this.textBoxFaxServerChannels.TabIndex = 23;
            this.textBoxFaxServerChannels.TextChanged += new EventHandler(this.TextChangedOnlyDigits);
            // 
            // textBoxConfRooms
            // 
            this.textBoxConfRooms.Location = new System.Drawing.Point(457, 66);
            this.textBoxConfRooms.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.textBoxConfRooms.Name = "textBoxConfRooms";
            this.textBoxConfRooms.Size = new System.Drawing.Size(108, 27);
            this.textBoxConfRooms.TabIndex = 22;
            this.textBoxConfRooms.TextChanged += new EventHandler(this.TextChangedOnlyDigits);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(19, 101);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(196, 20);
            this.label3.TabIndex = 21;
            this.label3.Text = "Number Fax Server Channels";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 66);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(192, 20);
            this.label2.TabIndex = 20;
            this.label2.Text = "Number Conference Rooms";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 216);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(158, 20);
            this.label1.TabIndex = 19;
            this.label1.Text = "Default Feature Profile";
            // 
            // comboBoxDefaultFeatureProfile
            // 
            this.comboBoxDefaultFeatureProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDefaultFeatureProfile.FormattingEnabled = true;
            this.comboBoxDefaultFeatureProfile.Items.AddRange(new object[] {
            "None",
            "VelvodexOn Basic",
            "VelvodexOn Professional",
            "VelvodexOn Premium"});
            this.comboBoxDefaultFeatureProfile.Location = new System.Drawing.Point(457, 210);
            this.comboBoxDefaultFeatureProfile.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.comboBoxDefaultFeatureProfile.Name = "comboBoxDefaultFeatureProfile";
            this.comboBoxDefaultFeatureProfile.Size = new System.Drawing.Size(227, 28);
            this.comboBoxDefaultFeatureProfile.TabIndex = 18;
            this.comboBoxDefaultFeatureProfile.SelectedIndexChanged += new EventHandler(this.comboBoxDefaultFeatureProfile_SelectedIndexChanged);
            // 
            // comboBoxCdrMode
            // 
            this.comboBoxCdrMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCdrMode.FormattingEnabled = true;
            this.comboBoxCdrMode.Items.AddRange(new object[] {
            "External",
            "Internal",
            "Disabled"});
            this.comboBoxCdrMode.Location = new System.Drawing.Point(457, 10);
            this.comboBoxCdrMode.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.comboBoxCdrMode.Name = "comboBoxCdrMode";
            this.comboBoxCdrMode.Size = new System.Drawing.Size(108, 28);
            this.comboBoxCdrMode.TabIndex = 15;
            this.comboBoxCdrMode.SelectedIndexChanged += new EventHandler(this.comboBoxCdrMode_SelectedIndexChanged);
            // 
            // textBoxCheckConfig
            // 
            this.textBoxCheckConfig.Location = new System.Drawing.Point(16, 294);
            this.textBoxCheckConfig.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.textBoxCheckConfig.Multiline = true;
            this.textBoxCheckConfig.Name = "textBoxCheckConfig";
            this.textBoxCheckConfig.ReadOnly = true;
            this.textBoxCheckConfig.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxCheckConfig.Size = new System.Drawing.Size(667, 180);
            this.textBoxCheckConfig.TabIndex = 14;
            this.textBoxCheckConfig.WordWrap = false;
            // 
            // checkBoxCdrConfig
            // 
            this.checkBoxCdrConfig.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxCdrConfig.Enabled = false;
            this.checkBoxCdrConfig.Location = new System.Drawing.Point(16, 12);
            this.checkBoxCdrConfig.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkBoxCdrConfig.Name = "checkBoxCdrConfig";
            this.checkBoxCdrConfig.Size = new System.Drawing.Size(413, 23);
            this.checkBoxCdrConfig.TabIndex = 9;
            this.checkBoxCdrConfig.Text = "Call Details Records ";
            this.checkBoxCdrConfig.UseVisualStyleBackColor = true;
            // 
            // wizardPageUserList
            // 
            this.wizardPageUserList.Controls.Add(this.label6);
            this.wizardPageUserList.Controls.Add(this.label5);
            this.wizardPageUserList.Controls.Add(this.label4);
            this.wizardPageUserList.Controls.Add(this.textBoxUserFilter);
            this.wizardPageUserList.Controls.Add(this.listViewUserList);
            this.wizardPageUserList.Controls.Add(this.comboBoxFeatureProfileForView);
            this.wizardPageUserList.Name = "wizardPageUserList";
            this.wizardPageUserList.Size = new System.Drawing.Size(799, 474);
            this.wizardPageUserList.TabIndex = 2;
            this.wizardPageUserList.Text = "Users";
            this.wizardPageUserList.Commit += new EventHandler<AeroWizard.WizardPageConfirmEventArgs>(this.wizardPageUserList_Commit);
            this.wizardPageUserList.Initialize += new EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizardPageUserList_Initialize);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(549, 414);
            this.label6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(159, 20);
            this.label6.TabIndex = 23;
            this.label6.Text = "Change Feature Profile";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(20, 65);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(108, 20);
            this.label5.TabIndex = 22;
            this.label5.Text = "User export list";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(20, 10);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(112, 20);
            this.label4.TabIndex = 1;
            this.label4.Text = "Filter user in list";
            // 
            // textBoxUserFilter
            // 
            this.textBoxUserFilter.Location = new System.Drawing.Point(24, 30);
            this.textBoxUserFilter.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.textBoxUserFilter.Name = "textBoxUserFilter";
            this.textBoxUserFilter.Size = new System.Drawing.Size(517, 27);
            this.textBoxUserFilter.TabIndex = 21;
            this.textBoxUserFilter.Leave += new EventHandler(this.textBoxUserFilter_Leave);
            // 
            // listViewUserList
            // 
            this.listViewUserList.AllowColumnReorder = true;
            this.listViewUserList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderName,
            this.columnHeaderProfile});
            this.listViewUserList.FullRowSelect = true;
            this.listViewUserList.GridLines = true;
            this.listViewUserList.HideSelection = false;
            this.listViewUserList.Location = new System.Drawing.Point(24, 86);
            this.listViewUserList.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.listViewUserList.Name = "listViewUserList";
            this.listViewUserList.Size = new System.Drawing.Size(517, 376);
            this.listViewUserList.TabIndex = 20;
            this.listViewUserList.UseCompatibleStateImageBehavior = false;
            this.listViewUserList.View = System.Windows.Forms.View.Details;
            this.listViewUserList.SelectedIndexChanged += new EventHandler(this.ListViewUserList_SelectedIndexChanged);
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 227;
            // 
            // columnHeaderProfile
            // 
            this.columnHeaderProfile.Text = "Feature Profile";
            this.columnHeaderProfile.Width = 169;
            // 
            // comboBoxFeatureProfileForView
            // 
            this.comboBoxFeatureProfileForView.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFeatureProfileForView.FormattingEnabled = true;
            this.comboBoxFeatureProfileForView.Items.AddRange(new object[] {
            "None",
            "VelvodexON Basic",
            "VelvodexON Professional",
            "VelvodexON Premium"});
            this.comboBoxFeatureProfileForView.Location = new System.Drawing.Point(548, 434);
            this.comboBoxFeatureProfileForView.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.comboBoxFeatureProfileForView.Name = "comboBoxFeatureProfileForView";
            this.comboBoxFeatureProfileForView.Size = new System.Drawing.Size(171, 28);
            this.comboBoxFeatureProfileForView.TabIndex = 19;
            this.comboBoxFeatureProfileForView.SelectedIndexChanged += new EventHandler(this.comboBoxFeatureProfileForView_SelectedIndexChanged);
            // 
            // wizardPageExportFile
            // 
            this.wizardPageExportFile.Controls.Add(this.label8);
            this.wizardPageExportFile.Controls.Add(this.label7);
            this.wizardPageExportFile.Controls.Add(this.buttonSaveExport);
            this.wizardPageExportFile.Controls.Add(this.textBoxName);
            this.wizardPageExportFile.Controls.Add(this.buttonSelectFile);
            this.wizardPageExportFile.Controls.Add(this.textBoxExportFileName);
            this.wizardPageExportFile.Controls.Add(this.textBoxMigrationFile);
            this.wizardPageExportFile.Name = "wizardPageExportFile";
            this.wizardPageExportFile.Size = new System.Drawing.Size(799, 459);
            this.wizardPageExportFile.TabIndex = 3;
            this.wizardPageExportFile.Text = "Export File";
            this.wizardPageExportFile.Initialize += new EventHandler<AeroWizard.WizardPageInitEventArgs>(this.wizardPageExportFile_Initialize);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(13, 54);
            this.label8.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(79, 20);
            this.label8.TabIndex = 21;
            this.label8.Text = "Export File";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(13, 4);
            this.label7.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(140, 20);
            this.label7.TabIndex = 20;
            this.label7.Text = "Name of the Tenant";
            // 
            // buttonSaveExport
            // 
            this.buttonSaveExport.Location = new System.Drawing.Point(633, 113);
            this.buttonSaveExport.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonSaveExport.Name = "buttonSaveExport";
            this.buttonSaveExport.Size = new System.Drawing.Size(67, 33);
            this.buttonSaveExport.TabIndex = 19;
            this.buttonSaveExport.Text = "Save";
            this.buttonSaveExport.UseVisualStyleBackColor = true;
            this.buttonSaveExport.Click += new EventHandler(this.buttonSaveExport_Click);
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(17, 23);
            this.textBoxName.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(589, 27);
            this.textBoxName.TabIndex = 18;
            // 
            // buttonSelectFile
            // 
            this.buttonSelectFile.Location = new System.Drawing.Point(633, 73);
            this.buttonSelectFile.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonSelectFile.Name = "buttonSelectFile";
            this.buttonSelectFile.Size = new System.Drawing.Size(67, 33);
            this.buttonSelectFile.TabIndex = 1;
            this.buttonSelectFile.Text = "...";
            this.buttonSelectFile.UseVisualStyleBackColor = true;
            this.buttonSelectFile.Click += new EventHandler(this.buttonSelectFile_Click);
            // 
            // textBoxExportFileName
            // 
            this.textBoxExportFileName.Location = new System.Drawing.Point(17, 74);
            this.textBoxExportFileName.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.textBoxExportFileName.Name = "textBoxExportFileName";
            this.textBoxExportFileName.Size = new System.Drawing.Size(589, 27);
            this.textBoxExportFileName.TabIndex = 16;
            // 
            // textBoxMigrationFile
            // 
            this.textBoxMigrationFile.Location = new System.Drawing.Point(17, 159);
            this.textBoxMigrationFile.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.textBoxMigrationFile.Multiline = true;
            this.textBoxMigrationFile.Name = "textBoxMigrationFile";
            this.textBoxMigrationFile.ReadOnly = true;
            this.textBoxMigrationFile.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxMigrationFile.Size = new System.Drawing.Size(683, 312);
            this.textBoxMigrationFile.TabIndex = 15;
            this.textBoxMigrationFile.WordWrap = false;
            // 
            // ExportWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(861, 663);
            this.ControlBox = false;
            this.Controls.Add(this.wizardExportControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "ExportWizard";
            this.ShowIcon = false;
            this.Load += new EventHandler(this.ExportWizard_Load);
            ((System.ComponentModel.ISupportInitialize)(this.wizardExportControl)).EndInit();
            this.wizardPageWelcome.ResumeLayout(false);
            this.wizardPageConnectDatabase.ResumeLayout(false);
            this.wizardPageConnectDatabase.PerformLayout();
            this.wizardPageCheckConfiguration.ResumeLayout(false);
            this.wizardPageCheckConfiguration.PerformLayout();
            this.wizardPageUserList.ResumeLayout(false);
            this.wizardPageUserList.PerformLayout();
            this.wizardPageExportFile.ResumeLayout(false);
            this.wizardPageExportFile.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Reloads profiles from the copy and blocks Next until the check runs. When no default
        /// exists yet, selecting index 1 fires comboBoxDefaultFeatureProfile_SelectedIndexChanged
        /// while _disableUpdate is false, so the default is looked up by the text of the second
        /// entry.
        /// </summary>
        private async void wizardPageCheckConfiguration_Initialize(object sender, AeroWizard.WizardPageInitEventArgs e)
        {
            TenantDataAdapter tda = new TenantDataAdapter(_temporaryDatabaseConnection);
            _profiles = tda.GetFeatureProfiles();
            textBoxCheckConfig.Text = string.Empty;
            wizardPageCheckConfiguration.AllowNext = false;
            wizardPageCheckConfiguration.AllowBack = true;
            if (_defaultFeatureProfile == null)
            {
                comboBoxDefaultFeatureProfile.SelectedIndex = 1;
            }
            // Reads and changes the temporary copy off the UI thread; navigation for the page is
            // set at the end of DoCheckConfiguration.
            await Task.Run(DoCheckConfiguration).ConfigureAwait(continueOnCapturedContext: true);
        }

        /// <summary>
        /// Users are loaded only when leaving this page, so the default picked here goes to every
        /// user whose profile is still null; users that already have one keep it.
        /// </summary>
        private void wizardPageCheckConfiguration_Commit(object sender, AeroWizard.WizardPageConfirmEventArgs e)
        {
            TenantDataAdapter tenantDataAdapter = new TenantDataAdapter(_temporaryDatabaseConnection);
            _userList = tenantDataAdapter.GetUsersInfo();
            _userList.Where((UserInfo x) => x.SelectedFeatureProfileInfo == null).ToList().ForEach(delegate (UserInfo x)
            {
                x.SelectedFeatureProfileInfo = _defaultFeatureProfile;
            });
        }

        /// <summary>
        /// Fills the count boxes and checks call record settings, then writes to the copy: license
        /// data is deleted and retention and quotas are set, so each run also changes the temporary
        /// database.
        /// </summary>
        private void DoCheckConfiguration()
        {
            textBoxCheckConfig.ClearText();
            _disableUpdate = true;
            TenantDataAdapter tda = new TenantDataAdapter(_temporaryDatabaseConnection);
            textBoxConfRooms.SetTextBoxText(tda.GetNumberConferenceRooms().ToString());
            textBoxFaxServerChannels.SetTextBoxText(tda.GetNumberFaxChannels().ToString());
            textBox_NumberGroupVoiceTrascription.SetTextBoxText(tda.GetGroupsWithVoiceTranscription().ToString());
            // The out value tells Disabled apart from Internal when the check passes.
            checkBoxCdrConfig.SetBoxChecked(tda.IsCdrConfgurationInternalOrDisabled(out bool cdrCallsDisabled));
            if (checkBoxCdrConfig.Checked)
            {
                // Index 2 is Disabled and 1 is Internal; the combo is locked because the settings
                // already pass.
                comboBoxCdrMode.SetIndex(cdrCallsDisabled ? 2 : 1);
                comboBoxCdrMode.SetEnabled(false);
                textBoxCheckConfig.AddLog("Checking Call Detail Recording Configuration:\t\tOK");
            }
            else
            {
                // Index 0 is External; the combo stays open so the user can pick a mode that the
                // handler writes to the copy.
                comboBoxCdrMode.SetIndex(0);
                comboBoxCdrMode.SetEnabled(true);
                textBoxCheckConfig.AddLog("Checking Call Detail Recording Configuration:\t\tFailed");
            }
            _profiles = tda.GetFeatureProfiles();
            tda.DeleteLicenseData();
            tda.SetRetentionAndQuotas();
            // Navigation follows the call record result.
            wizardPageCheckConfiguration.SetPageNavigation(checkBoxCdrConfig.Checked, true);
            _disableUpdate = false;
        }

        /// <summary>
        /// Writes the chosen call record mode to the copy and repeats the check. Index 0 returns
        /// with no change and no recheck, so choosing External leaves the check failed.
        /// </summary>
        private void comboBoxCdrMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_disableUpdate)
            {
                TenantDataAdapter tda = new TenantDataAdapter(_temporaryDatabaseConnection);
                switch (comboBoxCdrMode.SelectedIndex)
                {
                    case 0:
                        return;
                    case 1:
                        tda.SetInternalCallDetailRecords();
                        break;
                    case 2:
                        tda.DisableWritingCallDetailRecords();
                        break;
                }
                DoCheckConfiguration();
            }
        }

        /// <summary>
        /// Maps the combo text to a profile, ignoring case: None selects the profile named
        /// Deactivated, and any other entry selects the profile with the same name. If no name
        /// matches, FirstOrDefault leaves the default null.
        /// </summary>
        private void comboBoxDefaultFeatureProfile_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_disableUpdate)
            {
                if (comboBoxDefaultFeatureProfile.Text.Equals("None", StringComparison.OrdinalIgnoreCase))
                {
                    _defaultFeatureProfile = _profiles.FirstOrDefault((FeatureProfileInfo x) => x.Name.Equals("Deactivated", StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    _defaultFeatureProfile = _profiles.FirstOrDefault((FeatureProfileInfo x) => x.Name.Equals(comboBoxDefaultFeatureProfile.Text, StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        /// <summary>
        /// Shared by the three count boxes. On any non-digit a message is shown and the last
        /// character removed; for example, typing x after 12 turns 12x into 12. Setting Text fires
        /// this handler again, which then finds only digits.
        /// </summary>
        private void TextChangedOnlyDigits(object sender, EventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null && System.Text.RegularExpressions.Regex.IsMatch(textBox.Text, "[^0-9]"))
            {
                MessageBox.Show("Please enter only numbers.");
                textBox.Text = textBox.Text.Remove(textBox.Text.Length - 1);
            }
        }

        private async void wizardPageConnectDatabase_Initialize(object sender, AeroWizard.WizardPageInitEventArgs e)
        {
            // Both directions are locked on entry; CopyDatabase sets navigation later.
            wizardPageConnectDatabase.AllowNext = false;
            wizardPageConnectDatabase.AllowBack = false;
            await Task.Run(DoWorkOnConnectionPage).ConfigureAwait(continueOnCapturedContext: true);
        }

        /// <summary>
        /// Asks for SQL credentials for the instance reported by _export, and cancelling changes
        /// nothing. Accepted credentials disable the button and rerun the connection checks.
        /// </summary>
        private async void buttonEnterCredentials_Click(object sender, EventArgs e)
        {
            textBoxLogConnection.Clear();
            SqlCredentials sqlCredentials = new SqlCredentials(_export.GetDatabaseInstance(out var instance));
            if (sqlCredentials.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            if (_export.SetCustomDatabaseCredentials(sqlCredentials.UserName, sqlCredentials.Password, out var err))
            {
                textBoxLogConnection.AddLog("SQL Credentials:\t\t\tOK");
                buttonEnterCredentials.SetEnabled(false);
                await Task.Run(DoWorkOnConnectionPage).ConfigureAwait(continueOnCapturedContext: true);
            }
            else
            {
                textBoxLogConnection.AddLog("SQL Credentials:\t" + err);
            }
        }

        private async void buttonCopyStart_Click(object sender, EventArgs e)
        {
            try
            {
                // Both buttons stay locked and a marquee bar shows while CopyDatabase runs;
                // finally restores them even if the task throws.
                buttonCopyStart.Enabled = false;
                buttonEnterCredentials.Enabled = false;
                progressBarCopyDatabase.Style = ProgressBarStyle.Marquee;
                progressBarCopyDatabase.Visible = true;
                await Task.Run(CopyDatabase).ConfigureAwait(continueOnCapturedContext: true);
            }
            finally
            {
                progressBarCopyDatabase.Visible = false;
                buttonCopyStart.Enabled = true;
                buttonEnterCredentials.Enabled = true;
            }
        }

        /// <summary>
        /// Runs the connection checks in order and stops at the first failure: connection, database
        /// version, product version range, server type, then language. Any exception is logged with
        /// its inner chain instead of leaving the task.
        /// </summary>
        private void DoWorkOnConnectionPage()
        {
            try
            {
                checkBoxconnection.SetBoxChecked(_export.CheckDatabaseConnection(out var needUserInput, out var message, out var databaseVersion, out var productVersion));
                textBoxLogConnection.AddLog("Database connection:\t" + message);
                buttonEnterCredentials.SetEnabled(needUserInput);
                // The database version must be at least 1000000; for example, 999999 fails and
                // stops here.
                checkBoxVersion.SetBoxChecked(databaseVersion >= 1000000);
                _export.SourceVersion = productVersion ?? new Version("11.0.0.0");
                if (!checkBoxVersion.Checked)
                {
                    textBoxLogConnection.AddLog("Version supported:\t\tFailed");
                    return;
                }
                if (productVersion != null && (productVersion < new Version(12, 24, 0, 0) || productVersion >= new Version(12, 25, 0, 0)))
                {
                    checkBoxVersion.SetBoxChecked(false);
                    textBoxLogConnection.AddLog("Version supported:\t\tOnly Version 15.00 is supported. Use Export Wizard v1.*, v2.* or v3.* to export older installations.");
                    return;
                }
                textBoxLogConnection.AddLog("Version supported:\t\tOK");
                // Progress messages from _export go straight into the log box through the AddLog
                // delegate.
                ServerType? type = _export.GetProductionServerType(textBoxLogConnection.AddLog);
                if (type.HasValue && type.Value == ServerType.VelvodexOnTenant)
                {
                    textBoxLogConnection.AddLog("Migration from VelvodexON Tenant database is not supported");
                    return;
                }
                _migrationInfo.PbxLanguage = RegistryDataAdapter.GetPbxLanguage();
                textBoxLogConnection.AddLog("Language:\t\t\t" + _migrationInfo.PbxLanguage);
                // Start is offered only while no copy exists. Once one does, the remaining steps
                // of CopyDatabase rerun against it right here.
                buttonCopyStart.SetEnabled(checkBoxconnection.Checked && string.IsNullOrEmpty(_temporaryDatabaseConnection));
                if (!string.IsNullOrEmpty(_temporaryDatabaseConnection))
                {
                    CopyDatabase();
                }
            }
            catch (Exception ex)
            {
                textBoxLogConnection.AddLog("Failed: " + ex.GetType().Namespace + " / " + ex.Message);
                textBoxLogConnection.AddLog(ex.StackTrace);
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    textBoxLogConnection.AddLog("Inner: " + ex.GetType().Namespace + " / " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Exports production to a bacpac, imports it as the temporary copy and updates it, then
        /// checks files and size and strips the copy of settings tied to the old installation. The
        /// export step is skipped when a copy already exists, so reruns repeat only the checks and
        /// edits. A failed export or size check returns before navigation is set.
        /// </summary>
        private void CopyDatabase()
        {
            if (checkBoxconnection.Checked)
            {
                textBoxLogConnection.AddLog("Creating copy of database...");
                if (string.IsNullOrEmpty(_temporaryDatabaseConnection))
                {
                    try
                    {
                        string bacpacFile = _export.ExportProductionDatabase(textBoxLogConnection.AddLog);
                        _temporaryDatabaseConnection = _export.ImportTemporaryDatabase(bacpacFile, textBoxLogConnection.AddLog);
                        _export.UpdateTemporaryDatabase(_temporaryDatabaseConnection, textBoxLogConnection.AddLog);
                        FileInfo fi = new FileInfo(bacpacFile);
                        _fileSize = fi.Length;
                    }
                    catch (Exception ex)
                    {
                        textBoxLogConnection.AddLog("Export and update for database failed");
                        textBoxLogConnection.AddLog($"{ex.Message}");
                        // Walks the inner chain so each nested message is logged.
                        for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                        {
                            textBoxLogConnection.AddLog("Inner Exception:" + inner.Message);
                        }
                        return;
                    }
                }
                checkBoxDatabaseCopied.SetBoxChecked(true);
                textBoxLogConnection.AddLog("Creating copy of database\t\tOK");
                TenantDataAdapter tda = new TenantDataAdapter(_temporaryDatabaseConnection);
                checkBoxFaxFiles.SetBoxChecked(tda.CheckForAllFilesInDatabase());
                // Missing files do not stop the run; they are reported, and later
                // DeleteFilesNotInDatabase removes their references from the copy.
                if (!checkBoxFaxFiles.Checked)
                {
                    textBoxLogConnection.AddLog("Checking for fax, voice message and trunk recording files: Some file are not stored in database.");
                    textBoxLogConnection.AddLog("This files will be not migrated.");
                    textBoxLogConnection.AddLog("VelvodexWare <= 13.26: Run VelvodexWare Configuration Wizard to move fax files into database. And rerun this application.");
                    textBoxLogConnection.AddLog("VelvodexWare > 13.26: Change FileDataLocationConfig in SCC and wait until all files are moved to the database.");
                }
                else
                {
                    textBoxLogConnection.AddLog("Checking for fax, voice message and trunk recording files:\t\tOK");
                }
                // The comparison is strictly below the setting, so a bacpac exactly at the limit
                // fails.
                checkBoxFileSize.SetBoxChecked(_fileSize < Settings.Default.MaxMigrationSize);
                if (!checkBoxFileSize.Checked)
                {
                    textBoxLogConnection.AddLog("Checking size:\t\t\tFailed");
                    textBoxLogConnection.AddLog("Size of migration is not supported.");
                    return;
                }
                textBoxLogConnection.AddLog("Checking size:\t\t\tOK");
                // All these edits go through tda, which is built from the temporary copy's
                // connection string.
                tda.AddVelvodexOnFeatureProfiles();
                tda.DeleteAllDatabaseUsers();
                tda.DeleteAllUserNtAccounts();
                tda.DeleteAllAdminUsers();
                tda.DeleteRemoteConnectorConfig();
                tda.DeleteScstConfig();
                tda.DeleteFileDataManagerConfig();
                tda.DeleteSchemaVersion();
                tda.DeleteUser("VelvodexInternalServiceUser");
                tda.ApplyChangesToAdminProfiles();
                tda.SetServerType();
                tda.SetDCFProvisioningUrlAutoDetect();
                tda.SetSccUrlNeedsUpdate();
                tda.DeleteFilesNotInDatabase();
                tda.DeleteAudioCodesConfig();
            }
            wizardPageConnectDatabase.SetPageNavigation(true, false);
        }

        private void wizardPageExportFile_Initialize(object sender, AeroWizard.WizardPageInitEventArgs e)
        {
            // Resets the page on each entry: Next is locked, the tenant name is Migration, the
            // output goes to the user's Documents folder, and the log is emptied.
            wizardPageExportFile.AllowNext = false;
            textBoxName.Text = "Migration";
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            textBoxExportFileName.Text = Path.Combine(folder, "Migration.swyxon");
            textBoxMigrationFile.Text = string.Empty;
        }

        /// <summary>
        /// Runs on a worker thread from the Save button. It builds a fresh temp folder and exports
        /// the modified copy there. It then records file and tenant details in _migrationInfo,
        /// writes the migration file and deletes the temporary database. Any exception is logged.
        /// </summary>
        private void DoExport()
        {
            try
            {
                buttonSaveExport.SetEnabled(false);
                buttonSelectFile.SetEnabled(false);
                wizardPageExportFile.SetPageNavigation(false, false);
                string exportPath = Path.Combine(Path.GetTempPath(), "MigrationVelvodexON");
                DirectoryInfo di = new DirectoryInfo(exportPath);
                // Deleting and recreating the folder keeps files from an earlier run out of this
                // export.
                if (di.Exists)
                {
                    di.Delete(recursive: true);
                }
                di.Create();
                textBoxMigrationFile.AddLog("Start exporting temporary database....");
                string bacpacTemporaryFileName = _export.ExportTemporaryDatabase(_temporaryDatabaseConnection, exportPath, textBoxMigrationFile.AddLog);
                textBoxMigrationFile.AddLog("Start exporting temporary database....Done");
                FileInfo fi = new FileInfo(bacpacTemporaryFileName);
                _migrationInfo.DacpacFileName = fi.Name;
                _migrationInfo.Name = textBoxName.Text;
                // Records the file version of this assembly.
                _migrationInfo.ExportVersion = FileVersionInfo.GetVersionInfo(typeof(ExportWizard).Assembly.Location).FileVersion;
                _migrationInfo.TenantFeatures = new List<TenantFeatureInfo>();
                TenantDataAdapter ta = new TenantDataAdapter(_temporaryDatabaseConnection);
                // Each count falls back to 0 when TryParse fails. For example, an empty box or
                // 99999999999, which overflows int, both give GetConferenceFeature(0).
                _migrationInfo.TenantFeatures.Add(int.TryParse(textBoxConfRooms.Text, out int conferenceRooms) ? ta.GetConferenceFeature(conferenceRooms) : ta.GetConferenceFeature(0));
                _migrationInfo.TenantFeatures.Add(int.TryParse(textBoxFaxServerChannels.Text, out int faxChannels) ? ta.GetFaxFeature(faxChannels) : ta.GetFaxFeature(0));
                _migrationInfo.TenantFeatures.Add(int.TryParse(textBox_NumberGroupVoiceTrascription.Text, out int transcriptionGroups) ? ta.GetGroupVoiceTranscription(transcriptionGroups) : ta.GetGroupVoiceTranscription(0));
                new MigrationFile(_migrationInfo, bacpacTemporaryFileName).Create(textBoxExportFileName.Text);
                // DefaultFeatureProfile and AdditionalFeatureProfiles come from the users page
                // commit, so that page must have been committed before Save.
                textBoxMigrationFile.AddLog($"Default Feature Bundle:\t'{_migrationInfo.DefaultFeatureProfile.Name}'\tAmount: {_migrationInfo.DefaultFeatureProfile.Amount}");
                foreach (FeatureProfileInfo additionalFeatureProfile in _migrationInfo.AdditionalFeatureProfiles)
                {
                    textBoxMigrationFile.AddLog($"Feature Bundle:\t\t'{additionalFeatureProfile.Name}'\t Amount: {additionalFeatureProfile.Amount}");
                }

                textBoxMigrationFile.AddLog("Export written to " + textBoxExportFileName.Text);
                wizardPageExportFile.SetPageNavigation(true, true);
                // The temporary database is dropped only after the file is written, so an earlier
                // failure leaves it in place for another attempt.
                _export.DeleteTemporaryDatabase(_temporaryDatabaseConnection);
                wizardPageExportFile.SetPageNavigation(true, false);
                buttonSaveExport.SetEnabled(true);
                buttonSelectFile.SetEnabled(true);
            }
            catch (Exception ex)
            {
                textBoxMigrationFile.AddLog("Export failed: " + ex.Message);
            }
        }

        private void buttonSelectFile_Click(object sender, EventArgs e)
        {
            // Only fills the path box; nothing is written until Save.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "migration files (*.swyxon)|*.swyxon";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                textBoxExportFileName.Text = saveFileDialog.FileName;
            }
        }

        private async void buttonSaveExport_Click(object sender, EventArgs e)
        {
            // Keeps the form responsive while DoExport runs.
            await Task.Run(DoExport).ConfigureAwait(continueOnCapturedContext: true);
        }

        /// <summary>
        /// Fills the list from _userList using the current filter. It then selects the first row if
        /// none is selected, which updates the profile combo through
        /// ListViewUserList_SelectedIndexChanged.
        /// </summary>
        private async void wizardPageUserList_Initialize(object sender, AeroWizard.WizardPageInitEventArgs e)
        {
            await Task.Run(delegate
            {
                LoadUserList(textBoxUserFilter.Text);
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(SelectFirstUser));
                }
                else
                {
                    SelectFirstUser();
                }
            }).ConfigureAwait(continueOnCapturedContext: true);
        }

        private void SelectFirstUser()
        {
            // Does nothing on an empty list or when a row is already selected.
            if (listViewUserList.SelectedItems.Count == 0 && listViewUserList.Items.Count > 0)
            {
                listViewUserList.Items[0].Selected = true;
            }
        }

        /// <summary>
        /// The filter is reapplied only when focus leaves the box, not on each keystroke.
        /// </summary>
        private async void textBoxUserFilter_Leave(object sender, EventArgs e)
        {
            await Task.Run(delegate
            {
                LoadUserList(textBoxUserFilter.Text);
            }).ConfigureAwait(continueOnCapturedContext: true);
        }

        /// <summary>
        /// When every selected row shows the same profile, the combo is set to it; for example, two
        /// Basic rows show Basic. A mixed selection leaves the combo as it was.
        /// </summary>
        private void ListViewUserList_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<ListViewItem> selectedItems = listViewUserList.SelectedItems.Cast<ListViewItem>().ToList();
            if (selectedItems.Count != 0)
            {
                List<ListViewItem.ListViewSubItem> profileCells = selectedItems.Select((ListViewItem x) => x.SubItems[1]).ToList();
                if (profileCells.Select((ListViewItem.ListViewSubItem x) => x.Text).Distinct().Count() == 1 && profileCells.Any())
                {
                    comboBoxFeatureProfileForView.Text = profileCells.FirstOrDefault()?.Text;
                }
            }
        }

        /// <summary>
        /// Re-invokes itself on the UI thread when called from a task. Before rebuilding, the
        /// current assignments are written to the copy. Rows are users whose names start with the
        /// filter, ignoring case, sorted by name: a filter of an keeps Anna and andrew, and an
        /// empty filter shows everyone.
        /// </summary>
        private void LoadUserList(string filter)
        {
            Cursor currentCursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        LoadUserList(filter);
                    }));
                    return;
                }
                if (listViewUserList.Items.Count > 0)
                {
                    SaveUserList();
                    listViewUserList.Items.Clear();
                }
                foreach (UserInfo user in from x in _userList.Where((UserInfo x) => string.IsNullOrEmpty(filter) || x.Name.StartsWith(filter, StringComparison.OrdinalIgnoreCase)).ToList()
                                          orderby x.Name
                                          select x)
                {
                    ListViewItem item = new ListViewItem(user.Name)
                    {
                        Tag = user
                    };
                    item.SubItems.Add(user.SelectedFeatureProfileInfo.Name);
                    listViewUserList.Items.Add(item);
                }
            }
            finally
            {
                Cursor.Current = currentCursor;
            }
        }

        private async void comboBoxFeatureProfileForView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // UpdateUserList marshals itself back to the UI thread, so the task only defers the
            // work.
            await Task.Run(UpdateUserList).ConfigureAwait(continueOnCapturedContext: true);
        }

        /// <summary>
        /// Finds the profile by name, ignoring case; a non-empty name with no match falls back to
        /// the profile with the fixed GUID. Only users whose profile id differs are changed, in
        /// both the UserInfo and the row text.
        /// </summary>
        private void UpdateUserList()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(UpdateUserList));
                return;
            }
            List<ListViewItem> selectedItems = listViewUserList.SelectedItems.Cast<ListViewItem>().ToList();
            if (selectedItems.Count == 0)
            {
                return;
            }
            string nameOfSelectedProfile = comboBoxFeatureProfileForView.Text;
            FeatureProfileInfo featureProfileInfo = _profiles.FirstOrDefault((FeatureProfileInfo x) => x.Name.Equals(nameOfSelectedProfile, StringComparison.OrdinalIgnoreCase));
            if (featureProfileInfo == null && !string.IsNullOrEmpty(nameOfSelectedProfile))
            {
                featureProfileInfo = _profiles.FirstOrDefault((FeatureProfileInfo x) => x.FeatureProfileGuidId.Equals(Guid.Parse("53D3A25E-3545-4579-A800-19F91770A686")));
            }
            if (featureProfileInfo != null)
            {
                foreach (ListViewItem item in selectedItems)
                {
                    if (item.Tag is UserInfo userInfo && userInfo.SelectedFeatureProfileInfo.FeatureProfileId != featureProfileInfo.FeatureProfileId)
                    {
                        userInfo.SelectedFeatureProfileInfo = featureProfileInfo;
                        item.SubItems[1].Text = featureProfileInfo.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Counts users per profile into Amount, chooses the default and additional profiles for
        /// the file, and saves the list to the copy.
        /// </summary>
        private void wizardPageUserList_Commit(object sender, AeroWizard.WizardPageConfirmEventArgs e)
        {
            Cursor currentCursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                _profiles.ForEach(delegate (FeatureProfileInfo profile)
                {
                    // Users whose profile has no GUID are counted under no profile.
                    profile.Amount = _userList.Count((UserInfo x) => x.SelectedFeatureProfileInfo.FeatureProfileGuidId.HasValue && x.SelectedFeatureProfileInfo.FeatureProfileGuidId == profile.FeatureProfileGuidId);
                });
                // If the default is Deactivated, the first profile with another name becomes the
                // file default; with profiles ordered Deactivated, Basic, Premium, that is Basic.
                // Otherwise the profile with exactly the same name is used.
                _migrationInfo.DefaultFeatureProfile = (_defaultFeatureProfile.Name.Equals("Deactivated") ? _profiles.FirstOrDefault((FeatureProfileInfo x) => !x.Name.Equals(_defaultFeatureProfile.Name)) : _profiles.FirstOrDefault((FeatureProfileInfo x) => x.Name.Equals(_defaultFeatureProfile.Name)));
                // Every other profile is listed, including those whose Amount is 0.
                _migrationInfo.AdditionalFeatureProfiles = _profiles.Where((FeatureProfileInfo x) => !x.Name.Equals(_migrationInfo.DefaultFeatureProfile.Name)).ToList();
                // Saving here keeps the last edits, since LoadUserList saves only when it rebuilds
                // the list.
                if (listViewUserList.Items.Count > 0)
                {
                    SaveUserList();
                    listViewUserList.Items.Clear();
                }
            }
            finally
            {
                Cursor.Current = currentCursor;
            }
        }

        private void SaveUserList()
        {
            // Writes each user's chosen profile id into the temporary copy.
            new TenantDataAdapter(_temporaryDatabaseConnection).PutUsersFeatureProfileId(_userList);
        }
    }
}
