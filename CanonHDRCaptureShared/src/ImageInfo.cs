using System;
namespace CanonHDRCaptureShared
{
	/// <summary>
	/// ImageInfo encapsulates the common info to an image as read from the Camera
	/// </summary>
	public struct ImageInfo
	{
		/// <summary>
		/// SequenceID becomes part of the default file name in ImagePipe.SaveImage.
		/// </summary>
		public uint SequenceID;

		public DataType Type;

		public DataFormat Format;
		
		public uint DataSize;

	}
}
