/*
 * Delegate type for callbacks that take no arguments and return nothing.
 */
namespace CanonHDRCaptureGui
{
    public delegate void SimpleDelegate();
}
