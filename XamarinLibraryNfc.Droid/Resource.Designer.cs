#pragma warning disable 1591

namespace XamarinLibraryNfc.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.0.0.73")]
	public partial class Resource
	{
		public partial class Id
		{
			public const int dialog_textview = 0x7f0a00d3;

			private Id()
			{
			}
		}

		public partial class Layout
		{
			public const int imageLayout = 0x7f0d0041;

			private Layout()
			{
			}
		}

		public partial class String
		{
			public const int mtrl_picker_cancel = 0x7f13009e;

			private String()
			{
			}
		}

		public partial class Style
		{
			
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
