/*
 * Dialog for editing three whole-number fisheye values: the image circle radius, the X offset and
 * the Y offset. On load it copies the stored application settings into the spinners. OK writes the
 * spinner values back into those same settings and sets DialogResult.OK. Cancel sets
 * DialogResult.Cancel and leaves the settings unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CanonHDRCaptureGui.Properties;
using CanonHDRCaptureShared;

namespace CanonHDRCaptureGui
{
    public class FisheyeParametersWindow : Form
    {
        private System.ComponentModel.IContainer components;
        private NumericUpDown numericUpDownRadius;
        private NumericUpDown numericUpDownXOffset;
        private Label labelRadius;
        private Label labelXOffset;
        private NumericUpDown numericUpDownYOffset;
        private Label labelYOffset;
        private Button buttonCancel;
        private Button buttonOK;

        #region .............Init................

        public FisheyeParametersWindow()
        {
            InitializeComponent();
        }

        private void FisheyeParametersWindow_Load(object sender, EventArgs e)
        {
            // Assigning a Value outside the spinner range throws ArgumentOutOfRangeException, so
            // the stored settings must lie between 0 and 99999. Minimum stays at its default of 0,
            // and Maximum is set to 99999.
            numericUpDownRadius.Value = Settings.Default.FisheyeRadius;
            numericUpDownXOffset.Value = Settings.Default.FisheyeOffsetX;
            numericUpDownYOffset.Value = Settings.Default.FisheyeOffsetY;

            buttonOK.Focus();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The int casts lose nothing, because DecimalPlaces stays at its default of zero.
            Settings.Default.FisheyeRadius = (int)numericUpDownRadius.Value;
            Settings.Default.FisheyeOffsetX = (int)numericUpDownXOffset.Value;
            Settings.Default.FisheyeOffsetY = (int)numericUpDownYOffset.Value;

            DialogResult = DialogResult.OK;
        }
        #endregion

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
            this.numericUpDownRadius = new NumericUpDown();
            this.numericUpDownXOffset = new NumericUpDown();
            this.labelRadius = new Label();
            this.labelXOffset = new Label();
            this.numericUpDownYOffset = new NumericUpDown();
            this.labelYOffset = new Label();
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRadius)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownXOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownYOffset)).BeginInit();
            this.SuspendLayout();
            // 
            // numericUpDownRadius
            // 
            this.numericUpDownRadius.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.numericUpDownRadius.Location = new Point(12, 27);
            this.numericUpDownRadius.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
            this.numericUpDownRadius.Name = "numericUpDownRadius";
            this.numericUpDownRadius.Size = new Size(156, 20);
            this.numericUpDownRadius.TabIndex = 0;
            // 
            // numericUpDownXOffset
            // 
            this.numericUpDownXOffset.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.numericUpDownXOffset.Location = new Point(12, 74);
            this.numericUpDownXOffset.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
            this.numericUpDownXOffset.Name = "numericUpDownXOffset";
            this.numericUpDownXOffset.Size = new Size(156, 20);
            this.numericUpDownXOffset.TabIndex = 1;
            // 
            // labelRadius
            // 
            this.labelRadius.AutoSize = true;
            this.labelRadius.Location = new Point(9, 9);
            this.labelRadius.Margin = new Padding(3, 0, 3, 2);
            this.labelRadius.Name = "labelRadius";
            this.labelRadius.Size = new Size(103, 13);
            this.labelRadius.TabIndex = 5;
            this.labelRadius.Text = "Image circle Radius:";
            // 
            // labelXOffset
            // 
            this.labelXOffset.AutoSize = true;
            this.labelXOffset.Location = new Point(9, 56);
            this.labelXOffset.Margin = new Padding(3, 6, 3, 2);
            this.labelXOffset.Name = "labelXOffset";
            this.labelXOffset.Size = new Size(54, 13);
            this.labelXOffset.TabIndex = 6;
            this.labelXOffset.Text = "X - Offset:";
            // 
            // numericUpDownYOffset
            // 
            this.numericUpDownYOffset.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.numericUpDownYOffset.Location = new Point(12, 121);
            this.numericUpDownYOffset.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
            this.numericUpDownYOffset.Name = "numericUpDownYOffset";
            this.numericUpDownYOffset.Size = new Size(156, 20);
            this.numericUpDownYOffset.TabIndex = 2;
            // 
            // labelYOffset
            // 
            this.labelYOffset.AutoSize = true;
            this.labelYOffset.Location = new Point(9, 103);
            this.labelYOffset.Margin = new Padding(3, 6, 3, 2);
            this.labelYOffset.Name = "labelYOffset";
            this.labelYOffset.Size = new Size(54, 13);
            this.labelYOffset.TabIndex = 7;
            this.labelYOffset.Text = "Y - Offset:";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.Location = new Point(12, 168);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Location = new Point(93, 168);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // FisheyeParametersWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(180, 203);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.labelYOffset);
            this.Controls.Add(this.numericUpDownYOffset);
            this.Controls.Add(this.labelXOffset);
            this.Controls.Add(this.labelRadius);
            this.Controls.Add(this.numericUpDownXOffset);
            this.Controls.Add(this.numericUpDownRadius);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "FisheyeParametersWindow";
            this.Text = "Fisheye Parameters";
            this.Load += new EventHandler(this.FisheyeParametersWindow_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRadius)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownXOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownYOffset)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
