/*
 * Options for how the effect is composited (directly, or through a second camera as a world-space
 * or overlay billboard or a blit), which texture filtering to use, and which downsampling method
 * to apply.
 */
namespace XFrameEffect
{
	public enum XFRAME_COMPOSITING_METHOD
	{
		Simple,
		SecondCameraBillboardWorldSpace,
		SecondCameraBillboardOverlay,
		SecondCameraBlit
	}

	public enum XFRAME_FILTERING_MODE
	{
		Bilinear,
		NearestNeighbour
	}


	public enum XFRAME_DOWNSAMPLING_METHOD
	{
		Disabled,
		AdaptativeDownsampling,
		HorizontalDownsampling,
		QuadDownsampling
	}
}
