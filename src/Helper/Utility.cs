/*
 * Static helpers for a UWP app: one renders a XAML element into a timestamped PNG under a
 * "history" temp folder, two talk HTTP to a service, and the rest check connectivity, parse JSON
 * and shorten counts. Both HTTP helpers pass their URL through ServiceUrl first, so the
 * SERVICE_HOST environment variable redirects downloads and uploads alike. DownloadString blocks
 * and lets failures throw, while the capture and upload helpers swallow exceptions and report
 * failure as null or false.
 */
using System; 
using System.IO; 
using System.Linq; 
using System.Net.Http; 
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks; 
using Windows.Foundation;
using Windows.Graphics.Display; 
using Windows.Graphics.Imaging; 
using Windows.Storage; 
using Windows.Storage.Streams; 
using Windows.UI.Xaml; 
using Windows.UI.Xaml.Media.Imaging; 
using Newtonsoft.Json; 
using System.Net.NetworkInformation;

namespace TwinsOrNotRobot.Helper 
{
	public static class Utility 
	{
		/// <summary>
		/// Returns null instead of throwing on any failure, so callers must check the result before
		/// using the file.
		/// </summary>
		public static async Task<StorageFile> CaptureUIElementAsHistory(UIElement toRender) 
		{            
			try             
			{                 
				// encode image to png               
				RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap();                
				await renderTargetBitmap.RenderAsync(toRender);                 

				// RenderTargetBitmap hands back premultiplied BGRA8 pixels, which is why
				// SetPixelData below declares exactly that format and alpha mode.
				IBuffer buffer = await renderTargetBitmap.GetPixelsAsync();                
				
				var tempfolder = await ApplicationData.Current.TemporaryFolder.CreateFolderAsync("history", CreationCollisionOption.OpenIfExists);
				// "hh" is the 12-hour hour with no AM/PM marker, so a name can recur;
				// GenerateUniqueName then adds a suffix instead of overwriting the older capture.
				StorageFile file = await tempfolder.CreateFileAsync(DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss") + ".png", CreationCollisionOption.GenerateUniqueName);                 
				
				using (IRandomAccessStream randomAccessStream = await file.OpenAsync(FileAccessMode.ReadWrite))                 
				{                    
					var propertySet = new BitmapPropertySet();                    
					var filterOption = new BitmapTypedValue(PngFilterMode.Adaptive, PropertyType.UInt8);
					var interlaceOption = new BitmapTypedValue(true, PropertyType.Boolean);
					propertySet.Add("FilterOption", filterOption);
					propertySet.Add("InterlaceOption", interlaceOption);
					var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, randomAccessStream, propertySet);                    
					// DisplayInformation.GetForCurrentView needs a thread with a current view, so,
					// like RenderAsync above, this must run on the UI thread.
					encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, (uint)renderTargetBitmap.PixelWidth, (uint)renderTargetBitmap.PixelHeight, DisplayInformation.GetForCurrentView().LogicalDpi, DisplayInformation.GetForCurrentView().LogicalDpi, buffer.ToArray());                    
					await encoder.FlushAsync();                 
				}                 
				return file;             
			}             
			catch(Exception)             
			{                 
				return null;             
			}                  
		}

		public static bool IsNetworkAvailable() {
			return NetworkInterface.GetIsNetworkAvailable();
		}
		
		public static string DownloadString(string url) {

			// The response is buffered up to 100 KB (1024 * 100 = 102,400 bytes); a larger body
			// makes GetAsync fail, and that exception, like a timeout after 120 seconds, reaches
			// the caller.
			using var client = new HttpClient() {
				MaxResponseContentBufferSize = 1024 * 100,
				Timeout = TimeSpan.FromSeconds(120)
			};

			// Get the response.
			using HttpResponseMessage response = client.GetAsync(ServiceUrl(url)).GetAwaiter().GetResult();
			// A non-success status code throws HttpRequestException rather than returning the
			// error body.
			response.EnsureSuccessStatusCode();

			return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
		}

		public static async Task<bool> PostImageToService(string fileUploadUrl, Stream streamImageL, Stream streamImageR) {
			try {
				// At least one image is required; with both streams null no request is sent and
				// the result is false.
				if(streamImageL != null || streamImageR != null) {
					using var httpClient = new System.Net.Http.HttpClient();
					var culture = System.Globalization.CultureInfo.CurrentCulture;
					// Any culture whose English name contains "English", such as English (United
					// Kingdom), asks for en-US; every other culture, not only Chinese ones, asks
					// for zh-CN.
					if(culture.EnglishName.Contains("English")) {
						httpClient.DefaultRequestHeaders.AcceptLanguage.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("en-US"));
					} else {
						httpClient.DefaultRequestHeaders.AcceptLanguage.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("zh-CN"));
					}

					// Disposing this content at the end also disposes each StreamContent part and
					// with it the caller's stream, so the streams can't be reused after the call.
					using var content = new MultipartFormDataContent();

					if(streamImageL != null) {
						// Rewinds so the whole image is sent even if the caller just wrote to it;
						// a non-seekable stream throws here, which the catch turns into false.
						streamImageL.Position = 0;
						content.Add(new StreamContent(streamImageL), "uploadImgL", "uploadImgL.jpg");
					}

					if(streamImageR != null) {
						streamImageR.Position = 0;
						content.Add(new StreamContent(streamImageR), "uploadImgR", "uploadImgR.jpg");
					}

					using var httpResponse = await httpClient.PostAsync(ServiceUrl(fileUploadUrl), content);
					return httpResponse.IsSuccessStatusCode;
				}
				return false;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// With the SERVICE_HOST setting (such as http://127.0.0.1:5080), requests go to that host
		/// instead, with the same path and query.
		/// </summary>
		public static string ServiceUrl(string url) {
			var host = Environment.GetEnvironmentVariable("SERVICE_HOST");
			if(string.IsNullOrEmpty(host))
				return url;
			// new Uri throws if SERVICE_HOST is not an absolute URI; when it names no port, Port
			// is the scheme's default, so an http host without a port sends requests to port 80.
			var service = new Uri(host);
			return new UriBuilder(url) { Scheme = service.Scheme, Host = service.Host, Port = service.Port }.Uri.AbsoluteUri;
		}

		public static T DeserializeJson<T>(string json) {
			// Ignoring nulls leaves a property at its default when the JSON holds null for it,
			// instead of setting it to null.
			var jsonSetting = new JsonSerializerSettings {
				DateFormatHandling = DateFormatHandling.IsoDateFormat,
				NullValueHandling = NullValueHandling.Ignore
			};
			return JsonConvert.DeserializeObject<T>(json, jsonSetting);
		}

		public static string FormatNumberToKMB(long count) {
			if (count < 1000)
				return string.Format("{0}", count);

			// Each step divides by 1000 and tries the next unit: 1500 gives 1.5 and "  1.5K",
			// 2,500,000 gives 2.5 and "  2.5M"; PadLeft(5) only pads short numbers, so 1234 gives
			// "1.234K", and the decimal separator follows the current culture.
			var numd = count/1000.0;

			if (numd < 1000)
				return numd.ToString().PadLeft(5) + "K";

			numd = numd / 1000;
			if (numd < 1000)
				return numd.ToString().PadLeft(5) + "M";

			numd = numd / 1000;
			if (numd < 1000)
				return numd.ToString().PadLeft(5) + "B";

			// Counts of a thousand billion or more pass every unit check and yield null.
			return null;
		}
	}
}
