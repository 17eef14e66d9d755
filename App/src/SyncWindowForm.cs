/*
 * Shows a modal settings dialog with one checkbox row per sync entity. For five of those entities
 * it also adds spin boxes holding past and future month counts, and on OK it turns the user's
 * choices into a joined entity filter string and a SyncWindowSettings object. The constructor must
 * run InitializeComponent before BuildSettingsRows, which fills the panel and the five lookup
 * dictionaries keyed by entity name; LoadSelection and LoadSettings then overwrite the built
 * defaults. On OK, any value equal to its default is reported as null, so the settings object
 * carries only overrides. A separate static helper animates a button image by cycling twelve
 * prerendered rotated frames on a timer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DataModels.CRMModels;

/// <summary>
/// Dialog that lets the user choose which sync entities are enabled and how many
/// months each entity's full and delta sync window reads and writes.
/// </summary>
public sealed class SyncWindowForm : Form
{
    /// <summary>
    /// Spin boxes are keyed case-insensitively by entity name, and only entities listed in
    /// DefaultRowDefinitions get an entry here, so lookups for any other entity miss and produce a
    /// null override.
    /// </summary>
    private readonly Dictionary<string, NumericUpDown> _fullMonthControls =
        new Dictionary<string, NumericUpDown>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds the second spin box of each row; GetOverrideMonths reads it when full is false.
    /// </summary>
    private readonly Dictionary<string, NumericUpDown> _deltaMonthControls =
        new Dictionary<string, NumericUpDown>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Both future dictionaries hold entries only for appointment, transaction and treatmentplan.
    /// </summary>
    private readonly Dictionary<string, NumericUpDown> _fullFutureMonthControls =
        new Dictionary<string, NumericUpDown>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, NumericUpDown> _deltaFutureMonthControls =
        new Dictionary<string, NumericUpDown>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds one checkbox per SyncTypeRows entry, keyed by the same entity name that is stored in
    /// the checkbox Tag; OkButton_Click builds the filter from the keys whose boxes are checked.
    /// </summary>
    private readonly Dictionary<string, CheckBox> _entitySelectionControls =
        new Dictionary<string, CheckBox>(StringComparer.OrdinalIgnoreCase);
    private CheckBox enableSelectiveSyncCheckbox;
    private Panel settingsPanel;
    private Button okButton;
    private Button cancelButton;
    private Label noteLabel;
    private Label entityLabel;
    /// <summary>
    /// These stay null until OK is clicked, so GetSyncTypeFilter and GetSettings return null after
    /// Cancel or after the window is closed.
    /// </summary>
    private string selectedEntitiesText;
    private SyncWindowSettings selectedSettings;
    private SyncWindowSettings initialSettings;

    // Default full/delta month values per entity.
    private static readonly (string EntityName, int DefaultFullMonths, int DefaultDeltaMonths)[] DefaultRowDefinitions =
    {
        ("appointment", 36, 1),
        ("transaction", 60, 1),
        ("treatmentplan", 60, 1),
        ("note", 36, 1),
        ("perio_chart", 1, 0)
    };

    // Entities shown as selectable rows, with their display text.
    private static readonly (string EntityName, string DisplayName)[] SyncTypeRows =
    {
        (ResourceStrings.Get(1185612929), ResourceStrings.Get(1185612946)),
        (ResourceStrings.Get(1185612983), ResourceStrings.Get(1185612984)),
        (ResourceStrings.Get(1185612872), ResourceStrings.Get(1185612872)),
        (ResourceStrings.Get(1185612892), ResourceStrings.Get(1185612910)),
        ("appointment", ResourceStrings.Get(1185612927)),
        ("transaction", ResourceStrings.Get(1185612812)),
        ("treatmentplan", ResourceStrings.Get(1185612825)),
        (ResourceStrings.Get(1185612851), ResourceStrings.Get(1185614795)),
        (ResourceStrings.Get(1185614818), ResourceStrings.Get(1185614843)),
        (ResourceStrings.Get(1185614737), ResourceStrings.Get(1185614764)),
        (ResourceStrings.Get(1185614661), ResourceStrings.Get(1185614675)),
        (ResourceStrings.Get(1185614703), ResourceStrings.Get(1185614718)),
        (ResourceStrings.Get(1185614604), ResourceStrings.Get(1185614631)),
        (ResourceStrings.Get(1185614640), ResourceStrings.Get(1185614528)),
        (ResourceStrings.Get(1185614558), ResourceStrings.Get(1185614570)),
        (ResourceStrings.Get(1185614468), ResourceStrings.Get(1185614482)),
        ("note", ResourceStrings.Get(1185614511)),
        ("perio_chart", ResourceStrings.Get(1185614515)),
        (ResourceStrings.Get(1185614400), ResourceStrings.Get(1185614424))
    };

    // Entities selected when no selection has been given.
    private static readonly string[] DefaultSelectedEntities =
    {
        ResourceStrings.Get(1185612929),
        ResourceStrings.Get(1185612983),
        ResourceStrings.Get(1185612892),
        "appointment",
        ResourceStrings.Get(1185612851),
        ResourceStrings.Get(1185614737)
    };

    public SyncWindowForm(string selectedEntities)
        : this(selectedEntities, null)
    {
    }

    public SyncWindowForm(string selectedEntities, SyncWindowSettings settings)
    {
        // A null settings argument is replaced by a newly constructed object, so LoadSettings can
        // read its properties without a null check.
        initialSettings = settings ?? new SyncWindowSettings();
        InitializeComponent();
        // The rows must exist before LoadSelection and LoadSettings run, because both only touch
        // controls they find in the dictionaries.
        BuildSettingsRows();
        Icon icon = AppBranding.GetAppIcon();
        if (icon != null)
        {
            this.Icon = icon;
        }
        LoadSelection(selectedEntities);
        LoadSettings(initialSettings);
    }

    /// <summary>
    /// An empty string from the filter means OK was clicked with no entity checked, which is
    /// distinct from null.
    /// </summary>
    public string GetSyncTypeFilter() => selectedEntitiesText;
    public SyncWindowSettings GetSettings() => selectedSettings;

    private void BuildSettingsRows()
    {
        // Only entities that have default month values get spin boxes; every other row in
        // SyncTypeRows gets just a checkbox.
        HashSet<string> exposed = new HashSet<string>(System.Linq.Enumerable.Select(DefaultRowDefinitions, d => d.EntityName), StringComparer.OrdinalIgnoreCase);

        // Headers
        Label hdr1 = new Label { Text = "read months", Location = new Point(155, 2), AutoSize = true, Font = new Font("Segoe UI", 7.5f, FontStyle.Bold), ForeColor = Color.FromArgb(33, 150, 243) };
        settingsPanel.Controls.Add(hdr1);
        Label hdr2 = new Label { Text = "write months", Location = new Point(340, 2), AutoSize = true, Font = new Font("Segoe UI", 7.5f, FontStyle.Bold), ForeColor = Color.FromArgb(76, 175, 80) };
        settingsPanel.Controls.Add(hdr2);

        // Sub-headers
        foreach (var sub in new[] {
            ("full", 150), ("delta", 238),
            ("full", 355), ("delta", 433)
        })
        {
            settingsPanel.Controls.Add(new Label { Text = sub.Item1, Location = new Point(sub.Item2, 16), AutoSize = true, Font = new Font("Segoe UI", 6.75f, FontStyle.Italic), ForeColor = Color.DimGray });
        }

        // Rows start below the two header lines and advance 24 pixels each. With 19 rows the last
        // one sits at 35 + 18 * 24 = 467, below the 380-pixel panel height, so it is reached
        // through the panel's AutoScroll.
        int y = 35;
        foreach (var row in SyncTypeRows)
        {
            CheckBox entityCheck = new CheckBox
            {
                Text = row.DisplayName,
                Tag = row.EntityName,
                Location = new Point(10, y),
                AutoSize = true,
                Font = new Font("Segoe UI", 8.25f)
            };
            settingsPanel.Controls.Add(entityCheck);
            // Uses indexer assignment, so a repeated entity name would replace the earlier
            // checkbox in the dictionary while both boxes remain on the panel.
            _entitySelectionControls[row.EntityName] = entityCheck;

            if (exposed.Contains(row.EntityName))
            {
                // Matches by exact string; the literal entity names in SyncTypeRows are written
                // identically to those in DefaultRowDefinitions.
                var rowDefaults = System.Linq.Enumerable.First(DefaultRowDefinitions, d => d.EntityName == row.EntityName);

                // "read" section
                Label readPastLabel = new Label { Text = "P:", Location = new Point(150, y + 2), AutoSize = true, Font = new Font("Segoe UI", 7.5f), ForeColor = Color.FromArgb(33, 150, 243) };
                settingsPanel.Controls.Add(readPastLabel);
                // The object initializer sets Minimum and Maximum before Value, so a default
                // within 0 to 240 is accepted; for appointment this box starts at 36.
                NumericUpDown readPast = new NumericUpDown
                {
                    Location = new Point(180, y),
                    Size = new Size(50, 20),
                    Minimum = 0,
                    Maximum = 240,
                    Value = rowDefaults.DefaultFullMonths,
                    Font = new Font("Segoe UI", 7.5f)
                };
                settingsPanel.Controls.Add(readPast);
                _fullMonthControls[row.EntityName] = readPast;

                Label readFutureLabel = new Label { Text = "|F:", Location = new Point(238, y + 2), AutoSize = true, Font = new Font("Segoe UI", 7.5f), ForeColor = Color.FromArgb(33, 150, 243) };
                settingsPanel.Controls.Add(readFutureLabel);
                // The second box starts at DefaultDeltaMonths and is stored in the delta
                // dictionary, which is where GetOverrideMonths with full false looks.
                NumericUpDown readFuture = new NumericUpDown
                {
                    Location = new Point(275, y),
                    Size = new Size(50, 20),
                    Minimum = 0,
                    Maximum = 240,
                    Value = rowDefaults.DefaultDeltaMonths,
                    Font = new Font("Segoe UI", 7.5f)
                };
                settingsPanel.Controls.Add(readFuture);
                _deltaMonthControls[row.EntityName] = readFuture;

                // "write" section (future months)
                if (string.Equals(row.EntityName, "appointment", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(row.EntityName, "transaction", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(row.EntityName, "treatmentplan", StringComparison.OrdinalIgnoreCase))
                {
                    // Defaults come from GetDefaultWriteMonths; for example, treatmentplan starts
                    // at 24 and 2.
                    int defaultFullFuture = GetDefaultWriteMonths(row.EntityName, true);
                    int defaultDeltaFuture = GetDefaultWriteMonths(row.EntityName, false);

                    Label writeFullLabel = new Label { Text = "P:", Location = new Point(355, y + 2), AutoSize = true, Font = new Font("Segoe UI", 7.5f), ForeColor = Color.FromArgb(76, 175, 80) };
                    settingsPanel.Controls.Add(writeFullLabel);
                    NumericUpDown writeFull = new NumericUpDown
                    {
                        Location = new Point(390, y),
                        Size = new Size(50, 20),
                        Minimum = 0,
                        Maximum = 240,
                        Value = defaultFullFuture,
                        Font = new Font("Segoe UI", 7.5f)
                    };
                    settingsPanel.Controls.Add(writeFull);
                    _fullFutureMonthControls[row.EntityName] = writeFull;

                    Label writeDeltaLabel = new Label { Text = "|F:", Location = new Point(448, y + 2), AutoSize = true, Font = new Font("Segoe UI", 7.5f), ForeColor = Color.FromArgb(76, 175, 80) };
                    settingsPanel.Controls.Add(writeDeltaLabel);
                    NumericUpDown writeDelta = new NumericUpDown
                    {
                        Location = new Point(492, y),
                        Size = new Size(50, 20),
                        Minimum = 0,
                        Maximum = 240,
                        Value = defaultDeltaFuture,
                        Font = new Font("Segoe UI", 7.5f)
                    };
                    settingsPanel.Controls.Add(writeDelta);
                    _deltaFutureMonthControls[row.EntityName] = writeDelta;
                }
            }
            y += 24;
        }
    }

    /// <summary>
    /// Copies each stored value into its matching control; a null property leaves the default built
    /// by BuildSettingsRows in place.
    /// </summary>
    private void LoadSettings(SyncWindowSettings settings)
    {
        LoadSettingValue(_fullMonthControls, "appointment", settings.AppointmentFullMonths);
        LoadSettingValue(_deltaMonthControls, "appointment", settings.AppointmentDeltaMonths);
        LoadSettingValue(_fullMonthControls, "transaction", settings.TransactionFullMonths);
        LoadSettingValue(_deltaMonthControls, "transaction", settings.TransactionDeltaMonths);
        LoadSettingValue(_fullMonthControls, "treatmentplan", settings.TreatmentPlanFullMonths);
        LoadSettingValue(_deltaMonthControls, "treatmentplan", settings.TreatmentPlanDeltaMonths);
        LoadSettingValue(_fullMonthControls, "note", settings.NoteFullMonths);
        LoadSettingValue(_deltaMonthControls, "note", settings.NoteDeltaMonths);
        LoadSettingValue(_fullMonthControls, "perio_chart", settings.PerioChartFullMonths);
        LoadSettingValue(_deltaMonthControls, "perio_chart", settings.PerioChartDeltaMonths);
        LoadSettingValue(_fullFutureMonthControls, "appointment", settings.AppointmentFullFutureMonths);
        LoadSettingValue(_deltaFutureMonthControls, "appointment", settings.AppointmentDeltaFutureMonths);
        LoadSettingValue(_fullFutureMonthControls, "transaction", settings.TransactionFullFutureMonths);
        LoadSettingValue(_deltaFutureMonthControls, "transaction", settings.TransactionDeltaFutureMonths);
        LoadSettingValue(_fullFutureMonthControls, "treatmentplan", settings.TreatmentPlanFullFutureMonths);
        LoadSettingValue(_deltaFutureMonthControls, "treatmentplan", settings.TreatmentPlanDeltaFutureMonths);
    }

    private static void LoadSettingValue(Dictionary<string, NumericUpDown> controls, string entityName, int? value)
    {
        // A missing value keeps the control's current default.
        if (!value.HasValue) return;

        // Entities that have no control in the given dictionary are ignored.
        if (!controls.TryGetValue(entityName, out NumericUpDown control)) return;

        // NumericUpDown throws when Value is set outside its range, so the value is clamped first:
        // 300 becomes 240 and -5 becomes 0.
        int clamped = Math.Max((int)control.Minimum, Math.Min((int)control.Maximum, value.Value));
        control.Value = clamped;
    }

    /// <summary>
    /// Creates the fixed controls; settingsPanel must exist before BuildSettingsRows adds rows to
    /// it, and layout is suspended until all controls are added.
    /// </summary>
    private void InitializeComponent()
    {
        this.SuspendLayout();
        this.Text = "Delta / Full Sync Window Settings";
        this.Size = new Size(680, 560);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.StartPosition = FormStartPosition.CenterParent;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.BackColor = Color.White;
        this.Font = new Font("Segoe UI", 8.25f);

        entityLabel = new Label();
        entityLabel.Text = "entity";
        entityLabel.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold);
        entityLabel.ForeColor = Color.FromArgb(51, 51, 51);
        entityLabel.Location = new Point(15, 15);
        entityLabel.AutoSize = true;
        this.Controls.Add(entityLabel);

        this.noteLabel = new Label();
        this.noteLabel.Text = ":::read months/:::write months";
        this.noteLabel.Font = new Font("Segoe UI", 7.5f, FontStyle.Italic);
        this.noteLabel.ForeColor = Color.Gray;
        this.noteLabel.Location = new Point(15, 38);
        this.noteLabel.AutoSize = true;
        this.Controls.Add(this.noteLabel);

        enableSelectiveSyncCheckbox = new CheckBox();
        enableSelectiveSyncCheckbox.Text = "Enable Selective Sync";
        enableSelectiveSyncCheckbox.Font = new Font("Segoe UI", 8.25f, FontStyle.Bold);
        enableSelectiveSyncCheckbox.Location = new Point(20, 62);
        enableSelectiveSyncCheckbox.AutoSize = true;
        enableSelectiveSyncCheckbox.CheckedChanged += OnEnableSelectiveSyncChanged;
        this.Controls.Add(enableSelectiveSyncCheckbox);

        // Separator line
        Label separator = new Label
        {
            BorderStyle = BorderStyle.Fixed3D,
            Location = new Point(15, 85),
            Size = new Size(635, 2)
        };
        this.Controls.Add(separator);

        // Settings panel with fixed layout
        settingsPanel = new Panel
        {
            Location = new Point(15, 92),
            Size = new Size(635, 380),
            AutoScroll = true
        };
        this.Controls.Add(settingsPanel);

        // Buttons at the bottom
        okButton = new Button
        {
            Text = "ok",
            Size = new Size(90, 32),
            Location = new Point(470, 480),
            BackColor = Color.FromArgb(33, 150, 243),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand
        };
        okButton.FlatAppearance.BorderSize = 0;
        okButton.Click += OkButton_Click;
        this.Controls.Add(okButton);

        cancelButton = new Button
        {
            Text = "cancel",
            Size = new Size(90, 32),
            Location = new Point(570, 480),
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand
        };
        cancelButton.Click += CancelButton_Click;
        this.Controls.Add(cancelButton);

        this.ResumeLayout(false);
        this.PerformLayout();
    }

    private void LoadSelection(string selectedEntities)
    {
        // Null or blank input selects DefaultSelectedEntities. Otherwise names are split on comma,
        // semicolon or bar, trimmed, and compared case-insensitively, so " Appointment ;note"
        // selects appointment and note.
        HashSet<string> selected = string.IsNullOrWhiteSpace(selectedEntities)
            ? new HashSet<string>(DefaultSelectedEntities, StringComparer.OrdinalIgnoreCase)
            : new HashSet<string>(
                selectedEntities
                    .Split(new[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(value => value.Trim()),
                StringComparer.OrdinalIgnoreCase);

        foreach (KeyValuePair<string, CheckBox> entry in _entitySelectionControls)
        {
            // Checkboxes whose name is not in the set are cleared, and names that match no
            // checkbox are dropped.
            entry.Value.Checked = selected.Contains(entry.Key);
        }
        // The master checkbox ends up checked only when every entity checkbox is checked.
        UpdateEnableCheckboxState();
    }

    /// <summary>
    /// Checking or unchecking the master box copies its state onto every entity checkbox.
    /// </summary>
    private void OnEnableSelectiveSyncChanged(object sender, EventArgs e)
    {
        foreach (KeyValuePair<string, CheckBox> entry in _entitySelectionControls)
        {
            entry.Value.Checked = enableSelectiveSyncCheckbox.Checked;
        }
    }

    private void UpdateEnableCheckboxState()
    {
        bool allChecked = _entitySelectionControls.Values.All(cb => cb.Checked);

        // The handler is detached while Checked is set, so the change does not push the master
        // state back onto every entity checkbox and overwrite a partial selection.
        enableSelectiveSyncCheckbox.CheckedChanged -= OnEnableSelectiveSyncChanged;
        enableSelectiveSyncCheckbox.Checked = allChecked;
        enableSelectiveSyncCheckbox.CheckedChanged += OnEnableSelectiveSyncChanged;
    }


    private void OkButton_Click(object sender, EventArgs e)
    {
        // Takes the keys of the checked boxes in dictionary enumeration order.
        List<string> selectedEntities = _entitySelectionControls
            .Where(entry => entry.Value.Checked)
            .Select(entry => entry.Key)
            .ToList();

        // An empty selection yields an empty string rather than null; the separator string comes
        // from ResourceStrings.
        selectedEntitiesText = selectedEntities.Count == 0 ? string.Empty : string.Join(ResourceStrings.Get(1185613987), selectedEntities);
        // Each property is null when its control is missing or still holds its default, so only
        // changed values are passed on.
        selectedSettings = new SyncWindowSettings
        {
            AppointmentFullMonths = GetOverrideMonths("appointment", full: true),
            AppointmentDeltaMonths = GetOverrideMonths("appointment", full: false),

            TransactionFullMonths = GetOverrideMonths("transaction", full: true),
            TransactionDeltaMonths = GetOverrideMonths("transaction", full: false),

            TreatmentPlanFullMonths = GetOverrideMonths("treatmentplan", full: true),
            TreatmentPlanDeltaMonths = GetOverrideMonths("treatmentplan", full: false),

            NoteFullMonths = GetOverrideMonths("note", full: true),
            NoteDeltaMonths = GetOverrideMonths("note", full: false),

            PerioChartFullMonths = GetOverrideMonths("perio_chart", full: true),
            PerioChartDeltaMonths = GetOverrideMonths("perio_chart", full: false),

            AppointmentFullFutureMonths = GetOverrideFutureMonths("appointment", full: true),
            AppointmentDeltaFutureMonths = GetOverrideFutureMonths("appointment", full: false),

            TransactionFullFutureMonths = GetOverrideFutureMonths("transaction", full: true),
            TransactionDeltaFutureMonths = GetOverrideFutureMonths("transaction", full: false),

            TreatmentPlanFullFutureMonths = GetOverrideFutureMonths("treatmentplan", full: true),
            TreatmentPlanDeltaFutureMonths = GetOverrideFutureMonths("treatmentplan", full: false)
        };
        DialogResult = DialogResult.OK;
        Close();
    }

    private int? GetOverrideMonths(string entityName, bool full)
    {
        Dictionary<string, NumericUpDown> controls = full ? _fullMonthControls : _deltaMonthControls;
        if (!controls.TryGetValue(entityName, out NumericUpDown control)) return null;

        // The default is looked up case-insensitively; if no entry matches, defaultValue stays
        // null and the control value is always returned.
        int? defaultValue = null;
        foreach (var def in DefaultRowDefinitions)
        {
            if (string.Equals(def.EntityName, entityName, StringComparison.OrdinalIgnoreCase))
            {
                defaultValue = full ? def.DefaultFullMonths : def.DefaultDeltaMonths;
                break;
            }
        }

        int value = (int)control.Value;
        // For example, transaction full at 60 returns null, while at 48 it returns 48.
        return defaultValue.HasValue && value == defaultValue.Value ? (int?)null : value;
    }

    /// <summary>
    /// Supplies defaults for the future spin boxes: full is 24 for every entity, and delta is 6 for
    /// transaction, 2 for treatmentplan and 6 for any other name, including appointment.
    /// </summary>
    private static int GetDefaultWriteMonths(string entityName, bool full)
    {
        if (string.Equals(entityName, "transaction", StringComparison.OrdinalIgnoreCase)) return full ? 24 : 6;
        if (string.Equals(entityName, "treatmentplan", StringComparison.OrdinalIgnoreCase)) return full ? 24 : 2;
        return full ? 24 : 6; // appointment
    }

    private int? GetOverrideFutureMonths(string entityName, bool full)
    {
        Dictionary<string, NumericUpDown> controls = full ? _fullFutureMonthControls : _deltaFutureMonthControls;
        if (!controls.TryGetValue(entityName, out NumericUpDown control)) return null;

        int defaultValue = GetDefaultWriteMonths(entityName, full);
        int value = (int)control.Value;
        // Unlike GetOverrideMonths, a default always exists here: appointment delta at 6 gives
        // null, and at 3 gives 3.
        return value == defaultValue ? (int?)null : value;
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
        // Leaves selectedEntitiesText and selectedSettings null, so callers read null from both
        // getters.
        DialogResult = DialogResult.Cancel;
        Close();
    }
}

// Helper class to add a rotating animation to buttons
internal static class ButtonSpinner
{
    /// <summary>
    /// Keyed by button, so each button has at most one running animation; because the map is
    /// static, entries stay until StopSpinner removes them.
    /// </summary>
    private static readonly Dictionary<Button, SpinnerState> _activeButtons = new Dictionary<Button, SpinnerState>();

    public static void StartSpinner(Button button, char icon, int size, Color color)
    {
        // Stopping first disposes the timer and frames from any earlier call, so a restart does
        // not leave a second timer running.
        StopSpinner(button);

        // Twelve frames at 30-degree steps cover a full turn: frame i is drawn at i * 30 degrees,
        // so frame 11 is at 330.
        var state = new SpinnerState
        {
            Frames = new Bitmap[12] // 30-degree steps
        };

        // Generate all rotation frames
        for (int i = 0; i < 12; i++)
        {
            state.Frames[i] = CreateRotatedBitmap(icon, size, color, i * 30f);
        }

        // This is a Windows Forms timer, so Tick runs on the UI thread and may set button.Image
        // directly; 70 ms per frame gives one full turn every 840 ms.
        state.Timer = new Timer { Interval = 70 };

        state.Timer.Tick += (s, e) =>
        {
            // Cycle through the animation frames
            button.Image = state.Frames[state.FrameIndex];
            // Wraps back to 0 after frame 11.
            state.FrameIndex = (state.FrameIndex + 1) % state.Frames.Length;
        };

        // Shows the first frame immediately instead of waiting for the first tick, which then
        // shows frame 0 again because FrameIndex starts at 0.
        button.Image = state.Frames[0];
        state.Timer.Start();
        _activeButtons[button] = state;
    }

    public static void StopSpinner(Button button)
    {
        if (!_activeButtons.TryGetValue(button, out var state)) return;

        // The entry is removed before disposal, so a second call returns early instead of
        // disposing the same objects twice.
        _activeButtons.Remove(button);
        state.Timer.Stop();
        state.Timer.Dispose();
        // The image is cleared before the frames are disposed, so the button never keeps a
        // disposed bitmap as its image.
        button.Image = null;

        foreach (var frame in state.Frames)
        {
            frame?.Dispose();
        }
    }

    //A method that draws and returns a bitmap of the icon rotated around the center of the image by the given angle
    private static Bitmap CreateRotatedBitmap(char icon, int size, Color color, float angle)
    {
        // The returned bitmap belongs to the caller; StartSpinner stores it in the frame array and
        // StopSpinner disposes it.
        var bmp = new Bitmap(size, size);
        using (var g = Graphics.FromImage(bmp))
        using (var font = new Font("Segoe UI Symbol", size * 0.6f, FontStyle.Regular, GraphicsUnit.Pixel))
        using (var brush = new SolidBrush(color))
        using (var format = new StringFormat
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Center
        })
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.Clear(Color.Transparent);

            // Rotate around the center of the image
            g.TranslateTransform(size / 2f, size / 2f);
            // Rotation is applied between the two translations, so the centre point, for example
            // (16, 16) when size is 32, maps to itself.
            g.RotateTransform(angle);
            g.TranslateTransform(-size / 2f, -size / 2f);

            // The glyph is centred in the full square, and the font size is 60 percent of size in
            // pixels, about 19 px when size is 32.
            g.DrawString(icon.ToString(), font, brush, new RectangleF(0, 0, size, size), format);
        }

        return bmp;
    }

    // A helper class that holds the animation state of a button
    private class SpinnerState
    {
        public Timer Timer;
        public Bitmap[] Frames;
        /// <summary>
        /// Index of the frame the next tick will show, kept within 0 to Frames.Length - 1 by the
        /// modulo in the Tick handler.
        /// </summary>
        public int FrameIndex;
    }
}
