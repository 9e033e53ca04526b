using System;
using System.Drawing;
using CanonHDRCaptureShared;
namespace CanonHDRCaptureGui
{
	/// <summary>
	/// Shoots one bracketed series. Each saved image triggers the next shot until the range or the
	/// shot count is used up.
	/// </summary>
	public class HDRSequenceController
	{
		public HDRSequenceController(CameraControl cam, ImagePipe imgPipe)
		{
			camControl		= cam;
			this.imgPipe	= imgPipe;
		}



		// Internal callback handler, spawns a new thread for image processin

		private void pipe_ImageAdded (object sender, EventArgs e)
		{
			SimpleDelegate d = new SimpleDelegate(pipe_ImageAdded);

			d.BeginInvoke(null, null);
		}



		/// <summary>
		/// preconfigured functions that need special care because of their special event handling
		/// base for post processing
		/// </summary>
		private void pipe_ImageAdded()
		{
			// get the last image that was added to our buffer queue
			ImageData image = imgPipe.GetLastImage(true);

			// we handle raw images only here
			if (image.Info.Type == DataType.Picture)
			{
				// set the correct image name for saving..	
				string suffix = "";

				// Names shot from the lower range are numbered from the turn point. For example,
				// with a turn at index 3, shot 5 is saved as "-02". Other shots get "+NN", and
				// shot 0 gets a plain "00".
				if (lowerRangeFinished && hdrSequenceCount != lowerRangeFinishedIndex)
					suffix = "-" + (hdrSequenceCount - lowerRangeFinishedIndex).ToString("D2");
				else
				{
					if (hdrSequenceCount != 0)
						suffix  = "+";

					suffix += hdrSequenceCount.ToString("D2");
				}

				string imageName = hdrSequenceName + suffix;

				// save image also in a profile format
				ImagePipe.SaveImage(image, imageName); 

				// The next step runs under the controller's lock, so an Abort from another thread
				// cannot clear the sequence state halfway through it.
				lock (this)
				{
					// Once the sequence has ended, the last image is still saved, but no further shot
					// is set up.
					if (!hdrSequenceRunning)
						return;

					// Initiate next round
					if (currentHdrSequence.Mode == HDRType.Manual)
					{
						initNextHDRImage(); 
					}
					else
					{
						// handle the auto mode cases
						switch (image.Exposure)
						{
							case ExposureInfo.UnderAndOverexposed:

								// cancel					
								endHDRSequence();
								break;	


							// The first overexposed frame marks the turn point for naming and keeps
							// going.
							case ExposureInfo.Overexposed:

								if (!lowerRangeFinished)
								{
									lowerRangeFinished = true;
									lowerRangeFinishedIndex = hdrSequenceCount;
								}

								initNextHDRImage();
								break;

							// An underexposed frame ends the series once the turn point has been
							// passed. Before that, it continues.
							case ExposureInfo.Underexposed:		
							
								if (lowerRangeFinished)
								{
									endHDRSequence();
									break;
								}
								else
								{
									initNextHDRImage();
									break;
								}

							case ExposureInfo.Ok:

								initNextHDRImage();
								break;
					
							case ExposureInfo.Undefined :
							
								// execute next round
								initNextHDRImage();
								break;
						}
					}
				}
			}
				
			// handle jpegs
			else if (image.Info.Type == DataType.Plus_Jpeg)
			{
				String imageName = hdrSequenceName + hdrSequenceCount.ToString("D2");
				
				ImagePipe.SaveImage(image, imageName); 				
			}

		}

