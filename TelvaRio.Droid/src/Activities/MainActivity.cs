using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using CommonServiceLocator;
using TelvaRio.Droid.BLL;
using TelvaRio.Droid.Fragements;
using ZXing.Mobile;
using static TelvaRio.Droid.Extensions.AnimateStyle;

namespace TelvaRio.Droid.Activities
{
	[Activity(Label = "TelvaRio", MainLauncher = true, Icon = "@drawable/ic_launcher", Theme = "@style/Transparent", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask, WindowSoftInputMode = SoftInput.AdjustResize)]
	[IntentFilter(new[] { Intent.ActionSend }, DataMimeType = "*/*", Categories = new[] { Intent.CategoryDefault }, Icon = "@drawable/ic_launcher")]
	public class MainActivity : FragmentActivity, IOperator
	{
		private const string Camera_permission = "android.permission.CAMERA";

		private TableLayout _contentholder;
		private View _contentspacer;
		private HouseKeeper _hk;
		private TextView _mHelpText;
		private MobileBarcodeScanner scanner;
		private bool isSendToIntent = false;
		private bool _cameraAllowed = false;
		private bool _cameraDenied = false;
		// Android shows no rationale before the first request and after "don't ask again", so only a
		// refusal already answered tells the two apart.
        private bool DontAskAgain
        {
            get
            {
				return Build.VERSION.SdkInt >= BuildVersionCodes.M && _cameraDenied && !ShouldShowRequestPermissionRationale(Camera_permission);
            }
        }

		public void DoTask(UiEvent e)
		{
			switch (e)
			{
				case UiEvent.StartFilePickerIntent:
					StartFilePickerIntent();
					break;
				case UiEvent.DomainConnected:
					FlipFromFragToFrag<DomainFragment, LoginFragment>();
					break;
				case UiEvent.ChangeToDomain:
					FlipFromFragToFrag<LoginFragment, DomainFragment>();
					break;
				case UiEvent.LoginSuccess:
					ShowWebContent();
					break;
				case UiEvent.NeedLogin:
					FlipFromFragToFrag<DomainFragment, LoginFragment>(true);
					break;
				case UiEvent.NeedDomain:
					FlipFromFragToFrag<LoginFragment, DomainFragment>(true);
					break;
				case UiEvent.Logout:
					LogoutFromPpc();
					break;
				case UiEvent.ShowPopUpMenu:
					ShowPopUpMenu();
					break;
				case UiEvent.HidePopupMenu:
					HidePopupMenu();
					break;
				case UiEvent.CacheAuthenticated:
					ShowWebContent();
					break;
				case UiEvent.ReloadWebView:
					this.IfFragAdded<WebContentFragment>(x => x.Reload());
					break;
				case UiEvent.ClearWebViewCache:
					this.IfFragAdded<WebContentFragment>(x => x.ClearCache());
					break;
				case UiEvent.ShowQRCodeScanner:
					ShowQRCodeScanner();
					break;
				case UiEvent.ReleseJobsByCode:
					ReleseJobsByCode();
					break;
				case UiEvent.ReactView:
					ReactView();
					break;
			}
		}

		private void CreateViews()
		{
			SetContentView(Resource.Layout.ActivityMain);

			_mHelpText = Utility.SetupTextView(this, Resource.Id.tvHelp, () => Utility.OpenLinkInDefaultBrowser(GetString(Resource.String.originUrl))
				, true);

			_contentspacer = FindViewById<View>(Resource.Id.logoTopSpacer);
			_contentholder = FindViewById<TableLayout>(Resource.Id.tbLogoHolder);

			_mHelpText.BringToFront();
			_contentholder.ViewTreeObserver.GlobalLayout += ObsOnGlobalLayout;
		}

		public void HideMessageDialog()
		{
			this.WorkWithFragments<MessageDialogFragment>(null, (t, x) => t.Hide(x), null);
		}

