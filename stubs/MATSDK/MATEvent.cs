// Stand-in for the MAT (TUNE) SDK's event: a named measurement with items, revenue and currency.
namespace MATSDK
{
    public class MATEvent
    {
        public string name;
        public MATItem[] eventItems;
        public double revenue;
        public string currencyCode;

        public MATEvent(string name)
        {
            this.name = name;
        }
    }
}
