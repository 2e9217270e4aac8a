using System.Collections.Generic;
using UnityEngine;
using System;

[System.Serializable]
public class EndlessStateStack
{
    [Header("- Debug Internal -")]
    [SerializeField]
    private List<EndlessStateBase> stateStack = new List<EndlessStateBase>();
    private EndlessStateBase cachedTop;

    public EndlessStateBase Peek()
    {
        return cachedTop;
    }

    public void PushState(EndlessStateBase nextState)
    {
        if (stateStack.Contains(nextState))
        {
            Debug.LogError("State has already been pushed! State:" + nextState, nextState.gameObject);
            return;
        }

        EndlessStateBase oldState = cachedTop;
        stateStack.Add(nextState);
        cachedTop = nextState;
        if(oldState != null)
            oldState.OnLoseFocus();
        cachedTop.OnPush();
        cachedTop.OnGainFocus();
    }

    public void PopState()
    {
        EndlessStateBase oldState = cachedTop;
        if (stateStack.Count > 0)
        {
            stateStack.RemoveAt(stateStack.Count - 1);
            if (stateStack.Count > 0)
            {
                cachedTop = stateStack[stateStack.Count - 1];
            }
            else
            {
                cachedTop = null;
            }
        }
        else
        {
            cachedTop = null;
        }

        oldState.OnLoseFocus();
        oldState.OnPop();

        if (cachedTop != null)
        {
            cachedTop.OnGainFocus();
        }
    }

    /// <summary>
    /// Updates all the stack beginning at the top of the stack and progressing to the bottom.
    /// </summary>
    public void UpdateStates()
    {
        if (stateStack.Count > 0)
        {
            // Foreground state = Top state
            Peek().UpdateStateForeground();
            // Background state = All states below the top state
            // We run this in reverse, starting from the second top of the stack and work our way down
            for (int i = stateStack.Count - 1; --i >= 0;)
            {
                stateStack[i].UpdateStateBackground();
            }
        }
    }

    public void ClearStates()
    {
        while (stateStack.Count > 0)
            PopState();
    }

    public bool Contains(EndlessStateBase pState)
    {
        return stateStack.Contains(pState);
    }
}

/// <summary>
/// Base class for all the endless behaviours. Present Empty inheritance is structured to clean up the debug hiearchy
/// in inspector.
/// </summary>
public abstract class EndlessStateBase : MonoBehaviour
{
    protected EndlessTrackController target;
    protected EndlessStateStack stateStack;

    protected virtual void Initialise(EndlessTrackController pTarget, EndlessStateStack pStateStack)
    {
        target = pTarget;
        stateStack = pStateStack;
    }

    /// <summary>
    /// Callback function called when the state has been pushed on to the stack.
    /// This is useful to setup any internal codes within the state. If you had an overlay UI state
    /// that starts from a key, then this function can be used to allocate the key to a particular action
    /// whilst this state is present on the stack.
    /// </summary>
    virtual public void OnPush()
    {
    }

    /// <summary>
    /// Callback function called when the state has been popped off the state stack.
    /// This function is useful to finalise any information as this state leaves this context.
    /// You can use this to clean up any allocated resources from OnPush.
    /// </summary>
    virtual public void OnPop()
    {
    }

    /// <summary>
    /// Callback for when this state becomes the foreground state.
    /// When the state is next on top of a stack and part of the main processing state it becomes
    /// the foreground state. We can call logic from this function knowing our state
    /// is now the foreground state. Like when we show a pause overlay we wait for the overlay to be popped.
    /// Once the overlay is popped then we call OnGainFocus to resume any playing items etc.
    /// </summary>
    virtual public void OnGainFocus()
    {
    }

    /// <summary>
    /// Callback for when this state loses focus. This usually happens when a state higher on the stack
    /// is pushed. 
    /// </summary>
    virtual public void OnLoseFocus()
    {
    }

    protected abstract bool EnqueueTracks();
    /// <summary>
    /// Changes the number of tracks to queue based on the number of nodes in queued tracks 
    /// matched to a certain number of nodes ahead.
    /// Less nodes results in more tracks queued for dequeue, more nodes results least tracks
    /// queued for dequeue.
    /// </summary>
    /// <returns>Number of tracks to try.</returns>
    protected int GetTrackShortageAhead()
    {
        return target.builderData.trackNodesAhead - (target.builder.FindLayersAhead() - 1);
    }

    protected virtual void TryDequeueTracks()
    {
        int numberOfTracksToAdd = GetTrackShortageAhead(); 
        for (bool successfulQueue = true; numberOfTracksToAdd > 0 && successfulQueue; numberOfTracksToAdd--)
        {
            successfulQueue = EnqueueTracks();

            if (target.trackQueue.count == 0)
            {
                // no tracks were enqueued, it means we're probably checking too early for the queue 
                // having enough trackNodes in the TrackManifests to force an enqueue to occur
                break;
            }

            TrackNode l_CurrentNode = target.builder.current;
            float l_DifficultyDistance = target.HugoDifficultyDistance;
            if (l_CurrentNode)
            {
                float l_AmtTravelInNode = l_CurrentNode.GetApproximateTravelInTrack(SingletonMonoBehaviour<HugoController>.Instance.GetHugoCollisionFront());
                l_DifficultyDistance += l_CurrentNode.GetApproxLength() * (1 - l_AmtTravelInNode) * l_CurrentNode.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();

                for (TrackNode l_Child = l_CurrentNode.GetAnyChildNode(); l_Child != null; l_Child = l_Child.GetAnyChildNode())
                {
                    l_DifficultyDistance += l_Child.GetApproxLength() * l_Child.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();
                }
            }

            TrackQueueItem l_TargetTrack = target.DequeueTrackQueueItem(l_DifficultyDistance);
            target.builder.AddTrack(l_TargetTrack, 0);
        }
    }

    /// <summary>
    /// Base cas ethe actual state update (define onGainFocus for a state that has pushed others on to the stack).
    /// Basic algorithm is update the position of the current track segment.
    /// </summary>
    virtual public void UpdateStateForeground()
    {
        if (target.builder.activeTracks.Count == 0)
            return;

        TrackNode l_HugoTrackNode;
        float l_TravelInTrack;
        target.builder.FindClosestNodeFast(SingletonMonoBehaviour<HugoController>.Instance.GetHugoCollisionFront().z, out l_HugoTrackNode, out l_TravelInTrack);

        // check if the segments changed using pointer comparison and do the update appropriately
        if (l_HugoTrackNode != target.builder.current)
        {
            target.builder.SetCurrentNode(l_HugoTrackNode, target.builderData.trackNodesBehind);
        }

        TryDequeueTracks();

        // This line combined with the tests calls into UpdateNodeTree may not be necessary. We should be able to 
        //   work out this distance from just knowing how much we have travelled through the node as we track the distance
        //   a node is from hugo separately in the TrackNodes. This could be an interesting source of potential optimisation.
        float l_HugoTravelInCurrentNode = target.builder.current.GetApproximateLengthFromTravelInTrack(l_TravelInTrack);

        target.builder.current.UpdateNodeTree(l_HugoTravelInCurrentNode, target.data.objectRangeAhead, target.data.objectRangeBehind, target.data.assetRangeAhead, target.data.assetRangeBehind, TrackLayer.RangeType.Partial, target.layersEnabled);
    }

    /// <summary>
    /// Base class for updating anything in the background that is not the foreground state.
    /// For example; the DB state when the pause overlay appears.
    /// </summary>
    virtual public void UpdateStateBackground()
    {
    }
 
    virtual public void DrawMiniOverview()
    {
    }
}
