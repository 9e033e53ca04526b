/*
 * A read-only panel of three labelled text boxes that shows the aperture, shutter speed and ISO
 * values callers push into it; each setter copies the value's Description into its box.
 */
using System.Windows.Forms;

namespace CanonHDRCaptureGui {
    /// <summary>
    /// Use this control to display three main camera-settings.
    /// </summary>
    public class CameraSettingsView : UserControl {
        /// <summary>
        /// Captions sit in a left column at x=2 and the read-only boxes in a right column at x=82,
        /// with rows 22 pixels apart.
        /// </summary>
        private System.Windows.Forms.Label avValueLabel;
        private System.Windows.Forms.Label tvValueLabel;
        private System.Windows.Forms.Label isoValueLabel;
        private System.Windows.Forms.TextBox avTextBox;
        private System.Windows.Forms.TextBox tvTextBox;
        private System.Windows.Forms.TextBox isoTextBox;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public CameraSettingsView() {
            // Required for Windows Form Designer support
            InitializeComponent();
        }

        /// <summary>
        /// Sets the text-field for the iso value.
        /// </summary>
      public void SetIsoValue (CanonHDRCaptureShared.SettingValue value) {
         this.isoTextBox.Text = value.Description;
      }

      /// <summary>
      /// Shows the value's Description in the shutter-speed box, replacing any earlier text.
      /// </summary>
      public void SetTvValue (CanonHDRCaptureShared.SettingValue value) {
         this.tvTextBox.Text = value.Description;
      }

      /// <summary>
      /// Shows the value's Description in the aperture box.
      /// </summary>
      public void SetAvValue (CanonHDRCaptureShared.SettingValue value) {
         this.avTextBox.Text = value.Description;
      }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Only an explicit Dispose call releases the designer container; the finalizer path
            // skips it.
            if(disposing)
                if(components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.avValueLabel = new System.Windows.Forms.Label();
            this.tvValueLabel = new System.Windows.Forms.Label();
            this.isoValueLabel = new System.Windows.Forms.Label();
            this.avTextBox = new System.Windows.Forms.TextBox();
            this.tvTextBox = new System.Windows.Forms.TextBox();
            this.isoTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // avValueLabel
            // 
            this.avValueLabel.Location = new System.Drawing.Point(2, 2);
            this.avValueLabel.Name = "avValueLabel";
            this.avValueLabel.Size = new System.Drawing.Size(78, 20);
            this.avValueLabel.TabIndex = 3;
            this.avValueLabel.Text = "aperture:";
            // 
            // tvValueLabel
            // 
            this.tvValueLabel.Location = new System.Drawing.Point(2, 24);
            this.tvValueLabel.Name = "tvValueLabel";
            this.tvValueLabel.Size = new System.Drawing.Size(78, 20);
            this.tvValueLabel.TabIndex = 4;
            this.tvValueLabel.Text = "shutter speed:";
            // 
            // isoValueLabel
            // 
            this.isoValueLabel.Location = new System.Drawing.Point(2, 46);
            this.isoValueLabel.Name = "isoValueLabel";
            this.isoValueLabel.Size = new System.Drawing.Size(78, 20);
            this.isoValueLabel.TabIndex = 5;
            this.isoValueLabel.Text = "Iso:";
            // 
            // avTextBox
            // 
            this.avTextBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right));
            this.avTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.avTextBox.Location = new System.Drawing.Point(82, 2);
            this.avTextBox.Name = "avTextBox";
            this.avTextBox.ReadOnly = true;
            this.avTextBox.Size = new System.Drawing.Size(88, 20);
            this.avTextBox.TabIndex = 6;
            this.avTextBox.Text = "";
            // 
            // tvTextBox
            // 
            this.tvTextBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right));
            this.tvTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tvTextBox.Location = new System.Drawing.Point(82, 24);
            this.tvTextBox.Name = "tvTextBox";
            this.tvTextBox.ReadOnly = true;
            this.tvTextBox.Size = new System.Drawing.Size(88, 20);
            this.tvTextBox.TabIndex = 7;
            this.tvTextBox.Text = "";
            // 
            // isoTextBox
            // 
            this.isoTextBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right));
            this.isoTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.isoTextBox.Location = new System.Drawing.Point(82, 46);
            this.isoTextBox.Name = "isoTextBox";
            this.isoTextBox.ReadOnly = true;
            this.isoTextBox.Size = new System.Drawing.Size(88, 20);
            this.isoTextBox.TabIndex = 8;
            this.isoTextBox.Text = "";
            // 
            // CameraSettingsView
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                        this.isoTextBox,
                                                                        this.tvTextBox,
                                                                        this.avTextBox,
                                                                        this.isoValueLabel,
                                                                        this.tvValueLabel,
                                                                        this.avValueLabel});
            this.Name = "CameraSettingsView";
            this.Size = new System.Drawing.Size(172, 68);
            this.ResumeLayout(false);
        }
        #endregion

   }
}
