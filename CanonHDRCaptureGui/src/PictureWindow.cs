/*
 * Shows one bitmap zoomed to fit in a sizable tool window with no control box. The window owns the
 * bitmap it shows: it disposes the bitmap when a new one is set, or when the picture is clicked,
 * which also hides the window.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CanonHDRCaptureGui {
    public class PictureWindow : Form {
        
        private System.ComponentModel.IContainer components;
        private PictureBox previewPictureBox;
        private Bitmap bmp;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent(){
            this.previewPictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.previewPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // previewPictureBox
            // 
            this.previewPictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.previewPictureBox.Location = new System.Drawing.Point(0, 0);
            this.previewPictureBox.Name = "previewPictureBox";
            this.previewPictureBox.Size = new System.Drawing.Size(786, 524);
            this.previewPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.previewPictureBox.TabIndex = 0;
            this.previewPictureBox.TabStop = false;
            this.previewPictureBox.Click += new System.EventHandler(this.previewPictureBox_Click);
            // 
            // PictureWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(786, 524);
            this.ControlBox = false;
            this.Controls.Add(this.previewPictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "PictureWindow";
            this.Text = "PictureWindow";
            ((System.ComponentModel.ISupportInitialize)(this.previewPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        public PictureWindow() {
            InitializeComponent();
        }

        public Bitmap Picture { 
            get {return bmp;}
            // The previous bitmap is disposed before the new one replaces it in the picture box.
            set {
                if (bmp != null)
                    bmp.Dispose();
                bmp = value;
                previewPictureBox.Image = value;
            }
        }

        private void previewPictureBox_Click(object sender, EventArgs e) {
            this.Hide();
            previewPictureBox.Image = null;
            bmp.Dispose();
            bmp = null;
        }
    }
}
