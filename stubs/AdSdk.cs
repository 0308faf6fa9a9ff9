// Stand-in for the rewarded-video ad SDK (an ad service, not rebuilt): a video "plays" at once and is
// reported watched, or failed when a test has told it to fail the next one.
using System;

namespace AdSdk
{
    public static class RewardedVideo
    {
        /// <summary>
        /// Set by a test: the next video fails.
        /// </summary>
        public static bool FailNext;

        public static void Show(string extra, Action onWatched, Action<string> onFailed)
        {
            if (FailNext)
            {
                FailNext = false;
                onFailed("视频播放失败");
                return;
            }
            onWatched();
        }
    }
}