		public void ShowMessageDialog(string title, string message, MessageButton defaultButton,
			MessageButton secondButton)
		{
			this.WorkWithFragments<MessageDialogFragment>(null, (t, x) =>
			{
				t.Show(x);
			},
			x => x.Show(title, message, defaultButton, secondButton));
		}

		public void HideOverlay()
		{
			this.WorkWithFragments<OverlayFragment>(null, (t, o) => t.Hide(o), null);
		}

		public void ShowOverLayer(string title, bool solidBg = false, bool cancelButtonVisible = false)
		{
			this.WorkWithFragments<OverlayFragment>(null, (t, x) =>
			{
				if (!x.IsVisible)
				{
					t.Show(x);
				}
			}, x =>
			{
				x.ShowLoading(title);
				x.SetBgFill(solidBg);
				x.ShowHideCancelButton(cancelButtonVisible);
			});
		}

		private void MoveLogoUp()
		{
			if (_contentholder.TranslationY == 0) return;
			_contentholder
				.Animate()
				.TranslationY(0)
				.SetDuration(300);
		}

		private void MoveLogoCenter()
		{
			_contentholder.TranslationY = _contentspacer.MeasuredHeight / 3.0f;
		}

		public void ShowMessageDialogWithDefaultButton(string title, string message)
		{
			ShowMessageDialog(title, message, new MessageButton(), null);
		}

		public void ShowMessageDialogWithoutButton(string title, string message)
		{
			ShowMessageDialog(title, message, null, null);
		}

		private void FlipFromFragToFrag<T1, T2>(bool formsOnly = false)
			where T1 : BaseFormFragment, new()
			where T2 : BaseFormFragment, new()
		{
			this.WorkWithFragments<T1, T2>(null, (t, a, b) => t.SetAnimation(CardFlip)
				.Hide(a).SetAnimation(CardFlip).Show(b),
				(a, b) =>
				{
					MoveLogoUp();
					_mHelpText.Visibility = ViewStates.Visible;
				}, formsOnly);
		}

		//https://developer.android.com/reference/android/support/v4/content/PermissionChecker
		private bool HasCameraPermission
		{
			get
			{
				if (_cameraAllowed) return true;

				_cameraAllowed = Build.VERSION.SdkInt >= BuildVersionCodes.M
					? CheckSelfPermission(Camera_permission) == Permission.Granted
					: Android.Support.V4.Content.PermissionChecker.CheckSelfPermission(this, Camera_permission) == Android.Support.V4.Content.PermissionChecker.PermissionGranted;

				return _cameraAllowed;
			}
		}
		private const int QRCODE_CAMERA_PERMISSION_REQUEST_ID = 101;
		private const int FILE_PICKER_PERMISSION_REQUEST_ID = 102;

		private void ShowQRCodeScanner()
		{
			if (HasCameraPermission)
			{
				StartQRCodeScanner();
				return;
			}

			if (DontAskAgain)
            {
				ShowMessageDialogWithDefaultButton("Permission required", "Please enable camera permission");
				return;
            }

			RequestPermissions(new[] { Camera_permission }, QRCODE_CAMERA_PERMISSION_REQUEST_ID);
		}

		private void LogoutFromPpc()
		{
			this.WorkWithFragments<LoginFragment, HeaderFragment, WebContentFragment>((l, h, w) =>
			{
				if (scanner != null)
                {
					scanner.Cancel();
					scanner = null;
				}
				HidePopupMenu(); //Reload with cacheReload will show old cache first, so need to clear it manually
				w.ClearCache();
				w.Clear();
            }, (t, l, h, w) => t.Hide(w).Hide(h).Show(l),
				(l, h, w) =>
				{
					MoveLogoUp();
					_mHelpText.Visibility = ViewStates.Visible;
				}, true);
		}

		private void ReactView()
        {
			this.IfFragAdded<HeaderFragment>(h =>
			{
				h.ReactView();
			});
        }

