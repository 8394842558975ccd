// Stand-in for Plugin.StoreReview (not served here): there is no app store, so each ask is only
// recorded in Requests and written to standard output.
using System;
using System.Collections.Generic;

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static StoreReviewStandIn Current { get; } = new StoreReviewStandIn();
    }

    public class StoreReviewStandIn
    {
        /// <summary>
        /// Every ask in order, e.g. "OpenStoreReviewPage uk.co.talvetec.jalvivo".
        /// </summary>
        public List<string> Requests { get; } = new List<string>();

        public void OpenStoreReviewPage(string appId)
        {
            Record("OpenStoreReviewPage " + appId);
        }

        public void RequestReview(bool testMode)
        {
            Record("RequestReview testMode=" + testMode);
        }

        void Record(string request)
        {
            lock (Requests)
            {
                Requests.Add(request);
            }
            Console.Out.WriteLine("[Store] " + request);
        }
    }
}
