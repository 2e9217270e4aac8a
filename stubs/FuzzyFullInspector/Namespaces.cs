// Stand-in for the inspector library's namespaces: the game imports them but uses nothing from
// them at run time.
namespace FuzzyFullInspector
{
}

namespace FuzzyFullInspector.Attributes
{
}
