/*
 * Lets code on any thread queue actions that Unity's Update later runs on the main thread, with
 * one lock guarding the queue while adding and while draining.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AudienceNetwork;

namespace AudienceNetwork {

    public class AdHandler : MonoBehaviour
    {
        /// <summary>
        /// Static, so every AdHandler shares one queue, and whichever instance updates first runs
        /// all pending actions.
        /// </summary>
        static readonly Queue<Action> executeOnMainThreadQueue = new Queue<Action>();

        public void executeOnMainThread(Action action)
        {
            lock (executeOnMainThreadQueue)
            {
                executeOnMainThreadQueue.Enqueue(action);
            }
        }

        void Update()
        {
            lock (executeOnMainThreadQueue)
            {
                while (executeOnMainThreadQueue.Count > 0)
                {
                    executeOnMainThreadQueue.Dequeue()();
                }
            }
        }

        public void removeFromParent() {
            Destroy(this);
        }

    }
}
