using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The player on the horse and in water. The player gets on from the side of the horse it stands
/// on and rides held at the horse's rider link; it gets off at the mount spot of that side, unless
/// the horse swims. The player is in the water volume it has entered (the volume tells it), swims
/// where the water is deeper than its swim depth and is under water while its mouth is below the
/// surface.
/// </summary>
public partial class PlayerController
{
    public event UnityAction HorseMounted;
    public event UnityAction HorseDismounted;

    [SerializeField]
    private float m_swimDepth = 1.5f;

    private HorseController m_horse;
    private bool m_applyRootMotion = true;

    public bool IsRiding
    {
        get { return m_horse != null; }
    }

    public bool CanRideHorse
    {
        get { return !IsRiding && !IsSwimming; }
    }

    public WaterVolume WaterVolume { get; private set; }

    public bool IsSwimming
    {
        get { return !IsRiding && WaterVolume != null && transform.position.y <= WaterVolume.WaterLevel - m_swimDepth; }
    }

    public bool IsUnderWater
    {
        get
        {
            if (WaterVolume == null)
            {
                return false;
            }

            Beldavik.Customization.AvatarPrefabSettings avatar = CurrentClass.avatarProperties;
            return avatar != null && avatar.mouthSocket.position.y < WaterVolume.WaterLevel;
        }
    }

    /// <summary>
    /// Whether the animation moves the player; the animator's states turn it off where they move
    /// the player themselves.
    /// </summary>
    public bool ApplyRootMotion
    {
        get { return m_applyRootMotion; }
        set { m_applyRootMotion = value; }
    }

    public void MountHorse(HorseController horse)
    {
        if (!CanRideHorse)
        {
            return;
        }

        m_horse = horse;
        Transform root = horse.RootTransform;
        horse.MountingDirection = Vector3.Dot(transform.position - root.position, root.right) > 0f
            ? HorseMountingDirection.Right : HorseMountingDirection.Left;
        horse.ChangeState(HorseState.Mounting);
        horse.DisableMountTriggers();

        SetBodyEnabled(false);
        transform.SetParent(horse.RiderLink, false);
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        horse.ChangeState(HorseState.Exploration);

        if (HorseMounted != null)
        {
            HorseMounted();
        }
    }

    public void DismountHorse()
    {
        if (!IsRiding || m_horse.IsSwimming)
        {
            return;
        }

        HorseController horse = m_horse;
        horse.ChangeState(HorseState.Dismounting);
        transform.SetParent(null, true);
        transform.position = horse.MountSpot.position;
        transform.rotation = horse.MountSpot.rotation;
        SetBodyEnabled(true);

        m_horse = null;
        horse.ChangeState(HorseState.Idle);
        horse.EnableMountTriggers();

        if (HorseDismounted != null)
        {
            HorseDismounted();
        }
    }

    /// <summary>
    /// The rider's body does not collide nor fall while it sits on the horse.
    /// </summary>
    private void SetBodyEnabled(bool enabled)
    {
        CharacterController body = GetComponent<CharacterController>();
        if (body != null)
        {
            body.enabled = enabled;
        }
    }

    private void OnWaterVolumeEnter(WaterVolume volume)
    {
        WaterVolume = volume;
    }

    private void OnWaterVolumeExit(WaterVolume volume)
    {
        if (WaterVolume == volume)
        {
            WaterVolume = null;
        }
    }
}
