using System;
using System.Windows.Forms;

namespace CanonHDRCaptureGui
{
    /// <summary>
    /// Modal dialog shown while one timer entry runs. It closes with OK when the interval
    /// controller finishes, and with Cancel after Abort, which stops the rest of the list.
    /// </summary>
    public class RunningDialog : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label runningLabel;
        private Button abortButton;
        private Control parentControl;
        private HDRIntervalController intervalController;
        private HDRSequenceController sequenceController;

        public RunningDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The control whose UI thread the Finished event is marshalled to.
        /// </summary>
        public Control ParentControl
        {
            get { return parentControl; }
            set { parentControl = value; }
        }

        public HDRIntervalController IntervalController
        {
            get { return intervalController; }
            set
            {
                if (intervalController != null)
                    intervalController.Finished -= intervalController_Finished;
                intervalController = value;
                if (intervalController != null)
                    intervalController.Finished += intervalController_Finished;
            }
        }

        public HDRSequenceController SequenceController
        {
            get { return sequenceController; }
            set { sequenceController = value; }
        }

        /// <summary>
        /// Raised on a timer thread, so the closing runs on the UI thread.
        /// </summary>
        private void intervalController_Finished(object sender, EventArgs e)
        {
            Control context = (parentControl != null) ? parentControl : this;
            context.BeginInvoke(new SimpleDelegate(closeFinished));
        }

        private void closeFinished()
        {
            IntervalController = null;
            if (Visible)
                DialogResult = DialogResult.OK;
        }

        private void RunningDialog_Shown(object sender, EventArgs e)
        {
            // The interval may have ended before this dialog was shown.
            if (intervalController == null || !intervalController.Running)
                closeFinished();
        }

        private void abortButton_Click(object sender, EventArgs e)
        {
            if (intervalController != null)
                intervalController.Stop();
            IntervalController = null;
            // Aborting ends the sequence under its lock and waits for this UI thread there, as a
            // sequence thread ending it may be doing already; so it runs off the UI thread.
            if (sequenceController != null && sequenceController.SequenceRunning)
                new SimpleDelegate(sequenceController.Abort).BeginInvoke(null, null);
            DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.runningLabel = new System.Windows.Forms.Label();
            this.abortButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // runningLabel
            // 
            this.runningLabel.Location = new System.Drawing.Point(12, 9);
            this.runningLabel.Name = "runningLabel";
            this.runningLabel.Size = new System.Drawing.Size(176, 23);
            this.runningLabel.TabIndex = 0;
            this.runningLabel.Text = "HDR interval is running...";
            // 
            // abortButton
            // 
            this.abortButton.Location = new System.Drawing.Point(62, 38);
            this.abortButton.Name = "abortButton";
            this.abortButton.Size = new System.Drawing.Size(75, 23);
            this.abortButton.TabIndex = 1;
            this.abortButton.Text = "Abort";
            this.abortButton.UseVisualStyleBackColor = true;
            this.abortButton.Click += new System.EventHandler(this.abortButton_Click);
            // 
            // RunningDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(200, 73);
            this.ControlBox = false;
            this.Controls.Add(this.abortButton);
            this.Controls.Add(this.runningLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "RunningDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Running";
            this.Shown += new System.EventHandler(this.RunningDialog_Shown);
            this.ResumeLayout(false);
        }
    }
}
