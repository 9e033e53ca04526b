/*
 * Turns camera callbacks from the camera interface into .NET events. Each On... method raises its
 * event only when it has subscribers. When a control was given, the handler is queued onto that
 * control's thread with BeginInvoke and the call returns at once; otherwise the handler runs on
 * the calling thread. NewImageEventArgs carries the ImageInfo that the new-image handler later
 * uses to collect the picture.
 */
using System;
using CanonHDRCaptureShared;
using System.Windows.Forms;

namespace CanonHDRCaptureGui {
    public class CamEventClient : IUpdateClient {
        Control client;
        /// <summary>
        /// A null control is allowed and makes every event run synchronously on the caller's
        /// thread.
        /// </summary>
        public CamEventClient(Control client) {
            this.client = client;
        }

        #region IUpdateClient Members

        public event EventHandler CameraSettingsUpdated;
        public event EventHandler CameraShutDown;
        public event NewImageAvailableEventHandler NewImageAvailable;

        public void OnCameraSettingsUpdated() {
            if (CameraSettingsUpdated != null)
                if (client == null)
                    CameraSettingsUpdated(this, new EventArgs());
                else
                    client.BeginInvoke(CameraSettingsUpdated, this, new EventArgs());
        }

        public void OnCameraShutDown() {
            if (CameraShutDown != null)
                if (client == null)
                    CameraShutDown(this, new EventArgs());
                else
                    client.BeginInvoke(CameraShutDown, this, new EventArgs());
        }

        public void OnNewImageAvailable(ImageInfo info) {
            if (NewImageAvailable != null)
            {
                if (client == null)
                    NewImageAvailable(this, new NewImageEventArgs(info));
                else 
                    client.BeginInvoke(NewImageAvailable, this, new NewImageEventArgs(info));
            }
        }
        
        #endregion
        #region helpers
        public delegate void NewImageAvailableEventHandler(object sender, NewImageEventArgs e);
        #endregion
    }

    public class NewImageEventArgs : EventArgs
    {
        private ImageInfo data;

        public NewImageEventArgs(ImageInfo imageInfo)
        {
            data = imageInfo;
        }

        public ImageInfo Info
        {
            get { return data; }
        }
    }
}
