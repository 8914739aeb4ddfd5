using Windows.ApplicationModel.Activation;

namespace TwinsOrNotRobot
{
    /// <summary>
    /// A page that goes on after the web sign-in it started.
    /// </summary>
    interface IWebAuthenticationContinuable
    {
        void ContinueWebAuthentication(WebAuthenticationBrokerContinuationEventArgs args);
    }
}
