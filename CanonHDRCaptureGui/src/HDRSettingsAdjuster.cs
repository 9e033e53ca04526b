/*
 * A user control that edits an HDRSequenceSetting: the start aperture, shutter and ISO through a
 * nested CameraSettingsAdjuster, plus step size, mode, shot count, min/max aperture and shutter
 * bounds, and a sequence name. The owner first passes the camera's value lists to InitLists and
 * then assigns Settings. Both paths end in UpdateValues, which copies the object into the controls
 * and enables the groups, or disables them when it is null. Event handlers write each change
 * straight back into that same settings object, which the control and its owner share. The min/max
 * handlers reject bounds that would leave the start value outside, by comparing positions in the
 * value lists.
 */
using System;
using System.Windows.Forms;
using CanonHDRCaptureShared;

namespace CanonHDRCaptureGui
{

	public class HDRSettingsAdjuster : System.Windows.Forms.UserControl
	{

		/// <summary>
		/// Holds the start Av, Tv and ISO values and their value lists; the min/max handlers read
		/// its Tv and Av lists for their index comparisons.
		/// </summary>
		private CameraSettingsAdjuster camSettingsAdjuster;
		private System.Windows.Forms.ComboBox stepSizeComboBox;
        private System.Windows.Forms.ComboBox shotCountComboBox;
		private System.Windows.Forms.Label stepSizeLabel;
        private System.Windows.Forms.Label label2;


		private System.ComponentModel.Container components = null;
        private Label sequenceNameLabel;
        private TextBox sequenceNameTextBox;
        private RadioButton autoRadioButton;
        private RadioButton manualRadioButton;
        private GroupBox camSettingsGroupBox;
        private GroupBox manualSettingsGroupBox;
        private GroupBox autoSettingsGroupBox;
        private GroupBox stepShotGroupBox;
        private ComboBox minAvComboBox;
        private ComboBox minTvComboBox;
        private ComboBox maxAvComboBox;
        private ComboBox maxTvComboBox;
        private Label minAvLabel;
        private Label minTvLabel;
        private Label maxAvLabel;
        private Label maxTvLabel;
		/// <summary>
		/// The object being edited; handlers change it in place, and while it is null UpdateValues
		/// keeps the groups disabled.
		/// </summary>
		private HDRSequenceSetting settings;
        
        public HDRSettingsAdjuster()
		{
					
			InitializeComponent();
            // The designer places the manual box at y=349 and the auto box at y=219; stacking them
            // makes the two modes share one spot, with only one shown at a time.
            manualSettingsGroupBox.Location = autoSettingsGroupBox.Location;
            manualSettingsGroupBox.Visible = false;
            autoRadioButton.Checked = true;
            // Height becomes 219 + 126 = 345, the bottom of the auto box, which trims the
            // designer's 436; the 70-pixel manual box fits inside it at the same spot.
            this.Size=new System.Drawing.Size(196, autoSettingsGroupBox.Location.Y+autoSettingsGroupBox.Size.Height);
		}

		/// <summary>
		/// The same Tv and Av lists fill the min/max dropdowns and back the index checks in their
		/// handlers; the closing UpdateValues reselects the current settings in the freshly filled
		/// boxes.
		/// </summary>
		public void InitLists(SettingValueList avList,SettingValueList tvList, SettingValueList isoList)
		{
			
			camSettingsAdjuster.AvValueList=avList;
			camSettingsAdjuster.TvValueList=tvList;
			camSettingsAdjuster.IsoValueList=isoList;

			addValuesToComboBox(minTvComboBox,tvList);
			addValuesToComboBox(minAvComboBox,avList);

			addValuesToComboBox(maxTvComboBox,tvList);
			addValuesToComboBox(maxAvComboBox,avList);

            

			UpdateValues();
		}

		/// <summary>
		/// A null Values array leaves the box empty and disabled, while an empty array leaves it
		/// enabled with no items.
		/// </summary>
		private void addValuesToComboBox(ComboBox b,SettingValueList list)
		{
			b.Items.Clear();
			if (list.Values != null) 
			{
				for (int i=0;i<list.Values.Length;i++)
				{
					b.Items.Add(list.Values[i]);
				}
                b.Enabled = true;
			}
            else
            {
                b.Enabled = false;
            }
		}

