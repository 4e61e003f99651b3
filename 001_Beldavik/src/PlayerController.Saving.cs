using Beldavik.Saving;

/// <summary>
/// The player's part of a save, SaveState.playerStorage: the player registers with the save
/// system while enabled, takes its state back from the session on its first frame and fills the
/// storage at each save. Stored so far: position and rotation (given back only by a loaded game,
/// an active pass, since a passive one comes from the scene left behind), level and experience.
/// The class, the per-class data with buffs, the inventory, skills and shop go into Collect and
/// Restore beside them.
/// </summary>
public partial class PlayerController : ISaveDataCollector
{
    /// <summary>
    /// True once the player has taken back its saved state.
    /// </summary>
    public bool IsFullyInitialized { get; private set; }

    /// <summary>
    /// The game can't be saved during a fight.
    /// </summary>
    public bool CanGameBeSaved
    {
        get
        {
            CombatController combat = GetComponent<CombatController>();
            return combat == null || !combat.IsInCombat;
        }
    }

    private void OnEnable()
    {
        SaveSystem.Register(this);
    }

    private void OnDisable()
    {
        SaveSystem.Unregister(this);
    }

    private void Start()
    {
        SaveSystem.RestoreData(this);
        IsFullyInitialized = true;
    }

    public void Collect(SaveState saveState, SavePass savePass)
    {
        PlayerStorage storage = new PlayerStorage();
        storage.savePass = savePass;
        storage.position = transform.position;
        storage.rotation = transform.rotation;
        storage.level = Character.Level;
        storage.experience = Character.Experience;
        saveState.playerStorage = storage;
    }

    public void Restore(SaveState saveState)
    {
        PlayerStorage storage = saveState.playerStorage;
        if (storage != null)
        {
            if (storage.savePass == SavePass.Active)
            {
                transform.position = storage.position;
                transform.rotation = storage.rotation;
            }
            Character.Restore(storage.level, storage.experience);

            // applied once, as the scene's collectors do
            saveState.playerStorage = null;
        }
    }
}
