/*
 * Checks the resource adapters: a custom-root adapter puts its root before each name, the default
 * adapter loads a full path at once or across a frame, and the root is normalised or rejected.
 */
using System;
using BrivaRo.TalnoDex;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

public class ResourceAdapterTests : EngineTest
{
    [Fact]
    public void AdaptersLoadFromResourcesAtOnceAndAsynchronously()
    {
        // The root "Levels" becomes "Levels/", so the name "Track" loads Levels/Track.
        IResourceAdapter lAdapter = new ResourceAdapterCustomRoot("Levels");

        Assert.Equal("Track data", ((TextAsset)lAdapter.Load("Track", typeof(TextAsset))).text);

        IResourceAdapterRequest lRequest = new DefaultResourcesAdapter().LoadAsync("Levels/Track", typeof(TextAsset));
        // The asynchronous request is not done until one engine frame has run.
        Assert.False(lRequest.IsDone());
        Engine.Frame();
        Assert.True(lRequest.IsDone());
        Assert.Equal("Track data", ((TextAsset)lRequest.Asset).text);
    }

    [Fact]
    public void MissingResourceOrWrongTypeLoadsNull()
    {
        Assert.Null(new DefaultResourcesAdapter().Load("Levels/Nothing", typeof(TextAsset)));
        Assert.Null(new DefaultResourcesAdapter().Load("Levels/Track", typeof(AudioClip)));
    }

    [Fact]
    public void CustomRootIsNormalisedAndRejectsBadPaths()
    {
        Assert.Equal("Levels/", new ResourceAdapterCustomRoot("Levels").CustomRoot);
        Assert.Equal("", new ResourceAdapterCustomRoot("").CustomRoot);
        // A root with a leading slash or a backslash throws, while an empty root stays empty.
        Assert.Throws<Exception>(() => new ResourceAdapterCustomRoot("/Levels"));
        Assert.Throws<Exception>(() => new ResourceAdapterCustomRoot("Levels\\Boss"));
    }
}
