/*
 * Shows a small fixed dialog that offers to install updates now or to be reminded later. Choosing
 * update hides the buttons and runs the update on a BackgroundWorker, while a timer copies the
 * static status text of LiveUpdateHelper into the label. The dialog closes when the worker
 * finishes. Choosing later asks for confirmation and, on yes, writes a timestamp one day ahead to
 * an INI entry before closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DataModels;
using Utility;

public sealed class UpdateNotifierForm : Form
{
    private IContainer components;
    private Label statusLabel;
    private Button updateButton;
    private Button laterButton;
    private PictureBox iconPictureBox;
    private Timer statusTimer;
    private List<string> updateList = new List<string>();

    /// <summary>
    /// Replaces the resource icon set in InitializeComponent only when a branding icon is found.
    /// </summary>
    public UpdateNotifierForm()
    {
        InitializeComponent();
        var icon = AppBranding.GetAppIcon();
        if (icon != null)
        {
            base.Icon = icon;
        }
        iconPictureBox.Image = GlyphIconFactory.RenderGlyphBitmap('\uE777', 35, Color.FromArgb(33, 33, 33));
    }

    public static int StartupAttempts = 1;

    public static int PollAttempts = 1;

    /// <summary>
    /// The timer starts before the worker so that status text appears while the worker runs; hiding
    /// the buttons stops a second worker from being started.
    /// </summary>
    private void UpdateButton_Click(object sender, EventArgs e)
    {
        statusTimer.Enabled = true;
        updateButton.Visible = false;
        laterButton.Visible = false;
        statusLabel.Text = ResourceStrings.jp(1185633727);
        var worker = new BackgroundWorker();
        worker.DoWork += Worker_DoWork;
        worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        worker.RunWorkerAsync();
    }

    private void LaterButton_Click(object sender, EventArgs e)
    {
        if (MessageBox.Show(ResourceStrings.jp(1185633626), SettingsData.AppBrandName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
        {
            // Writes the current time plus one day, formatted with a stored format string, only
            // when the user answers yes; the dialog closes either way.
            new INIHelper().IniWriteValue(ResourceStrings.jp(1185617329), ResourceStrings.jp(1185617056), DateTime.Now.AddDays(1.0).ToString(ResourceStrings.jp(1185617081)));
        }
        Close();
    }

    /// <summary>
    /// Runs on a pool thread, and any exception from the update step is ignored. The five-second
    /// wait always follows, so the dialog stays open at least that long before the completed
    /// handler closes it.
    /// </summary>
    private void Worker_DoWork(object sender, DoWorkEventArgs e)
    {
        try
        {
            var liveUpdateHelper = new LiveUpdateHelper(true);
            liveUpdateHelper.CheckUpdates(out updateList);
            liveUpdateHelper.MakeUpdates();
        }
        catch (Exception)
        {
        }
        System.Threading.Thread.Sleep(5000);
    }

    private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        Close();
    }

    private void UpdateNotifierForm_Load(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Shows the download status only while the lower-cased current status contains a fixed marker,
    /// and clears the label otherwise. The Windows Forms timer ticks on the UI thread, so the label
    /// can be set directly here.
    /// </summary>
    private void StatusTimer_Tick(object sender, EventArgs e)
    {
        try
        {
            statusLabel.Text = DataModels.LiveUpdateHelper.CurrentStatus;
            if (DataModels.LiveUpdateHelper.CurrentStatus.ToLower().Contains(ResourceStrings.jp(1185633599)))
            {
                statusLabel.Text = DataModels.LiveUpdateHelper.DownLoadStatus;
            }
            else
            {
                statusLabel.Text = string.Empty;
            }
        }
        catch
        {
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        var componentResourceManager = new ComponentResourceManager(typeof(UpdateNotifierForm));
        statusLabel = new Label();
        updateButton = new Button();
        laterButton = new Button();
        iconPictureBox = new PictureBox();
        statusTimer = new Timer(components);
        ((ISupportInitialize)iconPictureBox).BeginInit();
        SuspendLayout();
        statusLabel.Font = new Font(ResourceStrings.jp(1185614373), 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
        statusLabel.Location = new Point(12, 19);
        statusLabel.Name = ResourceStrings.jp(1185633485);
        statusLabel.Size = new Size(343, 45);
        statusLabel.TabIndex = 207;
        statusLabel.Text = ResourceStrings.jp(1185633497);
        updateButton.Font = new Font(ResourceStrings.jp(1185614373), 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
        updateButton.Location = new Point(133, 67);
        updateButton.Name = ResourceStrings.jp(1185633441);
        updateButton.Size = new Size(100, 35);
        updateButton.TabIndex = 206;
        updateButton.Text = ResourceStrings.jp(1185633465);
        updateButton.Click += new EventHandler(UpdateButton_Click);
        laterButton.Font = new Font(ResourceStrings.jp(1185614373), 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
        laterButton.Location = new Point(252, 67);
        laterButton.Name = ResourceStrings.jp(1185619262);
        laterButton.Size = new Size(93, 35);
        laterButton.TabIndex = 205;
        laterButton.Text = ResourceStrings.jp(1185613968);
        laterButton.Click += new EventHandler(LaterButton_Click);
        iconPictureBox.Location = new Point(20, 67);
        iconPictureBox.Name = ResourceStrings.jp(1185633367);
        iconPictureBox.Size = new Size(41, 35);
        iconPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
        iconPictureBox.TabIndex = 204;
        iconPictureBox.TabStop = false;
        statusTimer.Tick += new EventHandler(StatusTimer_Tick);
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.White;
        base.ClientSize = new Size(365, 124);
        base.Controls.Add(statusLabel);
        base.Controls.Add(updateButton);
        base.Controls.Add(laterButton);
        base.Controls.Add(iconPictureBox);
        base.FormBorderStyle = FormBorderStyle.FixedDialog;
        base.Icon = (Icon)componentResourceManager.GetObject(ResourceStrings.jp(1185619098));
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = ResourceStrings.jp(1185633379);
        base.StartPosition = FormStartPosition.CenterParent;
        Text = ResourceStrings.jp(1185633407);
        base.Load += new EventHandler(UpdateNotifierForm_Load);
        ((ISupportInitialize)iconPictureBox).EndInit();
        ResumeLayout(false);
    }
}
