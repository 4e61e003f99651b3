/*
 * Shows floating damage numbers using DamagePopup components from a GenericPool, which places them
 * above a point and hands them back to the pool when each popup raises Done. CreateNewPopup is the
 * pool's factory and FreePopup its release callback. FreePopup deactivates a popup, and
 * ShowInternal reactivates whatever the pool returns. Awake registers the instance in a static
 * field, and every static Show method routes through it, so a manager must have woken before any
 * Show call.
 */
using UnityEngine;

/// <summary>
/// Handles damage popup creation and freeing.
/// </summary>
public class DamagePopupManager : MonoBehaviour {

    [SerializeField] private GameObject m_damagePopupPrefab;
	/// <summary>
	/// Maximum sideways offset in either direction along the popup's right axis; 0.5 gives any
	/// offset in the range -0.5 to 0.5.
	/// </summary>
	[SerializeField] private float m_positionVariation;
    [SerializeField] private bool m_dontDestroyOnLoad;
    /// <summary>
    /// Vertical offset in world units added to every spawn point.
    /// </summary>
    [SerializeField] private float m_popupHeight;

    private GenericPool<DamagePopup> m_popupPool;

	private static DamagePopupManager m_instance;


	private void Awake()
	{
		m_instance = this;

		m_popupPool = new GenericPool<DamagePopup>(CreateNewPopup, FreePopup, null);

		if (m_dontDestroyOnLoad)
		{
			DontDestroyOnLoad(gameObject);
		}
	}
	
	private void OnDestroy()
	{
		// Clears the reference only if it still points here, so destroying an older manager does
		// not unregister a newer one.
		if (m_instance == this)
		{
			m_instance = null;
		}
	}

	private void ShowInternal(Vector3 position, int damage, int style)
    {
        var popup = m_popupPool.GetObject();
        // Popups are reactivated here because FreePopup leaves them inactive.
        popup.gameObject.SetActive(true);
		// With height 2 and variation 0.5, a hit at the origin spawns at y = 2, shifted by up to
		// 0.5 along the popup's current right vector.
		popup.transform.position = position + new Vector3(0, m_popupHeight, 0) + popup.transform.right * UnityEngine.Random.Range(-m_positionVariation, m_positionVariation);
		popup.Show(damage, style);
    }

    private DamagePopup CreateNewPopup()
    {
		var popupGO = Instantiate(m_damagePopupPrefab);
        // Passing false keeps the prefab's local transform, and parenting keeps popups alive
        // across loads together with the manager when it is marked DontDestroyOnLoad.
        popupGO.transform.SetParent(transform, false);
        var popup = popupGO.GetComponent<DamagePopup>();
        // Done is subscribed once, when the popup is created, so every later Done returns that
        // popup to the pool.
        popup.Done += HandlePopupDone;
        return popup;
    }

    private void FreePopup(DamagePopup popup)
    {
        popup.gameObject.SetActive(false);
    }

    private void HandlePopupDone(DamagePopup popup)
    {
        m_popupPool.FreeObject(popup);
    }

	/// <summary>
	/// Show the damage popup at the specified position.
	/// </summary>
	public static void Show(Vector3 position, int damage, int style)
	{
		m_instance.ShowInternal(position, damage, style);
	}

	/// <summary>
	/// Show the damage popup at the specified transforms position.
	/// </summary>
	/// <remarks>
	/// popup_marker is used if defined 
	/// </remarks>
	public static void Show(Transform position, int damage, int style)
	{
		// Find with a plain name looks only at direct children.
		Transform popup_marker = position.Find("popup_marker");

		if (popup_marker != null)
		{
			m_instance.ShowInternal(popup_marker.position, damage, style);
		}
		else
		{
			m_instance.ShowInternal(position.position, damage, style);
		}
	}

	/// <summary>
	/// Show the standard damage popup above the specified position.
	/// </summary>
	public static void ShowStandard(Transform position, int damage, bool isCritical)
	{
		Transform popupMarker = position.Find("popup_marker");
		Vector3 spawnPosition = popupMarker != null ? popupMarker.position : position.position;

		if (isCritical)
		{
			// Styles are bit flags, combined with OR and then passed on as an int.
			m_instance.ShowInternal(spawnPosition, damage, (int)(DamagePopup.DamagePopupStyle.Critical | DamagePopup.DamagePopupStyle.FrontFacing));
		}
		else
		{
			m_instance.ShowInternal(spawnPosition, damage, (int)(DamagePopup.DamagePopupStyle.FrontFacing));
		}
	}

	/// <summary>
	/// Show the standard damage popup above the specified position.
	/// </summary>
	public static void ShowStandard(Transform position, int damage, bool isCritical, bool isPlayer)
	{
		Transform popupMarker = position.Find("popup_marker");
		Vector3 spawnPosition = popupMarker != null ? popupMarker.position : position.position;

		// FrontFacing is always set; Critical and Player are OR-ed in, so a critical player hit
		// carries all three flags.
		var style = DamagePopup.DamagePopupStyle.FrontFacing;

		if (isCritical)
		{
			style |= DamagePopup.DamagePopupStyle.Critical;
		}

		if (isPlayer)
		{
			style |= DamagePopup.DamagePopupStyle.Player;
		}

		m_instance.ShowInternal(spawnPosition, damage, (int)style);
	}
}
