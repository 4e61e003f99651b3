/// <summary>
/// The side the rider gets on and off the horse; the value indexes the horse's mount spots.
/// </summary>
public enum HorseMountingDirection
{
    Left = 0,
    Right = 1
}
