/*
 * Describes the client device and application and turns them into a user agent string.
 */
namespace TelvaRio.Adaptor.Interfaces
{
    public interface IUserAgentInfo
    {
        #region Public Properties

        string PlatformVersion { get; }

        string Model { get; }

        string Application { get; }

        string ApplicationVersion { get; }

        Platform Platform { get; }

        #endregion

        #region Public Methods

        string ToUserAgentString();

        #endregion
    }

    /// <summary>
    /// Values are explicit, so Android is 0 and iOS is 1 wherever the number is stored or sent.
    /// </summary>
    public enum Platform
    {
        Android = 0,
        iOS = 1
    }
}
