/*
 * Provides a user control with three fixed-choice dropdowns for picking aperture, shutter speed
 * and ISO values. For each setting, a list property fills its combo box with the allowed values
 * and enables the box only when the list has values. A value property reads or sets the selected
 * item. Assign the list before the value, because assigning a list clears the box and drops any
 * selection. Each box's committed-selection handler raises the matching changed event, so
 * listeners hear about user picks but not about values set from code.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using CanonHDRCaptureShared;

namespace CanonHDRCaptureGui {
    public class CameraSettingsAdjuster : UserControl {
        private ComboBox avValueComboBox;
        private ComboBox tvValueComboBox;
        private ComboBox isoValueComboBox;
        private Label avValueLabel;
        private Label tvValueLabel;
        private Label isoValueLabel;
        private Container components = null;

        /// <summary>
        /// Each list starts as SettingValueList.EmptyList and is replaced only by its list setter.
        /// The value setters check these fields to decide whether an unlisted value may be added.
        /// </summary>
        private SettingValueList avValues = SettingValueList.EmptyList;
        private SettingValueList tvValues = SettingValueList.EmptyList;
        private SettingValueList isoValues = SettingValueList.EmptyList;

        public CameraSettingsAdjuster() {
            InitializeComponent();
        }

        [Bindable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SettingValue IsoValue {
            get {
                // A default SettingValue is returned when nothing is selected or the box holds an
                // item of another type, so the getter never yields null.
                SettingValue v = new SettingValue();
                if (isoValueComboBox.SelectedItem is SettingValue) {
                    v = (SettingValue)(isoValueComboBox.SelectedItem);
                }
                return v;
            }
            set {
                // An unlisted value is added only when no value list is known (Values is null), so
                // the disabled box can still show the current value. When a list is known, the
                // value is not added. SettingValue.Invalid is never added. Contains depends on
                // SettingValue's equality.
                if (!isoValueComboBox.Items.Contains(value) && value != SettingValue.Invalid) {
                    if (IsoValueList.Values == null) {
                        isoValueComboBox.Items.Add(value);
                    }
                }
                // Assigning SelectedItem in code does not raise SelectionChangeCommitted, so
                // IsoValueChanged is not fired from here.
                isoValueComboBox.SelectedItem = value;
            }
        }

        public event EventHandler IsoValueChanged;

        protected void OnIsoValueChanged(EventArgs e) {
            if (IsoValueChanged != null) {
                IsoValueChanged(this, e);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SettingValueList IsoValueList {
            get {
                return isoValues;
            }
            set {
                isoValues = value;
                // Clearing first discards the previous selection, so IsoValue must be set again
                // afterwards if it should remain shown.
                isoValueComboBox.Items.Clear();
                // A null Values array marks the setting as not adjustable, so the box is disabled.
                // For example, a list holding three values adds all three in order and enables the
                // box.
                if (value.Values != null) {
                    for (int i = 0; i < value.Values.Length; ++i) {
                        isoValueComboBox.Items.Add(value.Values[i]);
                    }
                    isoValueComboBox.Enabled = true;
                }
                else {
                    isoValueComboBox.Enabled = false;
                }
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SettingValue TvValue {
            get {
                SettingValue v = new SettingValue();
                if (tvValueComboBox.SelectedItem is SettingValue) {
                    v = (SettingValue)(tvValueComboBox.SelectedItem);
                }
                return v;
            }
            set {
                // Same rule as for ISO: when TvValueList has no values, an unknown value is added
                // so it can be displayed. Invalid is never added.
                if (!tvValueComboBox.Items.Contains(value) && value != SettingValue.Invalid) {
                    if (TvValueList.Values == null) {
                        tvValueComboBox.Items.Add(value);
                    }
                }
                // Setting the selection here raises no TvValueChanged event.
                tvValueComboBox.SelectedItem = value;
            }
        }

        public event EventHandler TvValueChanged;

        protected void OnTvValueChanged(EventArgs e) {
            if (TvValueChanged != null) {
                TvValueChanged(this, e);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SettingValueList TvValueList {
            get {
                return tvValues;
            }
            set {
                tvValues = value;
                // Replacing the list discards the current shutter speed selection until TvValue is
                // set again.
                tvValueComboBox.Items.Clear();
                if (value.Values != null) {
                    for (int i = 0; i < value.Values.Length; ++i) {
                        tvValueComboBox.Items.Add(value.Values[i]);
                    }
                    tvValueComboBox.Enabled = true;
                }
                else {
                    tvValueComboBox.Enabled = false;
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SettingValue AvValue {
            get {
                SettingValue v = new SettingValue();
                if (avValueComboBox.SelectedItem is SettingValue) {
                    v = (SettingValue)(avValueComboBox.SelectedItem);
                }
                return v;
            }
            set {
                // Same rule as for ISO: when AvValueList has no values, an unknown value is added
                // so it can be displayed. Invalid is never added.
                if (!avValueComboBox.Items.Contains(value) && value != SettingValue.Invalid) {
                    if (AvValueList.Values == null) {
                        avValueComboBox.Items.Add(value);
                    }
                }
                // Setting the selection here raises no AvValueChanged event.
                avValueComboBox.SelectedItem = value;
            }
        }

        public event EventHandler AvValueChanged;

        protected void OnAvValueChanged(EventArgs e) {
            if (AvValueChanged != null) {
                AvValueChanged(this, e);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SettingValueList AvValueList {
            get {
                return avValues;
            }
            set {
                avValues = value;
                // Replacing the list discards the current aperture selection until AvValue is set
                // again.
                avValueComboBox.Items.Clear();
                if (value.Values != null) {
                    for (int i = 0; i < value.Values.Length; ++i) {
                        avValueComboBox.Items.Add(value.Values[i]);
                    }
                    avValueComboBox.Enabled = true;
                }
                else {
                    avValueComboBox.Enabled = false;
                }
            }
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.avValueComboBox = new System.Windows.Forms.ComboBox();
            this.tvValueComboBox = new System.Windows.Forms.ComboBox();
            this.isoValueComboBox = new System.Windows.Forms.ComboBox();
            this.avValueLabel = new System.Windows.Forms.Label();
            this.tvValueLabel = new System.Windows.Forms.Label();
            this.isoValueLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // avValueComboBox
            // 
            this.avValueComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.avValueComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.avValueComboBox.Enabled = false;
            this.avValueComboBox.Location = new System.Drawing.Point(88, 2);
            this.avValueComboBox.MaxDropDownItems = 12;
            this.avValueComboBox.Name = "avValueComboBox";
            this.avValueComboBox.Size = new System.Drawing.Size(121, 21);
            this.avValueComboBox.TabIndex = 0;
            this.avValueComboBox.SelectionChangeCommitted += new System.EventHandler(this.avValueComboBox_SelectionChangeCommitted);
            // 
            // tvValueComboBox
            // 
            this.tvValueComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tvValueComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tvValueComboBox.Enabled = false;
            this.tvValueComboBox.Location = new System.Drawing.Point(88, 26);
            this.tvValueComboBox.MaxDropDownItems = 12;
            this.tvValueComboBox.Name = "tvValueComboBox";
            this.tvValueComboBox.Size = new System.Drawing.Size(121, 21);
            this.tvValueComboBox.TabIndex = 1;
            this.tvValueComboBox.SelectionChangeCommitted += new System.EventHandler(this.tvValueComboBox_SelectionChangeCommitted);
            // 
            // isoValueComboBox
            // 
            this.isoValueComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.isoValueComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.isoValueComboBox.Enabled = false;
            this.isoValueComboBox.Location = new System.Drawing.Point(88, 50);
            this.isoValueComboBox.MaxDropDownItems = 12;
            this.isoValueComboBox.Name = "isoValueComboBox";
            this.isoValueComboBox.Size = new System.Drawing.Size(121, 21);
            this.isoValueComboBox.TabIndex = 2;
            this.isoValueComboBox.SelectionChangeCommitted += new System.EventHandler(this.isoValueComboBox_SelectionChangeCommitted);
            // 
            // avValueLabel
            // 
            this.avValueLabel.Location = new System.Drawing.Point(2, 2);
            this.avValueLabel.Name = "avValueLabel";
            this.avValueLabel.Size = new System.Drawing.Size(84, 21);
            this.avValueLabel.TabIndex = 3;
            this.avValueLabel.Text = "aperture:";
            // 
            // tvValueLabel
            // 
            this.tvValueLabel.Location = new System.Drawing.Point(2, 26);
            this.tvValueLabel.Name = "tvValueLabel";
            this.tvValueLabel.Size = new System.Drawing.Size(84, 21);
            this.tvValueLabel.TabIndex = 4;
            this.tvValueLabel.Text = "shutter speed:";
            // 
            // isoValueLabel
            // 
            this.isoValueLabel.Location = new System.Drawing.Point(2, 50);
            this.isoValueLabel.Name = "isoValueLabel";
            this.isoValueLabel.Size = new System.Drawing.Size(84, 21);
            this.isoValueLabel.TabIndex = 5;
            this.isoValueLabel.Text = "Iso:";
            // 
            // CameraSettingsAdjuster
            // 
            this.Controls.Add(this.isoValueLabel);
            this.Controls.Add(this.tvValueLabel);
            this.Controls.Add(this.avValueLabel);
            this.Controls.Add(this.isoValueComboBox);
            this.Controls.Add(this.tvValueComboBox);
            this.Controls.Add(this.avValueComboBox);
            this.Name = "CameraSettingsAdjuster";
            this.Size = new System.Drawing.Size(212, 74);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Only a user's choice commits a selection, so selection changes made in code do not raise
        /// the event.
        /// </summary>
        private void avValueComboBox_SelectionChangeCommitted(object sender, EventArgs e) {
            OnAvValueChanged(new EventArgs());
        }

        private void tvValueComboBox_SelectionChangeCommitted(object sender, EventArgs e) {
            // As with the aperture box, this fires only for selections the user commits.
            OnTvValueChanged(new EventArgs());
        }

        private void isoValueComboBox_SelectionChangeCommitted(object sender, EventArgs e) {
            // As with the aperture box, this fires only for selections the user commits.
            OnIsoValueChanged(new EventArgs());
        }
    }
}
