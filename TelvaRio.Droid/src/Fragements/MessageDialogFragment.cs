/*
 * Shows a message dialog with a title, a message and up to two buttons, each described by a
 * MessageButton. CreateViewItems must run before Show, because Show writes to the views that
 * CreateViewItems looks up. Show can be called again for each new message; SetupButton replaces
 * each button's click handler so only the latest action stays attached.
 */
#region

using System;
using System.Collections.Generic;
using Android.Widget;
using TelvaRio.Droid.BLL;

#endregion

namespace TelvaRio.Droid.Fragements
{
    public class MessageDialogFragment : BaseFragment
    {
        private TextView _mbutton1;
        private TextView _mbutton2;
        private TextView _mMessage;
        private TextView _mTitle;
        /// <summary>
        /// Remembers the handler attached to each button so it can be removed when the dialog is
        /// shown again.
        /// </summary>
        private readonly Dictionary<TextView, EventHandler> _clickHandlers = new Dictionary<TextView, EventHandler>();
        
        public MessageDialogFragment() : base(Resource.Layout.FragmentMessageDialog)
        {
        }

        public void Show(string title, string message, MessageButton defaultButton, MessageButton secondButton)
        {
            _mTitle.Text = title;
            _mMessage.Text = message;

            SetupButton(_mbutton1, defaultButton);
            SetupButton(_mbutton2, secondButton);
        }

        protected override void CreateViewItems()
        {
            _mTitle = FindViewById<TextView>(Resource.Id.MessageTitle);
            _mMessage = FindViewById<TextView>(Resource.Id.Message);
            _mbutton1 = FindViewById<TextView>(Resource.Id.Button1);
            _mbutton2 = FindViewById<TextView>(Resource.Id.Button2);
            // Sets up the title text view without a click action.
            Utility.SetupTextView(this, Resource.Id.MessageTextTitle, null, true);
        }

        private void SetupButton(TextView button, MessageButton buttonInfo)
        {
            // The handler of the dialog shown before goes, so a button runs only the action of the
            // dialog on screen; every button hides the dialog before running its own action.
            if (_clickHandlers.TryGetValue(button, out var previous))
            {
                button.Click -= previous;
                _clickHandlers.Remove(button);
            }
            // A null MessageButton hides that button with Gone, so it leaves no empty slot. For
            // example, Show(t, m, ok, null) shows only the first button.
            if (buttonInfo != null)
            {
                button.Visibility = Android.Views.ViewStates.Visible;
                button.Text = buttonInfo.Title;
                EventHandler handler = (sender, args) =>
                {
                    Hk.HideMessageDialog();
                    // Action may be null; in that case the dialog is still hidden.
                    buttonInfo.Action?.Invoke();
                };
                button.Click += handler;
                _clickHandlers[button] = handler;
            }
            else
            {
                button.Visibility = Android.Views.ViewStates.Gone;
            }
        }
    }
}
