/*
 * Shows a number that rises and, with FrontFacing, turns to face the main camera. Show decodes the
 * style flags into a colour and a scale and starts the timer. LateUpdate then moves the popup each
 * frame until the timer runs out. At that point it goes idle and raises Done once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A floating damage number. Show sets the number and its look from the style flags; the popup
/// rises for its duration and then raises Done.
/// </summary>
public class DamagePopup : MonoBehaviour
{
    /// <summary>
    /// Flags combine; style 6 is Critical plus Player, which shows in the player colour but at the
    /// critical scale.
    /// </summary>
    [Flags]
    public enum DamagePopupStyle
    {
        FrontFacing = 1,
        Critical = 2,
        Player = 4,
        Poison = 8
    }

    public event Action<DamagePopup> Done;

    [SerializeField]
    private Text m_text;
    [SerializeField, MinValue(0f)]
    private float m_duration = 1f;
    [SerializeField]
    private float m_riseSpeed = 1f;
    [SerializeField]
    private float m_criticalScale = 1.5f;
    [SerializeField]
    private Color m_normalColor = Color.white;
    [SerializeField]
    private Color m_criticalColor = Color.yellow;
    [SerializeField]
    private Color m_playerColor = new Color(1f, 0f, 0f);
    [SerializeField]
    private Color m_poisonColor = new Color(0f, 1f, 0f);

    private DamagePopupStyle m_style;
    /// <summary>
    /// A negative value means idle: LateUpdate does nothing until Show sets it to the duration.
    /// </summary>
    private float m_timeLeft = -1f;

    public void Show(int damage, int style)
    {
        m_style = (DamagePopupStyle)style;
        m_text.text = damage.ToString();

        // Damage taken by the player outweighs poison, which outweighs a critical hit.
        if ((m_style & DamagePopupStyle.Player) != 0)
            m_text.color = m_playerColor;
        else if ((m_style & DamagePopupStyle.Poison) != 0)
            m_text.color = m_poisonColor;
        else if ((m_style & DamagePopupStyle.Critical) != 0)
            m_text.color = m_criticalColor;
        else
            m_text.color = m_normalColor;

        // The critical scale applies whichever colour won above.
        transform.localScale = Vector3.one * ((m_style & DamagePopupStyle.Critical) != 0 ? m_criticalScale : 1f);
        m_timeLeft = m_duration;
        FaceCamera();
    }

    private void LateUpdate()
    {
        if (m_timeLeft < 0f)
        {
            return;
        }

        transform.position += Vector3.up * m_riseSpeed * TimeManager.deltaTime;
        FaceCamera();

        m_timeLeft -= TimeManager.deltaTime;
        // With duration 1 and steps of 0.4, the time left goes 0.6, 0.2, -0.2, so the popup rises
        // for three frames and Done fires on the third.
        if (m_timeLeft <= 0f)
        {
            // Set back to idle before Done is raised, so a handler that calls Show again restarts
            // the popup and keeps the new timer.
            m_timeLeft = -1f;
            if (Done != null)
            {
                Done(this);
            }
        }
    }

    private void FaceCamera()
    {
        if ((m_style & DamagePopupStyle.FrontFacing) != 0 && Camera.main != null)
        {
            transform.rotation = Camera.main.transform.rotation;
        }
    }
}
