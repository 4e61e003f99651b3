using Beldavik.UI;
using UnityEngine;

/// <summary>
/// The player's air supply for swimming under water, from 0 to 100; air potions restore it. It
/// runs down while the player is under water and comes back above it, and the HUD's breath meter
/// shows it while it is not full.
/// </summary>
public class PlayerBreathController : MonoBehaviour
{
    public const int MAX_AIR = 100;

    [SerializeField]
    private float m_airSupply = MAX_AIR;
    [SerializeField]
    private float m_airLossPerSecond = 10f;
    [SerializeField]
    private float m_airGainPerSecond = 25f;
    [SerializeField]
    private UIBreathMeter m_breathMeter;

    private PlayerController m_player;

    public void RestoreAir(int amount)
    {
        m_airSupply = Mathf.Clamp(m_airSupply + amount, 0f, MAX_AIR);
    }

    private void Awake()
    {
        m_player = GetComponent<PlayerController>();
    }

    private void Update()
    {
        float change = m_player.IsUnderWater ? -m_airLossPerSecond : m_airGainPerSecond;
        m_airSupply = Mathf.Clamp(m_airSupply + change * TimeManager.deltaTime, 0f, MAX_AIR);

        if (m_breathMeter != null)
        {
            m_breathMeter.SetFillAmount(m_airSupply / MAX_AIR);
            if (m_airSupply < MAX_AIR)
                m_breathMeter.Show();
            else
                m_breathMeter.Hide();
        }
    }
}
