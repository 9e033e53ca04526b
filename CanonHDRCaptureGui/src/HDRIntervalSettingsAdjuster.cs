/*
 * Binds one HDRIntervalSettings object to a panel of two date pickers, a text box and two check
 * boxes, in both directions. UpdateValues copies the object into the controls, and each control's
 * handler writes its own field back, doing nothing while no settings are attached. WinForms raises
 * ValueChanged and CheckedChanged only when a value really changes, so the handlers that
 * UpdateValues triggers write back values the object already has. The nested refreshes end once
 * the controls match the object.
 */
using System;
using System.Windows.Forms;

namespace CanonHDRCaptureGui
{
    /// <summary>
    /// This panel edits one HDRIntervalSettings in place: start and end time, interval, single
    /// and continuous. Each change goes straight into Settings; null disables the panel.
    /// </summary>
    public class HDRIntervalSettingsAdjuster : UserControl
    {
        private System.ComponentModel.Container components = null;
        private GroupBox intervalGroupBox;
        private Label startLabel;
        private DateTimePicker startDateTimePicker;
        private Label endLabel;
        private DateTimePicker endDateTimePicker;
        private Label intervalLabel;
        private TextBox intervalTextBox;
        private CheckBox singleCheckBox;
        private CheckBox continuousCheckBox;
        private HDRIntervalSettings settings;

        public HDRIntervalSettingsAdjuster()
        {
            InitializeComponent();
            // With no settings yet, this only disables the group box, so the panel stays inert
            // until Settings is assigned.
            UpdateValues();
        }

        public HDRIntervalSettings Settings
        {
            get { return settings; }
            set
            {
                settings = value;
                // The object is shared by reference, so the caller sees each edit; replacing it
                // refreshes every control at once.
                UpdateValues();
            }
        }

        /// <summary>
        /// Pushes every field of Settings into the controls, or disables them without settings.
        /// </summary>
        public void UpdateValues()
        {
            intervalGroupBox.Enabled = (settings != null);
            if (settings == null)
                return;
            // A StartTime or EndTime outside the picker's MinDate–MaxDate range makes these
            // assignments throw.
            startDateTimePicker.Value = settings.StartTime;
            endDateTimePicker.Value = settings.EndTime;
            intervalTextBox.Text = settings.Interval.ToString();
            singleCheckBox.Checked = settings.Single;
            continuousCheckBox.Checked = settings.Continuous;
            // An interval only counts when the entry is neither single nor continuous.
            intervalTextBox.Enabled = !settings.Single && !settings.Continuous;
        }

        private void startDateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            if (settings != null)
                settings.StartTime = startDateTimePicker.Value;
        }

