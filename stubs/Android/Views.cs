// Stand-in for Mono.Android's Android.Views and Android.Widget: plain views that hold what the app
// sets on them, built from the app's layout XML by LayoutInflater; the device console taps them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Views.InputMethods;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum SoundEffects
    {
        Click = 0
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 16
    }

    public class View : IDisposable
    {
        private sealed class Token : OS.IBinder
        {
        }

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; }

        public ViewGroup Parent { get; internal set; }

        public ViewStates Visibility { get; set; }

        public float Alpha { get; set; } = 1;

        public float TranslationY { get; set; }

        public int MeasuredHeight { get; internal set; }

        public int NextFocusDownId { get; set; }

        public bool SoundEffectsEnabled { get; set; } = true;

        public bool IsFocused { get; private set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public OS.IBinder WindowToken { get; } = new Token();

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>Shown on screen: itself and every parent visible.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

        public void BringToFront() => Parent?.MoveToEnd(this);

        public void Invalidate()
        {
        }

        public void ClearFocus() => IsFocused = false;

        /// <summary>
        /// The animation never runs here: its name is only reported to the device, where Android
        /// would change the view's drawing over the animation's duration.
        /// </summary>
        public void StartAnimation(Animations.Animation animation)
        {
            Device.Current.Report("animation: " + animation.Name);
        }

        public void PlaySoundEffect(SoundEffects soundConstant)
        {
            if (SoundEffectsEnabled) Device.Current.Report("sound: " + soundConstant);
        }

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        public virtual T FindViewById<T>(int id) where T : View
        {
            if (id == Id && id != 0) return (T)this;
            return null;
        }

        internal virtual IEnumerable<View> Descendants() => new[] { this };

        /// <summary>
        /// Unlike Android, whose PerformClick also plays the click sound when a listener is set,
        /// this stub only raises Click.
        /// </summary>
        public bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public bool PerformLongClick()
        {
            var args = new LongClickEventArgs(true);
            LongClick?.Invoke(this, args);
            return LongClick != null && args.Handled;
        }

        public bool DispatchTouch()
        {
            IsFocused = this is Widget.EditText;
            var args = new TouchEventArgs(false);
            Touch?.Invoke(this, args);
            return args.Handled;
        }

        public virtual void Dispose()
        {
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        /// <summary>
        /// A child that already has a parent is added again here and stays in the old parent's
        /// list, where Android throws IllegalStateException.
        /// </summary>
        public void AddView(View child)
        {
            child.Parent = this;
            _children.Add(child);
        }

        public void RemoveView(View child)
        {
            _children.Remove(child);
            child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children.ToArray()) RemoveView(child);
        }

        internal void MoveToEnd(View child)
        {
            if (_children.Remove(child)) _children.Add(child);
        }

        public override T FindViewById<T>(int id)
        {
            return base.FindViewById<T>(id) ?? _children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);
        }

        internal override IEnumerable<View> Descendants() => base.Descendants().Concat(_children.SelectMany(c => c.Descendants()));

        public class LayoutParams
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }
        }
    }

    public class ViewTreeObserver
    {
        public event EventHandler GlobalLayout;

        internal void DispatchGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Animations end at once on the stand-in: the values are set when asked for.</summary>
    public class ViewPropertyAnimator
    {
        private readonly View _view;

        internal ViewPropertyAnimator(View view)
        {
            _view = view;
        }

        public ViewPropertyAnimator TranslationY(float value)
        {
            _view.TranslationY = value;
            return this;
        }

        public ViewPropertyAnimator SetDuration(long duration) => this;
    }

    /// <summary>Builds views from the app's layout XML (Resources/layout), with the ids of its Resource class.</summary>
    public class LayoutInflater
    {
        private const string AndroidNs = "http://schemas.android.com/apk/res/android";

        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var file = Path.Combine(ResourceTable.Root, "Resources", "layout", ResourceTable.Name(resource) + ".xml");
            var view = Create(XDocument.Load(file).Root);
            if (root != null && attachToRoot) root.AddView(view);
            // The inflated view is returned even when it is attached, unlike Android, which
            // returns root in that case.
            return view;
        }

        private View Create(XElement element)
        {
            // Only these tag names can be built here; any other, such as include, merge or a full
            // class name, throws, where Android would build it.
            View view = element.Name.LocalName switch
            {
                "View" => new View(Context),
                "TextView" => new Widget.TextView(Context),
                "EditText" => new Widget.EditText(Context),
                "ProgressBar" => new Widget.ProgressBar(Context),
                "ImageView" => new Widget.ImageView(Context),
                "LinearLayout" => new Widget.LinearLayout(Context),
                "RelativeLayout" => new Widget.RelativeLayout(Context),
                "TableLayout" => new Widget.TableLayout(Context),
                "FrameLayout" => new Widget.FrameLayout(Context),
                var name => throw new InvalidOperationException("Error inflating class " + name)
            };
            // Only id, visibility and a TextView's text are read from the XML; every other
            // attribute, such as layout sizes or hint, is ignored here.
            var id = (string)element.Attribute(XName.Get("id", AndroidNs));
            if (id != null) view.Id = ResourceTable.Identifier("id", id.Substring(id.IndexOf('/') + 1));
            var visibility = (string)element.Attribute(XName.Get("visibility", AndroidNs));
            if (visibility != null) view.Visibility = Enum.Parse<ViewStates>(visibility, true);
            if (view is Widget.TextView text)
            {
                text.Text = ResourceTable.Text((string)element.Attribute(XName.Get("text", AndroidNs)));
            }
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements()) group.AddView(Create(child));
            }
            return view;
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation
    {
        internal Animation(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class AnimationUtils
    {
        /// <summary>Reads the animation resource, so a missing one fails as on the phone.</summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            var name = ResourceTable.Name(id);
            XDocument.Load(Path.Combine(ResourceTable.Root, "Resources", "anim", name + ".xml"));
            return new Animation(name);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        None = 1,
        Go = 2,
        Next = 5,
        Done = 6
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2
    }

    /// <summary>The stand-in has no soft keyboard; the console types into fields.</summary>
    public class InputMethodManager
    {
        public bool HideSoftInputFromWindow(OS.IBinder windowToken, int flags) => windowToken != null;

        public bool ShowSoftInput(View view, ShowFlags flags) => view != null;
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class TextView : Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; } = "";

        public Typeface Typeface { get; private set; } = Typeface.Default;

        public float TextSize { get; private set; }

        public string ImeActionLabel { get; private set; }

        public ImeAction ImeActionId { get; private set; }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>
        /// The style is ignored here, while Android picks the bold or italic form of the typeface
        /// for it.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;

        /// <summary>
        /// The unit is ignored and the size kept as given, while Android converts it to pixels,
        /// which is what its TextSize then returns.
        /// </summary>
        public void SetTextSize(Util.ComplexUnitType unit, float size) => TextSize = size;

        public void SetImeActionLabel(string label, ImeAction actionId)
        {
            ImeActionLabel = label;
            ImeActionId = actionId;
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId)
            {
                Handled = handled;
                ActionId = actionId;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : Views.View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    public class ImageView : Views.View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : Views.ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : Views.ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : Views.ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context)
        {
        }
    }

    public class Toast
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Device.Current.Report("toast: " + _text);
    }
}
