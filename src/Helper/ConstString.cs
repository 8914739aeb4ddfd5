/*
 * Compile-time WeChat settings: a comma-separated permission scope list, the app ID and the app
 * secret.
 */
namespace TwinsOrNotRobot.Helper
{
    public class ConstString
    {
        public const string SCOPE = "snsapi_userinfo,snsapi_friend,snsnapi_message,snsapi_contact";
        public const string APPID = "YOUR_WECHAT_APP_ID";
        public const string SECRET = "YOUR_WECHAT_APP_SECRET";
    }

}
