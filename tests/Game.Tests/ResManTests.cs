/*
 * Checks theme resource lookup. The constructor installs a fresh ResMan as the instance and loads
 * the Core and Forest indexes, and files are then resolved through a Core.Forest context that
 * takes Forest first and falls back to Core.
 */
using System;
using ResourceMan;
using UnityEngine;
using Xunit;

public class ResManTests : EngineTest
{
    readonly ResMan m_ResMan = new ResMan(false);

    public ResManTests()
    {
        ResMan.Instance = m_ResMan;
        m_ResMan.LoadThemeIndex("Core");
        m_ResMan.LoadThemeIndex("Forest");
    }

    [Fact]
    public void FileResolvesThroughTheContextFallingBackToTheParentTheme()
    {
        Context lContext = new Context("Core.Forest");

        Assert.Equal("Forest title", m_ResMan.LoadObjectWithContext<TextAsset>(lContext, "Title.txt").text);
        Assert.Equal("Core banner", m_ResMan.LoadObjectWithContext<TextAsset>(lContext, "Banner.txt").text);
        Assert.True(m_ResMan.HasFile(lContext, "Banner.txt"));
        // Asked of Forest alone, Banner is absent, so the hit above came through the fallback to
        // Core.
        Assert.False(m_ResMan.HasFile("Forest", "Banner.txt"));
        Assert.Null(m_ResMan.LoadObjectWithContext<TextAsset>(lContext, "Unknown.txt"));
    }

    [Fact]
    public void MissingIndexOrContextIsAnError()
    {
        Assert.Throws<Exception>(() => m_ResMan.LoadThemeIndex("Desert"));
        // Loading an index that is already loaded, such as Core, throws as well.
        Assert.Throws<Exception>(() => m_ResMan.LoadThemeIndex("Core"));
        // A load with no context throws.
        Assert.Throws<Exception>(() => m_ResMan.LoadObject<TextAsset>("Title.txt"));
    }
}
