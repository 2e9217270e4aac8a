// Stand-in for the Heyzap SDK's show options: the placement tag an ad is shown for.
namespace Heyzap
{
    public class HZShowOptions
    {
        public string Tag { get; set; }
    }

    public class HZIncentivizedShowOptions : HZShowOptions
    {
    }
}
