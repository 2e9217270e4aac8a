/*
 * Namespaces of the maker's and the game's libraries that scripts import but take nothing from.
 * (There is no namespace Localisation: that name is the game's localisation class.)
 */
namespace Hugo
{
}

namespace LORVIVIO.MiniJSON
{
}

namespace FFSectionBundle
{
}

namespace FFData.Localisation
{
}

namespace FFCloudUserPrizes.Common
{
}

namespace FzLoginSystem
{
}

namespace BrivaRoCommon
{
}

namespace BrivaRo.FFAudio
{
}

namespace BrivaRo.FFBaseTools
{
}

namespace FuzzNet
{
}
