namespace CDKCS
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The camera SDK's structs, callbacks and the imports that pair the ones in Module1, and the
	/// memory stream functions that the SDK writes a released image through.
	/// </summary>
	internal partial class Module1
	{
		[StructLayout(LayoutKind.Sequential)]
		internal struct cdVersionInfo
		{
			public uint Size;
			public uint MajorVersion;
			public uint MinorVersion;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal unsafe struct cdSourceInfo
		{
			public uint DeviceId;
			public fixed sbyte Name[32];
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct cdReleaseImageInfo
		{
			public uint SequenceID;
			public uint DataType;
			public uint Format;
			public uint DataSize;
		}

		/// <summary>
		/// The stream's context (a tagMemStreamData) and its functions open, close, read, write,
		/// seek and tell.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct cdStream
		{
			public IntPtr Context;
			public IntPtr Open;
			public IntPtr Close;
			public IntPtr Read;
			public IntPtr Write;
			public IntPtr Seek;
			public IntPtr Tell;
		}

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal unsafe delegate uint cdEventCallbackFunction(uint EventID, void* pData, uint DataSize, uint Context);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		internal delegate uint cdProgressCallbackFunction(uint Progress, uint Status, uint Context);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCRegisterEventCallbackFunction(uint source, cdEventCallbackFunction callback, uint context, uint* callbackHandle);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern uint RCStartCaptureSession(uint source, cdEventCallbackFunction releaseCallback, uint context);

		[DllImport(CameraSdkLibrary, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		public static extern unsafe uint RCGetReleasedData(uint source, uint sequenceId, cdProgressCallbackFunction progress, uint context, cdStream* stream);

		[DllImport(CrtLibrary, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		public static extern unsafe uint fread(void* buffer, uint size, uint count, _iobuf* stream);

		#region memory stream

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate uint StreamOpenFunction(IntPtr context, uint mode);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate void StreamCloseFunction(IntPtr context);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private unsafe delegate uint StreamTransferFunction(IntPtr context, byte* buffer, uint* size);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate uint StreamSeekFunction(IntPtr context, int offset, uint origin);
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate int StreamTellFunction(IntPtr context);

		// The delegates stay referenced here for as long as the SDK may call their pointers.
		private static readonly StreamOpenFunction openFunction = StreamOpen;
		private static readonly StreamCloseFunction closeFunction = StreamClose;
		private static readonly unsafe StreamTransferFunction readFunction = StreamRead;
		private static readonly unsafe StreamTransferFunction writeFunction = StreamWrite;
		private static readonly StreamSeekFunction seekFunction = StreamSeek;
		private static readonly StreamTellFunction tellFunction = StreamTell;

		internal static readonly IntPtr xe = Marshal.GetFunctionPointerForDelegate(openFunction);
		internal static readonly IntPtr xd = Marshal.GetFunctionPointerForDelegate(closeFunction);
		internal static readonly IntPtr xc = Marshal.GetFunctionPointerForDelegate(readFunction);
		internal static readonly IntPtr xb = Marshal.GetFunctionPointerForDelegate(writeFunction);
		internal static readonly IntPtr xa = Marshal.GetFunctionPointerForDelegate(seekFunction);
		internal static readonly IntPtr wz = Marshal.GetFunctionPointerForDelegate(tellFunction);

		private static unsafe uint StreamOpen(IntPtr context, uint mode)
		{
			CameraInterface.tagMemStreamData* data = (CameraInterface.tagMemStreamData*)context;
			data->IsOpen = 1;
			data->Position = 0;
			return 0u;
		}

		private static unsafe void StreamClose(IntPtr context)
		{
			((CameraInterface.tagMemStreamData*)context)->IsOpen = 0;
		}

		/// <summary>
		/// Reads up to *size bytes from the position on; *size becomes the count read.
		/// </summary>
		private static unsafe uint StreamRead(IntPtr context, byte* buffer, uint* size)
		{
			CameraInterface.tagMemStreamData* data = (CameraInterface.tagMemStreamData*)context;
			if (data->IsOpen == 0)
			{
				return 1u;
			}
			int count = Math.Max(0, Math.Min((int)*size, data->Size - data->Position));
			Buffer.MemoryCopy(data->Data + data->Position, buffer, count, count);
			data->Position += count;
			*size = (uint)count;
			return 0u;
		}

		/// <summary>
		/// Writes *size bytes at the position; more than the buffer holds is an error.
		/// </summary>
		private static unsafe uint StreamWrite(IntPtr context, byte* buffer, uint* size)
		{
			CameraInterface.tagMemStreamData* data = (CameraInterface.tagMemStreamData*)context;
			if (data->IsOpen == 0 || data->Position + (long)*size > data->Capacity)
			{
				return 1u;
			}
			Buffer.MemoryCopy(buffer, data->Data + data->Position, *size, *size);
			data->Position += (int)*size;
			data->Size = Math.Max(data->Size, data->Position);
			return 0u;
		}

		/// <summary>
		/// origin 0 is the start, 1 the position, 2 the end of the data.
		/// </summary>
		private static unsafe uint StreamSeek(IntPtr context, int offset, uint origin)
		{
			CameraInterface.tagMemStreamData* data = (CameraInterface.tagMemStreamData*)context;
			int start = (origin == 0u) ? 0 : ((origin == 1u) ? data->Position : data->Size);
			if (start + offset < 0 || start + offset > data->Capacity)
			{
				return 1u;
			}
			data->Position = start + offset;
			return 0u;
		}

		private static unsafe int StreamTell(IntPtr context)
		{
			return ((CameraInterface.tagMemStreamData*)context)->Position;
		}

		#endregion

		#region DCraw fragments' types and readers

		/// <summary>
		/// Opaque: the fragments reach its fields by offset.
		/// </summary>
		internal struct DCraw
		{
			internal struct ifpT
			{
			}

			internal struct decode
			{
			}
		}

		internal struct _iobuf
		{
		}

		internal struct tm
		{
		}

		// GetBits' bit count and bit buffer.
		private static int wm;
		private static ulong wu;

		/// <summary>
		/// get4: four bytes of the DCraw's input (its file at offset 0) in its byte order.
		/// </summary>
		internal static unsafe int zm(DCraw* c)
		{
			byte* bytes = stackalloc byte[4];
			fread(bytes, 1u, 4u, *(_iobuf**)c);
			return ReadInt32(c, bytes);
		}

		/// <summary>
		/// get2: two bytes of the DCraw's input in its byte order.
		/// </summary>
		internal static unsafe ushort zk(DCraw* c)
		{
			byte* bytes = stackalloc byte[2];
			fread(bytes, 1u, 2u, *(_iobuf**)c);
			return ReadUInt16(c, bytes);
		}

		/// <summary>
		/// read_shorts: count values of two bytes each into pixel, in the DCraw's byte order.
		/// </summary>
		internal static unsafe void zq(DCraw* c, ushort* pixel, int count)
		{
			fread(pixel, 2u, (uint)count, *(_iobuf**)c);
			for (int index = 0; index < count; index++)
			{
				pixel[index] = ReadUInt16(c, (byte*)(pixel + index));
			}
		}

		#endregion
	}
}

namespace CameraInterface
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// The memory stream's state: open flag, position, size written, capacity and buffer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct tagMemStreamData
	{
		public sbyte IsOpen;
		public int Position;
		public int Size;
		public int Capacity;
		public byte* Data;
	}
}
