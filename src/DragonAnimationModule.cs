/*
 * Links the dragon's Animator to the AI's working memory. AIInit caches the Animator and may fire
 * Sleep, Pre copies IsSleeping into memory, and Post turns the animator's movement and rotation
 * values into MoveInput and ShouldMove. OnHit wakes a sleeping dragon and picks a directional hit
 * reaction, and OnDead clears a pending Hit trigger.
 */
using System;
using UnityEngine;
using RAIN.Core;
using RAIN.Serialization;
using RAIN.Serialization.Serializers;

[RAINSerializableClass]
[RAINElement("DragonAnimationModule")]
public class DragonAnimationModule : CustomAIElement
{
    Animator m_animator;

    public DragonAnimationModule() {}

    public override void AIInit()
    {
        base.AIInit();
        m_animator = AI.Body.GetComponentInChildren<Animator>();

        // If the AI is set to start off sleeping, trigger the sleep animation right away.
        
        bool sleepOnStart = AI.WorkingMemory.GetItem<bool>( "sleepOnStart" );
        bool canSleep = AI.WorkingMemory.GetItem<bool>( "canSleep" );

        if ( sleepOnStart && canSleep )
        {
            m_animator.SetTrigger( "Sleep" );
        }
    }

    public override void Pre()
    {
        base.Pre();

        AI.WorkingMemory.SetItem<bool>( "isSleeping", m_animator.GetBool( "IsSleeping" ) );
    }

    public override void Post()
    {
        base.Post();

        Vector2 movement = new Vector2(
            m_animator.GetFloat( "MoveVertical" ),
            m_animator.GetFloat( "MoveHorizontal" ) );
        float rotSpeed = m_animator.GetFloat( "RotationSpeed" );

        float speed = movement.magnitude;
        bool shouldMove = Mathf.Abs( speed ) > 0.1f;

        // When there is almost no movement but rotation speed is above 10 in either direction,
        // turning in place still walks at turnWalkSpeed.
        if ( !shouldMove && Mathf.Abs( rotSpeed ) > 10.0f )
        {
            speed = AI.WorkingMemory.GetItem<float>( "turnWalkSpeed" );
            shouldMove = true;
        }

        // MoveInput eases toward speed at 8 units per second, so going from 0 to 1 takes about
        // 0.125 s.
        var adjMoveInput = Mathf.MoveTowards( m_animator.GetFloat( "MoveInput" ), speed, 8.0f * TimeManager.deltaTime );
        m_animator.SetFloat( "MoveInput", adjMoveInput );

        m_animator.SetBool( "ShouldMove", shouldMove );
    }

    public void OnHit( AttackHitInfo hitInfo )
    {
        GameObject opponent = AI.WorkingMemory.GetItem<GameObject>( "opponent" );

        bool isSleeping = m_animator.GetBool( "IsSleeping" );

        if ( isSleeping )
        {
            m_animator.SetTrigger( "WakeUp" );
        }

        if ( hitInfo.canStagger && !m_animator.GetBool( "IsAttacking" ) )
        {
            if ( opponent != null )
            {
                Vector3 dirToTarget = opponent.transform.position - AI.Body.transform.position;
                // dot is the cosine between facing and the opponent's direction: near 1 is in
                // front (HitID 0), around 0 is to the side, and near -1 is behind (HitID 1).
                float dot = Vector3.Dot( dirToTarget.normalized, AI.Body.transform.forward );

                if ( Utility.WithinRange( dot, 0.5f, 1.0f ) )
                {
                    m_animator.SetInteger( "HitID", 0 );
                }
                else if ( Utility.WithinRange( dot, -0.5f, 0.5f ) )
                {
                    var localPoint = AI.Body.transform.InverseTransformPoint( opponent.transform.position );
                    // Positive local x puts the opponent on the dragon's right, which gives HitID
                    // 2, otherwise 3.
                    m_animator.SetInteger( "HitID", ( localPoint.x >= 0.0f ) ? 2 : 3 );
                }

                if ( Utility.WithinRange( dot, -1.0f, -0.5f ) )
                {
                    m_animator.SetInteger( "HitID", 1 );
                }

                m_animator.SetTrigger( "Hit" );
            }
            else
            {
                // With no opponent, a random reaction from 0 to 3 is used, since integer
                // Random.Range excludes its upper bound.
                m_animator.SetInteger( "HitID", UnityEngine.Random.Range( 0, 4 ) );
                m_animator.SetTrigger( "Hit" );
            }
        }
    }

    public void OnDead()
    {
        m_animator.ResetTrigger( "Hit" );
    }
}
