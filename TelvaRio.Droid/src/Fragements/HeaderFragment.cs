/*
 * Builds the header bar. The logo, the QR icon and the status text each pass a UI event to
 * HouseKeeper: show the popup menu, open the QR scanner, or reload the web view. ReactView sets
 * the QR icon's visibility from AllowQRCodeScanner; it is public, so it can run again after
 * CreateViewItems.
 */
using Android.Widget;
using TelvaRio.Droid.BLL;

namespace TelvaRio.Droid.Fragements
{
    public class HeaderFragment : BaseFragment
    {
        public HeaderFragment() : base(Resource.Layout.FragmentHeader)
        {
        }

        protected override void CreateViewItems()
        {
            Utility.SetupTextView(this, Resource.Id.Logo, () => Hk.AssignTask(UiEvent.ShowPopUpMenu), true);

            var qrSubButton = FindViewById<ImageView>(Resource.Id.Qr);
            qrSubButton.Click += (sender, args) => { Hk.AssignTask(UiEvent.ShowQRCodeScanner); };
            Utility.SetupTextView(this, Resource.Id.StatusLeft, () => { Hk.AssignTask(UiEvent.ReloadWebView); }, false,
                true);

            ReactView();
        }

        public void ReactView()
        {
            var qrSubButton = FindViewById<ImageView>(Resource.Id.Qr);
            if (Hk.AllowQRCodeScanner)
            {
                qrSubButton.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                // Invisible rather than Gone, so the icon keeps its space in the layout.
                qrSubButton.Visibility = Android.Views.ViewStates.Invisible;
            }
        }
    }
}
