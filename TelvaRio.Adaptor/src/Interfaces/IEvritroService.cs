/*
 * Contract for the calls the client makes to the server: logon, logoff, domain validation, syncing
 * settings and text into the profile, document upload, and cancelling a request.
 */
using System;
using System.Threading.Tasks;
using TelvaRio.Adaptor.Model;
using System.Threading;

namespace TelvaRio.Adaptor.Interfaces
{
    public interface IEvritroService
    {
        #region Public Methods

        /// <summary>
        /// Each default is a path relative to the server endpoint; callers may pass another.
        /// </summary>
        Task<bool> Logon(string userName, string password, string endPointRelativePath = "/EvritroAPI/logon?KeepMeLoggedIn=yes");
        void Logoff();
        Task<bool> ValidateDomain(string domainName, int portNumber, string endPointRelativePath = "/myprintcenter");
        Task<bool> SyncServerSettingsToUserProfile(string endPointRelativePath = "/EvritroAPI/settings");
        Task<bool> SyncServerTextToUserProfile(string endPointRelativePath = "/EvritroAPI/client/text?jsVariable=TelvaRioCenterText");
        /// <summary>
        /// The upload default path contains a {0} placeholder, so it is a format string, not a
        /// final path.
        /// </summary>
        Task UploadDocument(byte[] fileContent, string fileName, PrintJobUploadFinishingOptions metaData,
            Action<long, long> progressCallback, CancellationToken canceltoken, string endPointRelativePath = "/EvritroAPI/{0}/printjobs");
        void TryCancelRequest();

        #endregion
    }
}
