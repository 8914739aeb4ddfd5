// Plain stand-in of the WeChat SDK (MicroMsg.sdk): WeChat is not rebuilt. What would go to WeChat is
// printed by the device, and WeChat's answers come back as an activation of the app.
using System;
using System.Web;
using Device;
using Windows.ApplicationModel.Activation;

namespace MicroMsg.sdk
{
    public class WXException : Exception
    {
    }

    public abstract class WXBaseMessage
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public byte[] ThumbData { get; set; }
        internal abstract string Describe();
    }

    public class WXTextMessage : WXBaseMessage
    {
        public string Text { get; set; }
        internal override string Describe() => $"text \"{Title}\": \"{Text}\"";
    }

    public class WXImageMessage : WXBaseMessage
    {
        public byte[] ImageData { get; set; }
        internal override string Describe() => $"image \"{Title}\" \"{Description}\" ({ImageData?.Length ?? 0} bytes, thumbnail {ThumbData?.Length ?? 0} bytes)";
    }

    public static class SendMessageToWX
    {
        public class Req
        {
            public const int WXSceneSession = 0;
            public Req(WXBaseMessage message, int scene) { Message = message; Scene = scene; }
            internal WXBaseMessage Message { get; }
            internal int Scene { get; }
        }

        public class Resp
        {
            internal Resp(int errCode) { ErrCode = errCode; }
            public int ErrCode { get; }
        }
    }

    public static class GetMessageFromWX
    {
        public class Req
        {
            internal Req(string transaction, string username) { Transaction = transaction; Username = username; }
            public string Transaction { get; }
            public string Username { get; }
        }

        public class Resp
        {
            public Resp(string transaction, string username, WXBaseMessage message) { Transaction = transaction; Message = message; }
            internal string Transaction { get; }
            internal WXBaseMessage Message { get; }
        }
    }

    public static class SendPay { public class Resp { } }
    public static class ShowMessageFromWX { public class Req { } }

    public interface IWXAPI
    {
        void SendReq(SendMessageToWX.Req request, string target);
        void SendResp(GetMessageFromWX.Resp response, string target);
    }

    public static class WXAPIFactory
    {
        public static IWXAPI CreateWXAPI(string appId) => new WXAPI();

        private class WXAPI : IWXAPI
        {
            /// <summary>WeChat answers through the app's activation: success when there was something to send.</summary>
            public void SendReq(SendMessageToWX.Req request, string target)
            {
                Handset.Current.Say($"wechat: send {request.Message.Describe()} to scene {request.Scene}");
                bool sent = request.Message is WXImageMessage image ? image.ImageData != null : request.Message != null;
                Handset.Current.Activate(new ProtocolActivatedEventArgs(new Uri("wechat:SendMessageToWX?errCode=" + (sent ? 0 : -1))));
            }

            public void SendResp(GetMessageFromWX.Resp response, string target) =>
                Handset.Current.Say($"wechat: reply to {response.Transaction}: {response.Message.Describe()}");
        }
    }

    /// <summary>Receives WeChat's requests and answers; the app subclasses it.</summary>
    public abstract class WXEntryBasePage
    {
        public virtual void On_GetMessageFromWX_Request(GetMessageFromWX.Req request) { }
        public virtual void On_SendMessageToWX_Response(SendMessageToWX.Resp response) { }
        public virtual void On_SendPay_Response(SendPay.Resp response) { }
        public virtual void On_ShowMessageFromWX_Request(ShowMessageFromWX.Req request) { }

        /// <summary>Hands WeChat's activation of the app to the On_* method for it.</summary>
        public void Handle(ProtocolActivatedEventArgs args)
        {
            if (args.Uri.Scheme != "wechat") return;
            var query = HttpUtility.ParseQueryString(args.Uri.Query);
            if (args.Uri.AbsolutePath == "GetMessageFromWX") On_GetMessageFromWX_Request(new GetMessageFromWX.Req(query["transaction"], query["username"]));
            if (args.Uri.AbsolutePath == "SendMessageToWX") On_SendMessageToWX_Response(new SendMessageToWX.Resp(int.Parse(query["errCode"])));
        }
    }
}
