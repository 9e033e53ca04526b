/*
 * A tool window that edits HDR interval and sequence settings and starts one sequence on demand.
 * The CamControl setter subscribes to the camera's open and list-change events, so the sequence
 * adjuster's aperture, shutter and ISO lists follow the camera. The Settings setter hands one
 * settings object to both adjuster controls. The reset buttons write camera-derived or default
 * values into that object and then ask the adjusters to refresh. The fire button checks the mode
 * dial, switches the camera to raw, and passes the sequence part of the settings to the assigned
 * HDRSequenceController.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CanonHDRCaptureShared;

namespace CanonHDRCaptureGui
{
	/// <summary>
	/// Summary description for HDRSequence.
	/// </summary>
	public class HDRSequenceForm : Form
	{
		private HDRSettingsAdjuster hdrSettingsAdjuster;
		private System.ComponentModel.Container components = null;
		private CanonHDRCaptureGui.CameraControl control = null;
		private Button resetButton;
		private HDRIntervalSettingsAdjuster intervalSettingsAdjuster;
		private HDRSequenceController hdrController = null;
		private HDRIntervalController intervalController = null;

		private Button resetAllButton;
		private Button fireButton;
		/// <summary>
		/// Shared with both adjusters: the reset methods write their changes here, and the
		/// adjusters refresh from it.
		/// </summary>
		private HDRIntervalSettings settings = null;

		public HDRSequenceForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public CameraControl CamControl
		{
			set 
			{
				// Unhooks the old camera first so its events stop reaching this form; because of
				// this, setting the same control again leaves exactly one subscription per event.
				if(control != null)
				{
					control.CameraIsOpenChanged -= new EventHandler(control_CameraIsOpenChanged);
					control.AvListChanged -= new EventHandler(control_ListChanged);
					control.TvListChanged -= new EventHandler(control_ListChanged);
					control.IsoListChanged -= new EventHandler(control_ListChanged);
				}

				control = value;

				if (control != null)
				{
					control.CameraIsOpenChanged += new EventHandler (control_CameraIsOpenChanged);
					control.AvListChanged += new EventHandler(control_ListChanged);
					control.TvListChanged += new EventHandler(control_ListChanged);
					control.IsoListChanged += new EventHandler(control_ListChanged);
					hdrSettingsAdjuster.InitLists (control.AvList, control.TvList, control.IsoList);

					// Update form, if we had settings before cam control was set. The Settings
					// setter also resets start values that were invalid while there was no control.
					if(settings != null)
					{
						Settings = settings;
					}
				}
			}
			get 
			{
				return control;
			}

		}

		/// <summary>
		/// A change to any one of the three lists reloads all three into the sequence adjuster.
		/// </summary>
		private void control_ListChanged(object sender, EventArgs e)
		{
			hdrSettingsAdjuster.InitLists (control.AvList, control.TvList, control.IsoList);
		}

		/// <summary>
		/// Does nothing until settings and a camera are both present and both the Av and Tv lists
		/// have values. The start values take the camera's current settings. The Av range runs from
		/// the current aperture to the list's last entry, and the Tv range from the list's first
		/// entry to its last.
		/// </summary>
		private void ResetDefaults()
		{
			if (Settings != null && control != null)
			{
				if (control.AvList.Values != null)
				{
					if (control.TvList.Values != null)
					{
						// Reset the settings values
						Settings.SequenceSetting.StartSetting.AvSetting = control.CurrentAvSetting;
						Settings.SequenceSetting.StartSetting.TvSetting = control.CurrentTvSetting;
						Settings.SequenceSetting.StartSetting.IsoSetting = control.CurrentIsoSetting;

						Settings.SequenceSetting.MaxAvSetting = control.AvList.Values[control.AvList.Values.Length - 1];
						Settings.SequenceSetting.MinAvSetting = control.CurrentAvSetting;
						Settings.SequenceSetting.MaxTvSetting = control.TvList.Values[control.TvList.Values.Length - 1];
						Settings.SequenceSetting.MinTvSetting = control.TvList.Values[0];

						// Reset the adjuster's combo boxes
						hdrSettingsAdjuster.UpdateValues();
					}
				}
			}
		}

		/// <summary>
		/// Restores the interval defaults, then also resets the camera-derived sequence values
		/// before the interval adjuster is refreshed.
		/// </summary>
		private void ResetAll()
		{
			if (Settings != null)
			{
				// Reset the settings values
				Settings.StartTime = HDRIntervalSettings.DefaultStartTime;
				Settings.EndTime= HDRIntervalSettings.DefaultEndTime;
				Settings.Continuous = HDRIntervalSettings.DefaultContinuous;
				Settings.Single = HDRIntervalSettings.DefaultSingle;
				Settings.Interval = HDRIntervalSettings.DefaultInterval;

				ResetDefaults();

				intervalSettingsAdjuster.UpdateValues();
			}
		}

		/// <summary>
		/// Gets and sets the sequence controller.
		/// </summary>
		public HDRSequenceController SequenceController
		{
			get
			{
				return hdrController;
			}
			set
			{
				hdrController = value;
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.resetButton = new System.Windows.Forms.Button();
			this.resetAllButton = new System.Windows.Forms.Button();
			this.hdrSettingsAdjuster = new CanonHDRCaptureGui.HDRSettingsAdjuster();
			this.intervalSettingsAdjuster = new CanonHDRCaptureGui.HDRIntervalSettingsAdjuster();
			this.fireButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// resetButton
			// 
			this.resetButton.Location = new System.Drawing.Point(2, 294);
			this.resetButton.Name = "resetButton";
			this.resetButton.Size = new System.Drawing.Size(146, 23);
			this.resetButton.TabIndex = 3;
			this.resetButton.Text = "Reset Camera Values";
			this.resetButton.UseVisualStyleBackColor = true;
			this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
			// 
			// resetAllButton
			// 
			this.resetAllButton.Location = new System.Drawing.Point(2, 323);
			this.resetAllButton.Name = "resetAllButton";
			this.resetAllButton.Size = new System.Drawing.Size(146, 23);
			this.resetAllButton.TabIndex = 5;
			this.resetAllButton.Text = "Reset Interval Settings";
			this.resetAllButton.UseVisualStyleBackColor = true;
			this.resetAllButton.Click += new System.EventHandler(this.resetAllButton_Click);
			// 
			// hdrSettingsAdjuster
			// 
			this.hdrSettingsAdjuster.Location = new System.Drawing.Point(154, 1);
			this.hdrSettingsAdjuster.Name = "hdrSettingsAdjuster";
			this.hdrSettingsAdjuster.Settings = null;
			this.hdrSettingsAdjuster.Size = new System.Drawing.Size(169, 345);
			this.hdrSettingsAdjuster.TabIndex = 0;
			// 
			// intervalSettingsAdjuster
			// 
			this.intervalSettingsAdjuster.Location = new System.Drawing.Point(2, 1);
			this.intervalSettingsAdjuster.Name = "intervalSettingsAdjuster";
			this.intervalSettingsAdjuster.Settings = null;
			this.intervalSettingsAdjuster.Size = new System.Drawing.Size(146, 269);
			this.intervalSettingsAdjuster.TabIndex = 4;
			// 
			// fireButton
			// 
			this.fireButton.Location = new System.Drawing.Point(2, 265);
			this.fireButton.Name = "fireButton";
			this.fireButton.Size = new System.Drawing.Size(146, 23);
			this.fireButton.TabIndex = 6;
			this.fireButton.Text = "Fire Single Sequence";
			this.fireButton.UseVisualStyleBackColor = true;
			this.fireButton.Click += new System.EventHandler(this.fireButton_Click);
			// 
			// HDRSequenceForm
			// 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(324, 350);
			this.ControlBox = false;
			this.Controls.Add(this.fireButton);
			this.Controls.Add(this.resetAllButton);
			this.Controls.Add(this.hdrSettingsAdjuster);
			this.Controls.Add(this.intervalSettingsAdjuster);
			this.Controls.Add(this.resetButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "HDRSequenceForm";
			this.Text = "HDRSequence";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Lists are reloaded only when the camera opens; closing it leaves the adjuster's old
		/// lists in place.
		/// </summary>
		private void control_CameraIsOpenChanged(object sender, EventArgs e)
		{
			if (control.CameraIsOpen)
			{
				hdrSettingsAdjuster.InitLists (control.AvList, control.TvList, control.IsoList);
			}
		}

		private void resetButton_Click(object sender, EventArgs e)
		{
			ResetDefaults();
		}

		private void resetAllButton_Click(object sender, EventArgs e)
		{
			ResetAll();
		}

		private void fireButton_Click(object sender, EventArgs e)
		{
			// Ignored until both settings and a sequence controller have been assigned.
			if(settings != null && hdrController != null)
			{
				// This assumes that the mode dial settings are 'tv' or 'manual'
				if (control.ModeDial != ShootingMode.TV && control.ModeDial != ShootingMode.MANUAL)
				{
					MessageBox.Show ("Camera is not in Manual mode.", "Error" ,MessageBoxButtons.OK);
					return;
				}
 
				// Raw format is set before starting; startHDRSequence returns without shooting if
				// a sequence is already running or the camera is closed.
				control.SetDataFormat(DataFormat.Raw);
				hdrController.startHDRSequence(settings.SequenceSetting);
				}
		}

		public HDRIntervalSettings Settings
		{
			get 
			{
				return settings;
			}
			set
			{
				settings = value;			

				// Null clears both adjusters; otherwise Invalid start values are replaced from the
				// camera when one is set, so the adjusters receive a complete setting.
				if (settings != null)
				{
					// Make sure that we actually setup valid starting settings,
					// those were are in place when this gets called the first time
					if (	settings.SequenceSetting.StartSetting.AvSetting == CanonHDRCaptureShared.SettingValue.Invalid
						||	settings.SequenceSetting.StartSetting.TvSetting == CanonHDRCaptureShared.SettingValue.Invalid
						||	settings.SequenceSetting.StartSetting.IsoSetting == CanonHDRCaptureShared.SettingValue.Invalid)
					{
						ResetDefaults();
					}

					// The interval adjuster gets the whole object and the sequence adjuster only
					// its SequenceSetting, so both edit the same underlying data.
					intervalSettingsAdjuster.Settings = settings;
					hdrSettingsAdjuster.Settings = settings.SequenceSetting;
				}
				else
				{
					intervalSettingsAdjuster.Settings = null;
					hdrSettingsAdjuster.Settings = null;
				}
			}
		}

		public HDRIntervalController IntervalController
		{
			get
			{
				return intervalController;
			}
			set
			{
				intervalController = value;
			}
		}
	}
}
