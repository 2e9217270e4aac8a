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

namespace EvneDor.HugoTrollRace2.AchievementOverride
{
}

namespace EvneDor.HugoTrollRace2.OldCharacterIds
{
}

namespace EvneDor.HugoTrollRace2.MessageTypes
{
}

namespace EvneDor.HugoTrollRace2.TrollGrandPrix.Races
{
}

namespace EvneDor.HugoTrollRace2.Invitation.Rewards
{
}