		public void startHDRSequence(HDRSequenceSetting settings)
		{
			if(camControl == null || settings == null)
				return;
			if(!camControl.CameraIsOpen)
				return;
			// Returns early when a sequence is already running, so a second call cannot subscribe
			// to ImageAdded twice.
			if(hdrSequenceRunning)
				return;

			hdrSequenceRunning = true;

			// Beginning of an HDRSequence
			OnHDRSequenceStarted (new EventArgs ());

			// Reset our abort flag
			abort = false;

			imgPipe.ImageAdded += new System.EventHandler(pipe_ImageAdded);

			// The camera gets the start values, and the same values are stored as targets, so the
			// first FireNextShot does not need to wait.
			camControl.CurrentIsoSetting = settings.StartSetting.IsoSetting;
			camControl.CurrentAvSetting = settings.StartSetting.AvSetting;
			camControl.CurrentTvSetting = settings.StartSetting.TvSetting;

			currentAvValue = settings.StartSetting.AvSetting;
			currentTvValue = settings.StartSetting.TvSetting;

			// create a sequence name for saving the images
			DateTime dt = System.DateTime.Now;

			// Name layout: "<SequenceName>_YYYYMMDD_HHMMSS_". For example, "hdr_20240102_030405_".
			hdrSequenceName	= String.Format
				("{0}_{1}{2}{3}_{4}{5}{6}_", settings.SequenceName, dt.Year.ToString("D4"), dt.Month.ToString("D2"), dt.Day.ToString("D2"),
			 	dt.Hour.ToString("D2"), dt.Minute.ToString("D2"), dt.Second.ToString("D2"));
			currentHdrSequence = settings;

			tvStartIndex = camControl.TvList.GetIndexOf(settings.StartSetting.TvSetting);
			avStartIndex = camControl.AvList.GetIndexOf(settings.StartSetting.AvSetting);

			if (currentHdrSequence.Mode == HDRType.Auto)
			{
				camControl.EnableExposureCheck(true);
				lowerRangeFinished	= false;

				//index of maximal and minimal av/tv values
				tvMaxIndex = camControl.TvList.GetIndexOf(settings.MaxTvSetting);
				tvMinIndex = camControl.TvList.GetIndexOf(settings.MinTvSetting);
				avMaxIndex = camControl.AvList.GetIndexOf(settings.MaxAvSetting);
				avMinIndex = camControl.AvList.GetIndexOf(settings.MinAvSetting);

				//set current indices to anchor point
				tvCurrentIndex = tvStartIndex;
				avCurrentIndex = avStartIndex;

				// our first lowrange pic is taken with this setting
				if (tvMinIndex == tvCurrentIndex && avMinIndex == avCurrentIndex)
				{
					lowerRangeFinished = true;
				}

				//error-handling
				if (tvMaxIndex < tvMinIndex || avMaxIndex < avMinIndex || tvMaxIndex < tvStartIndex || avMaxIndex < avStartIndex)
				{
					endHDRSequence();
					return;
				}
			}
			else
				camControl.EnableExposureCheck(false);
			
			hdrSequenceCount	= 0;
			hdrSequenceRunning	= true;

			FireNextShot();
		}


		// Handles the end of an HDR Sequence
		private void endHDRSequence()
		{
			// Restores the start Tv and Av and clears all state. ISO is not restored. The
			// ImageAdded handler is removed inside the lock, and the finished event is raised
			// after this lock block. With no sequence left to end, nothing happens.
			lock (this)
			{
				if (currentHdrSequence == null)
					return;

				// return to last tv/av state before the HDR sequence started
				camControl.CurrentTvSetting = currentHdrSequence.StartSetting.TvSetting;
				camControl.CurrentAvSetting = currentHdrSequence.StartSetting.AvSetting;

				hdrSequenceRunning	= false;
				
				currentHdrSequence	= null;

				hdrSequenceCount	= 0;
				hdrSequenceName		= "";

				tvStartIndex = 0;
				avStartIndex = 0;
				avMaxIndex   = 0;
				avMinIndex   = 0;
				avCurrentIndex = 0;
				tvMaxIndex = 0;
				tvMinIndex = 0;
				tvCurrentIndex = 0;
				lowerRangeFinished = false;
				lowerRangeFinishedIndex = 0;
				imgPipe.ImageAdded -= new System.EventHandler(pipe_ImageAdded);
			}
		
			OnHDRSequenceFinished(new EventArgs());

		}

		// Abort the current operation
		public void Abort()
		{ 
			System.Console.Out.WriteLine("sequence aborted");
			abort = true; 
			endHDRSequence();
		}


		public bool SequenceRunning
		{
			get
			{
				return hdrSequenceRunning;
			}
		}

		public event EventHandler HDRSequenceFinished;

		public event EventHandler HDRSequenceStarted;

		protected void OnHDRSequenceFinished(EventArgs e)
		{
			if (HDRSequenceFinished != null)
				HDRSequenceFinished(this, e);
		}

