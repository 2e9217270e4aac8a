// Stand-in for the uSequencer UILayer: which screen layer a UI event draws on.
namespace JaltaVan
{
    public enum UILayer
    {
        Front,
        Back,
    }
}
