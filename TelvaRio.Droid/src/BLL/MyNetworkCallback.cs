/*
 * Tracks network changes reported by the system. It records on the shared HouseKeeper whether
 * internet is available and, when a network appears, starts any uploads that were waiting for it.
 */
using Android.Net;
using TelvaRio.Droid.Fragements;
using TelvaRio.Droid.BLL;
using CommonServiceLocator;

namespace TelvaRio.Droid.BLL
{
    public class MyNetworkCallback : ConnectivityManager.NetworkCallback
    {
        private HouseKeeper _hk;

        /// <summary>
        /// Resolved through the service locator on first use and then cached in _hk.
        /// </summary>
        protected HouseKeeper Hk => _hk ?? (_hk = CommonServiceLocator.ServiceLocator.Current.GetInstance<HouseKeeper>());
        

        public override void OnLost(Network network)
        {
            Hk.HasInternet = false;
            base.OnLost(network);
        }

        public override void OnAvailable(Network network)
        {
            Hk.HasInternet = true;
            base.OnAvailable(network);
            // HasInternet is set to true before this runs, so the upload code sees the network as
            // available.
            Hk.StartPendingUpload();
        }
    }
}
