using System;
using System.IO;
using System.Collections;

namespace CanonHDRCaptureShared
{
	/// <summary>
	/// Queue of captured images. AddImage appends and raises ImageAdded, and GetLastImage reads
	/// from the front.
	/// </summary>
	public class ImagePipe
	{
		private static string defaultDirectory="C:\\hdr\\";
		private ArrayList imageList;
		
		public event EventHandler ImageAdded;
		protected void OnImageAdded(EventArgs e)
		{
			if (ImageAdded != null)
			{
				ImageAdded(this,e);
			}
		}

		public ImagePipe()
		{
			imageList = new ArrayList();
		}
		
		public void AddImage(ImageData dat)
		{
			// Under the same lock as GetLastImage, which removes from another thread.
			lock (this)
			{
				imageList.Add(dat);
			}
			OnImageAdded(new EventArgs());
		}
		/// <summary>
		/// returns the last image, if any exist, or null, if no image exists.
		/// </summary>
		/// <returns>Last Image in Pipeline or null, if that pipe is empty</returns>
		public ImageData GetLastImage(bool removeImage)
		{
			ImageData dat=null;
			// Locks on the pipe so that checking the count, reading and removing happen as one
			// step.
			lock (this)
			{
				if (imageList.Count>0)
				{
					// Index 0 holds the earliest image added, since AddImage appends to the end.
					dat = (ImageData)imageList[0];
					if (removeImage)
					{
						imageList.RemoveAt(0);
					}

				}			
			}
			return dat;
		}
		/// <summary>
		/// Clears list with images
		/// </summary>
		public void ClearImages()
		{
			lock (this)
			{
				imageList.Clear();
			}
		}

		public static string DefaultSavePath
		{
			get{return defaultDirectory;}
			set
			{
				string path = value;
				// Keeps a trailing backslash because SaveImage joins the directory and file name
				// by plain concatenation.
				if (path.EndsWith("\\") == false)
				{
					path += "\\";
				}
				defaultDirectory = path;
			}
		}

		#region File Saving

		public static void SaveImage(ImageData dat)
		{
			string imageName = "";
			// For example, a thumbnail with SequenceID 42 is named THM_42 and saved as THM_42.jpg.
			imageName += dat.Info.SequenceID;

			if (dat.Info.Type == DataType.Thumbnail)
			{
				imageName = "THM_" + imageName;
			}
			else
			{
				imageName = "IMG_" + imageName;
			}

			SaveImage(dat,imageName);
		}


		public static void SaveImage(ImageData dat, string imageName)
		{
			SaveImage(dat,imageName,defaultDirectory);
		}

		public static void SaveImage(ImageData dat, string imageName, string directory)
		{
			//infer filename
			string extension = ".unknown";
			// Creates the directory first so that File.Create does not fail on a missing folder.
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
			// Types other than Picture and Thumbnail keep the .unknown extension.
			switch (dat.Info.Type)
			{
				case DataType.Picture:
				{
					extension = (dat.Info.Format == DataFormat.Jpeg) ? ".jpg" : ".CR2";
				}
					break;
				case DataType.Thumbnail:
				{
					extension = ".jpg";
				}
					break;
			}
			

			//write bytes to file
			BinaryWriter bw = new BinaryWriter(File.Create(directory+imageName+extension));
			using (bw)
			{
				bw.Write(dat.Data);
				bw.Flush();
			}

		}

		#endregion

		
	}
}
