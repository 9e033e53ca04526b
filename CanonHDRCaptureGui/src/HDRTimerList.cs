/*
 * Wraps an array of interval settings, and Values stays null until assigned.
 */
namespace CanonHDRCaptureGui
{
    public struct HDRTimerList
    {
        public HDRIntervalSettings[] Values;
        
    }
}
