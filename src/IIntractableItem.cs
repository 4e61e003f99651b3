/// <summary>
/// Something the player interacts with once it is the player's interaction target.
/// </summary>
public interface IIntractableItem
{
    void Interact();
}
