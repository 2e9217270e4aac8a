// Stand-in for the engine's UI namespace: the game imports it but uses none of its components, so
// it holds only the base class of its drawn elements.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
    }
}
