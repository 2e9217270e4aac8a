namespace EvneDor.Chance
{
}

namespace EvneDor.Languages
{
}

namespace EvneDor.Invitation
{
}

namespace EvneDor.Store.Extra
{
}

namespace EvneDor.FuzzyFullInspector
{
}