		private void ShowPopUpMenu()
		{
			this.WorkWithFragments<LogoutPopupFragment>(null, (t, x) => { t.SetAnimation(PopupSlideIn).Show(x); }, null);
		}

		private void HidePopupMenu()
		{
			this.WorkWithFragments<LogoutPopupFragment>(null, (t, x) => t.Hide(x), null);
		}

		private void ReleseJobsByCode()
		{
			if(Hk.IsAuthenticated && !string.IsNullOrEmpty(Hk.LastScannedCode))
            {
				string code = Hk.LastScannedCode;
				Hk.LastScannedCode = "";

				this.IfFragAdded<WebContentFragment>(x => x.LoadQRReleaseCode(code));
            }
		}

		private void StartFileUpload()
		{
			Hk.StartPendingUpload(() => {
			});			
		}

		private void StartQRCodeScanner()
		{
			if (Hk.IsAuthenticated)
            {
				scanner = new MobileBarcodeScanner()
				{
					TopText = "Scan QR code to release jobs",
					CancelButtonText = "cancel",
					CameraUnsupportedMessage = "Your camera is not supported"
				};

				scanner.ScanContinuously(r => {
					
					if(r.Text.IndexOf("#code=") > -1)
                    {
						Hk.LastScannedCode = r.Text.Split('#')[1].Substring(5);
						scanner.Cancel();
						scanner = null;
#if DEBUG
						RunOnUiThread(() => Toast.MakeText(this, Hk.LastScannedCode, ToastLength.Long).Show());
#endif
						ReleseJobsByCode();						
                    }
				});
			}
		}

		private const int FilechooserResultcode = 99;
		private Intent _fileOpenerIntent;
		private bool isFileChooserOn = false;

		private void StartFilePickerIntent()
		{
			if(isFileChooserOn)
            {
				return;
            }

			if (Hk.IsAnyThreadLoading(OverlayType.FileUpload))
            {
				return;
            }

			isFileChooserOn = true;
			var fileIntent = new Intent(Intent.ActionGetContent);
			fileIntent.AddCategory(Intent.CategoryOpenable);
			fileIntent.SetType("*/*");

			_fileOpenerIntent = Intent.CreateChooser(fileIntent, GetString(Resource.String.selectFile));

			if (HasCameraPermission)
			{
				var cameraIntent = new Intent(MediaStore.ActionImageCapture);
				_fileOpenerIntent.PutExtra(Intent.ExtraInitialIntents, new IParcelable[] { cameraIntent });
				StartActivityForResult(_fileOpenerIntent, FilechooserResultcode);
			}
            else
            {
				if (DontAskAgain)
                {
					StartActivityForResult(_fileOpenerIntent, FilechooserResultcode);
					return;
				}

				RequestPermissions(new[] { Camera_permission }, FILE_PICKER_PERMISSION_REQUEST_ID);
			}
		}

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
			var resultGranted = grantResults.Length > 0 && grantResults[0] == Permission.Granted;
			_cameraDenied = !resultGranted;

            if (requestCode == QRCODE_CAMERA_PERMISSION_REQUEST_ID)
            {
				if (resultGranted)
				{
					StartQRCodeScanner();
				}
			}
			else if(requestCode == FILE_PICKER_PERMISSION_REQUEST_ID)
            {
				isFileChooserOn = !resultGranted;
				if (resultGranted)
				{
					StartFilePickerIntent();					
				}
				else
				{
					// The camera is optional: without it the chooser opens with the files alone.
					StartActivityForResult(_fileOpenerIntent, FilechooserResultcode);
				}
			}
		}

		public override void OnAttachFragment(Android.Support.V4.App.Fragment fragment)
		{
			base.OnAttachFragment(fragment);
			fragment.RememberMe();
			this.CorrectLayers();
		}

