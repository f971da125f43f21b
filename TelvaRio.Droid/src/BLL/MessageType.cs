/*
 * Kinds of message that ShowOverLayerMessage maps to an error title and text.
 */
namespace TelvaRio.Droid.BLL
{
    public enum MessageType
    {
        ConnectingTimout,
        NetworkError,
        PaymentGatementTimeout,//For paypal
        UnknownError
    }
}
