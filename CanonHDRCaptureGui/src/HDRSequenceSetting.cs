/*
 * Holds the parameters of one HDR bracketing sequence: the start exposure, the Tv and Av bounds,
 * step size, shot count, name and mode. Every property except Mode stores what it is given without
 * checks and raises nothing; setting Mode to a different value raises ModeChanged. The constructor
 * fills mode, step size, shot count and name from the application's saved Settings.Default.
 */
using System;
using CanonHDRCaptureShared;
using CanonHDRCaptureGui.Properties;

namespace CanonHDRCaptureGui
{
    public class HDRSequenceSetting
    {
        private CameraSetting startSettings;

        private CanonHDRCaptureShared.SettingValue maxTvSetting;
        private CanonHDRCaptureShared.SettingValue minTvSetting;
        private CanonHDRCaptureShared.SettingValue maxAvSetting;
        private CanonHDRCaptureShared.SettingValue minAvSetting;
        /// <summary>
        /// The initializers of 4 and 5 only hold until the constructor overwrites them with the
        /// saved defaults.
        /// </summary>
        private ushort stepSize = 4;
        private ushort shotCount = 5;
        private string sequenceName = "SEQ";

        private HDRType hdrType = HDRType.Manual;
        public event EventHandler ModeChanged;

        /// <summary>
        /// The four bounds and the start Av, Tv and ISO begin as SettingValue.Invalid and stay so
        /// until a caller assigns them.
        /// </summary>
        public HDRSequenceSetting()
        {
            startSettings = new CameraSetting();
            maxTvSetting = SettingValue.Invalid;
            minTvSetting = SettingValue.Invalid;
            maxAvSetting = SettingValue.Invalid;
            minAvSetting = SettingValue.Invalid;

            startSettings.AvSetting = SettingValue.Invalid;
            startSettings.TvSetting = SettingValue.Invalid;
            startSettings.IsoSetting = SettingValue.Invalid;


            hdrType = Settings.Default.DefaultHDRType;
            stepSize = Settings.Default.DefaultStepSize;
            shotCount = Settings.Default.DefaultManualShotCount;
            sequenceName = Settings.Default.DefaultSequenceName;
        }

        public HDRType Mode
        {
            get { return hdrType; }
            set 
            { 
                // Assigning the current mode again leaves it unchanged and raises no event.
                if (hdrType != value)
                {
                    hdrType = value;
                    // The null check skips the call when no handler is subscribed.
                    if (ModeChanged != null)
                    {
                        ModeChanged(this, new EventArgs());
                    }
                }
            }
        }

        public SettingValue MaxTvSetting
        {
            get { return maxTvSetting; }
            set { maxTvSetting = value; }
        }

        public SettingValue MaxAvSetting
        {
            get { return maxAvSetting; }
            set { maxAvSetting = value; }
        }

        public SettingValue MinTvSetting
        {
            get { return minTvSetting; }
            set { minTvSetting = value; }
        }

        public SettingValue MinAvSetting
        {
            get { return minAvSetting; }
            set { minAvSetting = value; }
        }

        /// <summary>
        /// The setter swaps the whole object, so the Invalid start values set in the constructor
        /// are replaced along with it.
        /// </summary>
        public CameraSetting StartSetting
        {
            get { return startSettings; }
            set { startSettings = value; }
        }

        public ushort StepSize
        {
            get { return stepSize; }
            set { stepSize = value; }
        }

        public ushort ShotCount
        {
            get { return shotCount; }
            set { shotCount = value; }
        }

        public string SequenceName
        {
            get { return sequenceName; }
            set { sequenceName = value; }
        }
    }
}