		/// <summary>
		/// With no items loaded yet, the value itself becomes the only entry so it can still be
		/// shown.
		/// </summary>
		private void displayValueInComboBox(ComboBox b,SettingValue val)
		{
			if (b.Items.Count==0)
			{
				b.Items.Add(val);
			}
			b.SelectedItem=val;
		}

		public HDRSequenceSetting Settings
		{
			get
			{
				return settings;
			}
			set
			{
				// Assigning a new object, or null, refreshes the controls at once through
				// UpdateValues.
				settings=value;
				UpdateValues();
			}
		}

		/// <summary>
		/// Programmatic selections here raise SelectedIndexChanged on the min/max boxes, so their
		/// checks run against settings.StartSetting; the step and shot boxes listen to
		/// SelectionChangeCommitted, which only user picks raise.
		/// </summary>
		public void UpdateValues()
		{
			if (Settings!=null)
			{
				HDRSequenceSetting s=Settings;

				camSettingsAdjuster.AvValue=s.StartSetting.AvSetting;
				camSettingsAdjuster.TvValue=s.StartSetting.TvSetting;
				camSettingsAdjuster.IsoValue=s.StartSetting.IsoSetting;


				// The step and shot items are strings, so the numbers are turned into text to
				// match; a StepSize of 3 selects the item "3".
				stepSizeComboBox.SelectedItem = "" + s.StepSize;
				shotCountComboBox.SelectedItem = "" + s.ShotCount;
                // Only the auto button is set; clearing it lets autoRadioButton_CheckedChanged
                // check the manual one and swap the visible group.
                autoRadioButton.Checked = (s.Mode == HDRType.Auto);
				displayValueInComboBox(minTvComboBox,s.MinTvSetting);
				displayValueInComboBox(maxTvComboBox,s.MaxTvSetting);
				displayValueInComboBox(minAvComboBox,s.MinAvSetting);
				displayValueInComboBox(maxAvComboBox,s.MaxAvSetting);

                sequenceNameTextBox.Text = s.SequenceName;

				SetEnabled(true);
			}
			else
			{
				SetEnabled(false);
			}
		}

