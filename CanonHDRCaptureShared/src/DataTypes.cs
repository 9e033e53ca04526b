using System;

namespace CanonHDRCaptureShared
{
	#region enums

	public enum DataType:int {Thumbnail,Picture,Sound,Movie,Plus_Jpeg,Preview_Jpeg};
	public enum DataFormat:int {Raw,Jpeg,None,DirectRGB};
	
	/// <summary>
	/// Exposure rating of a captured image; Undefined is the default for new ImageData records.
	/// </summary>
	public enum ExposureInfo:int{Undefined,Underexposed,Overexposed,UnderAndOverexposed,Ok}
	#endregion

	#region interfaces
	/// <summary>
	/// Callbacks for clients that want to hear about new images, changed camera settings and camera
	/// shutdown.
	/// </summary>
	public interface IUpdateClient
	{
		void OnNewImageAvailable(ImageInfo info);
		void OnCameraSettingsUpdated();
		void OnCameraShutDown();
	}
	#endregion

	#region structs

	/// <summary>
	/// This struct holds a setting and a corresponding description
	/// </summary>
	[Serializable]
	public struct SettingValue
	{
		public SettingValue(string description, int setting)
		{
			this.description = description;
			this.setting     = setting;
		}
		private string description;
		private int    setting;

		public string Description
		{
			get{return description;}
			set{description = value;}
		}
		public int Setting
		{
			get{return setting;}
			set{setting = value;}
		}
		/// <summary>
		/// Sentinel with an empty description and setting -1, the same -1 that GetIndexOf returns
		/// when nothing matches.
		/// </summary>
		public static SettingValue Invalid
		{
			get{return new SettingValue("",-1);}
		}

		/// <summary>
		/// Returns <c>description</c> to allow binding method for display object
		/// </summary>
		/// <returns>string</returns>
		public override string ToString()
		{
			return Description;
		}

		/// <summary>
		/// determines whether two Values are equal
		/// </summary>
		/// <param name="v1">Value1</param>
		/// <param name="v2">Value2</param>
		/// <returns>true if are equal, otherwise false</returns>
		public static bool operator == (SettingValue v1, SettingValue v2)
		{
			// Both description and setting must match, so two values with the same setting but
			// different text are unequal.
			return (v1.description == v2.description && v1.setting == v2.setting);
		}
		public static bool operator != (SettingValue v1, SettingValue v2)
		{
			return !(v1 == v2);
		}
		public override bool Equals(object obj)
		{
			if (obj is SettingValue)
			{
				return (this == (SettingValue)obj);
			}
			return base.Equals (obj);
		}

		public override int GetHashCode()
		{
			 return base.GetHashCode ();
		}

	}

	/// <summary>
	/// This struct is able to hold a list of <c>SettingValue</c> structs.
	/// </summary>
	[Serializable]
	public struct SettingValueList
	{
		/// <summary>
		/// values may be null; EmptyList relies on that, and GetIndexOf treats null as an empty
		/// list.
		/// </summary>
		public SettingValueList(SettingValue[] values)
		{
			this.values = values;
		}
		private SettingValue[] values;

		public SettingValue[] Values
		{
			get{return values;}
			set{values=value;}
		}

		/// <summary>
		/// gets the index of <c>SettingValue</c> which matches to submitted param 
		/// <c>SettingValue val</c>. If no matching <c>SettingValue</c> can be found, 
		/// -1 is returned as result.
		/// </summary>
		/// <param name="val"><c>SettingValue</c> whichs setting value should be found.</param>
		/// <returns>index of matching <c>SettingValue</c> or -1.</returns>
		public int GetIndexOf(SettingValue val)
		{
			// Returns the first match, so with duplicates the later indexes are never reported.
			int result = -1;
			if (values != null)
			{
				for (int i=0;i<values.Length;i++)
				{
					if (values[i] == val)
					{
						result = i;
						break;
					}
				}
			}
			return result;
		}
		public static SettingValueList EmptyList
		{
			get{return new SettingValueList(null);}
		}

	}

	#endregion


}
