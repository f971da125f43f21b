/*
 * Collects a server host and port and asks HouseKeeper to validate that domain. CreateViewItems
 * builds the form and fills it from the stored domain. The connect button runs FormDefaultAction,
 * which first checks connectivity. It then shows a loading state in place of the button and
 * reports failures as an error message with a shake.
 */
using Android.Widget;
using TelvaRio.Adaptor.Exceptions;

namespace TelvaRio.Droid.Fragements
{
    public class DomainFragment : BaseFormFragment
    {
        private EditText _mHostEditText;
        
        private TextView _mConnectButton;
        private EditText _mHostPortEditText;

        public DomainFragment() : base(Resource.Layout.FragmentDomain, Resource.Id.Title, Resource.Id.ErrorMessage)
        {
        }

        protected override void CreateViewItems()
        {
           _mHostEditText = SetupEditText(Resource.Id.DomainEditText, GetString(Resource.String.DomainPlaceHolder), Android.Views.InputMethods.ImeAction.Go);
            _mHostEditText.NextFocusDownId = (Resource.Id.ConnectButton);
            _mHostPortEditText = SetupEditText(Resource.Id.DomainPort, GetString(Resource.String.DomainPlaceHolder), Android.Views.InputMethods.ImeAction.Go);
            _mHostPortEditText.NextFocusDownId = (Resource.Id.ConnectButton);
            _mConnectButton = Utility.SetupTextView(this, Resource.Id.ConnectButton, FormDefaultAction);
            FillViewData();
        }

        protected override void FormDefaultAction()
        {
            // Without internet, the action stops here and shows the disconnected message; no
            // validation is attempted.
            if (!Hk.HasInternet)
            {
                ShowError(new ExpectedNetworkDisconnected().Message);
                ShakeMe();
                return;
            }

            ShowLoading(_mConnectButton);
            int port;
            // A port that does not parse, such as empty text or "80a", becomes -1; "8080" becomes
            // 8080.
            if (!int.TryParse(_mHostPortEditText.Text, out port))
            {
                port = -1;
            }
            // The host is trimmed before sending. HideLoading and an error handler are passed to
            // ValidateDomain; the handler shows the exception's message and shakes the form.
            Hk.ValidateDomain(_mHostEditText.Text.Trim(), port, HideLoading, m =>
            {
                ShowError(m.Message);
                ShakeMe();
            });
            HideKeyboard();
        }

        private void FillViewData()
        {
            if (!string.IsNullOrEmpty(Hk.DomainName))
            {
                _mHostEditText.Text = Hk.DomainName;
            }
            // The port field is filled from DomainPort only when a domain name is stored, which is
            // the same check used for the host field.
            if (!string.IsNullOrEmpty(Hk.DomainName))
            {
                _mHostPortEditText.Text = Hk.DomainPort.ToString();
            }
        }

        public override void HideLoading()
        {
            base.HideLoading();
            // Shows again the connect button that was passed to ShowLoading.
            _mConnectButton.Visibility = Android.Views.ViewStates.Visible;
        }
    }
}
