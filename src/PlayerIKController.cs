/*
 * Turns the grounder and biped IK components on a player class's model on or off to match
 * m_enableFootIK. The biped IK change is applied Delay seconds later.
 */
using UnityEngine;

public class PlayerIKController : MonoBehaviour 
{
    [SerializeField]
    public bool m_enableFootIK;   
	private RootMotion.FinalIK.BipedIK bipedIK;
	public float Delay = 0.2f;

    private void Start()
    {
        var playerClassManager = GetComponent<PlayerClassManager>();
    }

    public void ConfigureFootIK(PlayerClass playerClass) 
    {
		var ik = playerClass.model.GetComponent<RootMotion.FinalIK.GrounderBipedIK>();
		if (ik!=null){
			ik.enabled =  m_enableFootIK;
		}
		bipedIK = playerClass.model.GetComponent<RootMotion.FinalIK.BipedIK>(); 
		if(bipedIK != null){
			// Invoke finds the method by name, and bipedIK is read only when the call fires, so
			// reconfiguring within Delay affects the latest model's component.
			Invoke ("ActivateBipedIK", Delay);
		}
    }
	private void ActivateBipedIK(){
		bipedIK.enabled = m_enableFootIK;
	}
}
