/*
 * Wrapper that carries finishing options as upload metadata.
 */
namespace TelvaRio.Adaptor.Model
{
    public class PrintJobUploadFinishingOptions
    {
        #region Public Properties

        public PrintJobFinishingOptions FinishingOptions { get; set; }

        #endregion
    }
}
