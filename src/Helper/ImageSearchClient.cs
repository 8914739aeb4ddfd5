using System;
using System.Linq;
using System.Threading.Tasks;

namespace TwinsOrNotRobot.Helper
{
    /// <summary>
    /// Searches the web's images through the search service at the given address; it answers in the
    /// shape of <see cref="SearchResult"/>.
    /// </summary>
    public class ImageSearchClient
    {
        private readonly string searchUrl;

        public ImageSearchClient(string searchUrl)
        {
            this.searchUrl = searchUrl;
        }

        /// <summary>
        /// Throws when the service can't be reached or answers with an error.
        /// </summary>
        public Task<BingSearchResult[]> SearchImages(string query)
        {
            return Task.Run(() =>
            {
                var json = Utility.DownloadString(searchUrl + "&q=" + Uri.EscapeDataString(query));
                var result = Utility.DeserializeJson<SearchResult>(json);
                return result.SearchResponse.Image.Results.Select(r => new BingSearchResult
                {
                    MainImageUrl = r.MediaUrl,
                    ScrollImageUrl = r.Thumbnail.Url,
                    OriginImageUrl = r.DisplayUrl,
                    HostPageUrl = r.Url
                }).ToArray();
            });
        }
    }

    public class BingSearchResult
    {
        /// <summary>The full image.</summary>
        public string MainImageUrl;

        /// <summary>Its thumbnail, shown in the strip.</summary>
        public string ScrollImageUrl;

        /// <summary>Where it is shown, without scheme, such as "example.com/photos/1.jpg".</summary>
        public string OriginImageUrl;

        /// <summary>The page that holds it.</summary>
        public string HostPageUrl;
    }
}
