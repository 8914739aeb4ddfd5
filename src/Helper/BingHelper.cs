/*
 * Fetches image search results from a fixed endpoint and defines the data shapes involved.
 * SearchImage escapes the query into the URL, DownloadString posts to it synchronously, and the
 * reply is deserialized twice. The Bing* classes nest as SearchResult, BingSearchResponse,
 * BingImage, BingResult and BingThumbnail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Globalization;

namespace TwinsOrNotRobot.Helper
{
    class BingHelper
    {
        private const string BingSearchUrl = "http://image-search.example:21517/home/bingimagesearch?Query={0}";

        /// <summary>
        /// Blocks the caller until the reply is read, for up to the 120-second timeout;
        /// Accept-Language follows the current culture.
        /// </summary>
        public static string DownloadString(string url)
        {
            using HttpClient client = new HttpClient();
            CultureInfo culture = CultureInfo.CurrentCulture;
            if(culture.EnglishName.Contains("English"))
            {
                client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en-US"));
            }
            else
            {
                client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("zh-CN"));
            }
            // Replies over 1,024,000 bytes make the request throw instead of being buffered.
            client.MaxResponseContentBufferSize = 1024000;
            client.Timeout = TimeSpan.FromSeconds(120);
            using HttpResponseMessage response = client.PostAsync(url, null).GetAwaiter().GetResult();
            // Non-success status codes throw here, which SearchImage turns into null.
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// 搜索图片
        /// </summary>
        public static List<SearchImage> SearchImage(string content)
        {
            try
            {
                // A null query becomes an empty string, so an empty Query value is sent.
                var temp = DownloadString(string.Format(BingSearchUrl, Uri.EscapeDataString(content ?? string.Empty)));
                // The reply is a JSON string that wraps the JSON list, hence two deserialization
                // passes.
                temp = Utility.DeserializeJson<string>(temp);
                return Utility.DeserializeJson<List<SearchImage>>(temp);
            }
            catch (Exception)
            {
                // Network, HTTP and parse failures all yield null, never an empty list.
                return null;
            }
        }
    }

    public class SearchImage
    {
        public string scroll_image_url;

        public string main_image_url;

        public string origin_image_url;
    }

    public class SearchResult
    {
        public BingSearchResponse SearchResponse;
    }
    
    public class BingSearchResponse
    {
        public string Version;
        public BingQuery Query;
        public BingImage Image;
    }
    
    public class BingQuery
    {
        public string SearchTerms;
    }
    
    public class BingImage
    {
        public int Total;
        public int Offset;
    
        public List<BingResult> Results;
    }
    
    public class BingResult
    {
        public string Title;
        public string MediaUrl;
        public string Url;
        public string DisplayUrl;
        public int Width;
        public int Height;
        public int FileSize;
        public string ContentType;
        public BingThumbnail Thumbnail;
    }
    
    public class BingThumbnail
    {
        public string Url;
        public string ContentType;
        public int Width;
        public int Height;
        public int FileSize;
    }
}
