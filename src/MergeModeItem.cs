/*
 * Holds a merge mode and an ask-me-again flag that starts as true. The setter writes only when the
 * value differs, which stores the same result as writing every time.
 */
using DeviceSync.PimSync;

namespace DeviceSync
{
    public class MergeModeItem
    {
        public GmailSyncMergeModes MergeMode { get; set; }

        public bool IsAskMeAgain
        {
            get { return isAskMeAgain; }
            set
            {
                if (value != isAskMeAgain)
                {
                    isAskMeAgain = value;
                }
            }
        }

        private bool isAskMeAgain = true;
    }
}
