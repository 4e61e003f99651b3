/*
 * Swaps MasterAudio playlists as the player's combat state changes. Start finds the Player-tagged
 * object and subscribes to its PlayerCombatController's start and end events, and OnDestroy
 * unsubscribes them again. Combat plays a random playlist from the serialized list, and ending
 * combat returns to the exploration playlist.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class CombatMusic : MonoBehaviour {

    [SerializeField] private string[] m_combatPlaylistNames;
    [SerializeField] private string m_explorationPlaylistName;

    private PlayerCombatController combatController;

	// Use this for initialization
	void Start ()
    {       
        Debug.Log("Combat Music Init");
        var player = GameObject.FindGameObjectWithTag("Player");
        combatController = player.GetComponent<PlayerCombatController>();

        if(combatController != null)
        {
            combatController.CombatStarted += HandleCombatStarted;
            combatController.CombatEnded += HandleCombatEnded;
        }     
	}

    private void OnDestroy()
    {
        if (combatController != null)
        {
            combatController.CombatStarted -= HandleCombatStarted;
            combatController.CombatEnded -= HandleCombatEnded;
        }
    }

    private void HandleCombatStarted()
    {
        // An empty combat list leaves the current playlist playing.
        if (m_combatPlaylistNames.Length > 0)
        {
            // The integer Range excludes its upper bound, so three names give index 0, 1 or 2.
            var playListIndex = UnityEngine.Random.Range(0, m_combatPlaylistNames.Length);
            MasterAudio.ChangePlaylistByName(m_combatPlaylistNames[playListIndex], true);
        }
    }

    private void HandleCombatEnded()
    {
        MasterAudio.ChangePlaylistByName(m_explorationPlaylistName, true);
    }
}