		protected void OnHDRSequenceStarted(EventArgs e)
		{
			if (HDRSequenceStarted != null)
				HDRSequenceStarted(this, e);
		}
		private void initNextHDRImage()
		{
			// If we're manually aborting the sequence, or the sequence was finished, stop sucker
			if (abort || currentHdrSequence == null || !hdrSequenceRunning)
				return;
			
		
			if (currentHdrSequence.Mode == HDRType.Auto)
			{
				initNextAutoImage();
			}
			else
			{	
				initNextManualImage();
			}
		}

		/// <summary>
		/// The lower range lowers the Tv index by StepSize. When it hits the Tv minimum, it drops
		/// Av to its minimum and offsets Tv by the leftover amount. The upper range mirrors this
		/// toward both maximums.
		/// </summary>
		private void initNextAutoImage()
		{
			// determine the next av and tv value
			if (!lowerRangeFinished)
			{
				// subtract from tvIndex until the minimal value is reached, add then to the avIndex until maximum is reached
				tvCurrentIndex -= currentHdrSequence.StepSize;
				
				if (tvCurrentIndex < tvMinIndex)
				{
					// the difference between minimal tv value and tv index
					int difference = tvMinIndex - tvCurrentIndex;
					tvCurrentIndex = tvMinIndex;
					
					if (avCurrentIndex > avMinIndex)
					{
						// add the offset to the av index
						int avDifference = avCurrentIndex - avMinIndex;
						avCurrentIndex = avMinIndex;

						// add the difference - avDifference so we skip already captured pictures
						// which might have happen when we reached min tv value
						tvCurrentIndex += avDifference - difference;
						if (tvCurrentIndex < tvMinIndex)
							tvCurrentIndex = tvMinIndex;
					}

				}

				// switch to upperRange if we reached all lower limits
				if (tvCurrentIndex == tvMinIndex && avCurrentIndex == avMinIndex)
				{
					lowerRangeFinished = true;
					// The set count +1 is the index of the shot about to be taken, which is the
					// last one in the lower range.
					lowerRangeFinishedIndex = hdrSequenceCount + 1;
				}
			}
			else
			{
				// beware of the initial setting of the index
				// if user has specified walk for a step size of n, then initial setting can differ
				if (tvCurrentIndex < tvStartIndex)
					tvCurrentIndex = tvStartIndex;

				if (avCurrentIndex < avStartIndex)
					avCurrentIndex = avStartIndex;

				// The series ends only when both Tv and Av sit at their maximums.
				if (tvCurrentIndex == tvMaxIndex && avCurrentIndex == avMaxIndex)
				{
					endHDRSequence();
					return;
				}
						
				// add the step size to the current index
				tvCurrentIndex += currentHdrSequence.StepSize;

				//if the tv index is greater than max, set it to max and increase av index by the difference
				if (tvCurrentIndex > tvMaxIndex)
				{
					int difference = tvCurrentIndex - tvMaxIndex;
					tvCurrentIndex = tvMaxIndex;
					
					//only increment if av is smaller max index
					if (avCurrentIndex < avMaxIndex)
					{
						int avOffsetIndex = avMaxIndex - avCurrentIndex;
						avCurrentIndex = avMaxIndex;
						tvCurrentIndex -= avOffsetIndex - difference;
						if (tvCurrentIndex > tvMaxIndex)
							tvCurrentIndex = tvMaxIndex;
					}
				}
			}
			

			// initiate the next round
			hdrSequenceCount++;		
			
			// set tv and av current to the next value
			currentTvValue = camControl.TvList.Values[tvCurrentIndex];
			currentAvValue = camControl.AvList.Values[avCurrentIndex];

			camControl.CurrentTvSetting = currentTvValue;
			camControl.CurrentAvSetting = currentAvValue;
			FireNextShot();
		}

