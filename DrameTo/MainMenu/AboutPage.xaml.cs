/*
 * Builds an information page in the constructor as a table of six titled sections: version,
 * author, address, phone numbers, e-mail and Skype. Plain rows only show text. Tappable rows carry
 * a command that hands off to an external app, either through a platform service from the
 * dependency service or through the shared utility class. All labels share one font, size, text
 * color and margin, and all section headers share one accent color.
 */
using System;
using System.Net.Http;
using Plugin.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using XamarinCustomRenderers;
using XamarinLibrary;
using XamarinLibrary.Dependency;

namespace DrameTo.MainMenu
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class AboutPage
	{
		
		public AboutPage()
		{
			InitializeComponent ();

			Color colorMainText = Color.FromHex("#FFCB02"); 

			var callingExternalApp = DependencyService.Get<ICallingExternalApp>();
			// Both services are resolved once here and captured by the rows and commands below. A
			// missing registration would show up as a null reference when the version label is
			// built or when a row is tapped.
			var managerVersion = DependencyService.Get<IManagerVersion>();

			var thicknessCell = new Thickness(18, 6);
			var colorTextCell = Color.White;
			// The application resource must exist and hold a double, otherwise the lookup or the
			// cast throws while the page is being constructed.
			var sizeFontCell = (Double)Application.Current.Resources["LabelMediumFontSize"];

			String fontFamily = null;

			// On platforms other than Android and iOS the font family stays null, so every label
			// uses the default font.
			switch (Device.RuntimePlatform) {
				case Device.Android:
					fontFamily = "RobotoCondensed-SK-Regular.ttf#Roboto Condensed";

					break;
				case Device.iOS:
					fontFamily = "Roboto Condensed";

					break;
			}

			var rowVersion = new ViewCell {
				View = new Label{ 
					FontFamily = fontFamily,
					Text = managerVersion.Version,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center,
					FontSize = sizeFontCell,
					TextColor = colorTextCell,
					Margin = thicknessCell }
			};

			var rowAuthor = new ViewCell {
				View = new Label{ 
					FontFamily = fontFamily,
					Text = Resource.AGResources.StringAuthorName,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center,
					FontSize = sizeFontCell,
					TextColor = colorTextCell,
					Margin = thicknessCell }
			};


			var rowAddress = new ViewCellTapped{
				View = new Label{
					FontFamily = fontFamily,
					FontSize = sizeFontCell,
					TextColor = colorTextCell,
					Margin = thicknessCell,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					LineBreakMode = LineBreakMode.WordWrap,
					Text = Resource.AGResources.StringAddressLocation },
				Command = new Command (() => {
					// Any exception from opening a map is swallowed, so a failed hand-off leaves
					// the page as it is instead of crashing.
					try {
						// iOS and Android open native map apps with the same coordinate pair,
						// while other platforms open a web map URL built from that pair.
						switch (Device.RuntimePlatform) {
							case Device.iOS:
								callingExternalApp.CallAppleMaps (55.173367, 61.383627);
								break;
							case Device.Android:
								callingExternalApp.CallGoogleMaps (55.173367, 61.383627);
								break;
							default:
								Launcher.TryOpenAsync ("http://www.google.com/maps/place/55.173367,61.383627/@55.173367,61.383627,17z");
								break;
						}
					}
					catch {}
				}),
			};


			// One row is made per entry in the shared phone array, each with that entry's caption
			// and command; an empty array gives an empty section.
			ViewCellTapped[] rowsPhones = new ViewCellTapped[XamarinUtility.arrayPhones.Length];


			for (int i = 0; i < rowsPhones.Length; i ++) {
				var phone = XamarinUtility.arrayPhones [i];
				rowsPhones [i] = new ViewCellTapped{
					View = new Label{
						FontFamily = fontFamily,
						FontSize = sizeFontCell,
						TextColor = colorTextCell,
						Text = phone.caption,
						Margin = thicknessCell,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					},
					Command = phone.command,
				};
			}

			var rowEMail = new ViewCellTapped{ 
				View = new Label{
					FontFamily = fontFamily,
					FontSize = sizeFontCell,
					TextColor = colorTextCell,
					Text = "support@vendor.example",
					Margin = thicknessCell,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand,
				},
				Command = new Command (()=>{
					XamarinUtility.SendEmailSupport ("support@vendor.example", "USP Tool");
				}),
			};

			var rowSkype = new ViewCellTapped{
				View = new Label{
					FontFamily = fontFamily,
					FontSize = sizeFontCell,
					TextColor = colorTextCell,
					Text = "vendor.helpdesk",
					Margin = thicknessCell,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand,
				},
				Command = new Command (() => {
					callingExternalApp.CallSkype ("vendor.helpdesk");
				}),
			};

			var sectionVersion = new TableSection (Resource.AGResources.StringVersion.ToUpper ()) {
				rowVersion};
			var sectionAuthor = new TableSection (Resource.AGResources.StringAuthor.ToUpper ()) {
				rowAuthor};
			var sectionAddress = new TableSection (Resource.AGResources.StringAddress.ToUpper ()) {
				rowAddress};

			// The collection initializer adds the whole array of cells to the section at once.
			var sectionPhones = new TableSection (Resource.AGResources.StringPhones.ToUpper ()) {
				rowsPhones
			};

			var sectionEMail = new TableSection (Resource.AGResources.StringEMail.ToUpper()) {rowEMail};
			var sectionSkype = new TableSection ("SKYPE") {rowSkype};


			// Header colors are set after each section is built, so all six headers get the accent
			// color.
			sectionVersion.TextColor = colorMainText;
			sectionAuthor.TextColor = colorMainText;
			sectionAddress.TextColor = colorMainText;
			sectionPhones.TextColor = colorMainText;
			sectionEMail.TextColor = colorMainText;
			sectionSkype.TextColor = colorMainText;

			// HasUnevenRows lets the word-wrapped address label make its row taller than a single
			// line.
			var mainTableView = new ColoredTableView () {
				TableSectionFontFamily = fontFamily,
				BackgroundColor = Color.Transparent,
				SeparatorColor = Color.FromHex ("#666666"),
				HasUnevenRows = true,
				Intent = TableIntent.Form,
				Root = new TableRoot ("Table Title"){sectionVersion, sectionAuthor, sectionAddress, sectionPhones, sectionEMail, sectionSkype}
			};

			// The finished table becomes the entire content of the page.
			Content = mainTableView;
		}
	}
}
