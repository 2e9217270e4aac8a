/*
 * Runs one pass of a stack state that lays down a fixed track sequence when pushed and pops itself
 * once the player has moved far enough along it. PushState stores a start position and theme, then
 * pushes the state. OnPush clears the track controller and queues an entry track, an optional
 * repeated tunnel and an exit track. It also queues camera bends for the start theme and remembers
 * the builder's current node. Each foreground update finds the node nearest the player's collision
 * front and, once that node is the remembered one past step 0.9, raises OnBossTrackOffscreen and
 * pops.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class BossExitState : EndlessStateBase
{
    /// <summary>
    /// Raised once, just before the state pops itself, when the player reaches the remembered node.
    /// </summary>
    public event Action OnBossTrackOffscreen;

    protected BossExitStateData data;
    
    private EndlessThemeDescriptor startTheme;
    private Vector3 startPos;
    
    /// <summary>
    /// Builder node recorded after the last dequeue in OnPush; UpdateStateForeground compares the
    /// player's nearest node against it.
    /// </summary>
    private TrackNode startNode;
    
    public void Initialise(EndlessTrackController pTarget, EndlessStateStack pStateStack, BossExitStateData pData)
    {
        base.Initialise(pTarget, pStateStack);
        data = pData;
    }

    /// <summary>
    /// Stores the position and theme before pushing, because OnPush reads startPos and startTheme
    /// and may run during the push.
    /// </summary>
    public void PushState(Vector3 pStartPos, EndlessThemeDescriptor pTheme)
    {
        startPos = pStartPos;
        startTheme = pTheme;
        stateStack.PushState(this);
    }

    /// <summary>
    /// Returns false; the whole entry, tunnel and exit sequence is queued once in OnPush.
    /// </summary>
    protected override bool EnqueueTracks()
    {
        return false;
    }

    public override void OnPush()
    {
        base.OnPush();
        
        // Culling and clearing first leaves the entry track as the only active track after the
        // next dequeue, which the write to activeTracks[0] relies on.
        target.CullAllActiveTracks();
        target.ClearQueue();

        EndlessTrackNodeData transitionThemeData = new EndlessTrackNodeData
        {
            themeDescriptor = EndlessThemeDescriptor.CreateTransition(),
            renderTransitionEffectName = target.themePackage.transition.effectsName
        };

        // The exit track uses the theme passed to PushState, so the run leaves the sequence back
        // in that theme.
        EndlessTrackNodeData startThemeData = new EndlessTrackNodeData
        {
            themeDescriptor = startTheme,
            renderTransitionEffectName = startTheme.GetSubTheme(target.themePackage).effectsName
        };
        
        // One index is passed by ref through every EnqueueTrack call, so the three tracks share a
        // single running index.
        int trackIndex = 0;
        target.EnqueueTrack(ref trackIndex, transitionThemeData, data.entryTrack, -1.0f, 1);
        TryDequeueTracks();
        // Moves the first active track, the entry track just dequeued, to the position given in
        // PushState.
        target.builder.activeTracks[0].transform.position = startPos;
        
        // The tunnel is queued only when repeatTrackLength is above zero. With zero or a negative
        // value, the entry track leads straight into the exit track.
        if (data.repeatTrackLength > 0)
        {
            target.EnqueueTrack(ref trackIndex, transitionThemeData, data.tunnelTrack, data.repeatTrackLength, -1);
        }
        
        target.EnqueueTrack(ref trackIndex, startThemeData, data.exitTrack, -1.0f, 1);    
        TryDequeueTracks();

        EndlessSubTheme startSubTheme = startTheme.GetSubTheme(target.themePackage);
        // Both bend planes are queued to the start sub-theme's values, matching the exit track's
        // theme.
        SingletonMonoBehaviour<CameraController>.Instance.trackCurveAnimator.EnqueueBend(TrackCurveAnimator.BendPlane.yz, startSubTheme.maxCurvedWorldBendYZ);
        SingletonMonoBehaviour<CameraController>.Instance.trackCurveAnimator.EnqueueBend(TrackCurveAnimator.BendPlane.xz, startSubTheme.curvedWorldBendXZ);

        startNode = target.builder.current;
    }

    public override void UpdateStateForeground()
    {
        base.UpdateStateForeground();    

        TrackNode node;
        float nodeStep;
        target.builder.FindClosestNodeFast(SingletonMonoBehaviour<HugoController>.Instance.GetHugoCollisionFront().z, out node, out nodeStep);
        // Both tests must hold. Reaching startNode with nodeStep at 0.9 or below keeps the state
        // running.
        if (node == startNode && nodeStep > 0.9f)
        {
            if (OnBossTrackOffscreen != null)
            {
                OnBossTrackOffscreen();
            }
            
            stateStack.PopState();
        }
    }
    
    [Obsolete] public void OnHugoEnteredTunnel() { }
}
