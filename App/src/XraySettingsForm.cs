/*
 * Edits the X-ray settings kept in the local database: one row per field, loaded through
 * LightDBManager.LoadXrayCRMSettings and written back with SaveXraySettings on Save. Fields the
 * dialog does not show keep their stored values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DataModels;
using DataModels.CRMModels;
using DataModels.LocalDB;

public sealed class XraySettingsForm : Form
{
    private readonly LightDBManager lightDBManager = new LightDBManager();
    private SavedConfigurationModelXray settings;
    private TextBox txtXrayName;
    private TextBox txtXrayVersion;
    private TextBox txtXrayDataPath;
    private TextBox txtXrayDataBaseName;
    private TextBox txtDatabaseUser;
    private TextBox txtDatabasePassword;
    private Button btnSave;
    private Button btnCancel;

    public XraySettingsForm()
    {
        InitializeComponent();
        Icon icon = AppBranding.GetAppIcon();
        if (icon != null)
        {
            this.Icon = icon;
        }
        string error;
        settings = lightDBManager.LoadXrayCRMSettings(out error);
        txtXrayName.Text = settings.XrayName;
        txtXrayVersion.Text = settings.XrayVersion;
        txtXrayDataPath.Text = settings.XrayDataPath;
        txtXrayDataBaseName.Text = settings.XrayDataBaseName;
        txtDatabaseUser.Text = settings.DatabaseUser;
        txtDatabasePassword.Text = settings.DatabasePassword;
    }

    /// <summary>
    /// Closes with OK only when the save succeeded; otherwise the reason is shown and the dialog
    /// stays open.
    /// </summary>
    private void btnSave_Click(object sender, EventArgs e)
    {
        settings.XrayName = txtXrayName.Text.Trim();
        settings.XrayVersion = txtXrayVersion.Text.Trim();
        settings.XrayDataPath = txtXrayDataPath.Text.Trim();
        settings.XrayDataBaseName = txtXrayDataBaseName.Text.Trim();
        settings.DatabaseUser = txtDatabaseUser.Text.Trim();
        settings.DatabasePassword = txtDatabasePassword.Text;
        string error;
        if (lightDBManager.SaveXraySettings(settings, out error))
        {
            DialogResult = DialogResult.OK;
            Close();
        }
        else
        {
            MessageBox.Show(this, "Error saving X-ray settings: " + error, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    private TextBox AddRow(string caption, int row)
    {
        Controls.Add(new Label { Text = caption, Location = new Point(12, 15 + row * 30), Size = new Size(130, 20), Font = new Font("Segoe UI", 9f) });
        TextBox textBox = new TextBox { Location = new Point(150, 12 + row * 30), Size = new Size(260, 22), Font = new Font("Segoe UI", 9f) };
        Controls.Add(textBox);
        return textBox;
    }

    private void InitializeComponent()
    {
        SuspendLayout();
        txtXrayName = AddRow("X-ray name", 0);
        txtXrayVersion = AddRow("Version", 1);
        txtXrayDataPath = AddRow("Data path", 2);
        txtXrayDataBaseName = AddRow("Database name", 3);
        txtDatabaseUser = AddRow("Database user", 4);
        txtDatabasePassword = AddRow("Database password", 5);
        txtDatabasePassword.PasswordChar = '*';
        btnSave = new Button { Text = "Save", Location = new Point(230, 195), Size = new Size(85, 30) };
        btnSave.Click += new EventHandler(btnSave_Click);
        btnCancel = new Button { Text = "Cancel", Location = new Point(325, 195), Size = new Size(85, 30), DialogResult = DialogResult.Cancel };
        Controls.Add(btnSave);
        Controls.Add(btnCancel);
        AcceptButton = btnSave;
        CancelButton = btnCancel;
        BackColor = Color.White;
        ClientSize = new Size(424, 240);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "X-ray Settings";
        ResumeLayout(false);
    }
}