		protected override void OnCreate(Bundle bundle)
		{
			bundle?.Clear();
			base.OnCreate(bundle);

			CreateViews();

			MobileBarcodeScanner.Initialize(Application);

			if (Intent?.Action == Intent.ActionSend)
			{	
				isSendToIntent = true;
				Hk.SetOperator(this);
				Hk.SetPendingFileUploadInfo(Intent, ApplicationContext);
			}
		}
		protected override void OnResume()
		{
			base.OnResume();
			Hk.SetOperator(this);
			this.IfFragAdded<WebContentFragment>(w => {
				Hk.SyncProfile(true);
				ShowWebContent();
			}, () => Hk.OnResume());
		}

		private bool _isInitUIready = false;
		private void ObsOnGlobalLayout(object sender, EventArgs eventArgs)
		{
			if (!_isInitUIready)
			{
				_isInitUIready = true;
				MoveLogoCenter();
				_contentholder.ViewTreeObserver.GlobalLayout -= ObsOnGlobalLayout;
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
		}

		protected override void OnStop()
		{
			base.OnStop();
			Hk.SetOperator(null);
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);

			if (intent?.Action == Intent.ActionSend)
			{
				isSendToIntent = true;
				Hk.SetOperator(this);
				Hk.SetPendingFileUploadInfo(intent, ApplicationContext);
			}
		}

		protected override void OnDestroy()
		{
			Extensions.FragmentList.Clear();
			Hk.TryCancelRequest();
			base.OnDestroy();
		}

		public override void OnBackPressed()
		{
			this.IfFragAdded<WebContentFragment>(w => GoToHomeScreen(!w.GoBack()), () => GoToHomeScreen(true));
		}

		private void GoToHomeScreen(bool goahead)
		{
			if (goahead)
			{
				var homeIntent = new Intent(Intent.ActionMain);
				homeIntent.AddCategory(Intent.CategoryHome);
				homeIntent.SetFlags(ActivityFlags.NewTask);
				StartActivity(homeIntent);
			}
		}

		protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent intent)
		{
			if (requestCode == FilechooserResultcode)
            {
				isFileChooserOn = false;

				if (resultCode != Android.App.Result.Canceled)
                {
					Hk.SetOperator(this);
					Hk.SetPendingFileUploadInfo(intent, ApplicationContext);
				}
            }
		}

		private void ShowWebContent()
		{
			this.IfFragAdded<WebContentFragment>(w => {
				StartFileUpload();
				ReleseJobsByCode();
			}, () => this.WorkWithFragments<WebContentFragment, HeaderFragment>(
					(w, h) =>
					{
						MoveLogoCenter();
						_mHelpText.Visibility = ViewStates.Invisible;
					}, (t, w, h) => t.Show(h).Show(w), (w, h) =>
					{
						w.Render("");
						StartFileUpload();
						ReleseJobsByCode();
					}, true), true);
		}

		protected HouseKeeper Hk => _hk ?? (_hk = ServiceLocator.Current.GetInstance<HouseKeeper>());

		public void InjectJs(JsType jsType)
		{
			var content = Hk.GetEmbedString(jsType);
			if (!string.IsNullOrEmpty(content))
			{
				this.IfFragAdded<WebContentFragment>(x =>
				{
					x.LoadJavascript("javascript:(function(){" + content + "})()");
				});
			}
		}

		public void RenderWebView(string url)
		{
			this.IfFragAdded<WebContentFragment>(x => x.Render(url));
		}

		public void HandleInternetStatusChange(bool onOrOff)
        {
			this.IfFragAdded<WebContentFragment>(x => {
				if (onOrOff)
				{
					HideMessageDialog();
				}
				else
				{
					var ex = new Adaptor.Exceptions.ExpectedNetworkDisconnected();
					ShowMessageDialogWithoutButton(ex.Title, ex.Message);
				}
					
			}, true);
		}
    }
}