        private void endDateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            if (settings != null)
                settings.EndTime = endDateTimePicker.Value;
        }

        /// <summary>
        /// The text must parse as a positive time span (hh:mm:ss); otherwise the stored interval
        /// is shown again.
        /// </summary>
        private void intervalTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (settings == null)
                return;
            TimeSpan interval;
            // TryParse accepts more than hh:mm:ss, e.g. "5" is read as five days. "00:10:00"
            // stores ten minutes, while "0:00:00" or text that does not parse keeps the old
            // interval.
            if (TimeSpan.TryParse(intervalTextBox.Text, out interval) && interval > TimeSpan.Zero)
                settings.Interval = interval;
            // The text is always rewritten, so the box shows the stored interval in TimeSpan's own
            // format, e.g. "0:10" becomes "00:10:00"; e.Cancel is never set, so focus leaves the
            // box either way.
            intervalTextBox.Text = settings.Interval.ToString();
        }

        /// <summary>
        /// Single and Continuous exclude each other; setting one clears the other in Settings, so
        /// the controls are refreshed afterwards.
        /// </summary>
        private void singleCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (settings != null)
            {
                settings.Single = singleCheckBox.Checked;
                // The refresh also enables or disables the interval box, which depends on both
                // flags.
                UpdateValues();
            }
        }

        private void continuousCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (settings != null)
            {
                settings.Continuous = continuousCheckBox.Checked;
                UpdateValues();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.intervalGroupBox = new System.Windows.Forms.GroupBox();
            this.startLabel = new System.Windows.Forms.Label();
            this.startDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.endLabel = new System.Windows.Forms.Label();
            this.endDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.intervalLabel = new System.Windows.Forms.Label();
            this.intervalTextBox = new System.Windows.Forms.TextBox();
            this.singleCheckBox = new System.Windows.Forms.CheckBox();
            this.continuousCheckBox = new System.Windows.Forms.CheckBox();
            this.intervalGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // intervalGroupBox
            // 
            this.intervalGroupBox.Controls.Add(this.startLabel);
            this.intervalGroupBox.Controls.Add(this.startDateTimePicker);
            this.intervalGroupBox.Controls.Add(this.endLabel);
            this.intervalGroupBox.Controls.Add(this.endDateTimePicker);
            this.intervalGroupBox.Controls.Add(this.intervalLabel);
            this.intervalGroupBox.Controls.Add(this.intervalTextBox);
            this.intervalGroupBox.Controls.Add(this.singleCheckBox);
            this.intervalGroupBox.Controls.Add(this.continuousCheckBox);
            this.intervalGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.intervalGroupBox.Location = new System.Drawing.Point(0, 0);
            this.intervalGroupBox.Name = "intervalGroupBox";
            this.intervalGroupBox.Size = new System.Drawing.Size(146, 269);
            this.intervalGroupBox.TabIndex = 0;
            this.intervalGroupBox.TabStop = false;
            this.intervalGroupBox.Text = "Interval Settings";
            // 
            // startLabel
            // 
            this.startLabel.Location = new System.Drawing.Point(6, 18);
            this.startLabel.Name = "startLabel";
            this.startLabel.Size = new System.Drawing.Size(134, 16);
            this.startLabel.TabIndex = 0;
            this.startLabel.Text = "Start:";
            // 
            // startDateTimePicker
            // 
            this.startDateTimePicker.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.startDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.startDateTimePicker.Location = new System.Drawing.Point(6, 36);
            this.startDateTimePicker.Name = "startDateTimePicker";
            this.startDateTimePicker.ShowUpDown = true;
            this.startDateTimePicker.Size = new System.Drawing.Size(134, 20);
            this.startDateTimePicker.TabIndex = 1;
            this.startDateTimePicker.ValueChanged += new System.EventHandler(this.startDateTimePicker_ValueChanged);
            // 
            // endLabel
            // 
            this.endLabel.Location = new System.Drawing.Point(6, 64);
            this.endLabel.Name = "endLabel";
            this.endLabel.Size = new System.Drawing.Size(134, 16);
            this.endLabel.TabIndex = 2;
            this.endLabel.Text = "End:";
            // 
            // endDateTimePicker
            // 
            this.endDateTimePicker.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.endDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.endDateTimePicker.Location = new System.Drawing.Point(6, 82);
            this.endDateTimePicker.Name = "endDateTimePicker";
            this.endDateTimePicker.ShowUpDown = true;
            this.endDateTimePicker.Size = new System.Drawing.Size(134, 20);
            this.endDateTimePicker.TabIndex = 3;
            this.endDateTimePicker.ValueChanged += new System.EventHandler(this.endDateTimePicker_ValueChanged);
            // 
            // intervalLabel
            // 
            this.intervalLabel.Location = new System.Drawing.Point(6, 110);
            this.intervalLabel.Name = "intervalLabel";
            this.intervalLabel.Size = new System.Drawing.Size(134, 16);
            this.intervalLabel.TabIndex = 4;
            this.intervalLabel.Text = "Interval (hh:mm:ss):";
            // 
            // intervalTextBox
            // 
            this.intervalTextBox.Location = new System.Drawing.Point(6, 128);
            this.intervalTextBox.Name = "intervalTextBox";
            this.intervalTextBox.Size = new System.Drawing.Size(134, 20);
            this.intervalTextBox.TabIndex = 5;
            this.intervalTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.intervalTextBox_Validating);
            // 
            // singleCheckBox
            // 
            this.singleCheckBox.Location = new System.Drawing.Point(6, 156);
            this.singleCheckBox.Name = "singleCheckBox";
            this.singleCheckBox.Size = new System.Drawing.Size(134, 20);
            this.singleCheckBox.TabIndex = 6;
            this.singleCheckBox.Text = "single";
            this.singleCheckBox.UseVisualStyleBackColor = true;
            this.singleCheckBox.CheckedChanged += new System.EventHandler(this.singleCheckBox_CheckedChanged);
            // 
            // continuousCheckBox
            // 
            this.continuousCheckBox.Location = new System.Drawing.Point(6, 180);
            this.continuousCheckBox.Name = "continuousCheckBox";
            this.continuousCheckBox.Size = new System.Drawing.Size(134, 20);
            this.continuousCheckBox.TabIndex = 7;
            this.continuousCheckBox.Text = "continuous";
            this.continuousCheckBox.UseVisualStyleBackColor = true;
            this.continuousCheckBox.CheckedChanged += new System.EventHandler(this.continuousCheckBox_CheckedChanged);
            // 
            // HDRIntervalSettingsAdjuster
            // 
            this.Controls.Add(this.intervalGroupBox);
            this.Name = "HDRIntervalSettingsAdjuster";
            this.Size = new System.Drawing.Size(146, 269);
            this.intervalGroupBox.ResumeLayout(false);
            this.intervalGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
