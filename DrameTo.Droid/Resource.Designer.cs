#pragma warning disable 1591

namespace DrameTo.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.0.0.73")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Id
		{
			
			// aapt resource value: 0x7f0a0100
			public const int sliding_tabs = 2131362048;
			
			// aapt resource value: 0x7f0a0101
			public const int toolbar = 2131362049;
			
			private Id()
			{
			}
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f0d0060
			public const int Tabbar = 2131558496;
			
			// aapt resource value: 0x7f0d0061
			public const int Toolbar = 2131558497;
			
			private Layout()
			{
			}
		}
		
		public partial class Mipmap
		{
			
			// aapt resource value: 0x7f0f0000
			public const int icon = 2131689472;
			
			private Mipmap()
			{
			}
		}
	}
}
#pragma warning restore 1591
