/*
 * Sync job step whose every Update call applies the User singleton's downloaded data and returns
 * false.
 */
namespace CloudSyncScreens
{
    public class SyncApplyDownloadedDataState : ISyncJob
    {
        public void Start()
        {
        }

        public bool Update()
        {
            SingletonMonoBehaviour<User>.Instance.ApplyDownloadedData();
            return false;
        }
    }
}
