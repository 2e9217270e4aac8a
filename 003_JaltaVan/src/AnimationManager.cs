/*
 * Groups Unity Animation clips by base name, so a caller can play a named animation with optional
 * intro and outro clips and weighted random variants. LoadAnimsIntoDictionary splits each listed
 * item's name at its last underscore into a group key and a suffix. It builds one
 * AnimationGrouping per key and then resolves linked groups. PreLoadAnimation registers each
 * group's clips on the Animation component and builds the weighted variant bag.
 * PlayAnimation(string) then chains the tracked group's out clip, the new group's in clip and a
 * randomly chosen main clip through the private PlayAnimation overload, recording the requested
 * name in m_CurrentAnimation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mostly a wrapper around Unity's built in animation system to simplify
/// running animations, stopping them, queuing them and allowing you to
/// look them up quickly using a name.
/// </summary>

public class AnimationManager : MonoBehaviour {

    /// <summary>
    /// Used to specify how an animation that has already been requested to be played
    /// should be play, i.e. Play (i.e. Play the animation from scratch, playing over
    /// what is currently playing), CrossFade (Play the animation from scratch fading out
    /// what is currently playing), Queue and CrossFadeQueue (play after what is currently playing).
    /// </summary>
    public enum ePLayType
    {
        Play, 
        CrossFade,
        Queue,
        CrossFadeQueue
    }

    /// <summary>
    /// One clip entry from the inspector list. Its name decides which group and slot it lands in,
    /// and its wrap mode and speed are copied onto the AnimationState each time it is played.
    /// </summary>
    [Serializable]
    public class AnimationItem {
        public string m_Name;
        public AnimationClip m_Clip;
        public float m_BlendTime = 0.1f;
        public WrapMode m_Loop;
        public float m_Speed = 1.0f;
        /// <summary>
        /// Relative weight used when the variant bag is built; the main clip's weight counts
        /// alongside the variants' weights.
        /// </summary>
        public float m_variantWeighting = 1f;
        /// <summary>
        /// Names another group whose next random pick will mirror this group's pick; it is resolved
        /// once at load by LookupLinkedAnim.
        /// </summary>
        public string linkedAnimName = null;
    }

    /// <summary>
    /// Holds the in, main, out and variant clips that share one group key, plus the randomiser that
    /// picks between the main clip and its variants.
    /// </summary>
    [Serializable]
    public class AnimationGrouping
    {
        public AnimationItem animIn;
        public AnimationItem anim;
        public AnimationItem animOut;
        /// <summary>
        /// Set to the main clip whenever one is added; otherwise it holds the first in or out clip
        /// that was added.
        /// </summary>
        public AnimationItem activeAnim;
        public AnimationGrouping linkedAnim = null;
        public List<AnimationItem> variations = new List<AnimationItem>();
        public List<float> variationWeighting = new List<float>();

        /// <summary>
        /// Built by PreLoadAnimations only when variants exist; while it is null, GetRandomAnim
        /// returns the main clip.
        /// </summary>
        ShuffleBag<int> weightShuffle;

        /// <summary>
        /// -1 means no pending choice. Any other value is a bag entry (0 for the main clip, n for
        /// variations[n-1]) that the next GetRandomAnim uses instead of drawing.
        /// </summary>
        public int nextAnimVariation = -1;

        /// <summary>
        /// Runs after every group exists, so a link can point to any group regardless of list
        /// order; a name with no matching group leaves linkedAnim null.
        /// </summary>
        public void LookupLinkedAnim(AnimationManager am)
        {
            if (anim != null && anim.linkedAnimName != null)
            {
                linkedAnim = am.FindAnimation(anim.linkedAnimName);
            }
        }

        /// <summary>
        /// p is the suffix split off the item name. Variant settings end up matching the main clip
        /// whatever the add order: a variant added after the main clip copies them here, and a main
        /// clip added later overwrites them on the variants already listed.
        /// </summary>
        public void AddAnim(AnimationItem anim, string p)
        {
            string p_lower = p.ToLower();
            // Suffixes such as Variant1 or variantB match case-insensitively; the in/out checks
            // use the lower-cased copy.
            if (p.StartsWith("variant", StringComparison.OrdinalIgnoreCase))
            {
                if (this.anim != null)
                {
                    anim.m_Loop = this.anim.m_Loop;
                    anim.m_Speed = this.anim.m_Speed;
                    anim.m_BlendTime = this.anim.m_BlendTime;
                }
                variations.Add(anim);
                variationWeighting.Add(anim.m_variantWeighting);

            }
            else if (p_lower == "in")
            {
                if (activeAnim == null)
                {
                    activeAnim = anim;
                }
                animIn = anim;
            }
            else if (p_lower == "out")
            {
                if (activeAnim == null)
                {
                    activeAnim = anim;
                }
                animOut = anim;
            }
            else
            {
                // Any suffix that is not in, out or variant, including the empty one, replaces the
                // main clip and takes over activeAnim.
                this.anim = anim;
                activeAnim = anim;

                variationWeighting.Add(anim.m_variantWeighting);
                for (int i = 0; i < variations.Count; i++)
                {
                    variations[i].m_Loop = this.anim.m_Loop;
                    variations[i].m_Speed = this.anim.m_Speed;
                    variations[i].m_BlendTime = this.anim.m_BlendTime;
                }
            }
        }

        /// <summary>
        /// A variant is removed from the variant list only. Otherwise each slot holding this exact
        /// instance is cleared. Returns true once the group holds no clip at all.
        /// </summary>
        public bool removeAnim(AnimationItem animationItem)
        {
            if (!variations.Remove(animationItem))
            {
                if (ReferenceEquals(animIn, animationItem))
                {
                    animIn = null;
                }
                if (ReferenceEquals(anim, animationItem))
                {
                    anim = null;
                }
                if (ReferenceEquals(animOut, animationItem))
                {
                    animOut = null;
                }
                if (ReferenceEquals(activeAnim, animationItem))
                {
                    activeAnim = null;
                }
            }

            if (animIn == null && anim == null && animOut == null && variations.Count == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the clip under animName only if no state with that name exists yet, so repeated
        /// preloads do not add it again. Each newly added clip is also played with
        /// PlayMode.StopAll, which stops whatever else the component was playing.
        /// </summary>
        void PreLoadAnimation(Animation anim, AnimationItem item, string animName)
        {
            if (anim[animName] == null && item.m_Clip != null)
            {
                anim.AddClip(item.m_Clip, animName);
                anim[animName].wrapMode = item.m_Loop;
                anim.Play(animName, PlayMode.StopAll);
            }
        }

        /// <summary>
        /// In and out clips are registered as the group key plus _In or _Out, the main clip under
        /// the key itself, and each variant under its own item name; PlayAnimation(string) later
        /// looks them up by these names.
        /// </summary>
        internal void PreLoadAnimations(Animation anim, string animName)
        {
            if (animIn != null)
            {
                PreLoadAnimation(anim, animIn, animName+"_In");
            }

            if (this.anim != null)
            {
                PreLoadAnimation(anim, this.anim, animName);
            }

            if (animOut != null)
            {
                PreLoadAnimation(anim, animOut, animName + "_Out");
            }

            for(int i = 0; i < variations.Count; ++i)
            {
                PreLoadAnimation(anim, variations[i], variations[i].m_Name);
            }

            // Builds a ten-slot bag in which each variant fills a run of slots proportional to its
            // weight. The main clip's slots are never written and keep the array default 0, which
            // stands for the main clip. Example: main weight 1 and one variant weight 1 give a
            // total of 2, so the main takes floor(0.5*10) = 5 slots and the variant fills slots 5
            // to 9 with 1. With two variants of weight 1 beside a main of weight 1, each variant
            // gets floor(3.33) = 3 slots (values 1 and 2 at 3-5 and 6-8), and slot 9 stays 0, so
            // the main ends up with four.
            if (variations.Count > 0)
            {
                // Setup randomisation
                //
                float weightTotal = this.anim != null ? this.anim.m_variantWeighting : 0f;
                for (int i = 0; i < variations.Count; i++)
                {
                    weightTotal += variations[i].m_variantWeighting;
                }

                int[] lazybagArray = new int[10];

                int firstWeightCutoff = this.anim != null ? Mathf.FloorToInt((this.anim.m_variantWeighting / weightTotal) * 10) : 0;
                for (int i = 0; i < variations.Count; i++)
                {
                    int thisWeightCutoff = Mathf.FloorToInt((variations[i].m_variantWeighting / weightTotal) * 10);
                    int endPos = firstWeightCutoff + thisWeightCutoff;
                    for (int bagPos = firstWeightCutoff; bagPos < endPos; bagPos++)
                    {
                        lazybagArray[bagPos] = i + 1;
                    }
                    firstWeightCutoff += thisWeightCutoff;
                }

                weightShuffle = new ShuffleBag<int>(lazybagArray);
            }
        }

        /// <summary>
        /// Without a bag it returns the main clip. With a bag, it uses a pending choice from
        /// nextAnimVariation or else draws one, and passes the same value to the linked group so
        /// that group's next pick matches. It then maps 0 to the main clip and n to
        /// variations[n-1].
        /// </summary>
        internal AnimationItem GetRandomAnim()
        {
            if (weightShuffle != null)
            {
                int random;
                if (nextAnimVariation != -1)
                {
                    random = nextAnimVariation;
                    nextAnimVariation = -1;
                }
                else
                {
                    random = weightShuffle.Next();
                }

                if (linkedAnim != null)
                {
                    linkedAnim.nextAnimVariation = random;
                }

                if (random == 0)
                {
                    return anim;
                }
                else
                {
                    random -= 1;
                    if (random < variations.Count)
                    {
                        return variations[random];
                    }
                }
            }
            else
            {
                nextAnimVariation = -1;
                return anim;
            }

            return null;
        }

        /// <summary>
        /// Any suffix other than in or out, matched case-insensitively, yields the main clip.
        /// </summary>
        internal AnimationItem GetAnimFromSuffix(string v)
        {
            if (v.ToLower() == "in")
            {
                return animIn;
            }
            else if(v.ToLower() == "out")
            {
                return animOut;
            }
            else
            {
                return anim;
            }
        }

        /// <summary>
        /// Checks each item by its m_Name. The main clip or any variant playing counts, and in/out
        /// clips count only when checkInAndOut is true.
        /// </summary>
        public bool IsAnimPlaying(Animation animObject, bool checkInAndOut = false)
        {
            // If we're looking for in/out then include those in the check.
            //
            if (checkInAndOut)
            {
                if (animIn != null && animObject.IsPlaying(animIn.m_Name))
                {
                    return true;
                }

                if (animOut != null && animObject.IsPlaying(animOut.m_Name))
                {
                    return true;
                }
            }

            // Otherwise check that we're not playing our base animation.
            //
            if (anim == null || !animObject.IsPlaying(anim.m_Name))
            {
                // If that isn't playing then check if any of our other variations are playing.
                //
                for (var i = 0; i < variations.Count; ++i)
                {
                    if (animObject.IsPlaying(variations[i].m_Name))
                    {
                        return true;
                    }
                }

                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Logs the names of this group's clips that are currently playing, using the same rules as
        /// IsAnimPlaying.
        /// </summary>
        internal void DebugIsAnimPlaying(Animation animObject, bool checkInAndOut = false)
        {
            // If we're looking for in/out then include those in the check.
            //
            if (checkInAndOut)
            {
                if (animIn != null && animObject.IsPlaying(animIn.m_Name))
                {
                    Debug.Log(animIn.m_Name);
                }

                if (animOut != null && animObject.IsPlaying(animOut.m_Name))
                {
                    Debug.Log(animOut.m_Name);
                }
            }

            // Otherwise check that we're not playing our base animation.
            //
            if (!animObject.IsPlaying(anim.m_Name))
            {
                // If that isn't playing then check if any of our other variations are playing.
                //
                for (var i = 0; i < variations.Count; ++i)
                {
                    if (animObject.IsPlaying(variations[i].m_Name))
                    {
                        Debug.Log(variations[i].m_Name);
                    }
                 }
            }
            else
            {
                Debug.Log(anim.m_Name);
            }
        }

        /// <summary>
        /// Only updates the stored items; the new speed reaches the AnimationState the next time
        /// the private PlayAnimation overload plays that item.
        /// </summary>
        public void SetAnimGroupSpeed(float animSpeed)
        {
            if (animIn != null)
            {
                animIn.m_Speed = animSpeed;
            }

            if (anim != null)
            {
                anim.m_Speed = animSpeed;
            }

            if (animOut != null)
            {
                animOut.m_Speed = animSpeed;
            }

            for (int i = 0; i < variations.Count; ++i)
            {
                variations[i].m_Speed = animSpeed;
            }
        }
    }

    /// <summary>
    /// List of animations used to fill the animation dictionary
    /// </summary>
    public List<AnimationItem> m_AnimationList;
    /// <summary>
    /// The Unity Animation component that all clips are added to and played on; PreLoadAnimation
    /// can replace it.
    /// </summary>
    public Animation m_Animation;
    /// <summary>
    /// Maps each group key to its grouping. It is filled by LoadAnimsIntoDictionary, which runs
    /// from Start or from PreLoadAnimation if that runs first.
    /// </summary>
    Dictionary<string, AnimationGrouping> m_AnimationDictionary;

    /// <summary>
    /// Holds the name passed to the last PlayAnimation(string) call. Stop clears it, and so does
    /// the next play request once that group has stopped; empty means nothing is tracked.
    /// </summary>
    string m_CurrentAnimation = string.Empty;
    public string CurrentAnimation
    {
        get
        {
            return m_CurrentAnimation;
        }
    }

    /// <summary>
    /// Populate the dictionary using the anim list
    /// </summary>
    public void Start()
    {
        LoadAnimsIntoDictionary();
    }

    /// <summary>
    /// Runs once per list: m_AnimationList is set to null at the end, so a later call (for example
    /// Start after PreLoadAnimation) keeps the existing dictionary and only repeats the link
    /// lookup.
    /// </summary>
    private void LoadAnimsIntoDictionary()
    {
        if (m_AnimationList != null && m_AnimationList.Count > 0)
        {
            m_AnimationDictionary = new Dictionary<string, AnimationGrouping>();

            for (var i = 0; i < m_AnimationList.Count; ++i)
            {
                AnimationItem animItem = m_AnimationList[i];

                // Example: Run_In gives key Run with suffix In, and Run_Variant2 gives key Run
                // with suffix Variant2. Idle_Long keeps the whole name as its key, because Long is
                // not a recognised suffix.
                int index = animItem.m_Name.LastIndexOf('_');

                string nameWithoutAnim = index < 0 ? animItem.m_Name : animItem.m_Name.Substring(0, index);
                string suffix = index < 0 ? string.Empty : animItem.m_Name.Substring(index + 1, animItem.m_Name.Length - index - 1);

                if (suffix.ToLower() != "in" && suffix.ToLower() != "out" && !suffix.StartsWith("variant", StringComparison.OrdinalIgnoreCase))
                {
                    nameWithoutAnim = animItem.m_Name;
                    suffix = string.Empty;
                }

                if (m_AnimationDictionary.ContainsKey(nameWithoutAnim) == false)
                {
                    m_AnimationDictionary.Add(nameWithoutAnim, new AnimationGrouping());
                }

                m_AnimationDictionary[nameWithoutAnim].AddAnim(animItem, suffix);

            }
        }

        // Guarantees a dictionary even when the list is empty or missing.
        if (m_AnimationDictionary == null)
        {
            m_AnimationDictionary = new Dictionary<string, AnimationGrouping>();
        }

        // Cache references to animations listed as being linked.
        //
        foreach (var tPair in m_AnimationDictionary)
        {
            tPair.Value.LookupLinkedAnim(this);
        }

        m_AnimationList = null;
    }

    /// <summary>
    /// Plays a group by name. Without playInstant, a tracked group's _Out clip is crossfaded first
    /// and the new clips are queued after it. The new group's _In clip, if registered, goes before
    /// its randomly chosen main clip, and a main clip set to WrapMode.Once is followed by its _Out
    /// clip. Nothing happens when there is no Animation component or no group for the name.
    /// </summary>
    public void PlayAnimation(string lAnimName, bool playInstant = false)
    {
        if (m_Animation != null)
        {
            // Only the group key is used for the lookup; lAnimName itself must also name a
            // registered state, which is checked further down.
            string [] nameAndSuffix = GetAnimationNameAndSuffix(lAnimName);

            if (m_AnimationDictionary.ContainsKey(nameAndSuffix[0]) == false)
            {
                return;
            }

            AnimationGrouping animGroup = m_AnimationDictionary[nameAndSuffix[0]];

            // Check if the currently requested animation has a linked partner and if the one currently
            // playing is a different partner, this will stop this active version of the animation from
            // doing a random playback.
            //
            AnimationGrouping currentAimationGroup = null;
            if (m_AnimationDictionary.ContainsKey(m_CurrentAnimation))
            {
                currentAimationGroup = m_AnimationDictionary[m_CurrentAnimation];
                // A pending variant choice is kept only when the tracked group links to this one;
                // otherwise the next pick is drawn afresh.
                if (animGroup != null && currentAimationGroup != null && animGroup.nextAnimVariation != -1 && ReferenceEquals(currentAimationGroup.linkedAnim, animGroup) == false)
                {
                    animGroup.nextAnimVariation = -1;
                }
            }

            if(m_AnimationDictionary.ContainsKey(m_CurrentAnimation))
            {
                // If the tracked group has finished playing, it is forgotten, so no out clip is
                // played for it.
                if (m_AnimationDictionary[m_CurrentAnimation].IsAnimPlaying(m_Animation) == false)
                {
                    m_CurrentAnimation = string.Empty;
                    currentAimationGroup = null;
                }
            }

            string animPlaying = string.Empty;

            if (m_Animation[lAnimName] != null)
            {
                // Requesting the animation that is already playing stops it first, so it restarts.
                if (animGroup.IsAnimPlaying(m_Animation) && m_CurrentAnimation == lAnimName)
                {
                    m_Animation.Stop(lAnimName);
                }

                bool animPlayed = false;
                // The out clip is looked up by the tracked name plus _Out; when nothing is
                // tracked, the name is just _Out.
                animPlaying = m_CurrentAnimation + "_Out";
                if (playInstant == false && m_Animation[animPlaying] != null)
                {
                    PlayAnimation(ePLayType.CrossFade, animPlaying, currentAimationGroup.animOut);

                    m_CurrentAnimation = lAnimName;
                    animPlaying = lAnimName + "_In";
                    if (m_Animation[animPlaying] != null)
                    {
                        // The in clip is queued behind the out clip, and then the main or variant
                        // clip is queued behind the in clip.
                        PlayAnimation(ePLayType.Queue, animPlaying, animGroup.animIn);
                        animPlayed = PlayAnimation(ePLayType.Queue, lAnimName, animGroup.GetRandomAnim());
                    }
                    else
                    {
                        // Without an in clip, the main clip crossfades in once the out clip
                        // finishes.
                        animPlayed = PlayAnimation(ePLayType.CrossFadeQueue, lAnimName, animGroup.GetRandomAnim());
                    }
                }
                else
                {
                    m_CurrentAnimation = lAnimName;
                    animPlaying = lAnimName + "_In";
                    if (m_Animation[animPlaying] != null)
                    {
                        // With no out clip to wait on, the in clip starts now (Play when instant,
                        // otherwise CrossFade), and the main clip is crossfade-queued behind it.
                        PlayAnimation(playInstant ? ePLayType.Play : ePLayType.CrossFade, animPlaying, animGroup.animIn);
                        animPlayed = PlayAnimation(ePLayType.CrossFadeQueue, lAnimName, animGroup.GetRandomAnim());
                    }
                    else
                    {
                        animPlayed = PlayAnimation(playInstant ? ePLayType.Play : ePLayType.CrossFade, lAnimName, animGroup.GetRandomAnim());
                    }
                }

                // The out clip is queued only when the state named lAnimName is set to
                // WrapMode.Once.
                if (animPlayed && m_Animation[lAnimName].wrapMode == WrapMode.Once)
                {
                    animPlaying = lAnimName + "_Out";
                    if (m_Animation[animPlaying] != null)
                    {
                        PlayAnimation(ePLayType.Queue, animPlaying, animGroup.animOut);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the clip's length in seconds, or 0 when no state has that name.
    /// </summary>
    public float GetAnimationLength(string lAnimName)
    {
        if (m_Animation[lAnimName] != null)
        {
            return m_Animation[lAnimName].clip.length;
        }
        return 0;
    }

    public void PlayAnimationInstant(string lAnimName)
    {
        PlayAnimation(lAnimName, true);
    }

    /// <summary>
    /// Queues the group's main clip with a crossfade. It skips in/out clips and random variants and
    /// leaves CurrentAnimation unchanged.
    /// </summary>
    public void PlayAnimationQueued(string lName)
    {
        PlayAnimation(ePLayType.CrossFadeQueue, lName);
    }

    /// <summary>
    /// Uses the same split rule as LoadAnimsIntoDictionary but returns null instead of an empty
    /// suffix. Jump_Out gives {Jump, Out}, while Jump and Jump_High both come back whole with a
    /// null suffix.
    /// </summary>
    static string[] GetAnimationNameAndSuffix(string fullName)
    {
        int index = fullName.LastIndexOf('_');
        if (index < 0)
        {
            return new string[]{ fullName, null };
        }

        string nameWithoutAnim = fullName.Substring(0, index);
        string suffix = fullName.Substring(index + 1, fullName.Length - index - 1);

        if (suffix.ToLower() != "in" && suffix.ToLower() != "out" && !suffix.StartsWith("variant", StringComparison.OrdinalIgnoreCase))
        {
            nameWithoutAnim = fullName;
            suffix = null;
        }
        return new string[]{ nameWithoutAnim, suffix };
    }

    /// <summary>
    /// Plays the main clip of the named group with the given play type; unknown names and groups
    /// without a main clip do nothing.
    /// </summary>
    public void PlayAnimation(ePLayType lType, string lName)
    {
        string[] nameAndSuffix = GetAnimationNameAndSuffix(lName);

        AnimationGrouping grouping = FindAnimation(nameAndSuffix[0]);
        if (grouping != null)
        {
            AnimationItem anim = grouping.anim;
            if (anim != null)
            {
                PlayAnimation(lType, lName, anim);
            }
        }

    }

    /// <summary>
    /// Plays animItem's own m_Name; lName is not used inside. Returns false for a null item or a
    /// clip never registered on the Animation, and true otherwise.
    /// </summary>
    bool PlayAnimation(ePLayType lType, string lName, AnimationItem animItem)
    {
        if (animItem != null)
        {
            if (m_Animation[animItem.m_Name] == null)
            {
                return false;
            }

            // Applying the item's wrap mode and speed on every play is what makes
            // SetAnimGroupSpeed and copied variant settings take effect.
            m_Animation[animItem.m_Name].wrapMode = animItem.m_Loop;
            m_Animation[animItem.m_Name].speed = animItem.m_Speed;

            // When nothing is playing, any requested type becomes a plain Play.
            if (m_Animation.isPlaying == false)
            {
                lType = ePLayType.Play;
            }

            switch (lType)
            {
                case ePLayType.Play:
                    {
                        m_Animation.Play(animItem.m_Name);
                    }
                    break;
                case ePLayType.CrossFade:
                    {
                        m_Animation.CrossFade(animItem.m_Name, animItem.m_BlendTime);
                    }
                    break;
                case ePLayType.Queue:
                    {
                        m_Animation.PlayQueued(animItem.m_Name);
                    }
                    break;
                case ePLayType.CrossFadeQueue:
                    {
                        m_Animation.CrossFadeQueued(animItem.m_Name, animItem.m_BlendTime);
                    }
                    break;
                default:
                    {
                    }
                    break;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds the dictionary if Start has not yet run, optionally swaps in a different Animation
    /// component, then registers every group's clips on it.
    /// </summary>
    public void PreLoadAnimation(Animation lAnimation = null)
    {
        if (m_AnimationDictionary == null)
        {
            LoadAnimsIntoDictionary();
        }

        if (lAnimation != null)
        {
            m_Animation = lAnimation;
        }
        
        if (m_Animation != null)
        {
            foreach (var pAnim in m_AnimationDictionary)
            {
                var name = pAnim.Key;
                AnimationGrouping group = pAnim.Value;

                group.PreLoadAnimations(m_Animation, name);
            }
        }
    }

    /// <summary>
    /// Needs an exact key match, so suffixed names such as Run_In return null.
    /// </summary>
    public AnimationGrouping FindAnimation(string lAnimName)
    {
        return m_AnimationDictionary.ContainsKey(lAnimName) ? m_AnimationDictionary[lAnimName] : null;
    }

    /// <summary>
    /// Resets the component's default wrap mode, stops all clips and forgets the tracked name, so
    /// the next PlayAnimation skips any out clip.
    /// </summary>
    public void Stop()
    {
        m_Animation.wrapMode = WrapMode.Default;
        m_Animation.Stop();
        m_CurrentAnimation = string.Empty;
    }

    public bool IsPlayingAnyAnim()
    {
        return m_Animation.isPlaying;
    }

    public bool IsPlaying(string lName)
    {
        return m_Animation.IsPlaying(lName);
    }

    public AnimationState GetAnimationState(string lName)
    {
        return m_Animation[lName];
    }

    /// <summary>
    /// lName must be a group key; in and out clips count as playing here.
    /// </summary>
    public bool IsPlayingTypeOf(string lName)
    {
        if (m_AnimationDictionary.ContainsKey(lName))
        {
            return m_AnimationDictionary[lName].IsAnimPlaying(m_Animation, true);
        }

        return false;
    }

    public bool AnimationExists(string lAnimName)
    {
        return FindAnimation(lAnimName) != null;
    }

    /// <summary>
    /// Returns only the main clip's asset.
    /// </summary>
    public AnimationClip FindAnimationClip(string lAnimName)
    {
        AnimationGrouping grouping = FindAnimation(lAnimName);
        if (grouping != null)
        {
            return grouping.anim.m_Clip;
        }
        return null;
    }

    /// <summary>
    /// Uses the state's length rather than the clip's, and returns 0 when no state has that name.
    /// </summary>
    public float AnimationTime(string lAnimName)
    {
        if (m_Animation[lAnimName] != null)
        {
            return m_Animation[lAnimName].length;
        }
        return 0;
    }
    
    public void ClearQueue()
    {
         
    }
    
    /// <summary>
    /// Logs, for every group, the names of its clips that are currently playing.
    /// </summary>
    public void DebugPlaying()
    {       
        foreach (var pAnim in m_AnimationDictionary)
        {
            AnimationGrouping group = pAnim.Value;
            group.DebugIsAnimPlaying(m_Animation, true);
        }
        
    }
}
