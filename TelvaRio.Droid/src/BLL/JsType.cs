/*
 * Names the script assets GetEmbedString loads; for example, PrintCenter maps to "printcenter.js".
 */
namespace TelvaRio.Droid.BLL
{
    public enum JsType
    {
        Default = 0,
        PrintCenter = 1,
        PayPal = 2,
        Cybersource = 3,
        PrintCenterFixActivity = 4,
        fixbug = 5
    }
}
