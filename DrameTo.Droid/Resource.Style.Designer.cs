#pragma warning disable 1591

namespace DrameTo.Droid {
	
	
	public partial class Resource {
		
		public partial class Style {
			
			// aapt resource value: 0x7f140100
			public const int CustomAndroidAlertDialogStyle = 2132017408;
			
			// aapt resource value: 0x7f140101
			public const int MainTheme = 2132017409;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
