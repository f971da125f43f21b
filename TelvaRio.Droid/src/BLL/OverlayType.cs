namespace TelvaRio.Droid.BLL
{

    /// <summary>
    /// To controll the Overlay decision point.
    /// </summary>
    public enum OverlayType
    {
        Web = 0,
        FileUpload = 1
    }
}
