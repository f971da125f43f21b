/*
 * Provides the common base for the app's fragments. A subclass passes its layout id; OnCreateView
 * inflates that layout into MContentView, then calls the subclass's CreateViewItems and then
 * AfterCreateViewItems. When saved state exists and a view was already built, that view is
 * returned as it is. The base also tracks pause state and gives lazy access to the shared
 * HouseKeeper and to localized strings. It wraps showing and hiding the keyboard and plays short,
 * throttled click sounds.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using TelvaRio.Adaptor.Exceptions;
using TelvaRio.Adaptor.Interfaces;
using TelvaRio.Droid.BLL;
using System;
using System.Threading;

namespace TelvaRio.Droid.Fragements
{
    public abstract class BaseFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Layout resource id, left at 0 by the parameterless constructor.
        /// </summary>
        private readonly int _viewLayout;
        protected abstract void CreateViewItems();
        protected bool IsPaused { get; private set; }
        public Android.Views.View MContentView;
        /// <summary>
        /// Token source that HideKeyboard passes to Utility.FireActionOnce; ShowKeyboard cancels
        /// it.
        /// </summary>
        private CancellationTokenSource _hideKeybordTask;
        /// <summary>
        /// Time of the last button click sound, used to throttle ButtonClick sounds.
        /// </summary>
        private DateTime _lastClickSoundPlay = DateTime.Now;
        private HouseKeeper _hk;

        protected BaseFragment()
        {
        }

        protected BaseFragment(int viewLayout)
        {
            _viewLayout = viewLayout;
        }

        protected HouseKeeper Hk => _hk ?? (_hk = CommonServiceLocator.ServiceLocator.Current.GetInstance<HouseKeeper>());


        // If 'findViewById' be call after the view be destroyed will cause app crash
        public T FindViewById<T>(int viewId) where T : Android.Views.View
        {
            // MContentView stays null until OnCreateView has inflated the layout. Calls from
            // CreateViewItems therefore work, but earlier calls throw.
            if (MContentView == null)
            {
                throw new Exception("FragmentId is wrong");
            }
            return MContentView.FindViewById<T>(viewId);
        }


        public override void OnCreate(Bundle savedInstanceState)
        {
            //avoid crash after App resumed

            if (savedInstanceState != null)
            {
                // Because the bundle is emptied first, base.OnCreate receives no saved entries.
                savedInstanceState.Clear();
            }
            base.OnCreate(savedInstanceState);
            //disable State Save
            RetainInstance = false;
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            // Inflates when there is no saved state or no view yet. Otherwise the view already
            // built is returned, and CreateViewItems does not run again.
            if (savedInstanceState == null || MContentView == null)
            {
                MContentView = inflater.Inflate(_viewLayout, container, false);
                CreateViewItems();
                // Runs after CreateViewItems, so the font pass sees the views the subclass has
                // just set up.
                AfterCreateViewItems();
                return MContentView;
            }
            return MContentView;
        }

        public override void OnPause()
        {
            base.OnPause();
            IsPaused = true;
        }

        public override void OnResume()
        {
            base.OnResume();
            IsPaused = false;
        }

        protected virtual void AfterCreateViewItems()
        {
            // An override that does not call base skips this font pass over the content view.
            Utility.ApplyFont(Android.App.Application.Context, (ViewGroup)MContentView);
        }

        protected static string GetString(string key)
        {
            // Looks up the key through the IStringLocator registered in the service locator.
            return CommonServiceLocator.ServiceLocator.Current.GetInstance<IStringLocator>().GetString(key);
        }

        protected virtual void HideKeyboard(Android.Views.View view = null)
        {
            // The null check sits inside the action, so MContentView is read when the action runs,
            // not when it is queued.
            Utility.FireActionOnce(() =>
                {
                    if (view == null)
                    {
                        view = MContentView;
                    }
                    Utility.AppInputMethodManager.HideSoftInputFromWindow(view.WindowToken, 0);
                },
                500, ref _hideKeybordTask);
        }

        protected void PlaySound(MySoundEffect effect)
        {
            switch (effect)
            {
                case MySoundEffect.KeyboardClick:
                    Android.Media.AudioManager audioManager =
                        (Android.Media.AudioManager)Android.App.Application.Context.GetSystemService(global::Android.Content.Context.AudioService);
                    // Keyboard clicks are not throttled and play at volume 0.6.
                    audioManager.PlaySoundEffect(Android.Media.SoundEffect.KeypressStandard, 0.6f);
                return;
                case MySoundEffect.ButtonClick:
                    // Plays at most one click sound per 0.2 seconds. For example, if the last
                    // sound played at 10.0 s, a click at 10.15 s is skipped, while a click at 10.2
                    // s plays and resets the time. The sound is also skipped when View is null,
                    // that is, before the view exists or after it is destroyed.
                    if ((View != null) && (_lastClickSoundPlay.AddSeconds(0.2) <= DateTime.Now))
                    {
                        _lastClickSoundPlay = DateTime.Now;
                        View.PlaySoundEffect(SoundEffects.Click);
                    }
                return;
            }
        }

        protected void ShowKeyboard(Android.Views.View view)
        {
            // Cancels the source that HideKeyboard last passed to FireActionOnce, then forces the
            // keyboard up.
            if (_hideKeybordTask != null)
            {
                _hideKeybordTask.Cancel();
            }

            Utility.AppInputMethodManager.ShowSoftInput(view, Android.Views.InputMethods.ShowFlags.Forced);
        }

        protected enum MySoundEffect
        {
            KeyboardClick,
            ButtonClick
        }
    }
}
