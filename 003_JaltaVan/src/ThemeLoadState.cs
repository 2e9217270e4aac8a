/*
 * Switches the endless run from one theme to the next while the player runs through a tunnel,
 * working as a state on the track controller's state stack. PushState records the themes and
 * tunnel side and then pushes the state, and OnPush starts it in WaitForPrevThemeFinish. Each
 * UpdateStateForeground runs the current state's logic and then ChangeState, which ends the old
 * state and begins the queued one. The states run in order: wait until the old theme can be
 * culled, step a coroutine that swaps theme assets while tunnel track keeps being queued, and
 * finally queue the rest of the tunnel and the exit track, then pop. If a game exit starts during
 * loading, its exit-ready callback is held until the Load state ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DS2;
using Entranced;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ThemeLoadState : EndlessStateBase
{
    // The distance before the black tunnel that we should cull things.
    private const float kCullPrevThemeDistance = 20f;

    /// <summary>
    /// Holds the tunnel track criteria and the yield budget; it is set once in Initialise and read
    /// in every state.
    /// </summary>
    private ThemeLoadStateData data;

    /// <summary>
    /// Total tunnel length to run through during the transition; when AddTunnelTracks begins,
    /// repeatTrackLengthAdded is subtracted from it to size the last repeat track.
    /// </summary>
    private float transitionLength;

    /// <summary>
    /// Chooses the left or right variant of every lead-in, repeat and exit tunnel track queued
    /// here.
    /// </summary>
    private bool useLeftTunnelTrack;

    private EndlessThemeDescriptor unloadTheme;

    private EndlessThemeDescriptor loadTheme;

    /// <summary>
    /// Written into the trackOffset of the lead-in track that is queued when WaitForPrevThemeFinish
    /// begins.
    /// </summary>
    private Vector2 initialTrackOffset;

    /// <summary>
    /// Sum of the lengths returned by EnqueueTrack for the extra lead-in tracks queued during Load;
    /// PushState resets it to zero.
    /// </summary>
    private float repeatTrackLengthAdded;

    /// <summary>
    /// state is the active state. nextState is a pending change that ChangeState applies at the end
    /// of UpdateStateForeground, and None there means no change is pending.
    /// </summary>
    private State state;

    private State nextState;

    /// <summary>
    /// Coroutine created by LoadJob when Load begins; it is stepped once per foreground update and
    /// set to null when it finishes or when Load ends.
    /// </summary>
    private IEnumerator loadJob;

    /// <summary>
    /// Exit-ready callback held while a game exit waits for loading; EndState(Load) calls it, and
    /// OnPush resets it to null.
    /// </summary>
    private Action finishLoadAction;

    /// <summary>
    /// Created fresh in OnPush from data.yieldTime and passed to LoadJob, whose sub-jobs share it;
    /// after most forwarded yields LoadJob calls ResumedFromYield on it.
    /// </summary>
    private YieldTimer loadYieldTimer;

    [Tooltip("When enabled, after every build step intialising the pools it will pause unity. Useful to check that not too many objects are being instantiated at once")]
    [SerializeField]
    private bool debugBreakOnLoadFrames;

    /// <summary>
    /// Used only by PushJobStarted and PopJobFinished, so it stays empty unless
    /// THEMELOADSTATE_LOG_JOB_TIME is defined.
    /// </summary>
    private List<JobTime> jobTimeStack = new List<JobTime>();

    private enum State
    {
        /// <summary>
        /// None means "no state yet" for state and "no change pending" for nextState.
        /// </summary>
        None = -1,
        // Cull the previous theme completely (all the logic is here).
        WaitForPrevThemeFinish,
        // Stream in the new theme.
        Load,
        // Queue up the rest of the tracks (tunnel exit + houses).
        AddTunnelTracks,
    }

    public void Initialise( EndlessTrackController pTarget, EndlessStateStack pStateStack, ThemeLoadStateData pData )
    {
        base.Initialise( pTarget, pStateStack );

        data = pData;
        // Both start at None, so ChangeState does nothing until OnPush requests
        // WaitForPrevThemeFinish.
        state = State.None;
        nextState = State.None;
    }

    /// <summary>
    /// The transition parameters are stored before the push because BeginState and LoadJob read
    /// them from fields rather than taking them as arguments.
    /// </summary>
    public void PushState( float pTransitionLength, bool pUseLeftTunnelTrack, EndlessThemeDescriptor pUnloadTheme, EndlessThemeDescriptor pLoadTheme, Vector2 pInitialTrackOffset )
    {
        transitionLength = pTransitionLength;
        useLeftTunnelTrack = pUseLeftTunnelTrack;
        unloadTheme = pUnloadTheme;
        loadTheme = pLoadTheme;
        initialTrackOffset = pInitialTrackOffset;
        repeatTrackLengthAdded = 0.0f;

        // Clears any state, pending change and load job left over from an earlier push.
        nextState = state = State.None;
        loadJob = null;
        stateStack.PushState( this );
    }

    public override void OnPush()
    {
        base.OnPush();

        finishLoadAction = null;
        loadYieldTimer = new YieldTimer( data.yieldTime );
        GameController.Instance.RegisterGameExitDelegate( OnGameExitStarted );

        // The request is deferred: the first state begins in ChangeState at the end of the next
        // UpdateStateForeground.
        SetNextState( State.WaitForPrevThemeFinish );
    }

    public override void OnPop()
    {
        GameController.Instance.DeRegisterGameExistDelegate( OnGameExitStarted );
        base.OnPop();
    }

    /// <summary>
    /// During Load, the callback is stored and the timer's limit is set to NeverYieldTime; the
    /// callback then runs from EndState(Load) once LoadJob completes. In any other state it runs at
    /// once.
    /// </summary>
    private void OnGameExitStarted( Action pOnDelegateReadyForExit )
    {
        if ( state == State.Load )
        {
            finishLoadAction = pOnDelegateReadyForExit;
            loadYieldTimer.maxProcessTime = YieldTimer.NeverYieldTime;
        }
        else
        {
            pOnDelegateReadyForExit();
        }
    }

    /// <summary>
    /// This only records the request. ChangeState applies it later, so the current state's logic
    /// finishes for this frame first.
    /// </summary>
    private void SetNextState( State pNewState )
    {
        nextState = pNewState;
    }

    private void BeginState( State pNewState )
    {
        switch ( pNewState )
        {
            case State.WaitForPrevThemeFinish:
            {
                int repeatCount = 0;
                // Queues one lead-in tunnel track with a transition descriptor, then gives the
                // last queue entry (the one just added) the initial offset.
                target.EnqueueTrack( ref repeatCount, new EndlessTrackNodeData() { themeDescriptor = EndlessThemeDescriptor.CreateTransition() }, useLeftTunnelTrack ? data.leadinLeftTunnel : data.leadinRightTunnel );
                target.trackQueue[target.trackQueueCount - 1].trackOffset = initialTrackOffset;
                break;
            }
            case State.Load:
            {
                // Store the descriptor so that if we reload the game we know that we're loaded to that theme.
                EndlessState.SaveTheme( loadTheme );

                // Start loading job for next state.
                loadJob = LoadJob( unloadTheme, loadTheme, target.themePackage, target, loadYieldTimer );
                break;
            }
            case State.AddTunnelTracks:
            {
                // Now enqueue the entrance and exit tunnel tracks again.
                int repeatCount = 0;

                // How far we need to go for next time.
                float lDesiredTransitionLength = (transitionLength - repeatTrackLengthAdded );
                // Example: with transitionLength 100 and 60 already added during Load, a 40-long
                // repeat track is queued. If 120 had been added, the difference is negative and
                // only the exit track is queued.
                if ( lDesiredTransitionLength > 0 )
                {
                    target.EnqueueTrack( ref repeatCount, new EndlessTrackNodeData() { themeDescriptor = EndlessThemeDescriptor.CreateTransition() }, useLeftTunnelTrack ? data.tunnelTrackLeft.repeatTrack : data.tunnelTrackRight.repeatTrack, lDesiredTransitionLength, -1 );
                }
                // The exit track is the first track here to carry the new theme descriptor, and it
                // takes the new sub-theme's effects name as its render transition effect.
                target.EnqueueTrack( ref repeatCount, new EndlessTrackNodeData() { themeDescriptor = loadTheme, renderTransitionEffectName = loadTheme.GetSubTheme( target.themePackage ).effectsName }, useLeftTunnelTrack ? data.tunnelTrackLeft.exitTrack : data.tunnelTrackRight.exitTrack );
                break;
            }
        }
    }

    /// <summary>
    /// Only Load has cleanup; the other states end with nothing to undo.
    /// </summary>
    private void EndState( State pState )
    {
        switch ( pState )
        {
            case State.Load:
            {
                loadJob = null;
                // Releases a game exit that was waiting on loading.
                if ( finishLoadAction != null )
                    finishLoadAction();
                break;
            }
        }
    }

    /// <summary>
    /// startTime is read when the instance is created, so timeSoFar is the real time elapsed since
    /// PushJobStarted.
    /// </summary>
    private class JobTime
    {
        public string name;
        public float startTime = Time.realtimeSinceStartup;

        public float timeSoFar { get { return Time.realtimeSinceStartup - startTime; } }
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to this method and to PopJobFinished, including
    /// evaluation of their arguments, are removed unless THEMELOADSTATE_LOG_JOB_TIME is defined.
    /// </summary>
    [Conditional( "THEMELOADSTATE_LOG_JOB_TIME" )]
    private void PushJobStarted( string jobName )
    {
        DebugLog( "Started Job: " + jobName );
        jobTimeStack.Add( new JobTime() { name = jobName } );
    }

    [Conditional( "THEMELOADSTATE_LOG_JOB_TIME" )]
    private void PopJobFinished()
    {
        // Removes the most recent entry, so each PopJobFinished pairs with the PushJobStarted just
        // before it.
        var lJob = jobTimeStack[jobTimeStack.Count - 1];
        DebugLog( "Finished Job in: " + lJob.timeSoFar + " Job:" + lJob.name );
        jobTimeStack.RemoveAt( jobTimeStack.Count - 1 );
    }


    /// <summary>
    /// Runs the whole asset swap as one coroutine, driving each nested enumerator by hand and
    /// forwarding its yields. The steps run in this order: unload old textures, load new layer
    /// matrices, unload then load theme assets, apply new textures, unload old matrices, rebuild
    /// pools.
    /// </summary>
    private IEnumerator LoadJob( EndlessThemeDescriptor pUnloadTheme, EndlessThemeDescriptor pLoadTheme, EndlessThemePackage pThemePackage, EndlessTrackController pController, YieldTimer pYieldTimer )
    {
        DebugLog( string.Format( "LoadJob Unload:{0} Load:{1} ", pUnloadTheme.GetThemeContext( pThemePackage ), pLoadTheme.GetThemeContext( pThemePackage ) ) );

        // Unload the old textures.
        if ( pUnloadTheme.themeIndex != pLoadTheme.themeIndex || pUnloadTheme.subThemeIndex != pLoadTheme.subThemeIndex )
        {
            IEnumerator unloadTextureReplacementsJob = pUnloadTheme.GetSubTheme( pThemePackage ).UnloadTextureReplacements( pYieldTimer );
            while ( unloadTextureReplacementsJob.MoveNext() )
            {
                yield return unloadTextureReplacementsJob.Current;
                pYieldTimer.ResumedFromYield();
            }
        }

        // Load the matrices of the sections.
        DebugLog( "LoadJob 2: Load Layer Matrices for theme" );
        {
            IEnumerator loadLayerMatricesJob = pController.LoadLayerMatricesForTheme( pLoadTheme, pYieldTimer, null );
            while ( loadLayerMatricesJob.MoveNext() )
            {
                yield return loadLayerMatricesJob.Current;
                pYieldTimer.ResumedFromYield();
            }
        }

        var lLoadThemes = new List<string>();
        var lUnloadThemes = new List<string>();
        // ThemeManager decides which named asset sets to unload and load for this pair of
        // descriptors; the empty lists created above are replaced through the out arguments.
        ThemeManager.GetThemesToLoadAndUnload( pUnloadTheme, pLoadTheme, pThemePackage, out lLoadThemes, out lUnloadThemes );

        for ( int i = 0; i < lUnloadThemes.Count; ++i )
        {
            PushJobStarted( string.Format( "Unload Theme Assets:{0}", lUnloadThemes[i] ) );
            DebugLog( "Unloading assets for " + lUnloadThemes[i] );
            var lThemeState = ThemeManager.Instance.GetThemeState( lUnloadThemes[i] );

            ThemeManager.Instance.UnloadThemeAssets( lThemeState );

            // Yield 1 frame between each unload to improve FPS
            yield return null;
            PopJobFinished();
        }

        {
            string[] lLoadThemesArray = lLoadThemes.ToArray();
            PushJobStarted( string.Format( "Load Theme Assets:{0}", string.Join( ",", lLoadThemesArray ) ) );

            DebugLog( "Loading assets for themes " + string.Join( ",", lLoadThemesArray ) );
            IEnumerator lLoadJob = ThemeManager.Instance.LoadThemeAssets( lLoadThemesArray );
            // This job's yields are forwarded without a ResumedFromYield call after them.
            while ( lLoadJob.MoveNext() )
                yield return lLoadJob.Current;
            PopJobFinished();
        }

        // Apply materials/textures of the new theme.
        {
            PushJobStarted( "ApplyTextureReplacements" );
            IEnumerator applyTextureReplacementsJob = pLoadTheme.GetSubTheme( pThemePackage ).ApplyTextureReplacements( pYieldTimer );
            while ( applyTextureReplacementsJob.MoveNext() )
            {
                yield return applyTextureReplacementsJob.Current;
                pYieldTimer.ResumedFromYield();
            }
            PopJobFinished();
        }

        // Unload the matrices of the old sections.
        {
            PushJobStarted( "UnloadLayerMatricesForTheme" );
            IEnumerator unloadLayerMatricesJob = pController.UnloadLayerMatricesForTheme( pUnloadTheme, pYieldTimer, null );
            while ( unloadLayerMatricesJob.MoveNext() )
            {
                yield return unloadLayerMatricesJob.Current;
                pYieldTimer.ResumedFromYield();
            }
            PopJobFinished();
        }

        // Rebuild the pooled prefabs
        if ( pUnloadTheme.themeIndex != pLoadTheme.themeIndex )
        {
            PushJobStarted( "UpdatePoolsForTheme" );
            IEnumerator updatePoolsJob = pController.UpdatePoolsForTheme( pLoadTheme, false, pYieldTimer, null );
            while ( updatePoolsJob.MoveNext() )
            {
                yield return updatePoolsJob.Current;
                pYieldTimer.ResumedFromYield();
            }
            PopJobFinished();
        }
    }

    private static void DebugLog( string pMsg, UnityEngine.Object pContext = null )
    {
        MoonBug.Log( pMsg );
    }

    private static void DebugLogError( string pMsg, UnityEngine.Object pContext = null )
    {
        MoonBug.LogError( pMsg );
    }

    public override void UpdateStateForeground()
    {
        base.UpdateStateForeground();

        switch ( state )
        {
            // Wait for the previous theme to come out of the tunnel.
            case State.WaitForPrevThemeFinish:
            {
                // Waits until the builder's current node is a transition node, then measures how
                // far the player still is from its end.
                TrackNode lPrevThemeNode = target.builder.current;
                EndlessThemeDescriptor lThemeDescriptor = lPrevThemeNode.GetEndlessUserData().themeDescriptor;
                if ( lThemeDescriptor.isTransition )
                {
                    // The player's collision front is converted to travel within this node and
                    // then to a length. Once that length exceeds kCullPrevThemeDistance, the nodes
                    // before this one are culled and Load is requested.
                    float lTravelThroughTile = lPrevThemeNode.GetApproximateTravelInTrack( HugoController.Instance.GetHugoCollisionFront() );
                    float lDistanceLeft = lPrevThemeNode.GetApproximateLengthFromTravelInTrack( lTravelThroughTile );
                    if ( lDistanceLeft > kCullPrevThemeDistance )
                    {
                        target.builder.CullBefore( lPrevThemeNode );
                        SetNextState( State.Load );
                    }
                }
                break;
            }
            case State.Load:
                // Iterate the load job (and don't iterate forever).
                if ( Time.timeScale > 0.0f && loadJob != null )
                {
                    // Once the job reports it is finished, its reference is set to null so later
                    // frames skip it, and AddTunnelTracks is requested.
                    if ( !loadJob.MoveNext() )
                    {
                        loadJob = null;
                        SetNextState( State.AddTunnelTracks );
                    }
                }

                if (debugBreakOnLoadFrames)
                    Debug.Break(); 
                break;
        }

        // Runs after the state logic, so a change requested this frame takes effect at the end of
        // the same frame.
        ChangeState();
    }

    private void ChangeState()
    {
        if ( nextState != State.None )
        {
            // The old state's cleanup runs before the new state begins, and the pending change is
            // cleared before BeginState.
            EndState( state );
            State lNewState = nextState;
            state = nextState;
            nextState = State.None;

            BeginState( lNewState );
        }
    }

    // hide and throw away when we get the new theme.
    protected override bool EnqueueTracks()
    {
        switch ( state )
        {
            case State.Load:
            {
                // If we're loading the new theme, then re-add the tunnel and remaining lead-in track so that we can transition.
                // Keep ahead 2 tunnels since we don't know how far we're going to have to transition.
                if ( target.builder.FindLayersAhead() <= 1 )
                {
                    int repeatCount = 0;
                    // Used to calc the actual length of the track.
                    repeatTrackLengthAdded += target.EnqueueTrack( ref repeatCount, new EndlessTrackNodeData() { themeDescriptor = EndlessThemeDescriptor.CreateTransition() }, useLeftTunnelTrack ? data.leadinLeftTunnel : data.leadinRightTunnel );
                }
                break;
            }
            case State.AddTunnelTracks:
                stateStack.PopState();
                return false; // we need to exit this state not because there are sufficient tracks in queue but for this state to finish
        }
        return true;
    }

    private void Enqueue( EndlessTrackCriteriaData pTrackData )
    {
        int repeatCount = 0;
        target.EnqueueTrack( ref repeatCount, (EndlessTrackNodeData)null, pTrackData );
    }

    public override void DrawMiniOverview()
    {
        base.DrawMiniOverview();
        GUILayout.Label( "ThemeLoadState: " + state );
    }
}
