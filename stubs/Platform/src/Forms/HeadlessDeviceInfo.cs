// Stand-in for the Android DeviceInfo of Xamarin.Forms.Platform.Android (there is no screen here): a fixed
// portrait phone screen of 1080 x 1920 pixels at a scale of 2.75.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Platform.Forms
{
   internal class HeadlessDeviceInfo : DeviceInfo
   {
      public override Size PixelScreenSize => new Size(1080, 1920);

      public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

      public override double ScalingFactor => 2.75;
   }
}
