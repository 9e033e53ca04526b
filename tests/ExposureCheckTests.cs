/*
 * Rates the exposure of one shot per data row. Each row opens the camera through CamInterface,
 * sets the format, Tv and Av, turns the exposure check on or off, and sets its luminance limits
 * and fisheye circle. It then fires the shutter and collects the image. The new image is announced
 * through IUpdateClient, and a small client records each ImageInfo for CollectLastImage. Only RAW
 * data with checking enabled gets a rating; the other rows expect Undefined.
 */
using System.Collections.Generic;
using CameraInterface;
using CanonHDRCaptureShared;
using Xunit;

namespace CanonHDRCaptureTests
{
    /// <summary>
    /// The exposure rating of each fetched image, with the stand-in's scene: its brightness
    /// doubles 14 times from the left edge (dark) to the right one (bright).
    /// </summary>
    public class ExposureCheckTests
    {
        /// <summary>
        /// Keeps every ImageInfo given to OnNewImageAvailable. The test reads the first entry right
        /// after FireShutter, so the notification must have arrived by then.
        /// </summary>
        class Client : IUpdateClient
        {
            public readonly List<ImageInfo> Images = new List<ImageInfo>();
            public void OnNewImageAvailable(ImageInfo info) { Images.Add(info); }
            public void OnCameraSettingsUpdated() { }
            public void OnCameraShutDown() { }
        }

        /// <summary>
        /// Each row gives: check on or off, data format, Tv and Av codes, fisheye on or off, the
        /// circle's horizontal offset, and the expected rating. The codes go to the camera with an
        /// empty description.
        /// </summary>
        [Theory]
        [InlineData(true, DataFormat.Raw, 0x68, 0x38, false, 0, ExposureInfo.Ok)]
        [InlineData(true, DataFormat.Raw, 0x10, 0x20, false, 0, ExposureInfo.Overexposed)]
        [InlineData(true, DataFormat.Raw, 0x98, 0x50, false, 0, ExposureInfo.Underexposed)]
        [InlineData(true, DataFormat.Raw, 0x68, 0x38, true, 50, ExposureInfo.UnderAndOverexposed)]
        [InlineData(true, DataFormat.Raw, 0x68, 0x38, true, -60, ExposureInfo.Underexposed)]
        [InlineData(false, DataFormat.Raw, 0x68, 0x38, false, 0, ExposureInfo.Undefined)]
        [InlineData(true, DataFormat.Jpeg, 0x68, 0x38, false, 0, ExposureInfo.Undefined)]
        public void EachImageIsRated(bool check, DataFormat format, int tv, int av, bool fisheye, int offsetX, ExposureInfo expected)
        {
            CamInterface camera = CamInterface.GetInstance();
            try
            {
                Client client = new Client();
                camera.SetUpdateClient(client);
                Assert.True(camera.OpenCamera());
                Assert.True(camera.SetDataFormat(format));
                Assert.True(camera.SetTvValue(new SettingValue("", tv)));
                Assert.True(camera.SetAvValue(new SettingValue("", av)));
                camera.EnableExposureSetting(check);
                // A fisheye circle of radius 5 around the centre moved right (middle tones) or
                // left (shadows only).
                camera.SetExposureCheckParameters(127, 3680, fisheye, 5, offsetX, 0);
                Assert.True(camera.FireShutter());

                ImageData image = camera.CollectLastImage(client.Images[0]);
                Assert.Equal(format, image.Info.Format);
                Assert.Equal(image.Info.DataSize, (uint)image.Data.Length);
                Assert.Equal(expected, image.Exposure);
                Assert.True(camera.CloseCamera());
            }
            finally
            {
                // ReleaseInstance sits in finally, so it still runs when an assertion throws
                // before CloseCamera.
                CamInterface.ReleaseInstance();
            }
        }
    }
}
