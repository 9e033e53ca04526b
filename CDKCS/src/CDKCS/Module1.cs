/*
 * Declares native entry points into the C runtime, Winsock, kernel32 and a camera SDK library, and
 * adds managed helpers that work on raw memory. Three callbacks pass camera SDK events to the
 * CamInterface singleton. A second group reads fields of a DCraw structure at fixed byte offsets:
 * byte-order-aware integer reads, a bit reader whose state lives in the static fields wu and wm, a
 * decoder tree that is built and then walked, and curve and pixel loops. CreateMemoryStream and
 * ReleaseMemoryStream form a pair that fills and clears a cdStream table.
 */
namespace CDKCS
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security;

	[SuppressUnmanagedCodeSecurity]
	internal partial class Module1
	{
		/// <summary>
		/// Library names shared by the DllImport attributes below, so each native module is named
		/// in one place.
		/// </summary>
		private const string CrtLibrary = "msvcrt.dll";
		private const string SocketLibrary = "ws2_32.dll";
		private const string KernelLibrary = "kernel32.dll";
		private const string CameraSdkLibrary = "CameraSdk.dll";

		[DllImport(KernelLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern void Sleep(uint milliseconds);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe void* @new(uint size);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern uint RCUnregisterEventCallbackFunction(uint source, uint callbackHandle);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCOpenSource(cdSourceInfo* sourceInfo, uint* source);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCEnumAvValueReset(uint source, uint* enumHandle);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCGetShootingMode(uint source, ushort* shootingMode);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCGetRelCamSettingData(uint source, uint settingId, uint* bufferSize, void* buffer);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern uint RCFinishSDK();

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCEnumTvValueReset(uint source, uint* enumHandle);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCGetTvValue(uint source, ushort* tvValue);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern uint RCEndCaptureSession(uint source);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern uint RCCapture(uint source);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern uint RCCloseSource(uint source);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern uint RCEnumRelCamSettingDataRelease(uint enumHandle);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe void delete(void* memory);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCShowDeviceSelectingUI(uint owner, cdSourceInfo* sourceInfo);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern uint RCEnumTvValueRelease(uint enumHandle);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCEnumAvValueNext(uint enumHandle, ushort* avValue);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern uint RCSetTvValue(uint source, ushort tvValue);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern uint RCEnumAvValueRelease(uint enumHandle);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCGetTvValueCount(uint enumHandle, uint* count);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCEnumRelCamSettingDataReset(uint source, uint settingId, uint* enumHandle, uint* bufferSize);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern uint RCSetAvValue(uint source, ushort avValue);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCSetRelCamSettingData(uint source, uint settingId, uint bufferSize, void* buffer);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCEnumRelCamSettingDataNext(uint enumHandle, uint bufferSize, void* buffer);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCEnumTvValueNext(uint enumHandle, ushort* tvValue);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCStartSDK(cdVersionInfo* versionInfo, uint options);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCGetAvValue(uint source, ushort* avValue);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCGetRelCamSettingDataCount(uint enumHandle, uint* count);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern uint RCSetImageFormatAttribute(uint source, ushort quality, ushort size);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern void exit(int status);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe int fclose(_iobuf* stream);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe double atof(sbyte* text);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe sbyte* _getcwd(sbyte* buffer, int maxLength);

		[DllImport(SocketLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern uint htonl(uint hostLong);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe int stricmp(sbyte* first, sbyte* second);

		[DllImport(SocketLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern ushort ntohs(ushort netShort);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern int isdigit(int character);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe _iobuf* fopen(sbyte* fileName, sbyte* mode);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe sbyte* fgets(sbyte* buffer, int count, _iobuf* stream);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe int* _errno();

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe int atoi(sbyte* text);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe void swab(sbyte* source, sbyte* destination, int count);

		/// <summary>
		/// Bound through EntryPoint under a different managed name so the strchr wrapper further
		/// down can keep the C name.
		/// </summary>
		[DllImport(CrtLibrary, EntryPoint = "strchr", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe sbyte* NativeStrchr(sbyte* text, int character);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe _iobuf* __iob_func();

		[DllImport(CrtLibrary, EntryPoint = "strstr", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe sbyte* NativeStrstr(sbyte* text, sbyte* pattern);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe void* malloc(uint size);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe void* calloc(uint count, uint size);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe void free(void* memory);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe int strncmp(sbyte* first, sbyte* second, uint count);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe void* memmove(void* destination, void* source, uint count);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe int putenv(sbyte* assignment);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe long _mktime64(tm* time);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe int fputc(int character, _iobuf* stream);

		/// <summary>
		/// Only event 27 and event 34 are acted on, and the result is 0 in every case.
		/// </summary>
		internal static unsafe uint OnReleaseEvent(uint EventID, void* pData, uint DataSize, uint Context)
		{
			CameraInterface.CamInterface instance = CameraInterface.CamInterface.GetInstance();
			if (EventID == 27u)
			{
				instance.OnReleaseParamChanged();
			}
			else if (EventID == 34u)
			{
				// pData is passed through as a cdReleaseImageInfo pointer, so its memory only has
				// to stay valid for the length of this call.
				instance.OnNewImageAvailable((cdReleaseImageInfo*)pData);
			}
			return 0u;
		}

		/// <summary>
		/// The order of the checks matters. Any event with bit 134217728 set is ignored before its
		/// category is looked at.
		/// </summary>
		internal static unsafe uint OnCameraEvent(uint EventID, void* pData, uint DataSize, uint Context)
		{
			CameraInterface.CamInterface instance = CameraInterface.CamInterface.GetInstance();
			if ((EventID & 134217728u) != 0u)
			{
				return 0u;
			}
			else
			{
				// The category is the four bits picked out by mask 983040. For example, EventID
				// 131077 gives category 131072 and low half 5.
				uint category = EventID & 983040u;
				if (category == 0u)
				{
					return 0u;
				}
				else if (category == 131072u)
				{
					// Only this category with low 16 bits equal to 5 returns a nonzero result,
					// 140. For example, EventID 131077 returns 140 and EventID 131078 returns 0.
					return ((EventID & 65535u) == 5u) ? 140u : 0u;
				}
				else if (category == 262144u)
				{
					instance.OnCameraShutDown();
					return 0u;
				}
				else
				{
					return 0u;
				}
			}
		}

		internal static uint OnProgress(uint Progress, uint Status, uint Context)
		{
			// The singleton is fetched and its result thrown away, so the callback always reports
			// 0.
			CameraInterface.CamInterface.GetInstance();
			return 0u;
		}

		internal static unsafe sbyte* strchr(sbyte* _Str, int _Ch)
		{
			return NativeStrchr(_Str, _Ch);
		}

		internal static unsafe sbyte* strstr(sbyte* _Str, sbyte* _SubStr)
		{
			return NativeStrstr(_Str, _SubStr);
		}

		internal static unsafe int GetStreamHandle(DCraw* c, DCraw.ifpT* stream)
		{
			// Reads the int stored 4 bytes into the stream record. The c argument is not used.
			return *(int*)((IntPtr)stream + 4);
		}

		internal static unsafe ushort ReadUInt16(DCraw* c, byte* s)
		{
			// When the short at offset 8 of c equals 18761, bytes are combined low byte first. For
			// example, bytes {0x12, 0x34} give 0x3412 in that order and 0x1234 otherwise.
			if (*(short*)((IntPtr)c + 8) == 18761)
			{
				return (ushort)(s[1] << 8 | *s);
			}
			return (ushort)(*s << 8 | s[1]);
		}

		/// <summary>
		/// Uses the same order test as ReadUInt16, widened to four bytes. For example, {1,2,3,4}
		/// gives 0x04030201 when low byte first and 0x01020304 otherwise.
		/// </summary>
		internal static unsafe int ReadInt32(DCraw* c, byte* s)
		{
			if (*(short*)((IntPtr)c + 8) == 18761)
			{
				return ((s[3] << 8 | s[2]) << 8 | s[1]) << 8 | *s;
			}
			return ((*s << 8 | s[1]) << 8 | s[2]) << 8 | s[3];
		}

		internal static unsafe int ReadValueOfType(DCraw* c, int type)
		{
			// Type 3 goes to zk and every other type goes to zm.
			if (type != 3)
			{
				return zm(c);
			}
			return zk(c);
		}

		/// <summary>
		/// Clamps ratio[1] and then moves ratio[0] toward a target derived from it. Returns 0 when
		/// no change is needed, 1 when ratio[0] was rewritten and 2 when the input is rejected.
		/// </summary>
		internal static unsafe int AdjustRatio(DCraw* c, int* ratio, int mar)
		{
			int* second = ratio + 1;
			int clamped = 0;
			// A nonzero float at offset 228 selects the narrower clamp range [-104, 12]. Otherwise
			// values outside [-264, 461] are rejected and the rest are clamped to [-50, 307].
			bool hasFactor = *(float*)((IntPtr)c + 228) != 0f;
			if (hasFactor)
			{
				if (*second < -104)
				{
					*second = -104;
					clamped = 1;
				}
				if (*second > 12)
				{
					*second = 12;
					clamped = 1;
				}
			}
			else
			{
				int value = *second;
				if (value < -264 || value > 461)
				{
					return 2;
				}
				if (value < -50)
				{
					*second = -50;
					clamped = 1;
				}
				if (*second > 307)
				{
					*second = 307;
					clamped = 1;
				}
			}
			int target;
			if (!hasFactor && *second >= 197)
			{
				// Example: ratio[1] = 200 with no factor gives 200*48 = 9600, then 9600>>10 = 9,
				// then 9-123 = -114.
				target = (*second * 48 >> 10) - 123;
			}
			else
			{
				// Example: ratio[1] = 100 gives 39800>>10 = 38, so the target is -38-38 = -76.
				target = -38 - (*second * 398 >> 10);
			}
			int current = *ratio;
			// The accepted window runs from mar below the target to 20 above it. Any clamp earlier
			// forces the update path even inside the window.
			if (target - mar <= current && target + 20 >= current && clamped == 0)
			{
				return 0;
			}
			int difference = target - current;
			// A gap of four times mar or more is rejected outright.
			if (Math.Abs(difference) >= mar << 2)
			{
				return 2;
			}
			// Example: target -76, mar 10, current -50. The difference of -26 is below -20, so it
			// becomes -20 and ratio[0] = -76+20 = -56. When the difference already lies in [-20,
			// mar], ratio[0] is set back to current.
			if (difference < -20)
			{
				difference = -20;
			}
			if (difference > mar)
			{
				difference = mar;
			}
			*ratio = target - difference;
			return 1;
		}

		/// <summary>
		/// Walks the decoder tree built by BuildDecoderTree, one input bit per level. The leaf's
		/// length field then says how many bits to read as a signed difference.
		/// </summary>
		internal static unsafe int ReadDecodedDifference(DCraw* c, DCraw.decode* dindex)
		{
			while (*(int*)dindex != 0)
			{
				// A node whose first int is nonzero is a branch. The bit picks the child pointer
				// at offset 0 or 4, and those pointers are stored as 32-bit ints.
				dindex = (DCraw.decode*)*(int*)((IntPtr)dindex + (int)(GetBits(c, 1) * 4u));
			}
			int length = *(int*)((IntPtr)dindex + 8);
			if (length == 16)
			{
				int version = *(int*)((IntPtr)c + 436);
				// A 16-bit length returns -32768 without reading any bits when the int at offset
				// 436 is 0 or at least 16842752.
				if (version == 0 || version >= 16842752)
				{
					return -32768;
				}
			}
			int difference = (int)GetBits(c, length);
			// If the top bit of the field is clear, the value is negative. For example, length 3
			// with bits 010 gives 1-8+2 = -5, while 110 stays 6.
			if ((1 << length - 1 & difference) == 0)
			{
				difference = 1 - (1 << length) + difference;
			}
			return difference;
		}

		/// <summary>
		/// A bit reader over a 64-bit buffer wu, with wm counting the bits not yet used. Calling it
		/// with 0 resets both fields and must be done before a new stream is read.
		/// </summary>
		internal static unsafe uint GetBits(DCraw* c, int nbits)
		{
			if (nbits == 0)
			{
				wm = 0;
				wu = 0uL;
				return 0u;
			}
			// Only one 32-bit refill happens per call, and each refill is appended below the bits
			// already buffered.
			if (wm < nbits)
			{
				wu = ((uint)zm(c) | wu << 32);
				wm += 32;
			}
			wm -= nbits;
			// The left shift drops the bits already used and the right shift keeps the top nbits.
			// For example, after a fresh refill wm = 32 and nbits = 4, so wm becomes 28, the shift
			// left is 32 and the shift right is 60, which returns the first 4 loaded bits.
			return (uint)(wu << 64 - wm - nbits >> 64 - nbits);
		}

		internal static unsafe void ReadRgbPixels(DCraw* c)
		{
			// Loops over height (offset 368) by width (offset 372). Each pixel takes 8 bytes in
			// the image buffer whose address is at offset 444, and zq is given that address and a
			// count of 3.
			for (int row = 0; row < *(int*)((IntPtr)c + 368); row++)
			{
				for (int col = 0; col < *(int*)((IntPtr)c + 372); col++)
				{
					zq(c, (ushort*)(*(int*)((IntPtr)c + 444) + (*(int*)((IntPtr)c + 372) * row + col) * 8), 3);
				}
			}
		}

		/// <summary>
		/// Takes the next free 12-byte node from the cursor at offset 33516 and advances the
		/// cursor. It returns the source pointer moved past the entries it used, so the recursive
		/// calls read source in order.
		/// </summary>
		internal static unsafe int* BuildDecoderTree(DCraw* c, int* source, int level)
		{
			int node = *(int*)((IntPtr)c + 33516);
			int next = node + 12;
			*(int*)((IntPtr)c + 33516) = next;
			DCraw.decode* current = (DCraw.decode*)node;
			if (level < *source)
			{
				*(int*)current = next;
				// The first child is the node just after this one. The second child is wherever
				// the cursor points once the first subtree is complete, which is why this store
				// comes between the two recursive calls.
				source = BuildDecoderTree(c, source, level + 1);
				*(int*)((IntPtr)current + 4) = *(int*)((IntPtr)c + 33516);
				source = BuildDecoderTree(c, source, level + 1);
			}
			else
			{
				*(int*)((IntPtr)current + 8) = *(int*)((IntPtr)source + 4);
				// Each leaf takes a pair from source: its depth, then the value stored at offset
				// 8. For example, {1,5,1,7} builds a root with leaves 5 and 7, using three nodes
				// (36 bytes).
				source = (int*)((IntPtr)source + 8);
			}
			return source;
		}

		internal static unsafe void ReadPixelsAndSetMaximum(DCraw* c)
		{
			*(int*)((IntPtr)c + 380) = *(int*)((IntPtr)c + 308) >> 5;
			for (int row = 0; row < *(int*)((IntPtr)c + 368); row++)
			{
				for (int col = 0; col < *(int*)((IntPtr)c + 372); col++)
				{
					zq(c, (ushort*)(*(int*)((IntPtr)c + 444) + (*(int*)((IntPtr)c + 372) * row + col) * 8), *(int*)((IntPtr)c + 380));
				}
			}
			*(int*)((IntPtr)c + 392) = (1 << *(int*)((IntPtr)c + 308)) - 1;
		}

		internal static unsafe int MedianOfFour(DCraw* c, int* p)
		{
			int sum = *p;
			int min = sum;
			int max = sum;
			for (int index = 1; index < 4; index++)
			{
				int value = p[index];
				sum += value;
				if (min > value)
				{
					min = value;
				}
				if (max < value)
				{
					max = value;
				}
			}
			// Dropping the largest and smallest values leaves the middle two, averaged. For
			// example, {3,9,1,5} gives (18-9-1)>>1 = 4.
			return sum - max - min >> 1;
		}

		/// <summary>
		/// Fills the 4096-entry ushort table at offset 576. Entries past len repeat the last value
		/// read, and the final entry is copied to offset 392.
		/// </summary>
		internal static unsafe void ReadCurve(DCraw* c, uint len)
		{
			if (len > 4096u)
			{
				len = 4096u;
			}
			ushort* curve = (ushort*)((IntPtr)c + 576);
			zq(c, curve, (int)len);
			if (len < 4096u)
			{
				ushort* entry = curve + len;
				uint remaining = 4096u - len;
				do
				{
					*entry = *(entry - 1);
					entry++;
					remaining -= 1u;
				}
				while (remaining > 0u);
			}
			*(int*)((IntPtr)c + 392) = curve[4095];
		}

		/// <summary>
		/// Exponentiation by squaring. For example, 2^5 has exponent bits 101: the product becomes
		/// 2 and x becomes 4, then x becomes 16, then the product becomes 32. A negative exponent
		/// returns the reciprocal.
		/// </summary>
		internal static double IntegerPower(double _X, int _Y)
		{
			uint exponent;
			if (_Y >= 0)
			{
				exponent = (uint)_Y;
			}
			else
			{
				exponent = (uint)(-_Y);
			}
			double product = 1.0;
			while (true)
			{
				if ((exponent & 1u) != 0u)
				{
					product *= _X;
				}
				exponent >>= 1;
				if (exponent == 0u)
				{
					break;
				}
				_X *= _X;
			}
			if (_Y < 0)
			{
				return 1.0 / product;
			}
			return product;
		}

		internal static unsafe bool CreateMemoryStream(cdStream* c, uint i)
		{
			CameraInterface.tagMemStreamData* ptr = (CameraInterface.tagMemStreamData*)@new((uint)sizeof(CameraInterface.tagMemStreamData));
			if (ptr == null)
			{
				// Reports a failed block allocation on the console and returns false without
				// touching c.
				Console.Write("ERROR: ");
				Console.WriteLine("pMemStrm could not be allocated");
				return false;
			}
			// With i = 0 no buffer is allocated and the pointer at offset 16 is zeroed.
			if (i != 0u)
			{
				void* buffer = @new(i);
				*(IntPtr*)((IntPtr)ptr + 16) = (IntPtr)buffer;
				if (buffer == null)
				{
					return false;
				}
			}
			else
			{
				*(IntPtr*)((IntPtr)ptr + 16) = IntPtr.Zero;
			}
			*(sbyte*)ptr = 0;
			*(int*)((IntPtr)ptr + 4) = 0;
			*(int*)((IntPtr)ptr + 8) = 0;
			*(int*)((IntPtr)ptr + 12) = (int)i;
			*(IntPtr*)c = (IntPtr)ptr;
			((IntPtr*)c)[2] = xd;
			((IntPtr*)c)[1] = xe;
			((IntPtr*)c)[3] = xc;
			((IntPtr*)c)[5] = xa;
			((IntPtr*)c)[6] = wz;
			((IntPtr*)c)[4] = xb;
			// The block now holds a zeroed first byte, zeros at offsets 4 and 8, and the capacity
			// i at offset 12.
			return true;
		}

		internal static unsafe void ReleaseMemoryStream(cdStream* c)
		{
			// Slot 0 is null when no block was created, and then only the function-pointer slots
			// are cleared.
			CameraInterface.tagMemStreamData* ptr = (CameraInterface.tagMemStreamData*)*(IntPtr*)c;
			if (ptr != null)
			{
				if (*(IntPtr*)((IntPtr)ptr + 16) != IntPtr.Zero)
				{
					void* data = (void*)((IntPtr)ptr + 16);
					// The buffer is freed before the block that holds its pointer, and both go
					// through delete to match @new.
					delete((void*)*(IntPtr*)data);
					*(IntPtr*)data = IntPtr.Zero;
				}
				delete(ptr);
				*(IntPtr*)c = IntPtr.Zero;
			}
			((IntPtr*)c)[2] = IntPtr.Zero;
			((IntPtr*)c)[1] = IntPtr.Zero;
			((IntPtr*)c)[3] = IntPtr.Zero;
			((IntPtr*)c)[5] = IntPtr.Zero;
			((IntPtr*)c)[6] = IntPtr.Zero;
			((IntPtr*)c)[4] = IntPtr.Zero;
		}
	}
}
