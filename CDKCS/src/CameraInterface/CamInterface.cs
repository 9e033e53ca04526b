/*
 * Wraps a camera SDK reached through the RC* functions, handed out as a lazily created shared
 * instance by GetInstance. Its event callbacks turn SDK event IDs into calls on an IUpdateClient,
 * and its static lookups turn numeric setting codes into enums and display strings. The setter and
 * capture methods pass the camera handle, held in unmanaged memory, to the SDK and count a call as
 * successful when the low 16 bits of the returned code are zero. Shutdown happens in two stages.
 * CloseCamera ends the capture session, unregisters the event callback and closes the source, and
 * only then should Dispose free the handle memory and finish the SDK.
 */
using System;
using System.Runtime.InteropServices;
using CanonHDRCaptureShared;
using static CDKCS.Module1;

namespace CameraInterface
{
    public partial class CamInterface : IDisposable
    {
        /// <summary>
        /// Shared instance handed out by GetInstance; it is null until the first call and null
        /// again after ReleaseInstance.
        /// </summary>
        private static CamInterface instance = null;
        /// <summary>
        /// Points to unmanaged memory holding the camera handle value, which every SDK call here
        /// reads through this pointer. aec releases it with Marshal.FreeHGlobal, so it must come
        /// from Marshal.AllocHGlobal.
        /// </summary>
        private unsafe uint* hCamera;
        /// <summary>
        /// handleShutDown ends the session only while this is true and clears it only when ending
        /// succeeds, so a failed end leaves it set for a later attempt.
        /// </summary>
        private bool bCaptureSessionStarted;

        /// <summary>
        /// Set only by EnableExposureSetting, separately from the luminance and fisheye values
        /// below.
        /// </summary>
        private bool checkExposure;
        /// <summary>
        /// These limits and the fisheye geometry are stored exactly as passed to
        /// SetExposureCheckParameters.
        /// </summary>
        private ushort minLuminance;
        private ushort maxLuminance;

        private bool fishEye;
        private int fisheyeRadius;
        private int fisheyeCenterOffX;
        private int fisheyeCenterOffY;

        /// <summary>
        /// Unmanaged cell holding the registered event callback value. handleShutDown writes 0 into
        /// it after a successful unregister, and aec frees the cell itself.
        /// </summary>
        private unsafe uint* hRegisteredCamEventCallbackFunc;


        /// <summary>
        /// Receives settings and shutdown notifications; it may be null, and every notification
        /// path checks for that first.
        /// </summary>
        private IUpdateClient client;

