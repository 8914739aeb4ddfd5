// Stand-in for the phone platform's storage, streams, pickers and bitmap encoder: real files under
// the device's data folder and the app's output folder. Not the real runtime.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Device;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum FileAccessMode { ReadWrite }
    public enum CreationCollisionOption { GenerateUniqueName, OpenIfExists }
    public enum NameCollisionOption { GenerateUniqueName }

    public sealed class StorageFile
    {
        internal StorageFile(string path) { Path = global::System.IO.Path.GetFullPath(path); }
        public string Path { get; }
        public string Name => global::System.IO.Path.GetFileName(Path);

        public static IAsyncOperation<StorageFile> GetFileFromApplicationUriAsync(Uri uri)
        {
            var path = global::System.IO.Path.Combine(AppContext.BaseDirectory, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
            if (!File.Exists(path)) throw new FileNotFoundException("Not found in the app package.", path);
            return Async.Done(new StorageFile(path));
        }

        /// <summary>
        /// The mode is ignored: the file is always opened for both reading and writing, and it is
        /// created if it is missing.
        /// </summary>
        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode mode) =>
            Async.Done<IRandomAccessStream>(new RandomAccessStream(new FileStream(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite)));

        public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync() =>
            Async.Done<IRandomAccessStreamWithContentType>(new RandomAccessStream(File.OpenRead(Path)));

        public IAsyncOperation<StorageFile> CopyAsync(StorageFolder folder, string name, NameCollisionOption option)
        {
            var target = StorageFolder.Target(folder.Path, name, option == NameCollisionOption.GenerateUniqueName);
            File.Copy(Path, target, true);
            return Async.Done(new StorageFile(target));
        }
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path) { Path = path; Directory.CreateDirectory(path); }
        public string Path { get; }

        public IAsyncOperation<StorageFolder> CreateFolderAsync(string name, CreationCollisionOption option) =>
            Async.Done(new StorageFolder(Target(Path, name, option == CreationCollisionOption.GenerateUniqueName)));

        public IAsyncOperation<StorageFile> CreateFileAsync(string name, CreationCollisionOption option)
        {
            var path = Target(Path, name, option == CreationCollisionOption.GenerateUniqueName);
            if (!File.Exists(path)) File.WriteAllBytes(path, new byte[0]);
            return Async.Done(new StorageFile(path));
        }

        internal static string Target(string folder, string name, bool unique)
        {
            var path = global::System.IO.Path.Combine(folder, name);
            for (int i = 2; unique && (File.Exists(path) || Directory.Exists(path)); i++)
                path = global::System.IO.Path.Combine(folder, global::System.IO.Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + global::System.IO.Path.GetExtension(name));
            return path;
        }
    }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();
        public StorageFolder TemporaryFolder => new StorageFolder(global::System.IO.Path.Combine(Handset.DataFolder, "TempState"));
    }

    public static class KnownFolders
    {
        public static StorageFolder SavedPictures => new StorageFolder(global::System.IO.Path.Combine(Handset.DataFolder, "Pictures", "Saved Pictures"));
    }

    public static class FileIO
    {
        public static IAsyncOperation<IBuffer> ReadBufferAsync(StorageFile file) => Async.Done<IBuffer>(new Streams.Buffer(File.ReadAllBytes(file.Path)));
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer { uint Length { get; } }

    internal sealed class Buffer : IBuffer
    {
        public Buffer(byte[] data) { Data = data; }
        public byte[] Data { get; }
        public uint Length => (uint)Data.Length;
    }

    public interface IRandomAccessStream : IDisposable { }
    public interface IRandomAccessStreamWithContentType : IRandomAccessStream { }

    public class RandomAccessStream : IRandomAccessStreamWithContentType
    {
        internal RandomAccessStream(Stream stream) { Stream = stream; }
        internal Stream Stream { get; }
        public void Dispose() => Stream.Dispose();
    }

    public sealed class InMemoryRandomAccessStream : RandomAccessStream
    {
        public InMemoryRandomAccessStream() : base(new MemoryStream()) { }
    }

    public sealed class DataReader : IDisposable
    {
        private readonly byte[] data;
        private int position;
        private DataReader(byte[] data) { this.data = data; }
        public static DataReader FromBuffer(IBuffer buffer) => new DataReader(((Buffer)buffer).Data);
        public void ReadBytes(byte[] value) { Array.Copy(data, position, value, 0, value.Length); position += value.Length; }
        public void Dispose() { }
    }
}

namespace Windows.Storage.Pickers
{
    public enum PickerLocationId { PicturesLibrary }
    public enum PickerViewMode { List, Thumbnail }

    public sealed class FileOpenPicker
    {
        public PickerLocationId SuggestedStartLocation { get; set; }
        public PickerViewMode ViewMode { get; set; }
        public IList<string> FileTypeFilter { get; } = new List<string>();

        /// <summary>Opens the phone's picker; the device's "pick" command continues the app with the file.</summary>
        public void PickSingleFileAndContinue() => Handset.Current.OpenPicker(FileTypeFilter);
    }
}

namespace Windows.Graphics.Display
{
    public sealed class DisplayInformation
    {
        public static DisplayInformation GetForCurrentView() => new DisplayInformation();
        /// <summary>
        /// This stub always gives 96, while the platform reports the display's actual logical DPI.
        /// </summary>
        public float LogicalDpi => 96;
    }
}

namespace Windows.Graphics.Imaging
{
    public enum PngFilterMode { Adaptive = 6 }
    public enum BitmapPixelFormat { Bgra8 = 87 }
    public enum BitmapAlphaMode { Premultiplied }

    public sealed class BitmapTypedValue
    {
        public BitmapTypedValue(object value, PropertyType type) { Value = value; Type = type; }
        public object Value { get; }
        public PropertyType Type { get; }
    }

    public sealed class BitmapPropertySet : Dictionary<string, BitmapTypedValue> { }

    /// <summary>Writes a real PNG of the pixels it is given (BGRA8).</summary>
    public sealed class BitmapEncoder
    {
        public static Guid PngEncoderId { get; } = new Guid("6b7347dc-d1a8-4dd2-8b4d-e8bc48f8a3a0");
        private Stream stream;
        private byte[] rgba;
        private int width, height;

        /// <summary>
        /// The encoder ID and the properties are ignored, so this encoder always writes PNG. The
        /// platform chooses the format from the ID and applies the properties.
        /// </summary>
        public static IAsyncOperation<BitmapEncoder> CreateAsync(Guid encoderId, IRandomAccessStream stream, BitmapPropertySet properties) =>
            Async.Done(new BitmapEncoder { stream = stream.AsStream() });

        /// <summary>
        /// The pixel format, alpha mode and DPI are ignored. The pixels are always read as BGRA8
        /// and written without DPI, whereas the platform follows the format it is given and stores
        /// the DPI in the image.
        /// </summary>
        public void SetPixelData(BitmapPixelFormat format, BitmapAlphaMode alpha, uint width, uint height, double dpiX, double dpiY, byte[] pixels)
        {
            this.width = (int)width;
            this.height = (int)height;
            rgba = (byte[])pixels.Clone();
            for (int i = 0; i + 3 < rgba.Length; i += 4) (rgba[i], rgba[i + 2]) = (rgba[i + 2], rgba[i]);
        }

        public IAsyncAction FlushAsync()
        {
            stream.SetLength(0);
            new StbImageWriteSharp.ImageWriter().WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            stream.Flush();
            return Async.Done(true);
        }
    }
}
