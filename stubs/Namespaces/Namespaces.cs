// Stand-in for outside namespaces that the game imports without using anything from them: each is
// declared once, empty, so that the imports resolve.
namespace Assets.Code.Libraries.CrashLogging
{
}

namespace Curve.Extension
{
}

namespace DS2
{
}

namespace EasyPool2
{
}

namespace Entranced
{
}

namespace FullInspector
{
}

namespace jumpopotamus.DailyChallenges
{
}

namespace LoggingSystem
{
}

namespace Metrics
{
}

namespace OurTypes.Enums
{
}

namespace P31.RestKit
{
}

namespace SSTools
{
}

namespace Store.Unity
{
}

namespace Stores
{
}

namespace Telririo.Games.MiderelTrollRace
{
}

namespace TKUtils
{
}

namespace MiderelTrollRace2
{
}

namespace EvneDor.MiderelTrollRace2.AchievementOverride
{
}

namespace EvneDor.MiderelTrollRace2.OldCharacterIds
{
}

namespace EvneDor.MiderelTrollRace2.MessageTypes
{
}

namespace EvneDor.MiderelTrollRace2.TrollGrandPrix.Races
{
}

namespace EvneDor.MiderelTrollRace2.Invitation.Rewards
{
}