		private void initNextManualImage()
		{
			// subtract 1 from shots since 
			if (currentHdrSequence.ShotCount - 1 <= hdrSequenceCount)
			{
				endHDRSequence();
				return;
			}
			
			// count up
			hdrSequenceCount++;

			// which will be divided since we're taking pics up and down
			int seqHalf = ((currentHdrSequence.ShotCount - 1) / 2);
			
			// get next values
			if (hdrSequenceCount > seqHalf)
			{
				if (!lowerRangeFinished)
				{
					lowerRangeFinished = true;
					lowerRangeFinishedIndex = hdrSequenceCount - 1;
				}

				// increase tv setting
				int _newIndex = hdrSequenceCount - seqHalf;
				
				_newIndex = tvStartIndex + (_newIndex * currentHdrSequence.StepSize);

				// set av to old value
				SettingValue _newAv = currentAvValue;
                                                
        int _numOfTvVals = camControl.TvList.Values.Length;

				if (_newIndex < _numOfTvVals)
				{
					SettingValue _newTv = camControl.TvList.Values[_newIndex];
					currentTvValue = _newTv;
					currentAvValue = _newAv;

					camControl.CurrentTvSetting = _newTv;
					camControl.CurrentAvSetting = _newAv;
				}
				else
				{
					// we're going against our list's last element, meaning that we need to go up av index
					SettingValue _newTv = camControl.TvList.Values [_numOfTvVals - 1];
					// The overflow past the last Tv entry moves to Av. For example, with 10 Tv
					// values, index 11, and Av start 4, Av becomes index 6, capped at the list
					// end.
					int _newAvIndex    = avStartIndex + _newIndex - _numOfTvVals + 1;
				
					if (_newAvIndex < camControl.AvList.Values.Length)
						_newAv     = camControl.AvList.Values [_newAvIndex];
					else
						_newAv = camControl.AvList.Values [camControl.AvList.Values.Length - 1];
                
					currentTvValue = _newTv;
					currentAvValue = _newAv;

					camControl.CurrentTvSetting = _newTv;
					camControl.CurrentAvSetting = _newAv;
				}
			}
			else
			{
				// get the next element, decrement

				int _newIndex = hdrSequenceCount;
		
				_newIndex = tvStartIndex - (_newIndex * currentHdrSequence.StepSize);

				SettingValue _newAv = currentAvValue;

				if (_newIndex >= 0)
				{
					SettingValue _newTv = camControl.TvList.Values[_newIndex];
					currentTvValue = _newTv;
					currentAvValue = _newAv;

					camControl.CurrentTvSetting = _newTv;
					camControl.CurrentAvSetting = _newAv;
				}
				else
				{
					// we're going against our list's first element, meaning that we need to decrement av index
					SettingValue _newTv = camControl.TvList.Values [0];
					// A negative Tv index moves Av down by the shortfall, floored at index 0.
					int _newAvIndex    = avStartIndex + _newIndex;
				
					if (_newAvIndex >= 0)
						_newAv = camControl.AvList.Values[_newAvIndex];
					else
						_newAv = camControl.AvList.Values[0];
         
					currentTvValue = _newTv;
					currentAvValue = _newAv;

					camControl.CurrentTvSetting = _newTv;
					camControl.CurrentAvSetting = _newAv;
				}
			}

			FireNextShot();
		}

		private void FireNextShot()
		{
			if(!hdrSequenceRunning || abort)
				return;

			// Keeps writing the targets every 200 ms until the camera reports both values. This
			// can block indefinitely if the camera never reaches them, unless abort is set.
			while (!abort && (camControl.CurrentTvSetting != currentTvValue || camControl.CurrentAvSetting != currentAvValue))
			{
				if(camControl.CurrentTvSetting != currentTvValue)
					camControl.CurrentTvSetting = currentTvValue;
				
				if(camControl.CurrentAvSetting != currentAvValue)
					camControl.CurrentAvSetting = currentAvValue;

				System.Threading.Thread.Sleep(200);
			}

			if (!abort && (camControl.CurrentTvSetting == currentTvValue && camControl.CurrentAvSetting == currentAvValue))
				camControl.FireShutter();
		
		}

		private ImagePipe	imgPipe				= null;
		private CameraControl camControl		= null;
		private bool hdrSequenceRunning			= false;

		private bool abort					= false;

		private int hdrSequenceCount		= 0;
		private int tvStartIndex			= 0;
		private int avStartIndex			= 0;
		private string hdrSequenceName		= "";
		private HDRSequenceSetting currentHdrSequence = null;

		private int tvMaxIndex = 0;
		private int avMaxIndex = 0;
		private int tvMinIndex = 0;
		private int avMinIndex = 0;
		private int tvCurrentIndex = 0;
		private int avCurrentIndex = 0;

		//auto hdr
		//indicates that the lower exposure values have been passed
		private bool lowerRangeFinished = false;
		/// <summary>
		/// The count at which the lower range ended. Naming uses it to number the later shots.
		/// </summary>
		private int lowerRangeFinishedIndex = 0;

		private SettingValue currentTvValue;
		private SettingValue currentAvValue ;
	}
}
