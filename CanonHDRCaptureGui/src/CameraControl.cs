/*
 * Keeps the application's view of one camera: the connection state, the shooting mode, the current
 * Av, Tv and ISO values and the lists of values the camera offers, with a change event for each.
 * Camera callbacks arrive through a CamEventClient bound to the main UI control, so settings
 * updates, shutdown and new images are handled on that control's thread. OpenCamera loads the
 * value lists and then calls UpdateValues, which matches the Tv and Av lists to the mode dial.
 * CloseCamera and a camera shutdown clear all lists and values, and new images are collected from
 * the camera and passed to the ImagePipe.
 */
using System;
using CanonHDRCaptureShared;
using System.Windows.Forms;
using System.Threading;

namespace CanonHDRCaptureGui
{
    public class CameraControl
    {
        /// <summary>
        /// Text shown before any open or close attempt; every later change goes through
        /// SetStatusText so StatusTextChanged fires.
        /// </summary>
        private string status = "not initialized";
        private SettingValue avSetting = SettingValue.Invalid;
        private SettingValue tvSetting = SettingValue.Invalid;
        private SettingValue isoSetting = SettingValue.Invalid;
        private SettingValueList avSettingList = SettingValueList.EmptyList;
        private SettingValueList tvSettingList = SettingValueList.EmptyList;
        private SettingValueList isoSettingList = SettingValueList.EmptyList;
        private ImagePipe imgPipe;
        /// <summary>
        /// Changed only through SetCameraIsOpen, which raises CameraIsOpenChanged when the value
        /// differs.
        /// </summary>
        private bool cameraIsOpen;
        private CameraInterface.CamInterface camInterface;
        /// <summary>
        /// Last shooting mode read in UpdateValues; it decides which of the Tv and Av lists are
        /// kept.
        /// </summary>
        private ShootingMode mode;
        private Control mainUI;
        private CamEventClient eventClient;


        /// <summary>
        /// mainUI may be null, and then every event runs on the thread that raises it. The exposure
        /// check settings are pushed to the camera interface singleton before any connection is
        /// made.
        /// </summary>
        public CameraControl(Control mainUI, ImagePipe imgPipe)
        {
            this.mainUI = mainUI;
            camInterface = CameraInterface.CamInterface.GetInstance();
            UpdateExposureCheckSettings();
            this.imgPipe = imgPipe;

            eventClient = new CamEventClient(mainUI);
            camInterface.SetUpdateClient(eventClient);
            eventClient.CameraSettingsUpdated += new EventHandler(eventClient_CameraSettingsUpdated);
            eventClient.CameraShutDown += new EventHandler(eventClient_CameraShutDown);
            eventClient.NewImageAvailable += new CamEventClient.NewImageAvailableEventHandler(eventClient_NewImageAvailable);
        }

        #region Properties
        /// <summary>
        /// gets wether camera is in connected state
        /// </summary>
        public bool CameraIsOpen
        {
            get { return cameraIsOpen; }
        }

        /// <summary>
        /// occurs when CameraIsOpen property changes
        /// </summary>
        public event EventHandler CameraIsOpenChanged;
        #endregion

        #region methods
        /// <summary>
        /// connect to camera
        /// </summary>
        public void OpenCamera()
        {
            // Opening twice does nothing except change the status text.
            if (CameraIsOpen)
            {
                SetStatusText("camera already connected");
                return;
            }
            // The result becomes the new open state. On success all three value lists are loaded
            // before UpdateValues, which reads the mode dial and may replace or clear the Tv and
            // Av lists.
            bool openSuccess = camInterface.OpenCamera();
            SetCameraIsOpen(openSuccess);
            if (CameraIsOpen)
            {
                SetStatusText("camera connected");
                SetTvList(camInterface.GetPossibleTvValues());
                SetAvList(camInterface.GetPossibleAvValues());
                SetIsoList(camInterface.GetPossibleIsoValues());
                UpdateValues();
            }
            else
            {
                SetStatusText("could not connect camera!");
            }
        }

