/*
 * Print finishing choices, with defaults applied by the constructor.
 */
namespace TelvaRio.Adaptor.Model
{
    public class PrintJobFinishingOptions
    {
        #region Constructors

        public PrintJobFinishingOptions()
        {
            // A new instance starts as duplex, mono, one page per side, one copy and Letter size.
            Duplex = true;
            Mono = true;
            PagesPerSide = 1;
            Copies = 1;
            DefaultPageSize = "Letter";
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Properties are nullable, so a caller can set any of them to null after construction.
        /// </summary>
        public bool? Duplex { get; set; }
        public bool? Mono { get; set; }
        public int? PagesPerSide { get; set; }
        public int? Copies { get; set; }
        public string DefaultPageSize { get; set; }

        #endregion
    }
}