		/// <summary>
		/// Disabling a group box also disables the combo boxes inside it, whatever Enabled value
		/// addValuesToComboBox gave them.
		/// </summary>
		private void SetEnabled(bool enabled)
		{
			camSettingsGroupBox.Enabled=enabled;
		    manualSettingsGroupBox.Enabled =enabled;
            autoSettingsGroupBox.Enabled=enabled;
            stepShotGroupBox.Enabled = enabled;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer

		/// <summary>
		/// Builds the layout top to bottom: start settings at y=0, step size, mode buttons and name
		/// at y=99, automatic bounds at y=219, and manual shot count below. Min/max boxes are wired
		/// to SelectedIndexChanged, step and shot boxes to SelectionChangeCommitted.
		/// </summary>
		private void InitializeComponent()
		{
            this.camSettingsGroupBox = new System.Windows.Forms.GroupBox();
            this.camSettingsAdjuster = new CanonHDRCaptureGui.CameraSettingsAdjuster();
            this.stepSizeComboBox = new System.Windows.Forms.ComboBox();
            this.shotCountComboBox = new System.Windows.Forms.ComboBox();
            this.stepSizeLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.stepShotGroupBox = new System.Windows.Forms.GroupBox();
            this.manualRadioButton = new System.Windows.Forms.RadioButton();
            this.autoRadioButton = new System.Windows.Forms.RadioButton();
            this.sequenceNameLabel = new System.Windows.Forms.Label();
            this.sequenceNameTextBox = new System.Windows.Forms.TextBox();
            this.manualSettingsGroupBox = new System.Windows.Forms.GroupBox();
            this.autoSettingsGroupBox = new System.Windows.Forms.GroupBox();
            this.minAvComboBox = new System.Windows.Forms.ComboBox();
            this.minTvComboBox = new System.Windows.Forms.ComboBox();
            this.maxAvComboBox = new System.Windows.Forms.ComboBox();
            this.maxTvComboBox = new System.Windows.Forms.ComboBox();
            this.minAvLabel = new System.Windows.Forms.Label();
            this.minTvLabel = new System.Windows.Forms.Label();
            this.maxAvLabel = new System.Windows.Forms.Label();
            this.maxTvLabel = new System.Windows.Forms.Label();
            this.camSettingsGroupBox.SuspendLayout();
            this.stepShotGroupBox.SuspendLayout();
            this.manualSettingsGroupBox.SuspendLayout();
            this.autoSettingsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // camSettingsGroupBox
            // 
            this.camSettingsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.camSettingsGroupBox.Controls.Add(this.camSettingsAdjuster);
            this.camSettingsGroupBox.Location = new System.Drawing.Point(0, 0);
            this.camSettingsGroupBox.Name = "camSettingsGroupBox";
            this.camSettingsGroupBox.Size = new System.Drawing.Size(196, 96);
            this.camSettingsGroupBox.TabIndex = 0;
            this.camSettingsGroupBox.TabStop = false;
            this.camSettingsGroupBox.Text = "Start Settings";
            // 
            // camSettingsAdjuster
            // 
            this.camSettingsAdjuster.Dock = System.Windows.Forms.DockStyle.Fill;
            this.camSettingsAdjuster.Location = new System.Drawing.Point(3, 16);
            this.camSettingsAdjuster.Name = "camSettingsAdjuster";
            this.camSettingsAdjuster.Size = new System.Drawing.Size(190, 77);
            this.camSettingsAdjuster.TabIndex = 0;
            this.camSettingsAdjuster.AvValueChanged += new System.EventHandler(this.camSettingsAdjuster_AvValueChanged);
            this.camSettingsAdjuster.IsoValueChanged += new System.EventHandler(this.camSettingsAdjuster_IsoValueChanged);
            this.camSettingsAdjuster.TvValueChanged += new System.EventHandler(this.camSettingsAdjuster_TvValueChanged);
            // 
            // stepSizeComboBox
            // 
            this.stepSizeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.stepSizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.stepSizeComboBox.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9"});
            this.stepSizeComboBox.Location = new System.Drawing.Point(74, 18);
            this.stepSizeComboBox.Name = "stepSizeComboBox";
            this.stepSizeComboBox.Size = new System.Drawing.Size(116, 21);
            this.stepSizeComboBox.TabIndex = 1;
            this.stepSizeComboBox.SelectionChangeCommitted += new System.EventHandler(this.stepSizeComboBox_SelectionChangeCommitted);
            // 
            // shotCountComboBox
            // 
            this.shotCountComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.shotCountComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.shotCountComboBox.Items.AddRange(new object[] {
            "1",
            "3",
            "5",
            "7",
            "9",
            "11",
            "15",
            "17"});
            this.shotCountComboBox.Location = new System.Drawing.Point(74, 19);
            this.shotCountComboBox.Name = "shotCountComboBox";
            this.shotCountComboBox.Size = new System.Drawing.Size(116, 21);
            this.shotCountComboBox.TabIndex = 9;
            this.shotCountComboBox.SelectionChangeCommitted += new System.EventHandler(this.shotCountComboBox_SelectionChangeCommitted);
            // 
            // stepSizeLabel
            // 
            this.stepSizeLabel.Location = new System.Drawing.Point(6, 18);
            this.stepSizeLabel.Name = "stepSizeLabel";
            this.stepSizeLabel.Size = new System.Drawing.Size(66, 21);
            this.stepSizeLabel.TabIndex = 3;
            this.stepSizeLabel.Text = "Step Size:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(6, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(66, 21);
            this.label2.TabIndex = 4;
            this.label2.Text = "Shot Count:";
            // 
            // stepShotGroupBox
            // 
            this.stepShotGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.stepShotGroupBox.Controls.Add(this.manualRadioButton);
            this.stepShotGroupBox.Controls.Add(this.autoRadioButton);
            this.stepShotGroupBox.Controls.Add(this.sequenceNameLabel);
            this.stepShotGroupBox.Controls.Add(this.sequenceNameTextBox);
            this.stepShotGroupBox.Controls.Add(this.stepSizeLabel);
            this.stepShotGroupBox.Controls.Add(this.stepSizeComboBox);
            this.stepShotGroupBox.Location = new System.Drawing.Point(0, 99);
            this.stepShotGroupBox.Name = "stepShotGroupBox";
            this.stepShotGroupBox.Size = new System.Drawing.Size(196, 115);
            this.stepShotGroupBox.TabIndex = 5;
            this.stepShotGroupBox.TabStop = false;
            // 
            // manualRadioButton
            // 
            this.manualRadioButton.AutoSize = true;
            this.manualRadioButton.Location = new System.Drawing.Point(86, 45);
            this.manualRadioButton.Name = "manualRadioButton";
            this.manualRadioButton.Size = new System.Drawing.Size(59, 17);
            this.manualRadioButton.TabIndex = 3;
            this.manualRadioButton.Text = "manual";
            this.manualRadioButton.UseVisualStyleBackColor = true;
            this.manualRadioButton.CheckedChanged += new System.EventHandler(this.manualRadioButton_CheckedChanged);
            // 
            // autoRadioButton
            // 
            this.autoRadioButton.AutoSize = true;
            this.autoRadioButton.Checked = true;
            this.autoRadioButton.Location = new System.Drawing.Point(9, 45);
            this.autoRadioButton.Name = "autoRadioButton";
            this.autoRadioButton.Size = new System.Drawing.Size(71, 17);
            this.autoRadioButton.TabIndex = 2;
            this.autoRadioButton.TabStop = true;
            this.autoRadioButton.Text = "automatic";
            this.autoRadioButton.UseVisualStyleBackColor = true;
            this.autoRadioButton.CheckedChanged += new System.EventHandler(this.autoRadioButton_CheckedChanged);
            // 
            // sequenceNameLabel
            // 
            this.sequenceNameLabel.AutoSize = true;
            this.sequenceNameLabel.Location = new System.Drawing.Point(6, 68);
            this.sequenceNameLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
            this.sequenceNameLabel.Name = "sequenceNameLabel";
            this.sequenceNameLabel.Size = new System.Drawing.Size(90, 13);
            this.sequenceNameLabel.TabIndex = 6;
            this.sequenceNameLabel.Text = "Sequence Name:";
            // 
            // sequenceNameTextBox
            // 
            this.sequenceNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sequenceNameTextBox.Location = new System.Drawing.Point(6, 85);
            this.sequenceNameTextBox.Name = "sequenceNameTextBox";
            this.sequenceNameTextBox.Size = new System.Drawing.Size(181, 20);
            this.sequenceNameTextBox.TabIndex = 4;
            this.sequenceNameTextBox.TextChanged += new System.EventHandler(this.sequenceNameTextBox_TextChanged);
            // 
            // manualSettingsGroupBox
            // 
            this.manualSettingsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.manualSettingsGroupBox.Controls.Add(this.label2);
            this.manualSettingsGroupBox.Controls.Add(this.shotCountComboBox);
            this.manualSettingsGroupBox.Location = new System.Drawing.Point(0, 349);
            this.manualSettingsGroupBox.Margin = new System.Windows.Forms.Padding(2);
            this.manualSettingsGroupBox.Name = "manualSettingsGroupBox";
            this.manualSettingsGroupBox.Size = new System.Drawing.Size(196, 70);
            this.manualSettingsGroupBox.TabIndex = 6;
            this.manualSettingsGroupBox.TabStop = false;
            this.manualSettingsGroupBox.Text = "manual settings";
            // 
            // autoSettingsGroupBox
            // 
            this.autoSettingsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.autoSettingsGroupBox.Controls.Add(this.minAvComboBox);
            this.autoSettingsGroupBox.Controls.Add(this.minTvComboBox);
            this.autoSettingsGroupBox.Controls.Add(this.maxAvComboBox);
            this.autoSettingsGroupBox.Controls.Add(this.maxTvComboBox);
            this.autoSettingsGroupBox.Controls.Add(this.minAvLabel);
            this.autoSettingsGroupBox.Controls.Add(this.minTvLabel);
            this.autoSettingsGroupBox.Controls.Add(this.maxAvLabel);
            this.autoSettingsGroupBox.Controls.Add(this.maxTvLabel);
            this.autoSettingsGroupBox.Location = new System.Drawing.Point(0, 219);
            this.autoSettingsGroupBox.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.autoSettingsGroupBox.Name = "autoSettingsGroupBox";
            this.autoSettingsGroupBox.Size = new System.Drawing.Size(196, 126);
            this.autoSettingsGroupBox.TabIndex = 7;
            this.autoSettingsGroupBox.TabStop = false;
            this.autoSettingsGroupBox.Text = "automatic settings";
            // 
            // minAvComboBox
            // 
            this.minAvComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.minAvComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.minAvComboBox.Enabled = false;
            this.minAvComboBox.FormattingEnabled = true;
            this.minAvComboBox.Location = new System.Drawing.Point(86, 98);
            this.minAvComboBox.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.minAvComboBox.Name = "minAvComboBox";
            this.minAvComboBox.Size = new System.Drawing.Size(104, 21);
            this.minAvComboBox.TabIndex = 8;
            this.minAvComboBox.SelectedIndexChanged += new System.EventHandler(this.minAvComboBox_SelectedIndexChanged);
            // 
            // minTvComboBox
            // 
            this.minTvComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.minTvComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.minTvComboBox.Enabled = false;
            this.minTvComboBox.FormattingEnabled = true;
            this.minTvComboBox.Location = new System.Drawing.Point(86, 73);
            this.minTvComboBox.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.minTvComboBox.Name = "minTvComboBox";
            this.minTvComboBox.Size = new System.Drawing.Size(104, 21);
            this.minTvComboBox.TabIndex = 7;
            this.minTvComboBox.SelectedIndexChanged += new System.EventHandler(this.minTvComboBox_SelectedIndexChanged);
            // 
            // maxAvComboBox
            // 
            this.maxAvComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.maxAvComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.maxAvComboBox.Enabled = false;
            this.maxAvComboBox.FormattingEnabled = true;
            this.maxAvComboBox.Location = new System.Drawing.Point(86, 44);
            this.maxAvComboBox.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.maxAvComboBox.Name = "maxAvComboBox";
            this.maxAvComboBox.Size = new System.Drawing.Size(104, 21);
            this.maxAvComboBox.TabIndex = 6;
            this.maxAvComboBox.SelectedIndexChanged += new System.EventHandler(this.maxAvComboBox_SelectedIndexChanged);
            // 
            // maxTvComboBox
            // 
            this.maxTvComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.maxTvComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.maxTvComboBox.Enabled = false;
            this.maxTvComboBox.FormattingEnabled = true;
            this.maxTvComboBox.Location = new System.Drawing.Point(86, 19);
            this.maxTvComboBox.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.maxTvComboBox.Name = "maxTvComboBox";
            this.maxTvComboBox.Size = new System.Drawing.Size(104, 21);
            this.maxTvComboBox.TabIndex = 5;
            this.maxTvComboBox.SelectedIndexChanged += new System.EventHandler(this.maxTvComboBox_SelectedIndexChanged);
            // 
            // minAvLabel
            // 
            this.minAvLabel.AutoSize = true;
            this.minAvLabel.Location = new System.Drawing.Point(6, 101);
            this.minAvLabel.Name = "minAvLabel";
            this.minAvLabel.Size = new System.Drawing.Size(74, 13);
            this.minAvLabel.TabIndex = 3;
            this.minAvLabel.Text = "max. aperture:";
            // 
            // minTvLabel
            // 
            this.minTvLabel.AutoSize = true;
            this.minTvLabel.Location = new System.Drawing.Point(6, 76);
            this.minTvLabel.Name = "minTvLabel";
            this.minTvLabel.Size = new System.Drawing.Size(77, 13);
            this.minTvLabel.TabIndex = 2;
            this.minTvLabel.Text = "max. exp. time:";
            // 
            // maxAvLabel
            // 
            this.maxAvLabel.AutoSize = true;
            this.maxAvLabel.Location = new System.Drawing.Point(6, 47);
            this.maxAvLabel.Name = "maxAvLabel";
            this.maxAvLabel.Size = new System.Drawing.Size(71, 13);
            this.maxAvLabel.TabIndex = 1;
            this.maxAvLabel.Text = "min. aperture:";
            // 
            // maxTvLabel
            // 
            this.maxTvLabel.AutoSize = true;
            this.maxTvLabel.Location = new System.Drawing.Point(6, 22);
            this.maxTvLabel.Name = "maxTvLabel";
            this.maxTvLabel.Size = new System.Drawing.Size(74, 13);
            this.maxTvLabel.TabIndex = 0;
            this.maxTvLabel.Text = "min. exp. time:";
            // 
            // HDRSettingsAdjuster
            // 
            this.Controls.Add(this.autoSettingsGroupBox);
            this.Controls.Add(this.manualSettingsGroupBox);
            this.Controls.Add(this.stepShotGroupBox);
            this.Controls.Add(this.camSettingsGroupBox);
            this.Name = "HDRSettingsAdjuster";
            this.Size = new System.Drawing.Size(196, 436);
            this.camSettingsGroupBox.ResumeLayout(false);
            this.stepShotGroupBox.ResumeLayout(false);
            this.stepShotGroupBox.PerformLayout();
            this.manualSettingsGroupBox.ResumeLayout(false);
            this.autoSettingsGroupBox.ResumeLayout(false);
            this.autoSettingsGroupBox.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

        
        private void shotCountComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            try
            {
                // Every designer item is a digit string, so parsing normally succeeds; the int is
                // narrowed to ushort for ShotCount.
                ushort val = (ushort)System.Convert.ToInt32(shotCountComboBox.SelectedItem.ToString());
                if (settings != null)
                {
                    settings.ShotCount = val;
                }

            }
            catch (System.Exception)
            {
                // On a failed parse the user is told, and when settings exist the box is pointed
                // back at the stored count.
                System.Windows.Forms.MessageBox.Show(shotCountComboBox.SelectedItem.ToString() + " - invalid. please enter any positive number");
                if (settings != null)
                {
                    shotCountComboBox.SelectedItem = settings.ShotCount;
                }

            }
        }

        /// <summary>
        /// Same flow as the shot-count handler, for StepSize, whose items run from "1" to "9".
        /// </summary>
        private void stepSizeComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            try
            {
                ushort val = (ushort)System.Convert.ToInt32(stepSizeComboBox.SelectedItem.ToString());
                if (settings != null)
                {
                    settings.StepSize = val;
                }

            }
            catch (System.Exception)
            {
                System.Windows.Forms.MessageBox.Show(stepSizeComboBox.SelectedItem.ToString() + " - invalid. please enter any positive number");
                if (settings != null)
                {
                    stepSizeComboBox.SelectedItem = settings.StepSize;
                }

            }
        }

