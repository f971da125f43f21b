#pragma warning disable 1591
// Made by Resources/make_designer.py from aapt's R.java: do not edit.

[assembly: global::Android.Runtime.ResourceDesignerAttribute("TelvaRio.Droid.Resource", IsApplication=true)]

namespace TelvaRio.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("make_designer.py", "1.0.0.0")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Animation
		{
			
			// aapt resource value: 0x7f040000
			public const int cardback_in = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int cardback_out = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int cardfront_in = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int cardfront_out = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int headerslidein = 2130968580;
			
			// aapt resource value: 0x7f040005
			public const int headerslideout = 2130968581;
			
			// aapt resource value: 0x7f040006
			public const int popup_slide_in = 2130968582;
			
			// aapt resource value: 0x7f040007
			public const int popup_slide_out = 2130968583;
			
			// aapt resource value: 0x7f040008
			public const int shake = 2130968584;
			
			private Animation()
			{
			}
		}
		
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f020000
			public const int ic_launcher = 2130837504;
			
			private Drawable()
			{
			}
		}
		
		public partial class Id
		{
			
			// aapt resource value: 0x7f070011
			public const int BackButton = 2131165201;
			
			// aapt resource value: 0x7f070017
			public const int Button1 = 2131165207;
			
			// aapt resource value: 0x7f070018
			public const int Button2 = 2131165208;
			
			// aapt resource value: 0x7f070008
			public const int ConnectButton = 2131165192;
			
			// aapt resource value: 0x7f070006
			public const int DomainEditText = 2131165190;
			
			// aapt resource value: 0x7f070007
			public const int DomainPort = 2131165191;
			
			// aapt resource value: 0x7f070005
			public const int ErrorMessage = 2131165189;
			
			// aapt resource value: 0x7f070010
			public const int LoginButton = 2131165200;
			
			// aapt resource value: 0x7f07000d
			public const int LoginErrorMessage = 2131165197;
			
			// aapt resource value: 0x7f07000b
			public const int Logo = 2131165195;
			
			// aapt resource value: 0x7f070016
			public const int Message = 2131165206;
			
			// aapt resource value: 0x7f070014
			public const int MessageTextTitle = 2131165204;
			
			// aapt resource value: 0x7f070015
			public const int MessageTitle = 2131165205;
			
			// aapt resource value: 0x7f070019
			public const int OverLayerBg = 2131165209;
			
			// aapt resource value: 0x7f07001a
			public const int OverLayerProgressBar = 2131165210;
			
			// aapt resource value: 0x7f07000f
			public const int PasswordEdit = 2131165199;
			
			// aapt resource value: 0x7f07001c
			public const int Popup = 2131165212;
			
			// aapt resource value: 0x7f07000a
			public const int Qr = 2131165194;
			
			// aapt resource value: 0x7f070009
			public const int StatusLeft = 2131165193;
			
			// aapt resource value: 0x7f070012
			public const int TextTitle1 = 2131165202;
			
			// aapt resource value: 0x7f070013
			public const int TextTitle2 = 2131165203;
			
			// aapt resource value: 0x7f070004
			public const int Title = 2131165188;
			
			// aapt resource value: 0x7f07000c
			public const int TitleText = 2131165196;
			
			// aapt resource value: 0x7f07000e
			public const int UsernameEdit = 2131165198;
			
			// aapt resource value: 0x7f07001d
			public const int WebContainer = 2131165213;
			
			// aapt resource value: 0x7f070000
			public const int logoTopSpacer = 2131165184;
			
			// aapt resource value: 0x7f070002
			public const int root_innerfragmentcontainer = 2131165186;
			
			// aapt resource value: 0x7f070001
			public const int tbLogoHolder = 2131165185;
			
			// aapt resource value: 0x7f07001b
			public const int title = 2131165211;
			
			// aapt resource value: 0x7f070003
			public const int tvHelp = 2131165187;
			
			private Id()
			{
			}
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f030000
			public const int ActivityMain = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int FragmentDomain = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int FragmentHeader = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int FragmentLogin = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int FragmentLogoutPopup = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int FragmentMessageDialog = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int FragmentOverlay = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int FragmentWebContent = 2130903047;
			
			private Layout()
			{
			}
		}
		
		public partial class String
		{
			
			// aapt resource value: 0x7f050002
			public const int DomainPlaceHolder = 2131034114;
			
			// aapt resource value: 0x7f05000c
			public const int ExpectedApiVersionTooLow = 2131034124;
			
			// aapt resource value: 0x7f05000d
			public const int ExpectedApiVersionTooLow_title = 2131034125;
			
			// aapt resource value: 0x7f050012
			public const int ExpectedAuthdicationNeeded = 2131034130;
			
			// aapt resource value: 0x7f050013
			public const int ExpectedAuthdicationNeeded_title = 2131034131;
			
			// aapt resource value: 0x7f050008
			public const int ExpectedCanNotReachHost = 2131034120;
			
			// aapt resource value: 0x7f050009
			public const int ExpectedCanNotReachHost_title = 2131034121;
			
			// aapt resource value: 0x7f05000a
			public const int ExpectedCanNotReachPrintCenter = 2131034122;
			
			// aapt resource value: 0x7f05000b
			public const int ExpectedCanNotReachPrintCenter_title = 2131034123;
			
			// aapt resource value: 0x7f05001a
			public const int ExpectedFileCannotOpen = 2131034138;
			
			// aapt resource value: 0x7f05001b
			public const int ExpectedFileCannotOpen_title = 2131034139;
			
			// aapt resource value: 0x7f050018
			public const int ExpectedFileNotFound = 2131034136;
			
			// aapt resource value: 0x7f050019
			public const int ExpectedFileNotFound_title = 2131034137;
			
			// aapt resource value: 0x7f050026
			public const int ExpectedFileSizeTooLarge = 2131034150;
			
			// aapt resource value: 0x7f050027
			public const int ExpectedFileSizeTooLarge_title = 2131034151;
			
			// aapt resource value: 0x7f05001e
			public const int ExpectedFileUploadDeny = 2131034142;
			
			// aapt resource value: 0x7f05001f
			public const int ExpectedFileUploadDeny_title = 2131034143;
			
			// aapt resource value: 0x7f050022
			public const int ExpectedFileUploadIssue = 2131034146;
			
			// aapt resource value: 0x7f050023
			public const int ExpectedFileUploadIssue_title = 2131034147;
			
			// aapt resource value: 0x7f050024
			public const int ExpectedFileUploadUserCanceled = 2131034148;
			
			// aapt resource value: 0x7f050025
			public const int ExpectedFileUploadUserCanceled_title = 2131034149;
			
			// aapt resource value: 0x7f050010
			public const int ExpectedHostPortOutSideRange = 2131034128;
			
			// aapt resource value: 0x7f050011
			public const int ExpectedHostPortOutSideRange_title = 2131034129;
			
			// aapt resource value: 0x7f05000e
			public const int ExpectedInvailidateCredential = 2131034126;
			
			// aapt resource value: 0x7f05000f
			public const int ExpectedInvailidateCredential_title = 2131034127;
			
			// aapt resource value: 0x7f050014
			public const int ExpectedInvalidateDomainName = 2131034132;
			
			// aapt resource value: 0x7f050015
			public const int ExpectedInvalidateDomainName_title = 2131034133;
			
			// aapt resource value: 0x7f050020
			public const int ExpectedLoginNetworkIssue = 2131034144;
			
			// aapt resource value: 0x7f050021
			public const int ExpectedLoginNetworkIssue_title = 2131034145;
			
			// aapt resource value: 0x7f05001c
			public const int ExpectedNetworkDisconnected = 2131034140;
			
			// aapt resource value: 0x7f05001d
			public const int ExpectedNetworkDisconnected_title = 2131034141;
			
			// aapt resource value: 0x7f050028
			public const int ExpectedPermissionIssue = 2131034152;
			
			// aapt resource value: 0x7f050029
			public const int ExpectedPermissionIssue_title = 2131034153;
			
			// aapt resource value: 0x7f050016
			public const int ExpectedRequestTimeOut = 2131034134;
			
			// aapt resource value: 0x7f050017
			public const int ExpectedRequestTimeOut_title = 2131034135;
			
			// aapt resource value: 0x7f050004
			public const int ExpectedUnSupportedFileType = 2131034116;
			
			// aapt resource value: 0x7f050005
			public const int ExpectedUnSupportedFileType_title = 2131034117;
			
			// aapt resource value: 0x7f050006
			public const int ExpectedUnknown = 2131034118;
			
			// aapt resource value: 0x7f050007
			public const int ExpectedUnknown_title = 2131034119;
			
			// aapt resource value: 0x7f050003
			public const int YourPassword = 2131034115;
			
			// aapt resource value: 0x7f050000
			public const int originUrl = 2131034112;
			
			// aapt resource value: 0x7f050001
			public const int selectFile = 2131034113;
			
			private String()
			{
			}
		}
		
		public partial class Style
		{
			
			// aapt resource value: 0x7f060000
			public const int Transparent = 2131099648;
			
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
