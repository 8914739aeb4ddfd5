// Stand-in for the phone platform's Windows.Foundation, its async operations and the System.* interop
// extensions that the app calls. Not the real runtime: plain types that let the app's code run here.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static bool operator ==(Size a, Size b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Size a, Size b) => !(a == b);
        public override bool Equals(object o) => o is Size s && s == this;
        public override int GetHashCode() => HashCode.Combine(Width, Height);
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public enum PropertyType { UInt8 = 1, Boolean = 11 }

    public interface IAsyncAction
    {
        TaskAwaiter GetAwaiter();
        void GetResults();
    }

    public interface IAsyncOperation<T>
    {
        TaskAwaiter<T> GetAwaiter();
        T GetResults();
    }

    /// <summary>Wraps a task as the platform's async action or operation.</summary>
    internal sealed class AsyncOp<T> : IAsyncAction, IAsyncOperation<T>
    {
        private readonly Task<T> task;
        public AsyncOp(Task<T> task) { this.task = task; }
        public TaskAwaiter<T> GetAwaiter() => task.GetAwaiter();
        TaskAwaiter IAsyncAction.GetAwaiter() => ((Task)task).GetAwaiter();
        void IAsyncAction.GetResults() => GetResults();

        /// <summary>As on the platform, the results can be read once the operation is done; reading them
        /// before is an error, on any thread.</summary>
        public T GetResults()
        {
            if (!task.IsCompleted)
                throw new InvalidOperationException("The operation has not completed.");
            return task.GetAwaiter().GetResult();
        }
    }

    internal static class Async
    {
        public static AsyncOp<T> From<T>(Task<T> task) => new AsyncOp<T>(task);
        public static AsyncOp<T> Done<T>(T value) => new AsyncOp<T>(Task.FromResult(value));
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStream(this IRandomAccessStream stream) => ((RandomAccessStream)stream).Stream;
        public static IRandomAccessStream AsRandomAccessStream(this Stream stream) => new RandomAccessStream(stream);
        public static Stream AsStream(this IBuffer buffer) => new MemoryStream(((global::Windows.Storage.Streams.Buffer)buffer).Data, true);
    }

    public static class WindowsRuntimeStorageExtensions
    {
        public static Task<Stream> OpenStreamForReadAsync(this StorageFile file) => Task.FromResult<Stream>(File.OpenRead(file.Path));
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static byte[] ToArray(this IBuffer buffer) => (byte[])((global::Windows.Storage.Streams.Buffer)buffer).Data.Clone();
    }
}
