/*
 * Passes loads straight to Unity's built-in Resources store. The synchronous path returns the
 * asset directly, while the asynchronous path wraps Unity's ResourceRequest so callers can poll it
 * through the shared request interface. Every wrapper member reads or writes the underlying
 * request on each call, so nothing is cached or copied here.
 */
using System;
using UnityEngine;

namespace BrivaRo.TalnoDex
{
    public class DefaultResourcesAdapter : IResourceAdapter
    {
        public UnityEngine.Object Load(string lResourcePath, Type lType)
        {
            return Resources.Load(lResourcePath, lType); //USING UNITY BUILT IN
        }

        public IResourceAdapterRequest LoadAsync(string lResourcePath, Type lType)
        {
            return new DefaultResourcesRequest(Resources.LoadAsync(lResourcePath, lType));
        }
    }

    public class DefaultResourcesRequest : IResourceAdapterRequest
    {
        private ResourceRequest m_Request;

        public DefaultResourcesRequest(ResourceRequest lOriginalRequest)
        {
            this.m_Request = lOriginalRequest;
        }

        /// <summary>
        /// This is read live from the wrapped request, so it reflects that request's state at the
        /// moment of the call.
        /// </summary>
        public UnityEngine.Object Asset { get { return this.m_Request.asset; } }

        public bool AllowSceneActivation { get { return this.m_Request.allowSceneActivation; } set { this.m_Request.allowSceneActivation = value; } }

        public bool IsDone()
        {
            return this.m_Request.isDone;
        }
        public int Priority { get { return this.m_Request.priority; } set { this.m_Request.priority = value; } }

        public float Progress()
        {
            return this.m_Request.progress;
        }
    }
}
