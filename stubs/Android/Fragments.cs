// Stand-in for the Android support library's fragments (Android.Support.V4.App): fragments are added
// into the activity's container view, shown, hidden and taken through their lifecycle as on a phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    public class Fragment
    {
        public FragmentActivity Activity { get; internal set; }

        public Android.Content.Context Context => Activity;

        public bool IsAdded { get; internal set; }

        public bool IsHidden { get; internal set; }

        public string Tag { get; internal set; }

        public View View { get; internal set; }

        /// <summary>
        /// The value is stored but never read in this stub, whereas Android keeps such a fragment
        /// across a configuration change.
        /// </summary>
        public bool RetainInstance { get; set; }

        /// <summary>As on Android: added, not hidden, with its view on screen.</summary>
        public bool IsVisible => IsAdded && !IsHidden && View != null && View.Parent != null && View.Visibility == ViewStates.Visible;

        public string GetString(int resId) => Activity.GetString(resId);

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager _fragmentManager;

        public FragmentManager SupportFragmentManager => _fragmentManager ??= new FragmentManager(this);

        public virtual void OnAttachFragment(Fragment fragment)
        {
        }

        protected override void OnResume()
        {
            base.OnResume();
            foreach (var fragment in SupportFragmentManager.Added) fragment.OnResume();
        }

        protected override void OnPause()
        {
            foreach (var fragment in SupportFragmentManager.Added) fragment.OnPause();
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            foreach (var fragment in SupportFragmentManager.Added) fragment.OnDestroy();
            base.OnDestroy();
        }
    }

    public class FragmentManager
    {
        private readonly FragmentActivity _activity;
        private readonly List<Fragment> _added = new List<Fragment>();
        private readonly List<FragmentTransaction> _pending = new List<FragmentTransaction>();

        internal FragmentManager(FragmentActivity activity)
        {
            _activity = activity;
        }

        internal IReadOnlyList<Fragment> Added => _added.ToArray();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => _added.FirstOrDefault(f => f.Tag == tag);

        /// <summary>Runs the committed transactions now; must be called on the UI thread.</summary>
        public bool ExecutePendingTransactions()
        {
            FragmentTransaction[] pending;
            lock (_pending)
            {
                pending = _pending.ToArray();
                _pending.Clear();
            }
            foreach (var transaction in pending) transaction.Run(this);
            return pending.Length > 0;
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            lock (_pending) _pending.Add(transaction);
            Device.Current.Post(() => ExecutePendingTransactions());
        }

        internal void Add(int containerViewId, Fragment fragment, string tag)
        {
            // Adding a fragment that is already added returns silently here, whereas Android's
            // fragment manager throws an IllegalStateException.
            if (fragment.IsAdded) return;
            fragment.Activity = _activity;
            fragment.Tag = tag;
            fragment.IsAdded = true;
            _added.Add(fragment);
            _activity.OnAttachFragment(fragment);
            fragment.OnCreate(null);
            var container = _activity.FindViewById<ViewGroup>(containerViewId);
            fragment.View = fragment.OnCreateView(new LayoutInflater(_activity), container, null);
            if (fragment.View != null) container.AddView(fragment.View);
            if (_activity.IsResumed) fragment.OnResume();
        }

        internal void SetHidden(Fragment fragment, bool hidden)
        {
            if (fragment.IsHidden == hidden) return;
            fragment.IsHidden = hidden;
            if (fragment.View != null) fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            fragment.OnHiddenChanged(hidden);
        }
    }

    public class FragmentTransaction
    {
        private readonly FragmentManager _manager;
        private readonly List<Action<FragmentManager>> _ops = new List<Action<FragmentManager>>();
        private string _animations = "";

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        public bool IsEmpty => _ops.Count == 0;

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            _ops.Add(m => m.Add(containerViewId, fragment, tag));
            return this;
        }

        public FragmentTransaction Hide(Fragment fragment)
        {
            var animations = _animations;
            _ops.Add(m => Animate(m, fragment, true, animations));
            return this;
        }

        public FragmentTransaction Show(Fragment fragment)
        {
            var animations = _animations;
            _ops.Add(m => Animate(m, fragment, false, animations));
            return this;
        }

        public FragmentTransaction SetCustomAnimations(int enter, int exit)
        {
            // The animations are only kept as resource names for the debug line in Animate, and no
            // view animation runs, unlike Android.
            _animations = ResourceTable.Name(enter) + "/" + ResourceTable.Name(exit);
            return this;
        }

        /// <summary>
        /// popEnter and popExit are ignored in this stub, whereas Android plays them when this
        /// transaction is popped off the back stack.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            return SetCustomAnimations(enter, exit);
        }

        /// <summary>
        /// This always returns 0, whereas Android returns the back stack entry's id after
        /// AddToBackStack and a negative number otherwise.
        /// </summary>
        public int Commit()
        {
            _manager.Enqueue(this);
            return 0;
        }

        internal void Run(FragmentManager manager)
        {
            foreach (var op in _ops) op(manager);
        }

        private static void Animate(FragmentManager manager, Fragment fragment, bool hide, string animations)
        {
            if (animations.Length > 0 && fragment.IsHidden != hide)
                Util.Log.Debug("Device", $"{(hide ? "hide" : "show")} {fragment.GetType().Name} ({animations})");
            manager.SetHidden(fragment, hide);
        }
    }
}
