// Plain stand-in of the Weibo SDK (WeiboSDKForWinRT): Weibo's sign-in and server are not rebuilt.
// Sign-in goes through the phone's web sign-in (the device's "signin" or "back"); a post is printed.
using System;
using System.IO;
using System.Threading.Tasks;
using Device;
using Windows.Security.Authentication.Web;

namespace WeiboSDKForWinRT
{
    public static class SdkData
    {
        public static string AppKey { get; set; }
        public static string AppSecret { get; set; }
        public static string RedirectUri { get; set; }
    }

    public class SdkAuthError
    {
        public string errMessage;
    }

    public class SdkAuth2Res
    {
    }

    public delegate void LoginCallbackHandler(bool isSucess, SdkAuthError err, SdkAuth2Res response);

    public class ClientOAuth
    {
        /// <summary>No session is kept: every share signs in.</summary>
        public bool IsAuthorized => false;

        public event LoginCallbackHandler LoginCallback;

        /// <summary>Opens the sign-in page; the app is continued with its result (IWebAuthenticationContinuable).</summary>
        public void BeginOAuth() => WebAuthenticationBroker.AuthenticateAndContinue(
            new Uri("https://api.weibo.com/oauth2/authorize?client_id=" + Uri.EscapeDataString(SdkData.AppKey) + "&redirect_uri=" + Uri.EscapeDataString(SdkData.RedirectUri)),
            new Uri(SdkData.RedirectUri));

        public void continueAuth(WebAuthenticationResult result)
        {
            bool signedIn = result.ResponseStatus == WebAuthenticationStatus.Success && result.ResponseData.Contains("code=");
            LoginCallback?.Invoke(signedIn, signedIn ? null : new SdkAuthError { errMessage = result.ResponseStatus.ToString() }, signedIn ? new SdkAuth2Res() : null);
        }
    }

    public enum SdkRequestType { Write }

    public enum SdkErrCode { Errcode_Success, Errcode_NoPicture }

    public class SdkResponse
    {
        public SdkErrCode errCode;
        public string content;
    }

    public class CmdPostMsgWithPic
    {
        public string Status { get; set; }
        public string PicPath { get; set; }
    }

    public class SdkNetEngine
    {
        public Task<SdkResponse> RequestCmd(SdkRequestType type, CmdPostMsgWithPic cmd)
        {
            if (!File.Exists(cmd.PicPath))
                return Task.FromResult(new SdkResponse { errCode = SdkErrCode.Errcode_NoPicture, content = "no picture at " + cmd.PicPath });
            Handset.Current.Say($"weibo: post \"{cmd.Status}\" with {Path.GetFileName(cmd.PicPath)} ({new FileInfo(cmd.PicPath).Length} bytes)");
            return Task.FromResult(new SdkResponse { errCode = SdkErrCode.Errcode_Success, content = "" });
        }
    }
}
