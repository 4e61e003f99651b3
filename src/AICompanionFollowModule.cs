/*
 * Before each AI update, writes the companion's follow point and its horizontal distance from the
 * player into working memory as playerFollowTarget and distanceToPlayer. AIInit must run first,
 * since Pre reads the player controller and ICompanionNPC cached there.
 */
using UnityEngine;
using RAIN.Core;
using RAIN.Serialization;
using RAIN.Serialization.Serializers;

[RAINSerializableClass]
[RAINElement("AICompanionFollowModule")]
public class AICompanionFollowModule : CustomAIElement
{
    PlayerController m_playerController;
    ICompanionNPC m_companion;

    public AICompanionFollowModule() { }

    public override void AIInit()
    {
        base.AIInit();

        m_playerController = PlayerController.GetInstance();
        m_companion = this.AI.Body.GetComponent<ICompanionNPC>();        
    }

    public override void Pre()
    {
        base.Pre();

        Vector3 playerFollowTarget = m_playerController.transform.TransformPoint( m_companion.FollowOffset );
        float distanceToPlayer = CalculateDistanceToPlayer( this.AI.Body.transform.position, m_playerController.transform.position );

        this.AI.WorkingMemory.SetItem<Vector3>( "playerFollowTarget", playerFollowTarget );
        this.AI.WorkingMemory.SetItem<float>( "distanceToPlayer", distanceToPlayer );        
    }

    float CalculateDistanceToPlayer( Vector3 self, Vector3 player )
    {
        // Heights are matched so only ground distance counts, e.g. (0,0,0) to (3,10,4) gives 5.
        player.y = self.y;

        return Vector3.Distance( self, player );
    }
}
