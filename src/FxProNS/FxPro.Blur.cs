/*
 * Blur options: which axis or axes to blur, and whether a Gaussian or box filter is used.
 */
namespace FxProNS
{
    public enum BlurDirection
    {
        Horizontal,
        Vertical,
        Bidirectional
    }

    public enum BlurFilterMode
    {
        Gaussian,
        Box
    }
}
