/*
 * Draws the overlay that covers the screen while work is in progress. It has a translucent or
 * solid background, a progress bar, an optional title and a popup with a cancel item. Callers
 * switch these parts through the public methods, which need CreateViewItems to have found the
 * views first. CreateViewItems ends with HideLoading, so the overlay starts with only the
 * translucent background showing.
 */
using Android.Widget;

namespace TelvaRio.Droid.Fragements
{
    public class OverlayFragment : BaseFragment
    {
        private RelativeLayout _mOverlayerBg;
        private ProgressBar _mOverlayerProgressBar;
        private TextView _mTitle;
        private LinearLayout _popup;

        public OverlayFragment() : base(Resource.Layout.FragmentOverlay)
        {
        }

        public void HideLoading()
        {
            // Also resets the background alpha to 0.6, so a solid fill set through SetBgFill does
            // not carry over.
            _mOverlayerBg.Alpha = 0.6f;
            _mOverlayerProgressBar.Visibility = Android.Views.ViewStates.Gone;
            _mTitle.Visibility = Android.Views.ViewStates.Gone;
            _popup.Visibility = Android.Views.ViewStates.Gone;
        }

        public void HideMessage()
        {
            _mTitle.Text = "";
            _mTitle.Visibility = Android.Views.ViewStates.Gone;
            _popup.Visibility = Android.Views.ViewStates.Gone;
            MContentView.Invalidate();
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);
            if (!hidden)
            {
                // Hides the keyboard each time the overlay becomes visible, using the content view
                // as the target.
                HideKeyboard(null);
            }
        }

        public void SetBgFill(bool solidBg)
        {
            if (solidBg)
            {
                _mOverlayerBg.Alpha = 1;
            }
            else
            {
                _mOverlayerBg.Alpha = 0.6f;
            }
        }

        public void ShowHideCancelButton(bool show)
        {
            if (show)
            {
                _popup.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                _popup.Visibility = Android.Views.ViewStates.Gone;
            }
        }

        /// <summary>
        /// A title such as "Uploading" is shown. An empty title clears any earlier title and also
        /// hides the cancel popup through HideMessage. The progress bar is made visible in both
        /// cases.
        /// </summary>
        public void ShowLoading(string title = "")
        {
            if (!string.IsNullOrEmpty(title))
            {
                if (_mTitle.Visibility != Android.Views.ViewStates.Visible)
                {
                    _mTitle.Visibility = Android.Views.ViewStates.Visible;
                }
                _mTitle.Text = title;
            }
            else
            {
                HideMessage();
            }

            if (_mOverlayerProgressBar.Visibility != Android.Views.ViewStates.Visible)
            {
                _mOverlayerProgressBar.Visibility = Android.Views.ViewStates.Visible;
            }
        }

        protected override void CreateViewItems()
        {
            _mOverlayerBg = FindViewById<RelativeLayout>(Resource.Id.OverLayerBg);
            _mOverlayerProgressBar = FindViewById<ProgressBar>(Resource.Id.OverLayerProgressBar);
            _mTitle = FindViewById<TextView>(Resource.Id.title);
            // The TextTitle1 item in the popup asks HouseKeeper to cancel the running request.
            Utility.SetupTextView(this, Resource.Id.TextTitle1, CancelUploadTask, false, false);
            _popup = FindViewById<LinearLayout>(Resource.Id.Popup);
            // Applies the mono font to the title on its own, in addition to the base font pass.
            Utility.ApplyFontMono(_mTitle);

            HideLoading();
        }


        private void CancelUploadTask()
        {
            Hk.TryCancelRequest();
        }
    }
}
