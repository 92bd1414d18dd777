/*
 * Shows a device's angle reading: resource captions in upper case, the vertical angle as text, and
 * roll and tangage passed to angleControl, refreshed only while connected.
 */
using System;
using DrameTo.Resource;
using TklsConsts;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTkls.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DrameTo.MyElements
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AngleLevelZeroView : ContentView
    {
        bool _isConnect = true;

        public AngleLevelZeroView()
        {
			InitializeComponent();

			// The two caption labels take their text from the localized resources, converted to
			// upper case.
			lCaptionLevelFirst1.Text = AGResources.StringAngleOfDeviation.ToUpper();
			lCaptionLevelFirst2.Text = AGResources.StringFromHorizontal.ToUpper();
			angleControl.Init(TklsConsts.TypePrefixFw.AMWL);

		}

		internal void UpdateValue(bool isConnect, DeviceAngleParam newparam)
		{
			// When isConnect is false, nothing is updated, so the label and angleControl keep
			// their last values.
			if (isConnect)
			{
				// AngleVert is shown with a degree sign appended.
				lTextAngleHorz.Text = string.Format("{0:d}°", newparam.AngleVert);
				angleControl.SetAngle(newparam.Roll, newparam.Tangage);
			}
		}

		internal void UpdateConnect(object sender, UpdateConnectEventArgs e)
		{
			this._isConnect = e.IsConnect;
		}
	}
}
