using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using Beldavik.Saving;

public class PlayerSpawner : MonoBehaviour
{
	[SerializeField, FormerlySerializedAs("player")]
	GameObject m_playerPrefab;
	[SerializeField]
	SpawnCollection m_spawnCollection;
	[SerializeField]
	string m_spawnLocation;
	private GameObject currentPlayer;
    private bool shouldFillInventory = false;
		[SerializeField]
		public bool IsTesting = false;
		[SerializeField]
		public string StartSceneName = "Level_Balkh_Map";
	void Awake()
	{
		Vector3?		spawnPosition = null;
		Quaternion?	spawnRotation = null;
			
		string spawnLocation = m_spawnLocation;

		if (SaveSystem.TempState.Has("DesiredSpawnLocation"))
		{
			spawnLocation = SaveSystem.TempState.Get<string>("DesiredSpawnLocation");
			if (string.IsNullOrEmpty(spawnLocation))
				spawnLocation = m_spawnLocation;
			
			SaveSystem.TempState.Delete("DesiredSpawnLocation");
		}
#if DEBUG
		else
		{
			// This should only happen when testing a level
			Debug.Log("PlayerSpawner did not receive a desired spawn location.");
		}
#endif

		if (m_spawnCollection != null)
			m_spawnCollection.GetPositionAndRotation(spawnLocation, out spawnPosition, out spawnRotation);

		if (!spawnPosition.HasValue)
			spawnPosition = transform.position;

		if (!spawnRotation.HasValue)
			spawnRotation = transform.rotation;

            Debug.Log(spawnPosition.Value);

	    currentPlayer = PlayerController.GetGameObject();
		if (currentPlayer != null)
		{
            currentPlayer.transform.position = spawnPosition.Value;
		    currentPlayer.transform.rotation = spawnRotation.Value;
	    }
        else
	    {
	        currentPlayer = GameObject.Instantiate(m_playerPrefab, spawnPosition.Value, spawnRotation.Value);
        }

		CharacterMarker cm = GetComponent<CharacterMarker> ();
		if (cm != null)
			cm.DrawGizmo = false;
	}

	IEnumerator Start()
	{
		yield return null;

		bool shouldFill = true;
		if (IsTesting)
		{
			shouldFill = false;
	        currentPlayer.GetComponent<Beldavik.Tests.AssignStartInventoryToPlayer>().FillInventory();
	    }

        if (SceneManager.GetActiveScene().name.Equals(StartSceneName) && shouldFill)
            Invoke("CheckPositionAndFill", 0.5f);
    }

    private void CheckPositionAndFill()
    {
        float maxPositionOffset = 1f;

        Vector3 offset = currentPlayer.transform.position - transform.position;

        if (Mathf.Abs(offset.x) < maxPositionOffset &&
            Mathf.Abs(offset.y) < maxPositionOffset &&
            Mathf.Abs(offset.z) < maxPositionOffset)
            shouldFillInventory = true;

        Debug.Log(currentPlayer.transform.position + " " + transform.position + " " + shouldFillInventory);
        if (shouldFillInventory)
            currentPlayer.GetComponent<Beldavik.Tests.AssignStartInventoryToPlayer>().FillInventory();
    }

}
