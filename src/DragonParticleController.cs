using UnityEngine;

/// <summary>
/// Reacts to the dragon's foot-down animation events with per-foot dust effects and one camera
/// shake per event. Both socket and effect arrays are indexed by the foot IDs 0 to 3 below.
/// </summary>
public class DragonParticleController : MonoBehaviour
{
	//*-*-* Walk cycle foot ID's *-*-*//

	private const int FRONT_LEFT_FOOT_ID = 0;			//*_* Front left foot ID
	private const int FRONT_RIGHT_FOOT_ID = 1;			//*_* Front right foot ID
	private const int BACK_LEFT_FOOT_ID = 2;		    //*_* Back left foot ID
	private const int BACK_RIGHT_FOOT_ID = 3;			//*_* Back right foot ID

	//*-*-* Serialized data *-*-*//

	[SerializeField] private string 		m_cameraShakeProfile;			//*_* Camera shake profile on feet touching ground (note--use blank profile for no camera shake)
	[SerializeField] private float  		m_minSpeedToShowEffects  = 0;	//*_* Minimum speed dragon must reach to show effects when feet touch ground
	[SerializeField] private Transform[] 	m_particleEffectSockets;		//*_* Transform array of particle effect sockets (note--length must match foot count)
	[SerializeField] private ParticleSystem[] m_particleEffects;			//*_* Particle system array for foot particle effects (note--length must match foot count)
	 
	//*-*-* Privates *-*-*//

	private GameObject m_camera;		//*_* Camera that interfaces with camera shake effect
	private Animator   m_animator;		//*_* Animator used to read current movement speed of dragon

	void Start ()
	{
		PlayerController player	= PlayerController.GetInstance();
		m_camera = player.Camera;

		//*-*-* Get animator *-*-*//

		m_animator = GetComponentInChildren<Animator>();
	}
	
	/// <summary>
	/// The foot argument is a bit mask, not a foot ID: 1 front left, 2 front right, 4 back left, 8
	/// back right. For example 5 plays front left and back left, and 0 plays nothing and skips the
	/// shake.
	/// </summary>
	void OnDragonFootOnGround(int foot)
	{
		//*-*-* Read curret movement speed *-*-*//

		float input_speed = 	m_animator.GetFloat("MoveInput");
		
		//*-*-* Movement speed ok? *-*-*//

		if(input_speed >= m_minSpeedToShowEffects)
		{
			//*-*-* Determine which feet are on the ground to perform animation event  *-*-*//					 

			bool front_left  = (1&foot) != 0;			//*_* Front left foot on the ground?
			// Bit 2 maps to foot ID 1; the mask bit for a foot is 1 shifted left by its ID.
			bool front_right = (2&foot) != 0;			//*_* Front right foot on the ground?
			bool back_left   = (4&foot) != 0;			//*_* Back left foot on the ground?
			bool back_right  = (8&foot) != 0;			//*_* Back right foot on the ground?

			//*-*-* Activate particle effects for feet on the ground *-*-*//

			if(front_left)
			{
				PlayParticleEffect(FRONT_LEFT_FOOT_ID);
			}

			if(front_right)
			{
				PlayParticleEffect(FRONT_RIGHT_FOOT_ID);
			}

			if(back_left)
			{
				PlayParticleEffect(BACK_LEFT_FOOT_ID);
			}

			if(back_right)
			{
				PlayParticleEffect(BACK_RIGHT_FOOT_ID);
			}
		
			//*-*-* Camera available for shake effect? *-*-*//

			if(m_camera!=null)
			{
				//*-*-* Any of feet on the ground? *-*-*//

				if(front_left || front_right || back_left || back_right)
				{
					//*-*-* Activate camera shake *-*-*//

					m_camera.SendMessage("OnCameraShake", m_cameraShakeProfile, SendMessageOptions.DontRequireReceiver);
				}
 
			}

		}

	}

	//*-*-* Activate particle effect *-*-*//

	void PlayParticleEffect(int footID)
	{
		//*-*-* Bounds check *-*-*//

		if(footID<0 || footID>=m_particleEffectSockets.Length || footID>=m_particleEffects.Length)
		{
			//*-*-* Bail out *-*-*//
			return;
		}

		//*-*-* Get socket and effects *-*-*//

		Transform socket 			= m_particleEffectSockets[footID];
		// Out-of-range or unassigned entries are skipped silently, so shorter arrays just drop
		// effects for the higher foot IDs.
		ParticleSystem footEffect   = m_particleEffects[footID];

		if(socket==null || footEffect==null)
		{	
			//*-*-* Bail out *-*-*//

			return;
		}

		//*-*-* Play particle effect *-*-*//

		footEffect.Stop();
		// The effect leaves the dragon's hierarchy for good after its first play, so later plays
		// move it from wherever it was left.
		footEffect.transform.parent   = null;					//*_* Un-parent effect from dragon so it doesnt move with dragon as it completes its particle life
		footEffect.transform.position = socket.position;		
		footEffect.transform.rotation = Quaternion.identity;	//*_* Rotate effect to world origin so it doest rotate with dragon
		// Stop comes first so a still-running burst restarts at the new socket instead of
		// overlapping.
		footEffect.Play();
	}
}
