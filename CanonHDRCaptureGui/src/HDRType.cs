/*
 * Two-way choice where Auto is the default, because it is zero.
 */
namespace CanonHDRCaptureGui
{
  public enum HDRType
  {
    Auto,
    Manual
  }
}
