/*
 * Helpers for a FragmentActivity that keeps its app fragments in one container, each found or
 * added under its type's full name as tag, and that runs UI work in call order. WorkWithFragments
 * queues its body through MyRunOnUiThread. On the UI thread, PrepareViewsToList adds any missing
 * fragment as hidden through AddInstance and commits at once. The caller's before, transaction and
 * after callbacks then run, and OnlyKeepViews can hide the other remembered fragments.
 * FragmentList, filled by RememberMe, is the shared registry of type names that OnlyKeepViews
 * turns back into fragments through the same tag rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using TelvaRio.Adaptor;
using TelvaRio.Adaptor.Extensions;
using TelvaRio.Droid.Fragements;
using Fragment = Android.Support.V4.App.Fragment;

namespace TelvaRio.Droid
{
    internal static class Extensions
    {
        #region Animation
        /// <summary>
        /// Every fragment AddInstance attaches goes into this one container, so the fragments
        /// overlap and which one shows is managed by hiding.
        /// </summary>
        private const int FragmentContainerId = Resource.Id.root_innerfragmentcontainer;
        private const int CardFrontInAnimation = Resource.Animation.cardfront_in;
        private const int CardFrontOutAnimation = Resource.Animation.cardfront_out;
        private const int CardBackInAnimation = Resource.Animation.cardback_in;
        private const int CardBackOutAnimation = Resource.Animation.cardback_out;
        private const int HeaderSlideInAnimation = Resource.Animation.headerslidein;
        private const int HeaderSlideOutAnimation = Resource.Animation.headerslideout;
        private const int PopupSlideInAnimation = Resource.Animation.popup_slide_in;
        private const int PopupSlideOutAnimation = Resource.Animation.popup_slide_out;

        public enum AnimateStyle
        {
            None,
            CardFlip,
            HeaderSlideIn,
            PopupSlideIn
        }

        /// <summary>
        /// Sets the custom animations for the style and returns the same transaction so calls can
        /// chain; None, or any other value, leaves them unchanged. CardFlip passes four resources,
        /// so the back-card pair plays when the transaction is popped from the back stack, while
        /// the slide styles set only enter and exit.
        /// </summary>
        public static FragmentTransaction SetAnimation(this FragmentTransaction ft, Extensions.AnimateStyle style)
        {
            if(style == Extensions.AnimateStyle.CardFlip)
                ft.SetCustomAnimations(CardFrontInAnimation,
                    CardFrontOutAnimation,
                    CardBackInAnimation,
                    CardBackOutAnimation);

            if(style == Extensions.AnimateStyle.HeaderSlideIn)
                ft.SetCustomAnimations(HeaderSlideInAnimation, HeaderSlideOutAnimation);

            if(style == Extensions.AnimateStyle.PopupSlideIn)
                ft.SetCustomAnimations(PopupSlideInAnimation, PopupSlideOutAnimation);
            return ft;
        }
        #endregion

        #region Manage Fragment
        /// <summary>
        /// Finds the T1 fragment by the tag typeof(T1).FullName, or creates one, and appends it to
        /// list even if it already existed, so list order follows call order. A fragment not yet
        /// added is queued into the container as hidden, tagged with its runtime full name, which
        /// for new T1() matches the lookup tag; showing it is left to the caller's transaction.
        /// </summary>
        private static FragmentTransaction AddInstance<T1>(this FragmentTransaction ft, FragmentManager fm, List<BaseFragment> list) where T1 : BaseFragment, new()
        {
            var frag = fm.FindFragmentByTag(typeof(T1).FullName) as T1;

            if(frag == null)
                frag = new T1();

            if(list != null)
                list.Add(frag);

            if(!frag.IsAdded)
                ft.Add(FragmentContainerId, frag, frag.GetType().FullName).Hide(frag);

            return ft;
        }

        /// <summary>
        /// Commit is asynchronous, so ExecutePendingTransactions forces the add to finish before
        /// the fragment reaches any callback; when the fragment was already added the transaction
        /// is empty and nothing is committed.
        /// </summary>
        private static List<BaseFragment> PrepareViewsToList<T1>(this FragmentManager fm) where T1 : BaseFragment, new()
        {
            var viewlist = new List<BaseFragment>();

            var ft = fm.BeginTransaction();

            ft.AddInstance<T1>(fm, viewlist);

            if(!ft.IsEmpty)
            {
                ft.Commit();
                fm.ExecutePendingTransactions();
            }
            return viewlist;
        }

        /// <summary>
        /// Both types go into one transaction; entry 0 holds the T1 fragment and entry 1 the T2
        /// fragment, and the casts in WorkWithFragments depend on that order.
        /// </summary>
        private static List<BaseFragment> PrepareViewsToList<T1, T2>(this FragmentManager fm)
            where T1 : BaseFragment, new () where T2 : BaseFragment, new ()
        {
            var viewlist = new List<BaseFragment>();

            var ft = fm.BeginTransaction();

            ft.AddInstance<T1>(fm, viewlist).AddInstance<T2>(fm, viewlist);

            if(!ft.IsEmpty)
            {
                ft.Commit();
                fm.ExecutePendingTransactions();
            }
            return viewlist;
        }

        private static List<BaseFragment> PrepareViewsToList<T1, T2, T3>(this FragmentManager fm)
            where T1 : BaseFragment, new () where T2 : BaseFragment, new () where T3 : BaseFragment, new ()
        {
            var viewlist = new List<BaseFragment>();

            var ft = fm.BeginTransaction();

            ft.AddInstance<T1>(fm, viewlist).AddInstance<T2>(fm, viewlist).AddInstance<T3>(fm, viewlist);

            if(!ft.IsEmpty)
            {
                ft.Commit();
                fm.ExecutePendingTransactions();
            }
            return viewlist;
        }

        private static List<BaseFragment> PrepareViewsToList<T1, T2, T3, T4>(this FragmentManager fm)
            where T1 : BaseFragment, new () where T2 : BaseFragment, new () where T3 : BaseFragment, new () where T4 : BaseFragment, new ()
        {
            var viewlist = new List<BaseFragment>();

            var ft = fm.BeginTransaction();

            ft.AddInstance<T1>(fm, viewlist).AddInstance<T2>(fm, viewlist).AddInstance<T3>(fm, viewlist).AddInstance<T4>(fm, viewlist);

            if(!ft.IsEmpty)
            {
                ft.Commit();
                fm.ExecutePendingTransactions();
            }
            return viewlist;
        }

        /// <summary>
        /// Lets the callback queue operations, then commits only if any were queued; the commit is
        /// not executed here, so callers run ExecutePendingTransactions when they need the result
        /// at once.
        /// </summary>
        private static FragmentTransaction InvokeAction(this FragmentTransaction ft, Action<FragmentTransaction> actionTask)
        {
            actionTask(ft);

            if(!ft.IsEmpty)
                ft.Commit();

            return ft;
        }


        #region WorkWithFragment
        /// <summary>
        /// The body runs later on the UI thread, in the order of the calls, not inside this call.
        /// It makes sure the fragment exists and is attached, calls before_task, then runs
        /// transaction in a new transaction that is committed and executed at once if it queued
        /// anything, then calls after_task. Any of the three callbacks may be null and is skipped.
        /// </summary>
        public static void WorkWithFragments<T1>(this FragmentActivity act,
            Action<T1> before_task, Action<FragmentTransaction, T1> transaction, Action<T1> after_task, bool removeOtherViews = false) where T1 : BaseFragment, new ()
        {
            act.MyRunOnUiThread(() =>
            {
                var fm = act.SupportFragmentManager;

                var viewlist = fm.PrepareViewsToList<T1>();

                var frag = (T1)viewlist[0];

                before_task?.Invoke(frag);

                if(transaction != null)
                {
                    var ft = fm.BeginTransaction()
                        .InvokeAction((t) =>
                        {
                            transaction(t, frag);
                        });

                    if(!ft.IsEmpty)
                        fm.ExecutePendingTransactions();
                }

                after_task?.Invoke(frag);

                // Runs after the callbacks, so it hides a remembered fragment even if the
                // transaction just showed it, unless it is one of this call's types; fragments
                // never passed to RememberMe are left alone.
                if(removeOtherViews)
                    fm.OnlyKeepViews(viewlist);
            });
        }

        /// <summary>
        /// Same steps with both fragments passed to each callback in type-parameter order;
        /// removeOtherViews keeps both.
        /// </summary>
        public static void WorkWithFragments<T1, T2>(this FragmentActivity act,
            Action<T1, T2> before_task, Action<FragmentTransaction, T1, T2> transaction, Action<T1, T2> after_task, bool removeOtherViews = false)
            where T1 : BaseFragment, new () where T2 : BaseFragment, new ()
        {
            act.MyRunOnUiThread(() =>
            {
                var fm = act.SupportFragmentManager;

                var viewlist = fm.PrepareViewsToList<T1, T2>();

                var frag1 = (T1)viewlist[0];

                var frag2 = (T2)viewlist[1];

                before_task?.Invoke(frag1, frag2);

                if(transaction != null)
                {
                    var ft = fm.BeginTransaction()
                        .InvokeAction((t) =>
                        {
                            transaction(t, frag1, frag2);
                        });

                    if(!ft.IsEmpty)
                        fm.ExecutePendingTransactions();
                }

                after_task?.Invoke(frag1, frag2);

                if(removeOtherViews)
                    fm.OnlyKeepViews(viewlist);
            });
        }

        public static void WorkWithFragments<T1, T2, T3>(this FragmentActivity act,
            Action<T1, T2, T3> before_task, Action<FragmentTransaction, T1, T2, T3> transaction, Action<T1, T2, T3> after_task, bool removeOtherViews = false)
            where T1 : BaseFragment, new () where T2 : BaseFragment, new () where T3 : BaseFragment, new ()
        {
            act.MyRunOnUiThread(() =>
            {
                var fm = act.SupportFragmentManager;

                var viewlist = fm.PrepareViewsToList<T1, T2, T3>();

                var frag1 = (T1)viewlist[0];

                var frag2 = (T2)viewlist[1];

                var frag3 = (T3)viewlist[2];

                before_task?.Invoke(frag1, frag2, frag3);

                if(transaction != null)
                {
                    var ft = fm.BeginTransaction()
                        .InvokeAction((t) =>
                        {
                            transaction(t, frag1, frag2, frag3);
                        });

                    if(!ft.IsEmpty)
                        fm.ExecutePendingTransactions();
                }

                after_task?.Invoke(frag1, frag2, frag3);

                if(removeOtherViews)
                    fm.OnlyKeepViews(viewlist);
            });
        }

        public static void WorkWithFragments<T1, T2, T3, T4>(this FragmentActivity act,
            Action<T1, T2, T3, T4> before_task, Action<FragmentTransaction, T1, T2, T3, T4> transaction, Action<T1, T2, T3, T4> after_task, bool removeOtherViews = false)
            where T1 : BaseFragment, new () where T2 : BaseFragment, new () where T3 : BaseFragment, new () where T4 : BaseFragment, new ()
        {
            act.MyRunOnUiThread(() =>
            {
                var fm = act.SupportFragmentManager;

                var viewlist = fm.PrepareViewsToList<T1, T2, T3, T4>();

                var frag1 = (T1)viewlist[0];

                var frag2 = (T2)viewlist[1];

                var frag3 = (T3)viewlist[2];

                var frag4 = (T4)viewlist[3];

                before_task?.Invoke(frag1, frag2, frag3, frag4);

                if(transaction != null)
                {
                    var ft = fm.BeginTransaction()
                        .InvokeAction((t) =>
                        {
                            transaction(t, frag1, frag2, frag3, frag4);
                        });

                    if(!ft.IsEmpty)
                        fm.ExecutePendingTransactions();
                }

                after_task?.Invoke(frag1, frag2, frag3, frag4);

                if(removeOtherViews)
                    fm.OnlyKeepViews(viewlist);
            });
        }

        /// <summary>
        /// Raises the remembered overlay-type fragments in this order, so the last one found ends
        /// on top; the header is always raised last. Each one runs at once on the calling thread,
        /// and only if it is added; a fragment still being attached has no view yet and is passed.
        /// </summary>
        public static void CorrectLayers(this FragmentActivity act)
        {
            Action<Fragment> bringFront = (f) =>
            {
                f.View?.BringToFront();
            };

            act
            .IfFragAdded<WebContentFragment>(bringFront, false)
            .IfFragAdded<OverlayFragment>(bringFront, false)
            .IfFragAdded<MessageDialogFragment>(bringFront, false)
            .IfFragAdded<LogoutPopupFragment>(bringFront, false)
            .IfFragAdded<HeaderFragment>(bringFront, false);
        }

        /// <summary>
        /// Full type names from RememberMe, in first-seen order and without duplicates. Being
        /// static, it is shared by every activity in the process. Because AddInstance tags
        /// fragments with these same names, each entry can be turned back into a fragment with
        /// FindFragmentByTag.
        /// </summary>
        public static List<string> FragmentList { get; } = new List<string>();

        /// <summary>
        /// Remember a fragment so that we may know which fragment we're dealing with later
        /// </summary>
        public static void RememberMe(this Android.Support.V4.App.Fragment fragment)
        {
            if(fragment == null)
                return;

            var name = fragment.GetType().FullName;

            if(!FragmentList.Contains(name))
                FragmentList.Add(name);
        }

        /// <summary>
        /// Example: FragmentList [A, B, C] with viewToKeep holding an A passes B and C on to be
        /// hidden, not removed. A name that has no fragment under that tag in this manager yields
        /// null, which RemoveViews skips.
        /// </summary>
        private static void OnlyKeepViews(this FragmentManager fm, List<BaseFragment> viewToKeep)
        {
            #region Remove all other view does NOT belong to this fragment, This will lave others fragment untouch
            var names = viewToKeep.Select((v) => v.GetType().FullName);

            var viewToRemove = FragmentList.FindAll((f) => !names.Contains(f));

            if(viewToRemove.Count > 0)
                fm.RemoveViews(viewToRemove.Select((f) => fm.FindFragmentByTag(f) as BaseFragment).ToArray());
            #endregion
        }

        /// <summary>
        /// Hides each non-null, added fragment in one transaction and executes it at once; when
        /// nothing qualifies the transaction stays empty and is not committed.
        /// </summary>
        private static void RemoveViews(this FragmentManager fm, params BaseFragment[] viewToRemove)
        {
            var ft = fm.BeginTransaction();

            viewToRemove.ForEach((x) =>
            {
                if(x != null && x.IsAdded)
                    ft.Hide(x);
            });

            if(!ft.IsEmpty)
            {
                ft.Commit();
                fm.ExecutePendingTransactions();
            }
        }
        #endregion
        #endregion

        #region Run On UI thread
        /// <summary>
        /// A FIFO of pending work, guarded by tasklocker; taskRunning is set while one of its tasks
        /// runs.
        /// </summary>
        private static readonly List<Task> UITasks = new List<Task>();
        /// <summary>
        /// Guards both UITasks and taskRunning; every read and write of them happens under a lock
        /// on it.
        /// </summary>
        private static readonly object tasklocker = new object();
        /// <summary>
        /// True from when DoNextTask starts a task until that task's continuation calls DoNextTask
        /// again; while it is true, new work only joins the queue.
        /// </summary>
        private static bool taskRunning;

        /// <summary>
        /// Each action is wrapped in a task that posts it to the main thread and then starts the
        /// next queued task, so the actions reach the main thread in the order of the calls.
        /// </summary>
        public static void MyRunOnUiThread(this FragmentActivity act, System.Action action)
        {
            // The lock is re-entrant, so the DoNextTask call below, which locks the same object,
            // does not block. The action has not necessarily run when this returns.
            lock(tasklocker)
            {
                var t = new Task(() => { act.RunOnUiThread(action); });

                UITasks.Add(t);

                // A running task starts this one when it ends.
                if(!taskRunning)
                    DoNextTask();
            }
        }

        /// <summary>
        /// Clears taskRunning, then starts the oldest queued task and chains a continuation that
        /// calls back here when the task ends, whether it completed or faulted. An empty queue
        /// leaves taskRunning false, so the next MyRunOnUiThread call starts the chain again.
        /// </summary>
        private static void DoNextTask()
        {
            lock(tasklocker)
            {
                taskRunning = false;
                if(UITasks.Count <= 0)
                    return;

                var current = UITasks[0];

                if(current != null)
                {
                    UITasks.RemoveAt(0);
                    taskRunning = true;
                    current.ContinueWith((t) => DoNextTask());
                    current.Start();
                }
            }
        }
        #endregion

        #region Some others

        #region IfFragAdded
        /// <summary>
        /// The lookup runs now on the calling thread, but with onUIThread true the IsAdded and
        /// IsVisible check happens when the queued action runs. actiontrue gets the fragment only
        /// if it is added and visible; otherwise, or when no fragment has the tag, actionfalse
        /// runs. Returns act so calls can chain.
        /// </summary>
        public static FragmentActivity IfFragAdded<T1>(this FragmentActivity act, Action<T1> actiontrue, Action actionfalse, bool onUIThread = true) where T1 : BaseFragment
        {
            var action = new Action<T1>((f) =>
            {
                if(f.IsAdded && f.IsVisible)
                    actiontrue?.Invoke(f);
                else
                    actionfalse?.Invoke();
            });

            var frag = act.SupportFragmentManager.FindFragmentByTag(typeof(T1).FullName) as T1;

            if(frag != null)
            {
                if(onUIThread)
                    act.MyRunOnUiThread(() => { action(frag); });
                else
                    action(frag);
            }
            else
            {
                if(onUIThread)
                    act.MyRunOnUiThread(() => { actionfalse?.Invoke(); });
                else
                    actionfalse?.Invoke();
            }
            return act;
        }

        /// <summary>
        /// Does nothing when no fragment has the tag, and runs action only if the fragment is added
        /// when the check runs, without checking visibility.
        /// </summary>
        public static FragmentActivity IfFragAdded<T1>(this FragmentActivity act, Action<T1> action, bool onUIThread = true) where T1 : BaseFragment
        {
            var frag = act.SupportFragmentManager.FindFragmentByTag(typeof(T1).FullName) as T1;
            if(frag == null)
                return act;

            if(onUIThread)
                act.MyRunOnUiThread(() => { if(frag.IsAdded) action?.Invoke(frag); });
            else
            {
                if(frag.IsAdded) action?.Invoke(frag);
            }
            return act;
        }
        #endregion

        #endregion
    }
}
