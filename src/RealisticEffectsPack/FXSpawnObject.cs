/*
 * Fade phases, some of them tied to a collision, and the axis combinations that random movement
 * may use.
 */
namespace RealisticEffectsPack
{
    public enum FadeInOutStatus { In, Out, InOut, In_OutAfterCollision, InAfterCollision, OutAfterCollision, InOutAfterCollision }
    public enum RandomMoveCoordinates { None, XY, XZ, YZ, XYZ }
}
