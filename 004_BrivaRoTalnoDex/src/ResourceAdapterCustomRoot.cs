/*
 * Loads from Unity's Resources store beneath a fixed sub-folder by prefixing every requested path
 * with a root that is normalised once, at construction. Asynchronous loads reuse the default
 * request wrapper, so only the path differs from the built-in adapter.
 */
using System;
using System.Linq;
using UnityEngine;

namespace BrivaRo.TalnoDex
{
    public class ResourceAdapterCustomRoot : IResourceAdapter
    {
        /// <summary>
        /// A custom adapter that loads from a custom relative path to the Resources folder. The root must not
        /// begin with a slash nor contain the unusual backslash
        /// </summary>
        public ResourceAdapterCustomRoot(string lCustomRoot)
        {
            // These checks run before Trim, so a root with leading whitespace ahead of a slash
            // gets past the slash test, and a null root throws here.
            if(lCustomRoot.Contains('\\') || lCustomRoot.StartsWith("/"))
            {
                throw new Exception("CustomRootResourcesAdapter did not expect a path containing backslashes, starting with a forward slash or ending without a forward slash '/' ");
            }

            CustomRoot = lCustomRoot.Trim();
            // An empty root stays empty, so paths pass through unchanged. For example, "Levels"
            // becomes "Levels/", and a later load of "Boss" then asks Unity for "Levels/Boss".
            if(CustomRoot.Length > 0 && !CustomRoot.EndsWith("/"))
            {
                CustomRoot += "/";
            }
        }

        public string CustomRoot { get; private set; }

        public UnityEngine.Object Load(string lResourcePath, Type lType)
        {
            return Resources.Load(CustomRoot + lResourcePath, lType);
        }

        public IResourceAdapterRequest LoadAsync(string lResourcePath, Type lType)
        {
            return new DefaultResourcesRequest(Resources.LoadAsync(CustomRoot + lResourcePath, lType));
        }
    }
}
