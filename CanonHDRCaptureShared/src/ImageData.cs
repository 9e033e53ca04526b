/*
 * Pairs one image's byte data with its ImageInfo and an exposure classification, all settable at
 * any time.
 */
namespace CanonHDRCaptureShared
{
	public class ImageData
	{
		private byte[] data;
		private ImageInfo info;
		private ExposureInfo exposure;

		public ImageData()
		{
			data = null;
			// Exposure starts Undefined until a caller assigns one.
			exposure = ExposureInfo.Undefined;
		}

		public ImageInfo Info
		{
			set{info=value;}
			get{return info;}
		}
		public byte[] Data
		{
			set{data = value;}
			get{return data;}
		}
		public ExposureInfo Exposure
		{
			get{return exposure;}
			set{exposure = value;}
		}

	}
}
