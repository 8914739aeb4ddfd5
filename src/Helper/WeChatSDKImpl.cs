/*
 * Handles callbacks from the WeChat app when it opens this app or finishes a share. A message
 * request is kept in a static field and answered at once with a fixed text message, a share result
 * is shown to the user in a dialog, and the pay and show-message callbacks do nothing.
 */
using MicroMsg.sdk;
using Windows.UI.Popups;

namespace TwinsOrNotRobot.Helper
{
    class WeChatSDKImpl : WXEntryBasePage
    {
        /// <summary>
        /// Shared across instances and replaced by each non-null request, so it holds only the most
        /// recent one.
        /// </summary>
        internal static GetMessageFromWX.Req lastRequest;

        /// <summary>
        /// 覆盖父类方法，该方法是`微信`向第三方应用发送请求的处理逻辑。
        /// 触摸链接打开第三方应用后会触发.
        /// </summary>
        /// <param name="request">微信传出的请求</param>
        public override void On_GetMessageFromWX_Request(GetMessageFromWX.Req request)
        {
            if (request != null)
            {
                lastRequest = request;
                WXBaseMessage message = new WXTextMessage
                {
                    Title = "text",
                    ThumbData = null,
                    Text = "this is a text"
                };

                // SDK failures raise WXException, which is swallowed here, so a failed reply is
                // not reported anywhere.
                try
                {
                    // Passes back the request's transaction and username so WeChat can pair this
                    // reply with its request.
                    GetMessageFromWX.Resp response = new GetMessageFromWX.Resp(lastRequest.Transaction,
                        lastRequest.Username, message);
                    IWXAPI api = WXAPIFactory.CreateWXAPI(ConstString.APPID);
                    api.SendResp(response, "wechat");
                }
                catch (WXException)
                {
                }
            }
        }

        /// <summary>
        /// 覆盖父类方法，该方法是`微信`分享完成第三方应用后会执行的逻辑。
        /// </summary>
        /// <param name="response"></param>
        public override void On_SendMessageToWX_Response(SendMessageToWX.Resp response)
        {
            MessageDialog msg = null;
            // ErrCode 0 means the share went through; any other code shows the failure dialog.
            if (response.ErrCode == 0)
            {
                msg = new MessageDialog("分享成功");
            }
            else { msg = new MessageDialog("分享失败"); }
            // The dialog is shown without awaiting, so this callback returns before the user
            // dismisses it.
            msg.ShowAsync();
        }

        public override void On_SendPay_Response(SendPay.Resp response)
        {
        }
        public override void On_ShowMessageFromWX_Request(ShowMessageFromWX.Req request)
        {
        }
    }
}
