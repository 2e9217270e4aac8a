/*
 * Whether a store front sells clothing, the items worn by a character and shown by their
 * character thumbnails: outfits, headgear and skateboards.
 */
using EvneDor.Store.Core;

public static class StoreFrontExtensions
{
    private static readonly string[] kClothingFronts = { "Outfit", "Headgear", "Skateboard" };

    public static bool IsClothing(this StoreFront lStoreFront)
    {
        return System.Array.IndexOf(kClothingFronts, lStoreFront.Name) >= 0;
    }
}
