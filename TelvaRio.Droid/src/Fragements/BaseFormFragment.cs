/*
 * Base for form fragments: it keeps a progress bar and an error label, found by the ids given to
 * the constructor, plus a list of the edit texts registered through SetupEditText. After the views
 * are created, both indicators are hidden, and a touch on the content view hides the keyboard and
 * clears focus from the registered fields. ShowError shows the message and arms a touch handler on
 * the registered fields. The first touch on any of them hides the error and removes the handler
 * again. Next or Done on the keyboard runs the subclass's FormDefaultAction.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using TelvaRio.Adaptor.Extensions;

namespace TelvaRio.Droid.Fragements
{
	public abstract class BaseFormFragment : BaseFragment
	{		
		private readonly int _errorMessageLayoutId;
		private readonly int _progressBarLayoutId;
		/// <summary>
		/// SetupEditText adds each view once, so ClearForm, the focus clearing and the touch
		/// handlers never act twice on one field.
		/// </summary>
		private readonly List<EditText> _editTextList = new List<EditText>();
		/// <summary>
		/// True while the error-clearing touch handler is attached, so repeated ShowError calls
		/// attach it only once.
		/// </summary>
		private bool _clearMessageEventAttached;

		private TextView _mErrorMessage;
		private ProgressBar _mProgressBar;

		protected BaseFormFragment(int viewLayout, int progressBarLayoutId, int errorMessageLayoutId) : base(viewLayout)
		{
			_progressBarLayoutId = progressBarLayoutId;
			_errorMessageLayoutId = errorMessageLayoutId;
		}

		public void ClearForm()
		{
			_editTextList.ForEach(x => x.Text = "");
		}

		public virtual void HideLoading()
		{
			if (_mProgressBar != null)
			{
				_mProgressBar.Visibility = ViewStates.Gone;
			}
		}

		public void ShakeMe()
		{
			var animation =
				AnimationUtils.LoadAnimation(Android.App.Application.Context,
				Resource.Animation.shake);
			MContentView.StartAnimation(animation);
		}

		public void ShowError(string message)
		{
			// The handler is armed before the early return, so an empty message or a missing label
			// still arms it.
			AddTouchEventToEditText();

			if (_mErrorMessage == null || string.IsNullOrEmpty(message)) return;

			_mErrorMessage.Visibility = ViewStates.Visible;
			_mErrorMessage.Text = message + "\n";
		}

		protected void HideErrorMessage()
		{
			if (_mErrorMessage == null || _mErrorMessage.Visibility != ViewStates.Visible) return;

			_mErrorMessage.Text = "";
			_mErrorMessage.Visibility = ViewStates.Gone;
		}

		protected abstract void FormDefaultAction();

		protected override void AfterCreateViewItems()
		{
			_mProgressBar = FindViewById<ProgressBar>(_progressBarLayoutId);
			_mErrorMessage = FindViewById<TextView>(_errorMessageLayoutId);

			HideLoading();
			HideErrorMessage();

			MContentView.Touch += (sender, args) => HideKeyboard(sender as View);
			base.AfterCreateViewItems();
		}

		protected override void HideKeyboard(View view = null)
		{
			base.HideKeyboard(view);

			_editTextList.ForEach(x =>
			{
				if (x.IsFocused)
				{
					x.ClearFocus();
				}
			});
		}

		protected virtual EditText SetupEditText(int viewId, string actionLabel, ImeAction action)
		{
			// Goes through the one-argument overload, so the field is registered before its IME
			// action is wired.
			var et = SetupEditText(viewId);
			et.SetImeActionLabel(actionLabel, action);
			et.EditorAction += TextBoxOnEditorAction;
			return et;
		}

		protected virtual EditText SetupEditText(int viewId)
		{
			var et = FindViewById<EditText>(viewId);
			if (!_editTextList.Contains(et))
			{
				_editTextList.Add(et);
			}

			return et;
		}

		protected void ShowLoading(params View[] viewsToHide)
		{
			HideErrorMessage();

			if (_mProgressBar != null)
			{
				_mProgressBar.Visibility = ViewStates.Visible;
			}

			// With no views passed, only the progress bar changes.
			viewsToHide.ForEach(x => x.Visibility = ViewStates.Gone);
		}

		#region Private 

		private void AddTouchEventToEditText()
		{
			if (_clearMessageEventAttached) return;

			_clearMessageEventAttached = true;

			_editTextList.ForEach(x => x.Touch += TouchToClearErrorMessage);
		}

		private void TextBoxOnEditorAction(object sender, TextView.EditorActionEventArgs editorActionEventArgs)
		{
			if (editorActionEventArgs.ActionId == ImeAction.Next ||
				editorActionEventArgs.ActionId == ImeAction.Done)
			{
				FormDefaultAction();
				editorActionEventArgs.Handled = true;
			}
			else
			{
				// Other actions are left to the keyboard.
				editorActionEventArgs.Handled = false;
			}
		}

		private void TouchToClearErrorMessage(object sender, View.TouchEventArgs touchEventArgs)
		{
			HideErrorMessage();
			// Once the first touch has removed the handler from every field, later calls only hide
			// the error.
			if (!_clearMessageEventAttached) return;
			_clearMessageEventAttached = false;
			_editTextList.ForEach(x => x.Touch -= TouchToClearErrorMessage);
		}
		#endregion

	}
}
