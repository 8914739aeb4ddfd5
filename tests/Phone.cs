using Device;
using Microsoft.AspNetCore.Builder;
using StbImageWriteSharp;
using TwinsOrNotRobot;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The stand-in services in the test's own process, with the images it draws.</summary>
public sealed class Services : IDisposable
{
    public readonly string Folder = Directory.CreateTempSubdirectory("phone-test").FullName;
    private readonly WebApplication server;

    public Services()
    {
        Directory.CreateDirectory(Path.Combine(Folder, "search"));
        for (int i = 0; i < 12; i++) Draw("search/cat" + i.ToString("00") + ".png", 160, 120, false, (40, 20, 60, false));
        Draw("search/dogs.png", 160, 120, false, (10, 20, 50, false), (90, 20, 50, false));
        Draw("one.png", 400, 300, true, (100, 80, 120, false));
        Draw("small.png", 200, 150, false, (50, 40, 60, false));
        Draw("two.png", 400, 300, true, (40, 80, 100, false), (240, 90, 100, false));
        Draw("none.png", 400, 300, true);
        Draw("ring.png", 200, 150, false, (50, 40, 60, true));
        server = Server.Start(new[] { "--port", "0", "--images", Path.Combine(Folder, "search"), "--uploads", Path.Combine(Folder, "uploads"), "--likes", "1500", "--tweets", "20" });
        Url = server.Urls.First();
        Environment.SetEnvironmentVariable("SERVICE_HOST", Url);
        Environment.SetEnvironmentVariable("PHONE_DATA", Path.Combine(Folder, "phone"));
    }

    public string Url { get; }
    public string this[string name] => Path.Combine(Folder, name);

    /// <summary>A light image (noisy, so that its PNG is over 30 KB) with a dark square face, light eyes, at each
    /// (left, top, size), or only its dark outline.</summary>
    private void Draw(string name, int w, int h, bool noise, params (int L, int T, int S, bool Ring)[] faces)
    {
        var random = new Random(1);
        var pixels = new byte[w * h * 3];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                int v = 230 + (noise ? random.Next(26) : 0);
                foreach (var (l, t, s, ring) in faces)
                    if (x >= l && x < l + s && y >= t && y < t + s)
                        v = ring ? (x < l + 3 || y < t + 3 || x >= l + s - 3 || y >= t + s - 3 ? 30 : 240)
                            : (y - t) * 20 / s is >= 5 and < 9 && (x - l) * 10 / s is 2 or 3 or 6 or 7 ? 240 : 30;
                pixels[(y * w + x) * 3] = pixels[(y * w + x) * 3 + 1] = pixels[(y * w + x) * 3 + 2] = (byte)v;
            }
        using var file = File.Create(this[name]);
        new ImageWriter().WritePng(pixels, w, h, ColorComponents.RedGreenBlue, file);
    }

    public void Dispose()
    {
        server.StopAsync().Wait();
        Directory.Delete(Folder, true);
    }
}

/// <summary>Each test starts the app through App on the stand-in phone, as the device does.</summary>
public abstract class PhoneTest : IClassFixture<Services>, IDisposable
{
    protected readonly Services services;
    protected readonly Handset phone;

    protected PhoneTest(Services services, string culture = "en-US")
    {
        this.services = services;
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo(culture);
        Environment.SetEnvironmentVariable("SERVICE_HOST", services.Url);
        App.faceLeft = App.faceRight = null; // as in a new process
        phone = Handset.Start(() => new App());
    }

    /// <summary>Runs the commands and returns what the last one printed.</summary>
    protected string Do(params string[] commands) => commands.Select(phone.Do).ToList().Last();

    protected string Pick(string tap, string image) => Do(tap, "pick " + services[image]);

    /// <summary>Compares two photos from the phone and returns what ResultPage showed.</summary>
    protected string Compare()
    {
        Pick("tap AddFromPhoto", "one.png");
        return Pick("tap AddFromPhoto", "small.png");
    }

    public void Dispose() => phone.Stop();
}