        /// <summary>
        /// Settings must already be assigned when the nested adjuster raises this; the value lands
        /// in the start setting that the min/max handlers compare against.
        /// </summary>
        private void camSettingsAdjuster_AvValueChanged(object sender, EventArgs e)
        {
            Settings.StartSetting.AvSetting = camSettingsAdjuster.AvValue;
        }

        private void camSettingsAdjuster_IsoValueChanged(object sender, EventArgs e)
        {
            Settings.StartSetting.IsoSetting = camSettingsAdjuster.IsoValue;
        }

        private void camSettingsAdjuster_TvValueChanged(object sender, EventArgs e)
        {
            Settings.StartSetting.TvSetting = camSettingsAdjuster.TvValue;
        }

        /// <summary>
        /// Both buttons sit in stepShotGroupBox, and each handler also syncs the other button, the
        /// visible group and settings.Mode. A switch raises both handlers, and either order leaves
        /// the group for the checked button showing.
        /// </summary>
        private void autoRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (autoRadioButton.Checked)
            {
                if (manualRadioButton.Checked)
                {
                    manualRadioButton.Checked = false;
                    manualSettingsGroupBox.Visible = false;
                }
                autoSettingsGroupBox.Visible = true;
                
                if (settings != null)
                {
                    settings.Mode = HDRType.Auto;
                }
            
            }
            else
            {
                // Reached when auto is cleared; if manual is not checked yet, it is checked here
                // and its group is shown.
                if (!manualRadioButton.Checked){
                    manualRadioButton.Checked = true;
                    manualSettingsGroupBox.Visible = true;
                }                
                autoSettingsGroupBox.Visible = false;
                if(settings != null)
                {
                    settings.Mode = HDRType.Manual;
                }
            }
            
        }

