/*
 * Builds a BLE device item's layout in code: an error line above a two-column grid. The grid holds
 * the fill percentage, tank drawing and stability status, then the initial, current, frequency and
 * temperature readings, then the angle control with roll and pitch values. InitializeComponent
 * creates every field, so SetVisibliPages only works after it has run. Colours and font sizes come
 * from dynamic resources and follow theme changes.
 */
using DrameTo.Resource;
using DrameTo.SKControls;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrameTo.MyElements
{
	public partial class ItemBleDevicesTklsView : ItemBleDevicesBaseView, IItemBleLsView
	{
		Label labelError, lLevelPercent, lStatusStable, ltextLevelFirst, ltextLevelAdc;
		/// <summary>
		/// Each span holds only the number of a formatted label, with its unit in a second span, so
		/// setting Text leaves the unit untouched.
		/// </summary>
		Span ltextFr, ltextTemperature, ltextAngleRoll, ltextAngleTangage;
		TankControl tankControl;
		AngleControl angleControl;
        public void SetVisibliPages()
        {
            // Resets the six readings to "0" and clears the error line; lLevelPercent and
            // lStatusStable keep their current text.
            ltextAngleRoll.Text = ("0");
            ltextAngleTangage.Text = ("0");
            ltextFr.Text = ("0");
            ltextLevelAdc.Text = ("0");
            ltextLevelFirst.Text = ("0");
            ltextTemperature.Text = ("0");
            labelError.Text = "";
            labelError.TextColor = Color.Black;
        }

        private void InitializeComponent()
        {
            var gridMain = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 2
            };
            gridMain.SetDynamicResource(View.MarginProperty, "MarginViewItemBle");
            gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            labelError = new Label
            {
                Text = "",
                Margin = new Thickness(10, 15, 10, 15),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = RobotoCondensedFont()
            };
            labelError.SetDynamicResource(Label.TextColorProperty, "ColorFullEmptyStable");
            labelError.SetDynamicResource(Label.FontSizeProperty, "LabelLargeFontSize");
            Grid.SetRow(labelError, 0);
            gridMain.Children.Add(labelError);

            var gridContent = new Grid();
            Grid.SetRow(gridContent, 1);
            gridContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });
            gridContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Star) });
            gridContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Tank fill percentage, tank drawing and stability status
            var gridTank = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };
            Grid.SetColumn(gridTank, 0);
            Grid.SetRow(gridTank, 0);
            gridTank.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridTank.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridTank.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            lLevelPercent = CreateTextLabel(0, "LabelMediumFontSize");
            lLevelPercent.Text = "0%";
            lLevelPercent.SetDynamicResource(Label.TextColorProperty, "TextColor");
            gridTank.Children.Add(lLevelPercent);

            tankControl = new TankControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(tankControl, 1);
            gridTank.Children.Add(tankControl);

            lStatusStable = CreateTextLabel(2, "LabelMediumFontSize");
            lStatusStable.Text = AGResources.StringStabilization;
            lStatusStable.SetDynamicResource(Label.TextColorProperty, "ColorFullEmptyNoStable");
            gridTank.Children.Add(lStatusStable);

            gridContent.Children.Add(gridTank);

            // Level, frequency and temperature readings
            var gridReadings = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 0
            };
            Grid.SetColumn(gridReadings, 1);
            Grid.SetRow(gridReadings, 0);
            for (int i = 0; i < 8; i++)
            {
                gridReadings.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            }

            gridReadings.Children.Add(CreateCaptionLabel(0, AGResources.StringInitialReadings1));
            ltextLevelFirst = CreateValueLabel(1);
            gridReadings.Children.Add(ltextLevelFirst);
            gridReadings.Children.Add(CreateCaptionLabel(2, AGResources.StringFuelLevel1));
            ltextLevelAdc = CreateValueLabel(3);
            gridReadings.Children.Add(ltextLevelAdc);
            gridReadings.Children.Add(CreateCaptionLabel(4, AGResources.StringFrequency));
            ltextFr = CreateSpan("0", "LabelMediumPlus");
            gridReadings.Children.Add(CreateFormattedLabel(5, ltextFr, CreateSpan(AGResources.StringHz, "LabelMediumFontSize")));
            gridReadings.Children.Add(CreateCaptionLabel(6, AGResources.StringFuelTemperature1));
            ltextTemperature = CreateSpan("0", "LabelMediumPlus");
            gridReadings.Children.Add(CreateFormattedLabel(7, ltextTemperature, CreateSpan(" °C", "LabelMediumFontSize")));

            gridContent.Children.Add(gridReadings);

            angleControl = new AngleControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(angleControl, 0);
            Grid.SetRow(angleControl, 1);
            gridContent.Children.Add(angleControl);

            // Roll and pitch angles
            var gridAngles = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 0
            };
            Grid.SetColumn(gridAngles, 1);
            Grid.SetRow(gridAngles, 1);
            for (int i = 0; i < 4; i++)
            {
                gridAngles.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            }

            gridAngles.Children.Add(CreateCaptionLabel(0, AGResources.StringRollAngle));
            ltextAngleRoll = CreateSpan("0", "LabelMediumPlus");
            gridAngles.Children.Add(CreateFormattedLabel(1, ltextAngleRoll, CreateSpan(" °", "LabelMediumFontSize")));
            gridAngles.Children.Add(CreateCaptionLabel(2, AGResources.StringPitchAngle));
            ltextAngleTangage = CreateSpan("0", "LabelMediumPlus");
            gridAngles.Children.Add(CreateFormattedLabel(3, ltextAngleTangage, CreateSpan(" °", "LabelMediumFontSize")));

            gridContent.Children.Add(gridAngles);

            gridMain.Children.Add(gridContent);
            Content = gridMain;
        }

        /// <summary>
        /// iOS takes the family name, Android takes file#family, and any other platform gets null,
        /// which leaves the default font.
        /// </summary>
        private static string RobotoCondensedFont()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return "Roboto Condensed";
                case Device.Android:
                    return "RobotoCondensed-SK-Regular.ttf#Roboto Condensed";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Font size is bound through a resource key, so callers choose the size by key rather than
        /// by number.
        /// </summary>
        private static Label CreateTextLabel(int row, string fontSizeKey)
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontFamily = RobotoCondensedFont()
            };
            label.SetDynamicResource(Label.FontSizeProperty, fontSizeKey);
            Grid.SetRow(label, row);
            return label;
        }

        private static Label CreateCaptionLabel(int row, string text)
        {
            var label = CreateTextLabel(row, "LabelMediumFontSize");
            label.Text = text;
            // Captions use fixed white instead of the TextColor resource that values use.
            label.TextColor = Color.White;
            return label;
        }

        private static Label CreateValueLabel(int row)
        {
            var label = CreateTextLabel(row, "LabelMediumPlus");
            label.Text = "0";
            label.SetDynamicResource(Label.TextColorProperty, "TextColor");
            return label;
        }

        private static Span CreateSpan(string text, string fontSizeKey)
        {
            var span = new Span
            {
                Text = text,
                FontFamily = RobotoCondensedFont()
            };
            span.SetDynamicResource(Span.TextColorProperty, "TextColor");
            span.SetDynamicResource(Span.FontSizeProperty, fontSizeKey);
            return span;
        }

        /// <summary>
        /// Only the row is set, so the label lands in column 0 of whichever grid receives it.
        /// </summary>
        private static Label CreateFormattedLabel(int row, Span valueSpan, Span unitSpan)
        {
            var formattedText = new FormattedString();
            formattedText.Spans.Add(valueSpan);
            formattedText.Spans.Add(unitSpan);
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                FormattedText = formattedText
            };
            Grid.SetRow(label, row);
            return label;
        }
    }
}
