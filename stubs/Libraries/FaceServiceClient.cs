// Working replacement of the face service's client library (Microsoft.ProjectOxford.Face), written
// from the app's calls: real HTTP and JSON to the face service, with the key in a header.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.ProjectOxford.Face.Contract;
using Newtonsoft.Json;

namespace Microsoft.ProjectOxford.Face
{
    public class FaceServiceClient
    {
        private const string ServiceUrl = "https://face.example/face/v0/";
        private readonly string subscriptionKey;

        public FaceServiceClient(string subscriptionKey)
        {
            this.subscriptionKey = subscriptionKey;
        }

        public Task<Contract.Face[]> DetectAsync(Stream imageStream, bool analyzesFaceLandmarks = false, bool analyzesAge = false, bool analyzesGender = false, bool analyzesHeadPose = false)
        {
            var content = new StreamContent(imageStream);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            return Send<Contract.Face[]>(DetectPath(analyzesFaceLandmarks, analyzesAge, analyzesGender, analyzesHeadPose), content);
        }

        public Task<Contract.Face[]> DetectAsync(string url, bool analyzesFaceLandmarks = false, bool analyzesAge = false, bool analyzesGender = false, bool analyzesHeadPose = false) =>
            Send<Contract.Face[]>(DetectPath(analyzesFaceLandmarks, analyzesAge, analyzesGender, analyzesHeadPose), Json(new { url }));

        public Task<VerifyResult> VerifyAsync(Guid faceId1, Guid faceId2) => Send<VerifyResult>("verifications", Json(new { faceId1, faceId2 }));

        private static string DetectPath(bool landmarks, bool age, bool gender, bool headPose) =>
            $"detections?analyzesFaceLandmarks={landmarks}&analyzesAge={age}&analyzesGender={gender}&analyzesHeadPose={headPose}".ToLowerInvariant();

        private static HttpContent Json(object body) => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        /// <summary>Throws when the service can't be reached or answers with an error.</summary>
        private async Task<T> Send<T>(string path, HttpContent content)
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, Address(ServiceUrl + path)) { Content = content };
                request.Headers.Add("Subscription-Key", subscriptionKey);
                var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>With the SERVICE_HOST setting, the request goes to that host with the same path and query.</summary>
        private static string Address(string url)
        {
            var host = Environment.GetEnvironmentVariable("SERVICE_HOST");
            if (string.IsNullOrEmpty(host)) return url;
            var service = new Uri(host);
            return new UriBuilder(url) { Scheme = service.Scheme, Host = service.Host, Port = service.Port }.Uri.AbsoluteUri;
        }
    }
}

namespace Microsoft.ProjectOxford.Face.Contract
{
    public class Face
    {
        public Guid FaceId { get; set; }
        public FaceRectangle FaceRectangle { get; set; }
    }

    public class FaceRectangle
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class VerifyResult
    {
        public double Confidence { get; set; }
    }
}