        /// <summary>
        /// disconnect from camera
        /// </summary>
        public void CloseCamera()
        {
            if (!CameraIsOpen)
            {
                SetStatusText("camera already disconnected");
                return;
            }
            // The result of CloseCamera is negated to get the new open state: a true return marks
            // the camera closed, and false leaves CameraIsOpen true and reports the failure.
            bool closeSuccess = !camInterface.CloseCamera();
            SetCameraIsOpen(closeSuccess);
            if (!CameraIsOpen)
            {
                SetStatusText("camera disconnected");
                DisconnectActions();
            }
            else
            {
                SetStatusText("could not disconnect camera!");
            }
        }

        /// <summary>
        /// fires shutter
        /// </summary>
        public void FireShutter()
        {
            // CameraIsOpen is not checked here, and the status text is set whatever the interface
            // call returned.
            camInterface.FireShutter();
            SetStatusText("shutter fired");
        }
        #endregion

        #region getter and setter methods
        #region current settings
        /// <summary>
        /// returns textual status information
        /// </summary>
        public string StatusText
        {
            get { return status; }
        }

        /// <summary>
        /// return or set current Av setting
        /// </summary>
        public SettingValue CurrentAvSetting
        {
            get { return avSetting; }
            set {
                // The value is stored and CurrentAvSettingChanged raised only if the value differs
                // and the camera accepts it. If SetAvValue returns false, the old value stays and
                // no event fires.
                if (avSetting != value) {
                    if (camInterface.SetAvValue(value))
                    {
                        avSetting = value;
                        OnCurrentAvSettingChanged(new EventArgs());
                    }
                }
            }
        }

        public SettingValue CurrentTvSetting {
            get { return tvSetting; }
            set {
                // Same rule as CurrentAvSetting: the value is written to the camera first and
                // stored only when the camera accepts it.
                if (tvSetting != value) {
                  if (camInterface.SetTvValue(value)) {
                    tvSetting = value;
                    OnCurrentTvSettingChanged(new EventArgs());
                  }
                }
            }
        }

        public SettingValue CurrentIsoSetting
        {
            get { return isoSetting; }
            set {
                // Same rule as CurrentAvSetting, using SetIsoValue.
                if (isoSetting != value) {
                  if (camInterface.SetIsoValue(value)) {
                    isoSetting = value;
                    OnCurrentIsoSettingChanged(new EventArgs());
                  }
                }
            }
        }
        #endregion

        #region lists
        public SettingValueList AvList
        {
            get { return avSettingList; }
        }

        public SettingValueList TvList
        {
            get { return tvSettingList; }
        }

        public SettingValueList IsoList
        {
            get { return isoSettingList; }
        }

        /// <summary>
        /// Read-only here; it is refreshed from the camera in UpdateValues.
        /// </summary>
        public ShootingMode ModeDial
        {
            get { return mode; }
        }
        #endregion

        #region preview functions
        /// <summary>
        /// Switches the camera to DirectRGB for one shot and fires only if that switch worked. It
        /// then always switches back to Jpeg, even when the first switch failed.
        /// </summary>
        public void FirePreview()
        {
            if (SetDataFormat(DataFormat.DirectRGB))
            {
                FireShutter();
            }
            SetDataFormat(DataFormat.Jpeg);
        }

        public bool SetDataFormat(DataFormat format)
        {
            // Tries up to 100 times, 100 ms apart, so a camera that keeps refusing blocks the
            // calling thread for about 10 seconds. The loop stops when CameraIsOpen is false. The
            // message box appears only if the camera is still open after every try failed.
            const int maxTry = 100;
            for (int i = 0; CameraIsOpen && i < maxTry; i++)
            {
                if (camInterface.SetDataFormat(format))
                    return true;
                else
                    Thread.Sleep(100);
            }
            if (cameraIsOpen)
                MessageBox.Show("Could not set imagequality to: " + format);
            return false;
        }
        #endregion

        /// <summary>
        /// passes the exposure check settings from the application settings to the camera interface
        /// </summary>
        public void UpdateExposureCheckSettings()
        {
            // Reads the six exposure-check values from the user settings on each call, so changed
            // settings reach the camera only when this runs again. It does nothing without a
            // camera interface.
            if (null != camInterface)
            {
                camInterface.SetExposureCheckParameters(Properties.Settings.Default.MinLuminance,
                    Properties.Settings.Default.MaxLuminance,
                    Properties.Settings.Default.Fisheye,
                    Properties.Settings.Default.FisheyeRadius,
                    Properties.Settings.Default.FisheyeOffsetX,
                    Properties.Settings.Default.FisheyeOffsetY);
            }
        }

