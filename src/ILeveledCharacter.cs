/// <summary>
/// A character with a level, which items and shops check their requirements against.
/// </summary>
public interface ILeveledCharacter
{
    int Level { get; }
}
