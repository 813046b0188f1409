#pragma warning disable 1591

namespace CalveVan.Droid.Installer {
	[System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		
        static Resource()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
        public static void UpdateIdValues() {
		}
		
		public class Attribute {
			
			// aapt resource value: 0x7f010003
			public const int ahBarColor = 2130771971;
			
			// aapt resource value: 0x7f01000b
			public const int ahBarLength = 2130771979;
			
			// aapt resource value: 0x7f01000a
			public const int ahBarWidth = 2130771978;
			
			// aapt resource value: 0x7f010008
			public const int ahCircleColor = 2130771976;
			
			// aapt resource value: 0x7f010007
			public const int ahDelayMillis = 2130771975;
			
			// aapt resource value: 0x7f010009
			public const int ahRadius = 2130771977;
			
			// aapt resource value: 0x7f010004
			public const int ahRimColor = 2130771972;
			
			// aapt resource value: 0x7f010005
			public const int ahRimWidth = 2130771973;
			
			// aapt resource value: 0x7f010006
			public const int ahSpinSpeed = 2130771974;
			
			// aapt resource value: 0x7f010000
			public const int ahText = 2130771968;

			// aapt resource value: 0x7f010001
			public const int ahTextColor = 2130771969;

			// aapt resource value: 0x7f010002
			public const int ahTextSize = 2130771970;
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int ic_errorstatus = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int ic_successstatus = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int Icon = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int Logo = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int roundedbg = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int roundedbgdark = 2130837509;

            static Drawable()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public class Id {
			
			// aapt resource value: 0x7f050004
			public const int Image = 2131034116;
			
			// aapt resource value: 0x7f050000
			public const int Text = 2131034112;
			
			// aapt resource value: 0x7f050002
			public const int Text1 = 2131034114;
			
			// aapt resource value: 0x7f050003
			public const int Text2 = 2131034115;
			
			// aapt resource value: 0x7f050006
			public const int btnInstall = 2131034118;
			
			// aapt resource value: 0x7f050019
			public const int btnLogin = 2131034137;
			
			// aapt resource value: 0x7f050009
			public const int btnRemoveApp = 2131034121;
			
			// aapt resource value: 0x7f050007
			public const int btnRunApp = 2131034119;
			
			// aapt resource value: 0x7f050008
			public const int btnUpgradeApp = 2131034120;
			
			// aapt resource value: 0x7f050012
			public const int imageView1 = 2131034130;
			
			// aapt resource value: 0x7f050013
			public const int linearLayout1 = 2131034131;
			
			// aapt resource value: 0x7f05000e
			public const int loadingImage = 2131034126;
			
			// aapt resource value: 0x7f05000c
			public const int loadingProgressBar = 2131034124;
			
			// aapt resource value: 0x7f05000f
			public const int loadingProgressWheel = 2131034127;
			
			// aapt resource value: 0x7f05000b
			public const int lstApplications = 2131034123;
			
			// aapt resource value: 0x7f050001
			public const int relativeLayout1 = 2131034113;
			
			// aapt resource value: 0x7f050005
			public const int relativeLayout2 = 2131034117;
			
			// aapt resource value: 0x7f050010
			public const int scrollView1 = 2131034128;
			
			// aapt resource value: 0x7f050016
			public const int textView1 = 2131034134;
			
			// aapt resource value: 0x7f050014
			public const int textView2 = 2131034132;
			
			// aapt resource value: 0x7f05000d
			public const int textViewStatus = 2131034125;
			
			// aapt resource value: 0x7f05000a
			public const int txtApplicationListHeader = 2131034122;
			
			// aapt resource value: 0x7f05001a
			public const int txtDeviceID = 2131034138;
			
			// aapt resource value: 0x7f050015
			public const int txtInstallKey = 2131034133;
            
            // aapt resource value: 0x7f050011
			public const int txtMainLayout = 2131034129;
			
			// aapt resource value: 0x7f050018
			public const int txtPassword = 2131034136;
			
			// aapt resource value: 0x7f050017
			public const int txtUsername = 2131034135;

            static Id()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}

		public class Layout {
			
			// aapt resource value: 0x7f030000
			public const int ApplicationListAdapter = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int ApplicationListHeader = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int ApplicationsList = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int loading = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int loadingimage = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int loadingprogress = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int Main = 2130903046;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class String {
			
			// aapt resource value: 0x7f040002
			public const int ApplicationName = 2130968578;
			
			// aapt resource value: 0x7f040001
			public const int Hello = 2130968577;
			
			// aapt resource value: 0x7f040000
			public const int library_name = 2130968576;

			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public class Styleable {
			
			// aapt resource value: { 0x7f010000,0x7f010001,0x7f010002,0x7f010003,0x7f010004,0x7f010005,0x7f010006,0x7f010007,0x7f010008,0x7f010009,0x7f01000a,0x7f01000b }
			public static int[] ProgressWheel = new int[] {
						2130771968,
						2130771969,
						2130771970,
						2130771971,
						2130771972,
						2130771973,
						2130771974,
						2130771975,
						2130771976,
						2130771977,
						2130771978,
						2130771979};

			// aapt resource value: 3
			public const int ProgressWheel_ahBarColor = 3;
			
			// aapt resource value: 11
			public const int ProgressWheel_ahBarLength = 11;
			
			// aapt resource value: 10
			public const int ProgressWheel_ahBarWidth = 10;
			
			// aapt resource value: 8
			public const int ProgressWheel_ahCircleColor = 8;
			
			// aapt resource value: 7
			public const int ProgressWheel_ahDelayMillis = 7;
			
			// aapt resource value: 9
			public const int ProgressWheel_ahRadius = 9;
			
			// aapt resource value: 4
			public const int ProgressWheel_ahRimColor = 4;
			
			// aapt resource value: 5
			public const int ProgressWheel_ahRimWidth = 5;
			
			// aapt resource value: 6
			public const int ProgressWheel_ahSpinSpeed = 6;
			
			// aapt resource value: 0
			public const int ProgressWheel_ahText = 0;
			
			// aapt resource value: 1
			public const int ProgressWheel_ahTextColor = 1;
			
			// aapt resource value: 2
			public const int ProgressWheel_ahTextSize = 2;
			
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
	}
}
#pragma warning restore 1591
