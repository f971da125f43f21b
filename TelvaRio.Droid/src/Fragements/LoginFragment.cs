/*
 * Collects a username and password and asks HouseKeeper to validate them. A back link returns to
 * the domain form. FormDefaultAction shakes the form when the username is empty. Otherwise it
 * shows loading in place of the login button and passes three callbacks to ValidateCredential.
 */
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using TelvaRio.Adaptor.Exceptions;

namespace TelvaRio.Droid.Fragements
{
    public class LoginFragment : BaseFormFragment
    {
        private EditText _mPasswordEditText;
        private EditText _mUsernameEditText;
        private TextView _mLoginButton;

        public LoginFragment() : base(Resource.Layout.FragmentLogin, Resource.Id.TitleText, Resource.Id.LoginErrorMessage)
        {
        }

        protected override void CreateViewItems()
        {
            _mUsernameEditText = SetupEditText(Resource.Id.UsernameEdit);
            _mUsernameEditText.NextFocusDownId = (Resource.Id.PasswordEdit);
            _mPasswordEditText = SetupEditText(Resource.Id.PasswordEdit, GetString(Resource.String.YourPassword), ImeAction.Go);
            _mPasswordEditText.NextFocusDownId = (Resource.Id.LoginButton);
            _mLoginButton = Utility.SetupTextView(this, Resource.Id.LoginButton, FormDefaultAction);
            Utility.SetupTextView(this, Resource.Id.BackButton, SwitchToDomain, true);
        }

        protected override void FormDefaultAction()
        {
            // Only the username is checked here; an empty password is still sent.
            if (string.IsNullOrEmpty(_mUsernameEditText.Text))
            {
                ShakeMe();
                return;
            }
            ShowLoading(_mLoginButton);
            // The first callback hides loading and clears the password. The second shows the
            // error, then shakes the form; the message is empty for ExpectedInvailidateCredential
            // and is the exception's message for any other type. The third callback clears the
            // username.
            Hk.ValidateCredential(_mUsernameEditText.Text, _mPasswordEditText.Text, () =>
            {
                HideLoading();
                _mPasswordEditText.Text = "";
            }, m =>
            {
                var message = string.Empty;
                if (!(m is ExpectedInvailidateCredential))
                {
                    message = m.Message;
                }
                ShowError(message);
                ShakeMe();
            }, () => { _mUsernameEditText.Text = ""; });

            HideKeyboard();
        }

        private void SwitchToDomain()
        {
            // Clears any error that is shown before asking HouseKeeper to switch to the domain
            // form.
            HideErrorMessage();
            Hk.AssignTask(BLL.UiEvent.ChangeToDomain);
        }

        public override void HideLoading()
        {
            base.HideLoading();
            // Shows again the login button that was passed to ShowLoading.
            _mLoginButton.Visibility = ViewStates.Visible;
        }
    }
}
