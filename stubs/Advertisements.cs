// Stand-in for the Unity Ads rewarded-video service (UnityEngine.Advertisements): no network and no
// video. Ready once initialised; a shown video ends with NextResult, Finished unless a test sets
// Skipped or Failed.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        static string gameId;

        public static ShowResult NextResult = ShowResult.Finished;

        public static void Initialize(string id) => gameId = id;
        public static bool IsReady(string placementId) => gameId != null;
        public static void Show(string placementId, ShowOptions options) => options.resultCallback(IsReady(placementId) ? NextResult : ShowResult.Failed);
    }
}
