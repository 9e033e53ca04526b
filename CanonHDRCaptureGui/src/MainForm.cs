/*
 * Runs a window that connects to a camera, mirrors its exposure lists and current values in a
 * settings adjuster, and runs an ordered list of interval settings one after another. Edits in the
 * adjuster go to camControl, and camControl's change events update the adjuster. Images added to
 * the shared image pipe are shown as a preview only while no sequence is running. The list box
 * alone holds the run order and is what gets run and saved, while timerList tracks which entries
 * have a DataChanged subscription. The path, luminance limits and fisheye flag are written to
 * application settings as they change and saved when the form closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using CameraInterface;
using CanonHDRCaptureShared;


namespace CanonHDRCaptureGui
{
	public class MainForm : System.Windows.Forms.Form
	{
        private CameraSettingsAdjuster cameraSettingsAdjuster;
		private System.Windows.Forms.GroupBox parametersGroupBox;
		private System.Windows.Forms.Label statusBar;
		private System.Windows.Forms.Button connectButton;
		private System.ComponentModel.Container components;
		private System.Windows.Forms.Button shutterButton;
		private System.Windows.Forms.TextBox pathTextBox;
        private System.Windows.Forms.Button upButton;
        private System.Windows.Forms.Button downButton;
        private System.Windows.Forms.ListBox timerListBox;
        private System.Windows.Forms.GroupBox timerGroupBox;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Button loadButton;
        private System.Windows.Forms.Label imagePathLabel;
        private System.Windows.Forms.CheckBox fisheyeCheckBox;
        /// <summary>
        /// Camera state shared by the whole form; the status label is bound to its StatusText, and
        /// the sequence window receives it once a connection succeeds.
        /// </summary>
        private CameraControl camControl;
        private ImagePipe imgPipe;
        private HDRSequenceController sequenceController;
        private HDRIntervalController intervalController;
        /// <summary>
        /// Entries that carry a DataChanged subscription, in insertion order; it serves only as the
        /// membership guard in addTimer and removeTimer, never as the run order.
        /// </summary>
        private List<HDRIntervalSettings> timerList;
        /// <summary>
        /// Position in timerListBox.Items of the next entry processNextItem runs; startButton_Click
        /// resets it to 0.
        /// </summary>
        private int currentIndex;
        /// <summary>
        /// Set when a RunningDialog closes without OK, which stops the run before the next entry;
        /// cleared on each Start.
        /// </summary>
        private bool aborted;
        private PictureWindow previewWindow;
        private HDRSequenceForm sequenceWindow;
        private System.Windows.Forms.TextBox minLumTextBox;
        private System.Windows.Forms.TextBox maxLumTextBox;
        private System.Windows.Forms.GroupBox imageAnalysisGroupBox;
        private System.Windows.Forms.Label maxLumLabel;
        private System.Windows.Forms.Label minLumLabel;
        private System.Windows.Forms.Button buttonFisheyeParams;

        /// <summary>
        /// Builds the controls and wires each click, validation and value-change event to the
        /// handlers below; the SuspendLayout and ResumeLayout pairs hold back layout until every
        /// position is set.
        /// </summary>
        private void InitializeComponent()
		{
            this.statusBar = new System.Windows.Forms.Label();
            this.connectButton = new System.Windows.Forms.Button();
            this.shutterButton = new System.Windows.Forms.Button();
            this.pathTextBox = new System.Windows.Forms.TextBox();
            this.parametersGroupBox = new System.Windows.Forms.GroupBox();
            this.cameraSettingsAdjuster = new CanonHDRCaptureGui.CameraSettingsAdjuster();
            this.timerListBox = new System.Windows.Forms.ListBox();
            this.upButton = new System.Windows.Forms.Button();
            this.downButton = new System.Windows.Forms.Button();
            this.timerGroupBox = new System.Windows.Forms.GroupBox();
            this.saveButton = new System.Windows.Forms.Button();
            this.loadButton = new System.Windows.Forms.Button();
            this.startButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.imagePathLabel = new System.Windows.Forms.Label();
            this.fisheyeCheckBox = new System.Windows.Forms.CheckBox();
            this.minLumTextBox = new System.Windows.Forms.TextBox();
            this.maxLumTextBox = new System.Windows.Forms.TextBox();
            this.imageAnalysisGroupBox = new System.Windows.Forms.GroupBox();
            this.maxLumLabel = new System.Windows.Forms.Label();
            this.minLumLabel = new System.Windows.Forms.Label();
            this.buttonFisheyeParams = new System.Windows.Forms.Button();
            this.parametersGroupBox.SuspendLayout();
            this.timerGroupBox.SuspendLayout();
            this.imageAnalysisGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusBar
            // 
            this.statusBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.statusBar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.statusBar.Location = new System.Drawing.Point(4, 287);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(473, 24);
            this.statusBar.TabIndex = 0;
            this.statusBar.Text = "Status";
            // 
            // connectButton
            // 
            this.connectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.connectButton.Location = new System.Drawing.Point(12, 213);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(83, 23);
            this.connectButton.TabIndex = 1;
            this.connectButton.Text = "Connect";
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // shutterButton
            // 
            this.shutterButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.shutterButton.Location = new System.Drawing.Point(101, 213);
            this.shutterButton.Name = "shutterButton";
            this.shutterButton.Size = new System.Drawing.Size(83, 23);
            this.shutterButton.TabIndex = 2;
            this.shutterButton.Text = "Preview";
            this.shutterButton.Click += new System.EventHandler(this.shutterButton_Click);
            // 
            // pathTextBox
            // 
            this.pathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pathTextBox.Location = new System.Drawing.Point(12, 258);
            this.pathTextBox.Name = "pathTextBox";
            this.pathTextBox.Size = new System.Drawing.Size(178, 20);
            this.pathTextBox.TabIndex = 4;
            this.pathTextBox.Text = "C:\\temp\\";
            this.pathTextBox.TextChanged += new System.EventHandler(this.pathTextBox_TextChanged);
            // 
            // parametersGroupBox
            // 
            this.parametersGroupBox.Controls.Add(this.cameraSettingsAdjuster);
            this.parametersGroupBox.Location = new System.Drawing.Point(12, 2);
            this.parametersGroupBox.Name = "parametersGroupBox";
            this.parametersGroupBox.Size = new System.Drawing.Size(178, 100);
            this.parametersGroupBox.TabIndex = 6;
            this.parametersGroupBox.TabStop = false;
            this.parametersGroupBox.Text = "Camera Parameters";
            // 
            // cameraSettingsAdjuster
            // 
            this.cameraSettingsAdjuster.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cameraSettingsAdjuster.Location = new System.Drawing.Point(6, 18);
            this.cameraSettingsAdjuster.Name = "cameraSettingsAdjuster";
            this.cameraSettingsAdjuster.Size = new System.Drawing.Size(166, 76);
            this.cameraSettingsAdjuster.TabIndex = 5;
            this.cameraSettingsAdjuster.AvValueChanged += new System.EventHandler(this.cameraSettingsAdjuster_AvValueChanged);
            this.cameraSettingsAdjuster.IsoValueChanged += new System.EventHandler(this.cameraSettingsAdjuster_IsoValueChanged);
            this.cameraSettingsAdjuster.TvValueChanged += new System.EventHandler(this.cameraSettingsAdjuster_TvValueChanged);
            // 
            // timerListBox
            // 
            this.timerListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.timerListBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.timerListBox.FormattingEnabled = true;
            this.timerListBox.Location = new System.Drawing.Point(6, 19);
            this.timerListBox.Name = "timerListBox";
            this.timerListBox.Size = new System.Drawing.Size(261, 184);
            this.timerListBox.TabIndex = 8;
            this.timerListBox.SelectedIndexChanged += new System.EventHandler(this.timerListBox_SelectedIndexChanged);
            // 
            // upButton
            // 
            this.upButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.upButton.Location = new System.Drawing.Point(6, 217);
            this.upButton.Name = "upButton";
            this.upButton.Size = new System.Drawing.Size(60, 23);
            this.upButton.TabIndex = 9;
            this.upButton.Text = "Up";
            this.upButton.UseVisualStyleBackColor = true;
            this.upButton.Click += new System.EventHandler(this.upButton_Click);
            // 
            // downButton
            // 
            this.downButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.downButton.Location = new System.Drawing.Point(6, 246);
            this.downButton.Name = "downButton";
            this.downButton.Size = new System.Drawing.Size(60, 23);
            this.downButton.TabIndex = 10;
            this.downButton.Text = "Down";
            this.downButton.UseVisualStyleBackColor = true;
            this.downButton.Click += new System.EventHandler(this.downButton_Click);
            // 
            // timerGroupBox
            // 
            this.timerGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.timerGroupBox.Controls.Add(this.saveButton);
            this.timerGroupBox.Controls.Add(this.loadButton);
            this.timerGroupBox.Controls.Add(this.startButton);
            this.timerGroupBox.Controls.Add(this.removeButton);
            this.timerGroupBox.Controls.Add(this.addButton);
            this.timerGroupBox.Controls.Add(this.timerListBox);
            this.timerGroupBox.Controls.Add(this.downButton);
            this.timerGroupBox.Controls.Add(this.upButton);
            this.timerGroupBox.Location = new System.Drawing.Point(196, 2);
            this.timerGroupBox.Name = "timerGroupBox";
            this.timerGroupBox.Size = new System.Drawing.Size(273, 276);
            this.timerGroupBox.TabIndex = 11;
            this.timerGroupBox.TabStop = false;
            this.timerGroupBox.Text = "Timers (CHECK FOR ORDER!)";
            // 
            // saveButton
            // 
            this.saveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.saveButton.Location = new System.Drawing.Point(207, 246);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(60, 23);
            this.saveButton.TabIndex = 15;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // loadButton
            // 
            this.loadButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.loadButton.Location = new System.Drawing.Point(207, 217);
            this.loadButton.Name = "loadButton";
            this.loadButton.Size = new System.Drawing.Size(60, 23);
            this.loadButton.TabIndex = 14;
            this.loadButton.Text = "Load";
            this.loadButton.UseVisualStyleBackColor = true;
            this.loadButton.Click += new System.EventHandler(this.loadButton_Click);
            // 
            // startButton
            // 
            this.startButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.startButton.Location = new System.Drawing.Point(138, 217);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(63, 52);
            this.startButton.TabIndex = 13;
            this.startButton.Text = "Start";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // removeButton
            // 
            this.removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.removeButton.Location = new System.Drawing.Point(72, 246);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(60, 23);
            this.removeButton.TabIndex = 12;
            this.removeButton.Text = "Remove";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // addButton
            // 
            this.addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.addButton.Location = new System.Drawing.Point(72, 217);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(60, 23);
            this.addButton.TabIndex = 11;
            this.addButton.Text = "Add";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // imagePathLabel
            // 
            this.imagePathLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.imagePathLabel.AutoSize = true;
            this.imagePathLabel.Location = new System.Drawing.Point(12, 239);
            this.imagePathLabel.Name = "imagePathLabel";
            this.imagePathLabel.Size = new System.Drawing.Size(64, 13);
            this.imagePathLabel.TabIndex = 12;
            this.imagePathLabel.Text = "Image Path:";
            // 
            // fisheyeCheckBox
            // 
            this.fisheyeCheckBox.AutoSize = true;
            this.fisheyeCheckBox.Location = new System.Drawing.Point(6, 18);
            this.fisheyeCheckBox.Name = "fisheyeCheckBox";
            this.fisheyeCheckBox.Size = new System.Drawing.Size(62, 17);
            this.fisheyeCheckBox.TabIndex = 13;
            this.fisheyeCheckBox.Text = "Fisheye";
            this.fisheyeCheckBox.UseVisualStyleBackColor = true;
            this.fisheyeCheckBox.CheckedChanged += new System.EventHandler(this.fisheyeCheckBox_CheckedChanged);
            // 
            // minLumTextBox
            // 
            this.minLumTextBox.Location = new System.Drawing.Point(89, 47);
            this.minLumTextBox.Margin = new System.Windows.Forms.Padding(3, 3, 2, 3);
            this.minLumTextBox.Name = "minLumTextBox";
            this.minLumTextBox.Size = new System.Drawing.Size(83, 20);
            this.minLumTextBox.TabIndex = 14;
            this.minLumTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.minLumTextBox_Validating);
            // 
            // maxLumTextBox
            // 
            this.maxLumTextBox.Location = new System.Drawing.Point(89, 72);
            this.maxLumTextBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 4);
            this.maxLumTextBox.Name = "maxLumTextBox";
            this.maxLumTextBox.Size = new System.Drawing.Size(83, 20);
            this.maxLumTextBox.TabIndex = 15;
            this.maxLumTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.maxLumTextBox_Validating);
            // 
            // imageAnalysisGroupBox
            // 
            this.imageAnalysisGroupBox.Controls.Add(this.buttonFisheyeParams);
            this.imageAnalysisGroupBox.Controls.Add(this.maxLumLabel);
            this.imageAnalysisGroupBox.Controls.Add(this.minLumLabel);
            this.imageAnalysisGroupBox.Controls.Add(this.minLumTextBox);
            this.imageAnalysisGroupBox.Controls.Add(this.fisheyeCheckBox);
            this.imageAnalysisGroupBox.Controls.Add(this.maxLumTextBox);
            this.imageAnalysisGroupBox.Location = new System.Drawing.Point(12, 108);
            this.imageAnalysisGroupBox.Name = "imageAnalysisGroupBox";
            this.imageAnalysisGroupBox.Size = new System.Drawing.Size(178, 99);
            this.imageAnalysisGroupBox.TabIndex = 16;
            this.imageAnalysisGroupBox.TabStop = false;
            this.imageAnalysisGroupBox.Text = "Image Analysis Parameters";
            // 
            // maxLumLabel
            // 
            this.maxLumLabel.AutoSize = true;
            this.maxLumLabel.Location = new System.Drawing.Point(6, 75);
            this.maxLumLabel.Name = "maxLumLabel";
            this.maxLumLabel.Size = new System.Drawing.Size(81, 13);
            this.maxLumLabel.TabIndex = 17;
            this.maxLumLabel.Text = "Max. luminance";
            // 
            // minLumLabel
            // 
            this.minLumLabel.AutoSize = true;
            this.minLumLabel.Location = new System.Drawing.Point(6, 50);
            this.minLumLabel.Name = "minLumLabel";
            this.minLumLabel.Size = new System.Drawing.Size(78, 13);
            this.minLumLabel.TabIndex = 16;
            this.minLumLabel.Text = "Min. luminance";
            // 
            // buttonFisheyeParams
            // 
            this.buttonFisheyeParams.Enabled = false;
            this.buttonFisheyeParams.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonFisheyeParams.Location = new System.Drawing.Point(89, 18);
            this.buttonFisheyeParams.Name = "buttonFisheyeParams";
            this.buttonFisheyeParams.Size = new System.Drawing.Size(83, 23);
            this.buttonFisheyeParams.TabIndex = 18;
            this.buttonFisheyeParams.Text = "Parameters";
            this.buttonFisheyeParams.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.buttonFisheyeParams.UseVisualStyleBackColor = true;
            this.buttonFisheyeParams.Click += new System.EventHandler(this.buttonFisheyeParams_Click);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(481, 312);
            this.Controls.Add(this.imageAnalysisGroupBox);
            this.Controls.Add(this.imagePathLabel);
            this.Controls.Add(this.timerGroupBox);
            this.Controls.Add(this.parametersGroupBox);
            this.Controls.Add(this.pathTextBox);
            this.Controls.Add(this.shutterButton);
            this.Controls.Add(this.connectButton);
            this.Controls.Add(this.statusBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Canon HDR Capture";
            this.parametersGroupBox.ResumeLayout(false);
            this.timerGroupBox.ResumeLayout(false);
            this.imageAnalysisGroupBox.ResumeLayout(false);
            this.imageAnalysisGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
 		/// <summary>
 		/// Clean up any resources being used.
 		/// </summary>
 		protected override void Dispose( bool disposing )
 		{
 			// Child components are released only on explicit disposal, while the base call runs in
 			// both cases.
 			if( disposing )
 			{
 				if (components != null) 
 				{
 					components.Dispose();
 				}
 			}
 			base.Dispose( disposing );
 		}

        public MainForm()
        {
            InitializeComponent();

            // The preview and sequence windows are created once and reused for the form's
            // lifetime.
            previewWindow = new PictureWindow();
            sequenceWindow = new HDRSequenceForm();

            imgPipe = new ImagePipe();
            // Setting Text fires pathTextBox_TextChanged when the saved path differs from the
            // designer default, which also pushes it into ImagePipe.DefaultSavePath.
            pathTextBox.Text = Properties.Settings.Default.FilePath;
            // camControl and sequenceController share imgPipe, so images they capture raise the
            // same ImageAdded event that drives the preview.
            camControl = new CameraControl(this, imgPipe);
            sequenceController = new HDRSequenceController(camControl, imgPipe);
            intervalController = new HDRIntervalController(this);
            intervalController.SequenceController = sequenceController;
            intervalController.Finished += new EventHandler(intervalController_Finished);
            timerList = new List<HDRIntervalSettings>();

            // The status label follows camControl.StatusText through data binding rather than an
            // event handler.
            statusBar.DataBindings.Add("Text", camControl, "StatusText");
 
            camControl.IsoListChanged += new System.EventHandler(this.control_IsoListChanged);
            camControl.AvListChanged += new System.EventHandler(this.control_AvListChanged);
            camControl.TvListChanged += new System.EventHandler(this.control_TvListChanged);
            camControl.CurrentAvSettingChanged += new System.EventHandler(this.control_CurrentAvSettingChanged);
            camControl.CurrentTvSettingChanged += new System.EventHandler(this.control_CurrentTvSettingChanged);
            camControl.CurrentIsoSettingChanged += new System.EventHandler(this.control_CurrentIsoSettingChanged);
            camControl.CameraIsOpenChanged += new System.EventHandler(this.camControl_CameraIsOpenChanged);
            imgPipe.ImageAdded += new EventHandler(imgPipe_ImageAdded);

            minLumTextBox.Text = Properties.Settings.Default.MinLuminance.ToString();
            maxLumTextBox.Text = Properties.Settings.Default.MaxLuminance.ToString();
            // When the saved flag is true, CheckedChanged fires here and calls
            // camControl.UpdateExposureCheckSettings, which is why camControl must already exist.
            fisheyeCheckBox.Checked = Properties.Settings.Default.Fisheye;

            // Repeats the button state explicitly because no CheckedChanged fires when the saved
            // flag is false.
            if (Properties.Settings.Default.Fisheye)
            {
                buttonFisheyeParams.Enabled = true;
            }
            else
            {
                buttonFisheyeParams.Enabled = false;
            }

            // The sequence window is shown without controllers; connectButton_Click hands them
            // over after a successful connect.
            sequenceWindow.Show();

        }

        private void intervalController_Finished(object sender, EventArgs e)
        {

        }

        private void imgPipe_ImageAdded(object sender, EventArgs e)
        {
            // Images arriving during a sequence are not previewed; BeginInvoke queues
            // displayPreview on the form's thread and returns at once, so the raiser is not
            // blocked even if the event comes from another thread.
            if (!sequenceController.SequenceRunning)
            {
                this.BeginInvoke(new SimpleDelegate(displayPreview));
            }
        }

        public void displayPreview()
        {
            
            ImageData data = imgPipe.GetLastImage(true);

            if (data != null)
            {
                // Only the two JPEG types with a format other than None are decoded; null or other
                // data leaves the current preview as it is.
                if ((data.Info.Type == DataType.Plus_Jpeg) || (data.Info.Type == DataType.Preview_Jpeg))
                {
                    if (data.Info.Format != DataFormat.None)
                    {
                        // GDI+ needs the source stream to stay open for the bitmap's lifetime, so
                        // the MemoryStream is not disposed here.
                        MemoryStream ms = new MemoryStream(data.Data);
                        Bitmap bmap = new Bitmap(ms);
                        previewWindow.Picture = bmap;
                        previewWindow.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Runs list entries from currentIndex to the end, each one modally: it sets the entry,
        /// starts it and, if it is running, blocks in a RunningDialog until that closes. With three
        /// entries and the second dialog cancelled, entry 0 runs, entry 1 runs and sets aborted,
        /// currentIndex becomes 2, and the loop breaks without running entry 2.
        /// </summary>
        private void processNextItem()
        {
            // Nothing runs without an open camera or after an abort.
            if (!camControl.CameraIsOpen || aborted)
            {
                return;
            }

            if (timerListBox.Items.Count > currentIndex)
            {
                while (timerListBox.Items.Count > currentIndex)
                {

                    if (aborted)
                    {
                        break;
                    }

                    // Order comes from timerListBox.Items, not timerList, so the Up and Down moves
                    // decide the run order. timerList keeps insertion order and is used only for
                    // membership checks.
                    intervalController.Setting = (HDRIntervalSettings)timerListBox.Items[currentIndex];

                    // An entry whose Start fails, or that starts but is not running, gets no
                    // dialog, and the index still advances, so the run moves on to the next entry.
                    if (intervalController.Start())
                    {
                        if (intervalController.Running)
                        {
                            RunningDialog dlg = new RunningDialog();
                            dlg.ParentControl = this;
                            dlg.IntervalController = intervalController;
                            dlg.SequenceController = sequenceController;

                            // ShowDialog blocks here until the dialog closes, which keeps entries
                            // from overlapping.
                            dlg.ShowDialog(this);

                            if (dlg.DialogResult != DialogResult.OK)
                            {
                                aborted = true;
                            }
                        }
                    }
                    currentIndex++;
                }

            }
            else
            {
                // An index already past the end resets to 0 without running anything.
                currentIndex = 0;
            }
        }

        private void addTimer(HDRIntervalSettings newTimer)
        {
            // An entry that timerList already contains is ignored, so each entry is listed and
            // subscribed at most once.
            if (!timerList.Contains(newTimer))
            {
                newTimer.DataChanged += new EventHandler(timer_DataChanged);
                timerList.Add(newTimer);
                timerListBox.Items.Add(newTimer);
            }
        }

        /// <summary>
        /// Removing and reinserting the item at the same index makes the list box redraw its text.
        /// Reselecting it restores the selection that removal cleared and, through
        /// SelectedIndexChanged, hands the entry to the sequence window again.
        /// </summary>
        void timer_DataChanged(object sender, EventArgs e)
        {
            if (timerListBox.Items.Contains(sender))
            {
                int index = timerListBox.Items.IndexOf(sender);
                timerListBox.Items.Remove(sender);
                timerListBox.Items.Insert(index, sender);
                timerListBox.SelectedIndex = index;
            }
        }

        private void removeTimer(HDRIntervalSettings timer)
        {
            if (timerList.Contains(timer))
            {
                // A new delegate for the same method and target compares equal, so this removes
                // the subscription made in addTimer.
                timer.DataChanged -= new EventHandler(timer_DataChanged);
                timerList.Remove(timer);
                timerListBox.Items.Remove(timer);
            }


        }

        private void clearTimers()
        {
            // Every subscription is dropped before the lists are cleared, so discarded entries no
            // longer call back into the form.
            foreach (HDRIntervalSettings settings in timerList)
            {
                settings.DataChanged -= new EventHandler(timer_DataChanged);
            }
            timerList.Clear();
            timerListBox.Items.Clear();
        }

        /// <summary>
        /// Saves the entries in list-box order, so Up and Down moves are kept in the file.
        /// </summary>
        void SerializeEntries(string filename)
        {
            // Copies the list box items into a typed array; every item was added by addTimer or
            // reinserted by the Up and Down moves, so each one is an HDRIntervalSettings.
            HDRIntervalSettings[] entries = new HDRIntervalSettings[timerListBox.Items.Count];
            timerListBox.Items.CopyTo(entries, 0);

            XmlSerializer serializer = new XmlSerializer(typeof(HDRIntervalSettings[]));
            try
            {
                TextWriter textWriter = new StreamWriter(filename);
                serializer.Serialize(textWriter, entries);
                textWriter.Close();
            }
            catch (Exception exc)
            {
                // Any failure to open or write the file shows a warning, and the list itself is
                // left unchanged.
                MessageBox.Show("Cannot Write to " + filename + "\n" + exc.Message, "Warning", MessageBoxButtons.OK);
            }
        }

        void DeserializeEntries(string filename)
        {
            HDRIntervalSettings[] entries;
            XmlSerializer deserializer = new XmlSerializer(typeof(HDRIntervalSettings[]));
            try
            {
                // The stream is closed on success and on an exception alike.
                using (FileStream fileStream = new FileStream(filename, FileMode.Open))
                {
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // With DTDs prohibited and no resolver, a file that contains a DTD fails to
                    // read and ends in the general catch below.
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;
                    XmlReader reader = XmlReader.Create(fileStream, readerSettings);
                    entries = (HDRIntervalSettings[])deserializer.Deserialize(reader);
                }
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("ERROR: Cannot Read from " + filename + "\nfile not found", "Error", MessageBoxButtons.OK);
                return;
            }
            catch (Exception exc)
            {
                MessageBox.Show("ERROR: Cannot Read from " + filename + "\n" + exc.ToString(), "Error", MessageBoxButtons.OK);
                return;
            }
            // The list is replaced only after a successful read, so a failed load keeps the
            // current entries; an empty array leaves the list empty.
            clearTimers();
            for (int i = 0; i < entries.Length; i++)
            {
                addTimer(entries[i]);
            }
        }
        
        private void pathTextBox_TextChanged(object sender, EventArgs e)
        {
            // Runs on every keystroke, so the save path follows partial text while the user types.
            ImagePipe.DefaultSavePath = pathTextBox.Text;
            Properties.Settings.Default.FilePath = pathTextBox.Text; 
        }

        private void timerListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection leaves the sequence window on its previous entry;
            // removeButton_Click clears it explicitly.
            if (timerListBox.SelectedItem != null)
            {
                HDRIntervalSettings timer = (HDRIntervalSettings)timerListBox.SelectedItem;
                sequenceWindow.Settings = timer;
            }
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            HDRIntervalSettings newTimerSettings = new HDRIntervalSettings();
            addTimer(newTimerSettings);
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            if (timerListBox.SelectedItem != null)
            {
                HDRIntervalSettings timer = (HDRIntervalSettings)timerListBox.SelectedItem;
                removeTimer(timer);
                sequenceWindow.Settings = null;                
            }
        }

        private void upButton_Click(object sender, EventArgs e)
        {
            // Index 0 cannot move up. For example, a selection at 2 is removed, reinserted at 1
            // and reselected at 1.
            if ((timerListBox.SelectedItem != null) && (timerListBox.SelectedIndex > 0))
            {
                HDRIntervalSettings timer = (HDRIntervalSettings)timerListBox.SelectedItem;
                int index = timerListBox.SelectedIndex;
                timerListBox.Items.Remove(timer);
                timerListBox.Items.Insert(index - 1, timer);
                timerListBox.SelectedIndex = index - 1;
            }
        }

        private void downButton_Click(object sender, EventArgs e)
        {
            // The last index cannot move down; the move mirrors upButton_Click with index + 1.
            if ((timerListBox.SelectedItem != null) && (timerListBox.SelectedIndex < (timerListBox.Items.Count - 1)))
            {
                HDRIntervalSettings timer = (HDRIntervalSettings)timerListBox.SelectedItem;
                int index = timerListBox.SelectedIndex;
                timerListBox.Items.Remove(timer);
                timerListBox.Items.Insert(index + 1, timer);
                timerListBox.SelectedIndex = index + 1;
            }

        }

        private void startButton_Click(object sender, EventArgs e)
        {
            // A run starts only in MANUAL or BULB mode.
            if ((camControl.ModeDial != ShootingMode.MANUAL) && (camControl.ModeDial != ShootingMode.BULB))
            {
                MessageBox.Show("Camera is not in Manual mode.", "Error", MessageBoxButtons.OK);
                return;
            }

            // An abort or a partly advanced index from an earlier run would otherwise stop or
            // shorten this run.
            aborted = false;
            
            currentIndex = 0;

            camControl.SetDataFormat(DataFormat.None);

            processNextItem();
        }

        private void loadButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.Multiselect = false;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // The entries are read only after the user confirms a file that exists.
                DeserializeEntries(dlg.FileName);
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.CheckFileExists = false;
            dlg.OverwritePrompt = true;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                SerializeEntries(dlg.FileName);
            }
        }

        /// <summary>
        /// The adjuster's three handlers push the user's choice to the camera, and the control_*
        /// handlers below carry camera changes the other way.
        /// </summary>
        private void cameraSettingsAdjuster_TvValueChanged(object sender, EventArgs e)
        {
            camControl.CurrentTvSetting = cameraSettingsAdjuster.TvValue;
        }

        private void cameraSettingsAdjuster_AvValueChanged(object sender, EventArgs e)
        {
            camControl.CurrentAvSetting = cameraSettingsAdjuster.AvValue;
        }

        private void cameraSettingsAdjuster_IsoValueChanged(object sender, EventArgs e)
        {
            camControl.CurrentIsoSetting = cameraSettingsAdjuster.IsoValue;
        }

        private void connectButton_Click(object sender, EventArgs e)
        {
            // The button text changes only when CameraIsOpen actually changes, so a failed open or
            // close leaves the label as it was.
            if (!camControl.CameraIsOpen)
            {
                camControl.OpenCamera();
                if (camControl.CameraIsOpen)
                {
                    connectButton.Text = "Disconnect";
                    
                    // The sequence window gets the camera and both controllers only once a
                    // connection exists.
                    sequenceWindow.CamControl = camControl;
                    sequenceWindow.SequenceController = sequenceController;
                    sequenceWindow.IntervalController = intervalController;
                }

            }
            else
            {
                camControl.CloseCamera();
                if (!camControl.CameraIsOpen)
                {
                    connectButton.Text = "Connect";
                }
            }
         }

        private void shutterButton_Click(object sender, EventArgs e)
        {
            camControl.FirePreview();
        }

        private void camControl_CameraIsOpenChanged(object sender, EventArgs e)
        {
            // Covers the camera closing without a click on this form; the open case is handled in
            // connectButton_Click.
            if (!camControl.CameraIsOpen)
            {
                connectButton.Text = "Connect";
            }
        }

        void control_CurrentAvSettingChanged(object sender, EventArgs e)
        {
            cameraSettingsAdjuster.AvValue = camControl.CurrentAvSetting;
        }

        private void control_CurrentTvSettingChanged(object sender, EventArgs e)
        {
            cameraSettingsAdjuster.TvValue = camControl.CurrentTvSetting;
        }

        private void control_CurrentIsoSettingChanged(object sender, EventArgs e)
        {
            cameraSettingsAdjuster.IsoValue = camControl.CurrentIsoSetting;
        }

        private void control_IsoListChanged(object sender, EventArgs e)
        {
            // The current value is applied after the new list, so it is chosen from the updated
            // entries; the Av and Tv handlers follow the same order.
            cameraSettingsAdjuster.IsoValueList = camControl.IsoList;
            cameraSettingsAdjuster.IsoValue = camControl.CurrentIsoSetting;
        }

        private void control_AvListChanged(object sender, EventArgs e)
        {

            cameraSettingsAdjuster.AvValueList = camControl.AvList;
            cameraSettingsAdjuster.AvValue = camControl.CurrentAvSetting;
        }

        private void control_TvListChanged(object sender, EventArgs e)
        {
            cameraSettingsAdjuster.TvValueList = camControl.TvList;
            cameraSettingsAdjuster.TvValue = camControl.CurrentTvSetting;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Releases the camera interface and then saves the path, luminance and fisheye values
            // written by the handlers.
            CameraInterface.CamInterface.ReleaseInstance();
            Properties.Settings.Default.Save();
        }

        private void fisheyeCheckBox_CheckedChanged(object sender, EventArgs e)
        {            
            Properties.Settings.Default.Fisheye = fisheyeCheckBox.Checked;
            // The exposure check is refreshed with the new fisheye flag, and the parameters button
            // is usable only while the box is checked.
            camControl.UpdateExposureCheckSettings();

            if (fisheyeCheckBox.Checked)
            {
                buttonFisheyeParams.Enabled = true;
            }
            else
            {
                buttonFisheyeParams.Enabled = false;
            }
        }

        private void minLumTextBox_Validating(object sender, CancelEventArgs e)
        {
            ushort result;
            // Whole numbers from 0 to 65535 parse. Text such as "70000", "-1" or "12.5" fails,
            // shows a warning and keeps the previous setting, and the box takes the focus back.
            if (ushort.TryParse(minLumTextBox.Text, out result))
            {
                Properties.Settings.Default.MinLuminance = result;
                camControl.UpdateExposureCheckSettings();
            }
            else
            {
                MessageBox.Show("Invalid value for " + minLumLabel.Text + 
                    ".\nChoose a value between " + ushort.MinValue + " and " + ushort.MaxValue + "."
                    , "Warning");
                minLumTextBox.Focus();
            }
        }

        private void maxLumTextBox_Validating(object sender, CancelEventArgs e)
        {
            ushort result;
            // Uses the same 0 to 65535 parse as the minimum box. No check compares the two limits,
            // so a maximum below the minimum is stored as entered.
            if (ushort.TryParse(maxLumTextBox.Text, out result))
            {
                Properties.Settings.Default.MaxLuminance = result;
                camControl.UpdateExposureCheckSettings();
            }
            else
            {
                MessageBox.Show("Invalid value for " + maxLumLabel.Text +
                    ".\nChoose a value between " + ushort.MinValue + " and " + ushort.MaxValue + "."
                    , "Warning");
                maxLumTextBox.Focus();
            }
        }

        private void buttonFisheyeParams_Click(object sender, EventArgs e)
        {
            FisheyeParametersWindow dlg = new FisheyeParametersWindow();
            // The exposure check is refreshed only when the dialog closes with OK.
            if (dlg.ShowDialog(this) == DialogResult.OK)
                camControl.UpdateExposureCheckSettings();
        }
    }
}
