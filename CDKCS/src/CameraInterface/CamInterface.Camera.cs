/*
 * Drives a camera through the SDK imported in Module1. It starts the SDK, opens a device, lists
 * and reads the Tv, Av and ISO values, sets ISO, and copies a released image into a byte array,
 * optionally rating a RAW's exposure with LibTiff. Every SDK call goes through the handle behind
 * hCamera, which the constructor allocates and OpenCamera fills, so OpenCamera has to succeed
 * before the other methods reach a real camera. Each SDK result is masked to its low 16 bits, and
 * any nonzero value there counts as failure. A new-image notice reaches the client as an ImageInfo
 * through OnNewImageAvailable, and CollectLastImage takes that ImageInfo back to fetch the data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using CanonHDRCaptureShared;
using static CDKCS.Module1;

namespace CameraInterface
{
    /// <summary>
    /// Opening the camera, its value lists and values, and fetching a released image.
    /// </summary>
    public partial class CamInterface
    {
        // The SDK's id of the ISO setting in RCEnumRelCamSettingData..., RCGetRelCamSettingData
        // and RCSetRelCamSettingData.
        private const uint IsoSettingId = 0x0002;

        // The SDK calls these for as long as the camera is open, so they are kept here.
        private cdEventCallbackFunction releaseCallback;
        private cdEventCallbackFunction cameraEventCallback;
        private cdProgressCallbackFunction progressCallback;

        /// <summary>
        /// Common shape of the Tv, Av and ISO enumerators' Next functions, so ReadValueList can
        /// walk any of them; a zero low word means a code was written to value.
        /// </summary>
        private unsafe delegate uint EnumNext(uint enumHandle, ushort* value);

        /// <summary>
        /// Allocates the two unmanaged handle slots and zeroes them before any SDK call can read
        /// them; RCOpenSource and RCRegisterEventCallbackFunction later write through these
        /// pointers. A failed RCStartSDK is only reported on the console and the constructor does
        /// not throw, so an instance exists either way.
        /// </summary>
        private unsafe CamInterface()
        {
            hCamera = (uint*)Marshal.AllocHGlobal(sizeof(uint));
            hRegisteredCamEventCallbackFunc = (uint*)Marshal.AllocHGlobal(sizeof(uint));
            *hCamera = 0;
            *hRegisteredCamEventCallbackFunc = 0;
            releaseCallback = RelCallBackFunc;
            cameraEventCallback = CamEventCallbackFunc;
            progressCallback = ReleaseProgressFunc;

            // Size carries the struct's own byte size; only MajorVersion is set, so MinorVersion
            // stays 0.
            cdVersionInfo version = new cdVersionInfo();
            version.Size = (uint)sizeof(cdVersionInfo);
            version.MajorVersion = 1;
            if ((RCStartSDK(&version, 0) & 0xFFFF) != 0)
            {
                Console.Write("ERROR: ");
                Console.WriteLine("starting of SDK failed");
            }
        }

        /// <summary>
        /// Selects and opens the camera, registers the camera event callback and starts the
        /// capture session; true only when all of that succeeded.
        /// </summary>
        public unsafe bool OpenCamera()
        {
            cdSourceInfo sourceInfo;
            // The four steps run in order, and || stops at the first whose low word is nonzero, so
            // the later steps are skipped; the capture session flag is set only when all four
            // returned 0.
            if ((RCShowDeviceSelectingUI(0, &sourceInfo) & 0xFFFF) != 0
                || (RCOpenSource(&sourceInfo, hCamera) & 0xFFFF) != 0
                || (RCRegisterEventCallbackFunction(*hCamera, cameraEventCallback, 0, hRegisteredCamEventCallbackFunc) & 0xFFFF) != 0
                || (RCStartCaptureSession(*hCamera, releaseCallback, 0) & 0xFFFF) != 0)
            {
                Console.Write("ERROR: ");
                Console.WriteLine("camera could not be opened");
                return false;
            }
            bCaptureSessionStarted = true;
            return true;
        }

        public unsafe SettingValueList GetPossibleTvValues()
        {
            uint hEnum;
            // When the reset fails there is no enumerator to release, so the empty list is
            // returned at once; otherwise the handle is released after the list is read.
            if ((RCEnumTvValueReset(*hCamera, &hEnum) & 0xFFFF) != 0)
            {
                return SettingValueList.EmptyList;
            }
            SettingValueList list = ReadValueList(hEnum, RCEnumTvValueNext, GetTvDescription);
            RCEnumTvValueRelease(hEnum);
            return list;
        }

        public unsafe SettingValueList GetPossibleAvValues()
        {
            uint hEnum;
            if ((RCEnumAvValueReset(*hCamera, &hEnum) & 0xFFFF) != 0)
            {
                return SettingValueList.EmptyList;
            }
            SettingValueList list = ReadValueList(hEnum, RCEnumAvValueNext, GetAvDescription);
            RCEnumAvValueRelease(hEnum);
            return list;
        }

        public unsafe SettingValueList GetPossibleIsoValues()
        {
            uint hEnum;
            uint bufferSize;
            if ((RCEnumRelCamSettingDataReset(*hCamera, IsoSettingId, &hEnum, &bufferSize) & 0xFFFF) != 0)
            {
                return SettingValueList.EmptyList;
            }
            // The lambda fits RCEnumRelCamSettingDataNext to EnumNext by passing a buffer of
            // sizeof(ushort) = 2 bytes for each ISO code.
            SettingValueList list = ReadValueList(hEnum,
                (uint h, ushort* value) => RCEnumRelCamSettingDataNext(h, sizeof(ushort), value),
                GetIsoDescription);
            RCEnumRelCamSettingDataRelease(hEnum);
            return list;
        }

        /// <summary>
        /// The codes in the SDK's order until Next reports an error (the end of the list).
        /// </summary>
        private static unsafe SettingValueList ReadValueList(uint hEnum, EnumNext next, Func<ushort, string> describe)
        {
            List<SettingValue> values = new List<SettingValue>();
            ushort code;
            // Any nonzero low word ends the loop, so an enumerator that fails on its first call
            // yields an empty list rather than null.
            while ((next(hEnum, &code) & 0xFFFF) == 0)
            {
                values.Add(new SettingValue(describe(code), code));
            }
            return new SettingValueList(values.ToArray());
        }

        public unsafe SettingValue GetTvValue()
        {
            ushort tv;
            if ((RCGetTvValue(*hCamera, &tv) & 0xFFFF) != 0)
            {
                return SettingValue.Invalid;
            }
            return new SettingValue(GetTvDescription(tv), tv);
        }

        public unsafe SettingValue GetAvValue()
        {
            ushort av;
            if ((RCGetAvValue(*hCamera, &av) & 0xFFFF) != 0)
            {
                return SettingValue.Invalid;
            }
            return new SettingValue(GetAvDescription(av), av);
        }

        public unsafe SettingValue GetIsoValue()
        {
            ushort iso;
            // bufferSize tells the SDK that the destination holds 2 bytes.
            uint bufferSize = sizeof(ushort);
            if ((RCGetRelCamSettingData(*hCamera, IsoSettingId, &bufferSize, &iso) & 0xFFFF) != 0)
            {
                return SettingValue.Invalid;
            }
            return new SettingValue(GetIsoDescription(iso), iso);
        }

        public bool SetIsoValue(SettingValue newIso)
        {
            unsafe
            {
                // The setting code goes to the SDK as a 2-byte value, and success is a zero low
                // word.
                ushort iso = (ushort)newIso.Setting;
                return ((RCSetRelCamSettingData(*hCamera, IsoSettingId, sizeof(ushort), &iso) & 0xFFFF) == 0);
            }
        }

        /// <summary>
        /// Hands the announced image on to the update client, when one is set.
        /// </summary>
        internal unsafe void OnNewImageAvailable(cdReleaseImageInfo* pInfo)
        {
            // The SDK's numeric type and format codes are cast straight into DataType and
            // DataFormat; a code with no named member stays as an unnamed enum value.
            ImageInfo info = new ImageInfo();
            info.SequenceID = pInfo->SequenceID;
            info.Type = (DataType)pInfo->DataType;
            info.Format = (DataFormat)pInfo->Format;
            info.DataSize = pInfo->DataSize;
            if (client != null)
            {
                client.OnNewImageAvailable(info);
            }
        }

        /// <summary>
        /// Fetches the announced image from the camera. While the exposure check is enabled, a RAW
        /// picture is rated; otherwise the exposure stays Undefined.
        /// </summary>
        public unsafe ImageData CollectLastImage(ImageInfo info)
        {
            ImageData image = new ImageData();
            image.Info = info;
            cdStream stream;
            // The buffer is sized from the announced DataSize; if it cannot be created, the image
            // is returned with only Info set and nothing is fetched.
            if (!CreateMemoryStream(&stream, info.DataSize))
            {
                return image;
            }
            if ((RCGetReleasedData(*hCamera, info.SequenceID, progressCallback, 0, &stream) & 0xFFFF) == 0)
            {
                // Context points to the state the stream writes advanced; Size is the highest
                // position written, so only bytes actually written are copied, e.g. 3 MB written
                // into a 4 MB buffer gives a 3 MB array.
                tagMemStreamData* data = (tagMemStreamData*)stream.Context;
                image.Data = new byte[data->Size];
                Marshal.Copy((IntPtr)data->Data, image.Data, 0, data->Size);
                // Only RAW data is rated, and only while checkExposure is set; other images keep
                // the Exposure that ImageData starts with.
                if (checkExposure && info.Format == DataFormat.Raw)
                {
                    image.Exposure = CheckExposure(image.Data);
                }
            }
            else
            {
                Console.Write("ERROR: ");
                Console.WriteLine("image could not be read");
            }
            // This runs after both success and failure of RCGetReleasedData, so the stream is
            // released on every path past its creation.
            ReleaseMemoryStream(&stream);
            return image;
        }

        /// <summary>
        /// Rates a RAW (a TIFF of 16-bit samples) over the whole image or, with fishEye, over the
        /// pixels within fisheyeRadius of the centre moved by the offsets: Overexposed when no
        /// pixel is below minLuminance, Underexposed when none is above maxLuminance.
        /// </summary>
        private ExposureInfo CheckExposure(byte[] raw)
        {
            // The byte array is wrapped in a MemoryStream so LibTiff reads the RAW as a TIFF
            // without a file; a null result or a sample size other than 16 bits gives Undefined.
            using (Tiff tiff = Tiff.ClientOpen("raw", "r", new MemoryStream(raw), new TiffStream()))
            {
                if (tiff == null || tiff.GetFieldDefaulted(TiffTag.BITSPERSAMPLE)[0].ToInt() != 16)
                {
                    return ExposureInfo.Undefined;
                }
                int width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                int height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                int samples = tiff.GetFieldDefaulted(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
                // The offsets move the circle's centre away from the image middle; e.g. a
                // 4000×3000 image with offsets 0 has its centre at (2000, 1500).
                double centerX = width / 2.0 + fisheyeCenterOffX;
                double centerY = height / 2.0 + fisheyeCenterOffY;
                // Comparing squared distances avoids a square root: with radius 1000, pixel (2600,
                // 2300) gives 600² + 800² = 1,000,000, which is not above 1,000,000, so it is
                // counted.
                double radiusSquared = (double)fisheyeRadius * fisheyeRadius;
                byte[] line = new byte[tiff.ScanlineSize()];
                bool belowMin = false;
                bool aboveMax = false;
                for (int y = 0; y < height; y++)
                {
                    tiff.ReadScanline(line, y);
                    double dy = y - centerY;
                    // i walks every sample in the line; i / samples is integer division and gives
                    // the pixel's column, so all samples of one pixel share its distance. Sample i
                    // sits at byte i * 2 and is read by BitConverter in the machine's byte order.
                    for (int i = 0; i < width * samples; i++)
                    {
                        double dx = i / samples - centerX;
                        if (fishEye && dx * dx + dy * dy > radiusSquared)
                        {
                            continue;
                        }
                        ushort value = BitConverter.ToUInt16(line, i * 2);
                        // The flags only ever turn on, so a single dark sample and a single bright
                        // sample anywhere in the region decide the result.
                        belowMin |= value < minLuminance;
                        aboveMax |= value > maxLuminance;
                    }
                }
                // Neither flag set means no sample was below minLuminance and none above
                // maxLuminance, which also happens when the fisheye circle holds no pixel. E.g.
                // with minLuminance 100 and maxLuminance 60000, samples 50 and 61000 give Ok, and
                // all samples at 65000 give Overexposed.
                if (!belowMin && !aboveMax)
                {
                    return ExposureInfo.UnderAndOverexposed;
                }
                if (!belowMin)
                {
                    return ExposureInfo.Overexposed;
                }
                return aboveMax ? ExposureInfo.Ok : ExposureInfo.Underexposed;
            }
        }
    }
}
