/*
 * A cloud sync job run by the CloudSynchronisingScreen: started once, then updated every frame
 * until Update returns false.
 */
namespace CloudSyncScreens
{
    public interface ISyncJob
    {
        void Start();

        bool Update();
    }
}
