/*
 * Defines shooting modes as int values, with INVALID at zero so an unset field of this type reads
 * as INVALID.
 */
namespace CanonHDRCaptureShared
{
	/// <summary>
	/// This enum defines the various Shooting Mode Settings
	/// </summary>
	public enum ShootingMode:int
	{
			INVALID=0,
			AUTO=1,
			/// <summary>
			/// Later members count up from AUTO, so PROGRAM is 2 and TV is 3; reordering shifts
			/// every later value.
			/// </summary>
			PROGRAM,
			TV,
			AV,
			MANUAL,
			A_DEP,
			M_DEP,
			BULB,
			MANUAL_2,
			FAR_SCENE,
			FAST_SHUTTER,
			SLOW_SHUTTER,
			NIGHT_SCENE,
			GRAY_SCALE,
			SEPIA,
			PORTRAIT,
			SPOT,
			MACRO,
			BW,
			PANFOCUS,
			VIVID,
			NEUTRAL,
			FLASH_OFF,
			LONG_SHUTTER,
			SUPER_MACRO,
			FOLIAGE,
			INDOOR,
			FIREWORKS,
			BEACH,
			UNDERWATER,
			SNOW,
			KIDS_AND_PETS,
			NIGHT_SNAPSHOT,
			DIGITAL_MACRO,
			MYCOLORS

	}
}