        #region helpers
        /// <summary>
        /// enables or disables the exposure check of the camera interface
        /// </summary>
        /// <param name="enable">true to enable the exposure check</param>
        public void EnableExposureCheck(bool enable)
        {
            if (null != camInterface)
            {
                camInterface.EnableExposureSetting(enable);
            }
        }
        
        /// <summary>
        /// fires getting all current values and fires corresponds events
        /// </summary>
        private void UpdateValues()
        {
            // A list counts as received when its Values is non-null.
            bool TvListReceived = (TvList.Values == null) ? false : true;
            bool AvListReceived = (AvList.Values == null) ? false : true;
            SetModeDial(camInterface.GetShootingMode());
            // Tv values are loaded only in TV, MANUAL or PROGRAM mode, and only if no list is held
            // yet.
            if (!TvListReceived)
                if (ModeDial == ShootingMode.TV ||
                    ModeDial == ShootingMode.MANUAL ||
                    ModeDial == ShootingMode.PROGRAM)
                    SetTvList(camInterface.GetPossibleTvValues());
            // In any other mode an existing Tv list is replaced with the empty list. For example,
            // turning the dial from MANUAL to AV clears Tv but keeps the Av list.
            if (TvListReceived)
                if (ModeDial != ShootingMode.TV &&
                    ModeDial != ShootingMode.MANUAL &&
                    ModeDial != ShootingMode.PROGRAM)
                {
                    SetTvList(SettingValueList.EmptyList);
                    // Only the local value is reset; the camera is not written to.
                    UpdateTvSetting(SettingValue.Invalid);
                }
            // Av follows the same rule, with AV, MANUAL and PROGRAM as the modes that keep a list.
            if (!AvListReceived)
                if (ModeDial == ShootingMode.AV ||
                    ModeDial == ShootingMode.MANUAL ||
                    ModeDial == ShootingMode.PROGRAM)
                    SetAvList(camInterface.GetPossibleAvValues());
            if (AvListReceived)
                if (ModeDial != ShootingMode.AV &&
                    ModeDial != ShootingMode.MANUAL &&
                    ModeDial != ShootingMode.PROGRAM)
                {
                    SetAvList(SettingValueList.EmptyList);
                    UpdateAvSetting(SettingValue.Invalid);
                }

            // Current values are read back only for lists whose Values is non-null. The ISO list
            // does not depend on the mode; it is set only in OpenCamera and DisconnectActions.
            if (TvList.Values != null)
                UpdateTvSetting(camInterface.GetTvValue());
            if (AvList.Values != null)
                UpdateAvSetting(camInterface.GetAvValue());
            if (IsoList.Values != null)
                UpdateIsoSetting(camInterface.GetIsoValue());
        }
        #endregion

        #region event handler

        void eventClient_NewImageAvailable(object sender, NewImageEventArgs e)
        {
            // The ImageInfo from the callback is used to collect that image, which is then handed
            // to the pipe.
            ImageData img = camInterface.CollectLastImage(e.Info);
            imgPipe.AddImage(img);
        }

        private void eventClient_CameraShutDown(object sender, EventArgs e)
        {
            // Runs when the camera reports a shutdown. The interface is closed whatever
            // CameraIsOpen says, lists and values are cleared, and the state is forced to closed.
            camInterface.CloseCamera();
            DisconnectActions();
            SetCameraIsOpen(false);
            SetStatusText("camera was disconnected!!");
        }

        private void eventClient_CameraSettingsUpdated(object sender, EventArgs e)
        {
            // Every settings callback re-reads the mode and values, and UpdateValues raises events
            // only for values that actually differ.
            UpdateValues();
        }


        #endregion

        #region set updates and fire events
        /// <summary>
        /// sets value of status, fires update event
        /// </summary>
        /// <param name="s">status</param>
        private void SetStatusText(string s)
        {
            // Uses Invoke, so the caller waits until the handlers finish on the UI thread.
            status = s;
            if (StatusTextChanged != null)
                if (mainUI != null)
                    mainUI.Invoke(StatusTextChanged, this, new EventArgs());
                else
                    StatusTextChanged(this, new EventArgs());
        }

