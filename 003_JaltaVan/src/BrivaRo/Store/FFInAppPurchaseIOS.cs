/*
 * The state of the last restore of purchases, which the settings screen polls on iOS: whether it
 * has finished, and whether it failed.
 */
namespace BrivaRo.Store
{
    public static class FFInAppPurchaseIOS
    {
        private enum RestoreState
        {
            None,
            Running,
            Completed,
            Failed,
        }

        private static RestoreState s_RestoreState = RestoreState.None;

        public static bool HasRestorePurchasesCompleted()
        {
            return s_RestoreState == RestoreState.Completed;
        }

        public static bool HasRestorePurchasesFailed()
        {
            return s_RestoreState == RestoreState.Failed;
        }

        internal static void OnRestoreStarted()
        {
            s_RestoreState = RestoreState.Running;
        }

        internal static void OnRestoreFinished(bool lSuccess)
        {
            s_RestoreState = lSuccess ? RestoreState.Completed : RestoreState.Failed;
        }
    }
}
