/*
 * Asks two public count services how often one fixed site address was shared, reads each JSON
 * answer into a small private class, and turns the count into short text with
 * Utility.FormatNumberToKMB.
 */
using System;

namespace TwinsOrNotRobot.Helper
{
    /// <summary>
    /// How often the site has been shared, as short text such as "  1.5K". Blocks while it downloads.
    /// </summary>
    public static class ShareHelper
    {
        private const string SiteUrl = "http://lookalike.example/";

        public static string GetLikes()
        {
            // The site address is escaped, so its colon and slashes stay inside the single id
            // value of the query.
            var answer = Utility.DeserializeJson<FacebookAnswer>(Utility.DownloadString("http://graph.facebook.com/?id=" + Uri.EscapeDataString(SiteUrl)));
            return Utility.FormatNumberToKMB(answer.shares);
        }

        public static string GetTweets()
        {
            var answer = Utility.DeserializeJson<TwitterAnswer>(Utility.DownloadString("http://urls.api.twitter.com/1/urls/count.json?url=" + Uri.EscapeDataString(SiteUrl)));
            return Utility.FormatNumberToKMB(answer.count);
        }

        private class FacebookAnswer
        {
            public long shares;
        }

        private class TwitterAnswer
        {
            public long count;
        }
    }
}
