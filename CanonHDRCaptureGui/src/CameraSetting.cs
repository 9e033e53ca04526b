/*
 * Holds one Av, Tv and ISO combination as a serializable value object; each value starts as
 * SettingValue.Invalid, and the setters store values without checks or change events.
 */
using System;
using CanonHDRCaptureShared;

namespace CanonHDRCaptureGui {
    [Serializable]
    public class CameraSetting {
        private SettingValue avSetting = SettingValue.Invalid;
        public SettingValue AvSetting {
            get { return avSetting; }
            set { avSetting = value; }
        }

        private SettingValue tvSetting = SettingValue.Invalid;
        public SettingValue TvSetting {
            get { return tvSetting; }
            set { tvSetting = value; }
        }

        private SettingValue isoSetting = SettingValue.Invalid;
        public SettingValue IsoSetting {
            get { return isoSetting; }
            set { isoSetting = value; }
        }

        public CameraSetting() {
        }

    }

}
