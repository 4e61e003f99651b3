using static Beldavik.Saving.SaveSystem;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A class which provides access to the players currency (Gems) and a static conversion method for Gems and Gold.
/// </summary>
public class CurrencyService : MonoBehaviour
{
    private static CurrencyService m_instance = default(CurrencyService);
    private UnityAction<int> m_gemValueChanged = default(UnityAction<int>);
    [Tooltip("How many gold you get for one gem.")]
    [SerializeField] private float m_exchangeRate;
    /// <summary>
    /// An Event that triggers if the value of Gems changed.
    /// </summary>
    public static event UnityAction<int> GemValueChanged
    {
        // Subscribing before an instance has run Awake, or while none exists, silently drops the
        // handler, so listeners must register after this component is alive.
        add
        {
            if (m_instance != null)
            {
                m_instance.m_gemValueChanged += value;
            }
        }
        remove
        {
            if (m_instance != null)
            {
                m_instance.m_gemValueChanged -= value;
            }
        }
    }
    /// <summary>
    /// Check if the cloud storage is available for use.
    /// </summary>
    public static bool IsAvailable => CloudStorage.IsAvailable;
    /// <summary>
    /// How many gems you have. Values below 0 are stored as 0.
    /// </summary>
    public static int Gems
    {
        get
        {
            return CloudStorage.GetInt("Player.Gems", 0);
        }
        set
        {
            // The clamp runs again for the event, so listeners get the stored value: setting -5
            // stores 0 and reports 0.
            CloudStorage.SetInt("Player.Gems", Mathf.Max(value, 0));
            if (m_instance != null && m_instance.m_gemValueChanged != null)
            {
                m_instance.m_gemValueChanged.Invoke(Mathf.Max(value, 0));
            }
        }
    }
    /// <summary>
    /// Calculates the amount of Gems given the amount of Gold.
    /// </summary>
    /// <param name="gold">Amount of Gold</param>
    /// <returns>Amount of Gems</returns>
    public static int ExchangeGoldToGems(int gold)
    {
        if (m_instance != null)
        {
            // Truncates toward zero: with a rate of 10, 25 gold gives 2 gems and the spare 5 gold
            // is lost.
            return (int)(gold / m_instance.m_exchangeRate);
        }
        // Without an active instance there is no rate, so both conversions give 0.
        return 0;
    }
    /// <summary>
    /// Calculates the amount of Gold given the amount of Gems.
    /// </summary>
    /// <param name="gems">Amount of Gems</param>
    /// <returns>Amount of Gold</returns>
    public static int ExchangeGemsToGold(int gems)
    {
        if (m_instance != null)
        {
            // With a rate of 2.5, 3 gems give 7 gold, since the fraction is dropped.
            return (int)(gems * m_instance.m_exchangeRate);
        }
        return 0;
    }
    /// <summary>
    /// Method that gets called when the Gameobject this object is component of, gets initialized.
    /// </summary>
    private void Awake()
    {
        if (m_instance == null)
        {
            m_instance = this;
        }
        else
        {
            // Destroying only this component keeps the first instance as the single one; the
            // duplicate's GameObject stays in the scene.
            Destroy(this);
        }
    }
    /// <summary>
    /// Method that gets called when the Gameobject this object is component of, gets destroy.
    /// </summary>
    private void OnDestroy()
    {
        // Handlers are cleared on every destroy, so listeners must subscribe again when a new
        // instance takes over.
        m_gemValueChanged = null;
        if (m_instance == this)
        {
            m_instance = null;
        }
    }
}
