/*
 * Shows a two-item popup menu: the first item hides the popup, and the second logs out through
 * HouseKeeper.
 */
using Android.Widget;
using TelvaRio.Droid.BLL;

namespace TelvaRio.Droid.Fragements
{
    public class LogoutPopupFragment : BaseFragment
    {
        public LogoutPopupFragment() : base(Resource.Layout.FragmentLogoutPopup)
        {
        }

        protected override void CreateViewItems()
        {
            // Marks every touch on the popup's root view as handled, so the touch is consumed
            // there.
            MContentView.Touch += (sender, args) => { args.Handled = true; };

            Utility.SetupTextView(this, Resource.Id.TextTitle1, () => Hk.AssignTask(UiEvent.HidePopupMenu));

            Utility.SetupTextView(this, Resource.Id.TextTitle2, () => Hk.Logout());
        }
    }
}