        /// <summary>
        /// Release-event callback that acts only on event IDs 27 and 34; every other ID falls
        /// through. DataSize and Context are ignored, and 0 is returned in every case.
        /// </summary>
        public unsafe uint RelCallBackFunc(uint EventID, void * pData, uint DataSize, uint Context)
        {
            switch (EventID)
            {
                case 27:
                    {
                        if (client != null)
                        {
                            client.OnCameraSettingsUpdated();
                        }
                        break;
                    }
                case 34:
                    {
                        // For ID 34, pData is reinterpreted as a cdReleaseImageInfo pointer
                        // without checking DataSize, so the SDK must deliver that structure with
                        // this ID.
                        OnNewImageAvailable((cdReleaseImageInfo*) pData);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return 0;
        }

        /// <summary>
        /// Camera-event callback that filters on bit fields of EventID and returns a status to the
        /// SDK. For example, 0x00020005 has category 0x00020000 and low word 5, so it returns 140.
        /// By contrast, 0x00040003 has category 0x00040000, so it notifies the client of shutdown
        /// and returns 0.
        /// </summary>
        public unsafe uint CamEventCallbackFunc(uint EventID, void * pData, uint DataSize, uint Context)
        {
            // Any ID with bit 0x08000000 set is ignored before its category is examined, even if
            // its category bits would match below.
            if ((EventID & 0x08000000) != 0)
            {
                return 0;
            }
            // Get event category from EventID
            uint eventCategory = EventID & 0x000F0000;
            // An ID with no category bits set returns 0 at once.
            if (eventCategory == 0)
            {
                return 0;
            }
            if (0x00020000 == eventCategory)
            {
                // Only low word 5 in this category gets the non-zero reply 140; every other event
                // in it returns 0.
                if (0x0005 == (EventID & 0xffff))
                {
                    return 140;
                }
                else
                {
                    return 0;
                }
            }

            // Categories other than these two fall through to return 0 without any action.
            if (0x00040000 == eventCategory)
            {
                OnCameraShutDown();
            }

            return 0;
        }


        /// <summary>
        /// Progress callback that ignores all of its arguments and always returns 0.
        /// </summary>
        public uint ReleaseProgressFunc(uint Progress, uint Status, uint Context)
        {
            return 0;
        }



        /// <summary>
        /// Maps a raw shooting-mode code to the enum. Codes not listed, including 0xFFFF, map to
        /// INVALID. The codes run 0-7 and then 101-127, with no values in between.
        /// </summary>
        public static CanonHDRCaptureShared.ShootingMode GetShootingModeEnum(ushort m)
        {
            // Starting from INVALID lets the empty default branch leave the result unchanged.
            CanonHDRCaptureShared.ShootingMode modeResult = ShootingMode.INVALID;
            switch (m)
            {
                case 0: modeResult = ShootingMode.AUTO; break;
                case 1: modeResult = ShootingMode.PROGRAM; break;
                case 2: modeResult = ShootingMode.TV; break;
                case 3: modeResult = ShootingMode.AV; break;
                case 4: modeResult = ShootingMode.MANUAL; break;
                case 5: modeResult = ShootingMode.BULB; break;
                case 6: modeResult = ShootingMode.A_DEP; break;
                case 7: modeResult = ShootingMode.M_DEP; break;
                case 101: modeResult = ShootingMode.MANUAL_2; break;
                case 102: modeResult = ShootingMode.FAR_SCENE; break;
                case 103: modeResult = ShootingMode.FAST_SHUTTER; break;
                case 104: modeResult = ShootingMode.SLOW_SHUTTER; break;
                case 105: modeResult = ShootingMode.NIGHT_SCENE; break;
                case 106: modeResult = ShootingMode.GRAY_SCALE; break;
                case 107: modeResult = ShootingMode.SEPIA; break;
                case 108: modeResult = ShootingMode.PORTRAIT; break;
                case 109: modeResult = ShootingMode.SPOT; break;
                case 110: modeResult = ShootingMode.MACRO; break;
                case 111: modeResult = ShootingMode.BW; break;
                case 112: modeResult = ShootingMode.PANFOCUS; break;
                case 113: modeResult = ShootingMode.VIVID; break;
                case 114: modeResult = ShootingMode.NEUTRAL; break;
                case 115: modeResult = ShootingMode.FLASH_OFF; break;
                case 116: modeResult = ShootingMode.LONG_SHUTTER; break;
                case 117: modeResult = ShootingMode.SUPER_MACRO; break;
                case 118: modeResult = ShootingMode.FOLIAGE; break;
                case 119: modeResult = ShootingMode.INDOOR; break;
                case 120: modeResult = ShootingMode.FIREWORKS; break;
                case 121: modeResult = ShootingMode.BEACH; break;
                case 122: modeResult = ShootingMode.UNDERWATER; break;
                case 123: modeResult = ShootingMode.SNOW; break;
                case 124: modeResult = ShootingMode.KIDS_AND_PETS; break;
                case 125: modeResult = ShootingMode.NIGHT_SNAPSHOT; break;
                case 126: modeResult = ShootingMode.DIGITAL_MACRO; break;
                case 127: modeResult = ShootingMode.MYCOLORS; break;
                default:
                    break;
            }

            return modeResult;
        }



        /// <summary>
        /// Maps an Av code to display text through a fixed table, and some neighbouring codes share
        /// one text: 0x0C and 0x0D both give "1.2". Any code not listed, such as 0x21 or 0xFFFF,
        /// falls out of the switch and gives "unknown".
        /// </summary>
        public static string GetAvDescription(ushort avValue)
        {
            switch (avValue)
            {
                case 0x08: return "1.0";
                case 0x0B: return "1.1";
                case 0x0C:
                case 0x0D: return "1.2";
                case 0x10: return "1.4";
                case 0x13: return "1.6";
                case 0x14:
                case 0x15: return "1.8";
                case 0x18: return "2.0";
                case 0x1B: return "2.2";
                case 0x1C:
                case 0x1D: return "2.5";
                case 0x20: return "2.8";
                case 0x23: return "3.2";
                case 0x24:
                case 0x25: return "3.5";
                case 0x28: return "4.0";
                case 0x2B:
                case 0x2C: return "4.5";
                case 0x2D: return "5.0";
                case 0x30: return "5.6";
                case 0x33: return "6.3";
                case 0x34: return "6.7";
                case 0x35: return "7.1";
                case 0x38: return "8.0";
                case 0x3B: return "9.0";
                case 0x3C: return "9.5";
                case 0x3D: return "10";
                case 0x40: return "11";
                case 0x43:
                case 0x44: return "13";
                case 0x45: return "14";
                case 0x48: return "16";
                case 0x4B: return "18";
                case 0x4C: return "19";
                case 0x4D: return "20";
                case 0x50: return "22";
                case 0x53: return "25";
                case 0x54: return "27";
                case 0x55: return "29";
                case 0x58: return "32";
                case 0x5B: return "36";
                case 0x5C: return "38";
                case 0x5D: return "40";
                case 0x60: return "45";
                case 0x63: return "51";
                case 0x64: return "54";
                case 0x65: return "57";
                case 0x68: return "64";
                case 0x6B: return "72";
                case 0x6C: return "76";
                case 0x6D: return "81";
                case 0x70: return "91";
            }
            return "unknown";
            
        }

        /// <summary>
        /// Maps a Tv code to display text: 0xFFFF gives "NA" and 0x04 gives "BULB". Codes from 0x10
        /// to 0x45 return text ending in " sec.", while codes from 0x48 upward return a bare number
        /// with no unit. For example, 0x38 gives "1 sec." but 0x48 gives "4".
        /// </summary>
        public static string GetTvDescription(ushort tvValue)
        {
            switch (tvValue)
            {
                case 0xFFFF: return "NA";
                case 0x04: return "BULB";
                case 0x10: return "30 sec.";
                case 0x13: return "25 sec.";
                case 0x14:
                case 0x15: return "20 sec.";
                case 0x18: return "15 sec.";
                case 0x1B: return "13 sec.";
                case 0x1C:
                case 0x1D: return "10 sec.";
                case 0x20: return "8 sec.";
                case 0x23:
                case 0x24: return "6 sec.";
                case 0x25: return "5 sec.";
                case 0x28: return "4 sec.";
                case 0x2B: return "3.2 sec.";
                case 0x2C: return "3 sec.";
                case 0x2D: return "2.5 sec.";
                case 0x30: return "2 sec.";
                case 0x33: return "1.6 sec.";
                case 0x34: return "1.5 sec.";
                case 0x35: return "1.3 sec.";
                case 0x38: return "1 sec.";
                case 0x3B: return "0.8 sec.";
                case 0x3C: return "0.7 sec.";
                case 0x3D: return "0.6 sec.";
                case 0x40: return "0.5 sec.";
                case 0x43: return "0.4 sec.";
                case 0x44:
                case 0x45: return "0.3 sec.";
                case 0x48: return "4";
                case 0x4B: return "5";
                case 0x4C:
                case 0x4D: return "6";
                case 0x50: return "8";
                case 0x53:
                case 0x54: return "10";
                case 0x55: return "13";
                case 0x58: return "15";
                case 0x5B:
                case 0x5C: return "20";
                case 0x5D: return "25";
                case 0x60: return "30";
                case 0x63: return "40";
                case 0x64: return "45";
                case 0x65: return "50";
                case 0x68: return "60";
                case 0x6B: return "80";
                case 0x6C: return "90";
                case 0x6D: return "100";
                case 0x70: return "125";
                case 0x73: return "160";
                case 0x74: return "180";
                case 0x75: return "200";
                case 0x78: return "250";
                case 0x7B: return "320";
                case 0x7C: return "350";
                case 0x7D: return "400";
                case 0x80: return "500";
                case 0x83: return "640";
                case 0x84: return "750";
                case 0x85: return "800";
                case 0x88: return "1000";
                case 0x8B: return "1250";
                case 0x8C: return "1500";
                case 0x8D: return "1600";
                case 0x90: return "2000";
                case 0x93: return "2500";
                case 0x94: return "3000";
                case 0x95: return "3200";
                case 0x98: return "4000";
                case 0x9B: return "5000";
                case 0x9C: return "6000";
                case 0x9D: return "6400";
                case 0xA0: return "8000";
                case 0xA3: return "10000";
                case 0xA4: return "12000";
                case 0xA5: return "12800";
                case 0xA8: return "16000";
            }

            // Reached for every unlisted code, including 0x00 and any code above 0xA8 other than
            // 0xFFFF.
            return  "unknown";
        }

        // ISO value definition.
        public static string GetIsoDescription(ushort isoValue)
        {

            // Unlike the Tv table, 0x00 here gives "AUTO", while 0xFFFF gives "NA". The same code
            // can read differently across tables: 0x48 gives "100" here but "4" from
            // GetTvDescription.
            switch (isoValue)
            {
                case 0xFFFF: return "NA";
                case 0x00: return "AUTO";
                case 0x28: return "6";
                case 0x2B: return "8";
                case 0x2D: return "10";
                case 0x30: return "12";
                case 0x33: return "16";
                case 0x35: return "20";
                case 0x38: return "25";
                case 0x3B: return "32";
                case 0x3D: return "40";
                case 0x40: return "50";
                case 0x43: return "64";
                case 0x45: return "80";
                case 0x48: return "100";
                case 0x4B: return "125";
                case 0x4D: return "160";
                case 0x50: return "200";
                case 0x53: return "250";
                case 0x55: return "320";
                case 0x58: return "400";
                case 0x5B: return "500";
                case 0x5D: return "640";
                case 0x60: return "800";
                case 0x63: return "1000";
                case 0x65: return "1250";
                case 0x68: return "1600";
                case 0x6B: return "2000";
                case 0x6D: return "2500";
                case 0x70: return "3200";
                case 0x73: return "4000";
                case 0x75: return "5000";
                case 0x78: return "6400";
                default: return "unknown";
            }
        }


        /// <summary>
        /// Builds the instance on the first call and returns that same object afterwards, until
        /// ReleaseInstance clears it.
        /// </summary>
        public static CamInterface GetInstance()
        {
            if (instance == null)
            {
                instance = new CamInterface();
            }

            return instance;
        }

        /// <summary>
        /// Disposes the shared instance, which frees its handle memory and finishes the SDK, then
        /// clears the field so the next GetInstance builds a fresh one. It does nothing when no
        /// instance exists.
        /// </summary>
        public static void ReleaseInstance()
        {
            if (instance != null)
            {
                instance.Dispose();
                instance = null;
            }
        }


        /// <summary>
        /// Final teardown called from Dispose: it frees both unmanaged cells, then finishes the
        /// SDK. CloseCamera has to run before this, because handleShutDown reads through the
        /// pointers freed here.
        /// </summary>
        private unsafe void aec()
        {
            Marshal.FreeHGlobal((IntPtr)hCamera);
            Marshal.FreeHGlobal((IntPtr)hRegisteredCamEventCallbackFunc);

            // Finalize SDK library
            // The SDK library must be finalized at the end of the program execution.
            // For that, call the RCFinishSDK function now.
            //
            uint CDErr;
            CDErr = RCFinishSDK();
            // A failure is only printed to the console; the method returns normally either way.
            if ((CDErr & 0xFFFF) != 0)
            {
                Console.Write("ERROR: ");
                Console.WriteLine("closing of SDK failed");  // closing of SDK failed
            }
        }

        /// <summary>
        /// Public entry to the shutdown sequence; it returns true only if every step that was
        /// attempted succeeded.
        /// </summary>
        public bool CloseCamera()
        {
            return handleShutDown();
        }

        /// <summary>
        /// Runs three steps in a fixed order and keeps going after a failure, so one failed step
        /// does not skip the later ones. Each failure prints a message and turns the result false.
        /// The unregister step must come before the close step, since the close step sets the
        /// handle value to 0.
        /// </summary>
        private unsafe bool handleShutDown()
        {
            bool bSuccess = true;
            uint CDErr;

            // Cease captures session, if one is open
            //
            if (true == bCaptureSessionStarted)
            {
                // End capture session BEFORE releasing the camera
                //
                CDErr = RCEndCaptureSession(*hCamera);
                if ((CDErr & 0xFFFF) != 0)
                {
                    Console.Write("ERROR: ");
                    Console.WriteLine("end capture session failed!");
                    bSuccess = false;
                }
                else
                {
                    bCaptureSessionStarted = false;
                }
            }

            // Release event callback function
            //
            if (hRegisteredCamEventCallbackFunc != null)
            {
                // Uses the handle value while it is still set; the close step below zeroes it.
                CDErr = RCUnregisterEventCallbackFunction(*hCamera, *hRegisteredCamEventCallbackFunc);
                if ((CDErr & 0xFFFF) != 0)
                {
                    Console.Write("ERROR: ");
                    Console.WriteLine("unregistering camera event callback function failed!");
                    bSuccess = false;
                }
                else
                {
                    *hRegisteredCamEventCallbackFunc = 0;  // NULL: no function explicitly registered
                }
            }

            // On success only the handle value is set to 0; the cell stays allocated until aec
            // frees it.
            if (hCamera != null)
            {
                CDErr = RCCloseSource(*hCamera); // Close access to the camera
                if ((CDErr & 0xFFFF) == 0)
                {
                    *hCamera = 0;
                }
                else
                {
                    Console.Write("ERROR: ");
                    Console.WriteLine("closing of camera failed!");
                    bSuccess = false;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Triggers one capture on the open camera, judging success only by the low 16 bits of the
        /// returned code.
        /// </summary>
        public bool FireShutter()
        {
            unsafe
            {
                uint CDErr = RCCapture(*hCamera);
                if ((CDErr & 0xFFFF) == 0)
                {
                    return true;
                }
                else
                {
                    Console.Write("ERROR: ");
                    Console.WriteLine("Shutter could not be fired");
                    return false;
                }

            }
        }

        /// <summary>
        /// Replaces any earlier client; passing null stops notifications, since every caller checks
        /// for null.
        /// </summary>
        public void SetUpdateClient(IUpdateClient c)
        {
            client = c;
        }


        /// <summary>
        /// Setting is narrowed to ushort before it is sent, so in an unchecked context only its low
        /// 16 bits reach the SDK. It returns true when the low word of the result is zero.
        /// </summary>
        public bool SetTvValue(SettingValue newTv) {
            unsafe {
                return ((RCSetTvValue(*hCamera, (ushort) newTv.Setting) & 0xFFFF) == 0);
            }

        }

        /// <summary>
        /// Works the same way as SetTvValue, but for the Av setting.
        /// </summary>
        public bool SetAvValue(SettingValue newAv) {
            unsafe {
                return ((RCSetAvValue(*hCamera, (ushort) newAv.Setting) & 0xFFFF) == 0);
            }
        }

        /// <summary>
        /// Reads the mode into a 2-byte unmanaged buffer. On failure the buffer is overwritten with
        /// 0xFFFF, which GetShootingModeEnum maps to INVALID, so callers see INVALID instead of an
        /// error.
        /// </summary>
        public unsafe ShootingMode GetShootingMode()
        {
            ushort* m = (ushort*)Marshal.AllocHGlobal(2);
            // can only be retrieved if in live view mode
            if ((RCGetShootingMode(*hCamera, m) & 0xFFFF) != 0)
                *m = 0xFFFF;

            // The mapping has to happen before the free below, because it reads the buffer.
            ShootingMode mode = GetShootingModeEnum(*m);
            Marshal.FreeHGlobal((IntPtr)m);
            return mode;
        }

        /// <summary>
        /// Sends the same notification that event 27 triggers in RelCallBackFunc, for callers
        /// outside the callback.
        /// </summary>
        public void OnReleaseParamChanged()
        {
            if (client != null)
            {
                client.OnCameraSettingsUpdated();
            }
        }

        /// <summary>
        /// Called by CamEventCallbackFunc for category 0x00040000 events; it forwards only when a
        /// client is set.
        /// </summary>
        public void OnCameraShutDown()
        {
            if (client != null)
            {
                client.OnCameraShutDown();
            }
        }

        /// <summary>
        /// Raw selects attribute 3, every other DataFormat selects 4, and the third argument is
        /// always 0. Success again means a zero low word.
        /// </summary>
        public unsafe bool SetDataFormat(DataFormat format)
        {
            int toSet;
            if (format == DataFormat.Raw)
            {
                toSet = 3;
            }
            else
            {
                toSet = 4;
            }
            return ((RCSetImageFormatAttribute(*hCamera, (ushort) toSet, 0) & 0xFFFF) == 0);
        }


        /// <summary>
        /// Stores the limits and geometry without checking their ranges or that minLum is below
        /// maxLum. Turning the check on is a separate call to EnableExposureSetting.
        /// </summary>
        public void SetExposureCheckParameters(ushort minLum, ushort maxLum, bool FishEye, int fisheyeRadius, int centerOffsetX, int centerOffsetY)
        {
            this.minLuminance = minLum;
            this.maxLuminance = maxLum;
            this.fishEye = FishEye;
            this.fisheyeRadius = fisheyeRadius;

            fisheyeCenterOffX = centerOffsetX;
            fisheyeCenterOffY = centerOffsetY;
        }

        public void EnableExposureSetting(bool enable)
        {
            this.checkExposure = enable;
        }

        #region IDisposable Members


        /// <summary>
        /// Unmanaged cleanup runs only when disposing is true. There is no finalizer, so an
        /// instance that is never disposed does not finish the SDK.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                aec();  // release handles and shut down SDK
            }
        }

        /// <summary>
        /// Runs the unmanaged cleanup through Dispose(true), which is also the path ReleaseInstance
        /// takes for the shared instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

}
