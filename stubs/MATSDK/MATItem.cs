// Stand-in for the MAT (TUNE) SDK's event item: one named item of a measured event.
namespace MATSDK
{
    public class MATItem
    {
        public string name;

        public MATItem(string name)
        {
            this.name = name;
        }
    }
}