        private void DisconnectActions()
        {
            // The lists are cleared first. The values are then reset locally, since the closed
            // camera takes no settings.
            SetTvList(SettingValueList.EmptyList);
            SetAvList(SettingValueList.EmptyList);
            SetIsoList(SettingValueList.EmptyList);
            UpdateAvSetting(SettingValue.Invalid);
            UpdateTvSetting(SettingValue.Invalid);
            UpdateIsoSetting(SettingValue.Invalid);
        }

        /// <summary>
        /// sets value of cameraIsOpen, fires update event
        /// </summary>
        private void SetCameraIsOpen(bool val)
        {
            // Fires only on a real change, and the event runs on the calling thread without being
            // passed to mainUI.
            if (cameraIsOpen != val)
            {
                cameraIsOpen = val;

                if (null != CameraIsOpenChanged)
                    CameraIsOpenChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// sets value of avList, fires update event
        /// </summary>
        private void SetAvList(SettingValueList items)
        {
            // List events fire on every call, even when the same list is set again, and they are
            // not passed to mainUI.
            avSettingList = items;
            if (null != AvListChanged)
                AvListChanged(this, new EventArgs());
        }

        /// <summary>
        /// sets value of tvList, fires update event
        /// </summary>
        private void SetTvList(SettingValueList items)
        {
            tvSettingList = items;
            if (null != TvListChanged)
                TvListChanged(this, new EventArgs());
        }

        /// <summary>
        /// sets value of isoList, fires update event
        /// </summary>
        private void SetIsoList(SettingValueList items)
        {
            isoSettingList = items;
            if (null != IsoListChanged)
                IsoListChanged(this, new EventArgs());
        }

        /// <summary>
        /// sets value of mode, fires update event
        /// </summary>
        private void SetModeDial(ShootingMode smode)
        {
            // Mode events fire only when the mode actually changes.
            if (mode != smode)
            {
                mode = smode;
                if (null != ModeDialChanged)
                    ModeDialChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// sets value of tv property when changed, fires update event
        /// </summary>
        private void UpdateTvSetting(SettingValue val)
        {
            // Local counterpart of the CurrentTvSetting setter: it updates the stored value and
            // raises the event without writing to the camera.
            if (tvSetting != val)
            {
                tvSetting = val;
                OnCurrentTvSettingChanged(new EventArgs());
            }
        }

        /// <summary>
        /// sets value of av property when changed, fires update event
        /// </summary>
        private void UpdateAvSetting(SettingValue val)
        {
            if (avSetting != val)
            {
                avSetting = val;
                OnCurrentAvSettingChanged(new EventArgs());
            }
        }

        /// <summary>
        /// sets value of iso property when changed, fires update event
        /// </summary>
        private void UpdateIsoSetting(SettingValue val)
        {
            if (isoSetting != val)
            {
                isoSetting = val;
                OnCurrentIsoSettingChanged(new EventArgs());
            }
        }
        #endregion
        #endregion

        #region events
        public event EventHandler AvListChanged;
        public event EventHandler TvListChanged;
        public event EventHandler IsoListChanged;
        public event EventHandler ModeDialChanged;
        public event EventHandler StatusTextChanged;
        public event EventHandler CurrentTvSettingChanged;
        /// <summary>
        /// The three current-setting events are raised with Invoke on mainUI when it exists, so
        /// they can be raised from any thread; without mainUI, handlers run inline.
        /// </summary>
        protected void OnCurrentTvSettingChanged(EventArgs e) {
            if(CurrentTvSettingChanged != null)
                if (mainUI != null)
                    mainUI.Invoke(CurrentTvSettingChanged, this, e);
                else
                    CurrentTvSettingChanged(this, e);
        }
        public event EventHandler CurrentAvSettingChanged;
        protected void OnCurrentAvSettingChanged(EventArgs e) {
            if (CurrentAvSettingChanged != null)
                if(mainUI != null)
                    mainUI.Invoke(CurrentAvSettingChanged, new object[] { this, e });
                else
                    CurrentAvSettingChanged(this, e);
        }
        public event EventHandler CurrentIsoSettingChanged;
        protected void OnCurrentIsoSettingChanged(EventArgs e) {
            if (CurrentIsoSettingChanged != null)
                if(mainUI != null)
                    mainUI.Invoke(CurrentIsoSettingChanged, new object[] { this, e });
                else
                    CurrentIsoSettingChanged(this, e);
        }
        #endregion
    }
}