        /// <summary>
        /// Counterpart of autoRadioButton_CheckedChanged for the manual button; checking it shows
        /// the manual group and sets Mode to Manual.
        /// </summary>
        private void manualRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (manualRadioButton.Checked)
            {
                if (autoRadioButton.Checked){
                    autoRadioButton.Checked = false;
                    autoSettingsGroupBox.Visible = false;
                }
                manualSettingsGroupBox.Visible = true;
                if (settings != null)
                {
                    settings.Mode = HDRType.Manual;
                }

            }
            else
            {
                if (!autoRadioButton.Checked)
                {
                    manualRadioButton.Checked = true;
                    autoSettingsGroupBox.Visible = true;
                }
                manualSettingsGroupBox.Visible = false;
                if (settings != null)
                {
                    settings.Mode = HDRType.Auto;
                }
            
            }
        }

        /// <summary>
        /// Accepts a max shutter only if its position in the Tv list is at or after the start
        /// value's; with start at index 5, index 5 or 7 passes and 3 is reverted. In the UI this
        /// box sits beside the label "min. exp. time:".
        /// </summary>
        private void maxTvComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            
            if (settings != null)
            {
                SettingValue startTv = settings.StartSetting.TvSetting;


                SettingValue maxTv = (SettingValue)maxTvComboBox.SelectedItem;

                int wertMaxTv;
                int wertStartTv;

                SettingValueList valueList = camSettingsAdjuster.TvValueList;

                wertMaxTv = valueList.GetIndexOf(maxTv);
                wertStartTv = camSettingsAdjuster.TvValueList.GetIndexOf(startTv);


                if (wertMaxTv < wertStartTv)
                {
                    //Reset to the Value that was set before!
                    if (settings.MaxTvSetting != SettingValue.Invalid)
                    {
                        // Setting SelectedItem here raises this handler again with the stored
                        // bound; with no stored bound yet, the start value itself becomes the
                        // bound.
                        maxTvComboBox.SelectedItem = settings.MaxTvSetting;
                    }
                    else
                    {
                        maxTvComboBox.SelectedItem = startTv;
                        settings.MaxTvSetting = startTv;
                    }
                    // The message is shown after the revert, so the box already displays the
                    // accepted value.
                    MessageBox.Show("Start Settings not within min-max boundaries.\n\nEither change the Start Settings accordingly or\nselect a shutterspeed smaller or equal " + startTv.Description, "Error: Invalid Value");
                    
                }
                else
                {
                    settings.MaxTvSetting = maxTv;
                }
                
            }
            
        }

        /// <summary>
        /// Same check as the max shutter handler, on the Av list: the bound's index may not fall
        /// below the start aperture's. This box sits beside "min. aperture:".
        /// </summary>
        private void maxAvComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (settings != null)
            {
                SettingValue startAv = settings.StartSetting.AvSetting;


                SettingValue maxAv = (SettingValue)maxAvComboBox.SelectedItem;

                int wertMaxAv;
                int wertStartAv;

                SettingValueList valueList = camSettingsAdjuster.AvValueList;

                wertMaxAv = valueList.GetIndexOf(maxAv);
                wertStartAv = camSettingsAdjuster.AvValueList.GetIndexOf(startAv);


                if (wertMaxAv < wertStartAv)
                {
                    //Reset to the Value that was set before!
                    if (settings.MaxAvSetting != SettingValue.Invalid)
                    {
                        maxAvComboBox.SelectedItem = settings.MaxAvSetting;
                    }
                    else
                    {
                        maxAvComboBox.SelectedItem = startAv;
                        settings.MaxAvSetting = startAv;
                    }
                    MessageBox.Show("Start Settings not within min-max boundaries.\n\nEither change the Start Settings accordingly or\nselect an aperture smaller or equal " + startAv.Description, "Error: Invalid Value");

                }
                else
                {
                    settings.MaxAvSetting = maxAv;
                }
            }
            
        }

        /// <summary>
        /// Mirror of the max check: the min shutter's index may not exceed the start's, so with
        /// start at index 5, index 5 or 2 passes and 8 is reverted. This box sits beside "max. exp.
        /// time:".
        /// </summary>
        private void minTvComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (settings != null)
            {
                SettingValue startTv = settings.StartSetting.TvSetting;


                SettingValue minTv = (SettingValue)minTvComboBox.SelectedItem;

                int wertMinTv;
                int wertStartTv;

                SettingValueList valueList = camSettingsAdjuster.TvValueList;

                wertMinTv = valueList.GetIndexOf(minTv);
                wertStartTv = camSettingsAdjuster.TvValueList.GetIndexOf(startTv);


                if (wertMinTv > wertStartTv)
                {
                    //Reset to the Value that was set before!
                    if (settings.MinTvSetting != SettingValue.Invalid)
                    {
                        minTvComboBox.SelectedItem = settings.MinTvSetting;
                    }
                    else
                    {
                        minTvComboBox.SelectedItem = startTv;
                        settings.MinTvSetting = startTv;
                    }
                    MessageBox.Show("Start Settings not within min-max boundaries.\n\nEither change the Start Settings accordingly or\nselect a shutterspeed greater or equal " + startTv.Description, "Error: Invalid Value");

                }
                else
                {
                    settings.MinTvSetting = minTv;
                }
            }

            
        }

        /// <summary>
        /// Same rule as the min shutter handler, on the Av list, for the box beside "max.
        /// aperture:".
        /// </summary>
        private void minAvComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (settings != null)
            {
                SettingValue startAv = settings.StartSetting.AvSetting;


                SettingValue minAv = (SettingValue)minAvComboBox.SelectedItem;

                int wertMinAv;
                int wertStartAv;

                SettingValueList valueList = camSettingsAdjuster.AvValueList;

                wertMinAv = valueList.GetIndexOf(minAv);
                wertStartAv = camSettingsAdjuster.AvValueList.GetIndexOf(startAv);


                if (wertMinAv > wertStartAv)
                {
                    //Reset to the Value that was set before!
                    if (settings.MinAvSetting != SettingValue.Invalid)
                    {
                        minAvComboBox.SelectedItem = settings.MinAvSetting;
                    }
                    else
                    {
                        minAvComboBox.SelectedItem = startAv;
                        settings.MinAvSetting = startAv;
                    }
                    MessageBox.Show("Start Settings not within min-max boundaries.\n\nEither change the Start Settings accordingly or\nselect an aperture greater or equal " + startAv.Description, "Error: Invalid Value");

                }
                else
                {
                    settings.MinAvSetting = minAv;
                }
            }
        }

        /// <summary>
        /// TextChanged also fires when UpdateValues sets the text, which only writes the same name
        /// back.
        /// </summary>
        private void sequenceNameTextBox_TextChanged(object sender, EventArgs e)
        {
            if (settings != null)
            {
                settings.SequenceName = sequenceNameTextBox.Text;
            }
        }
	}
}
