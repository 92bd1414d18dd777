using System.IO;
using System.Reflection;
using TklsConsts;

namespace DrameTo.Classes
{
    /// <summary>
    /// The pictures the drawing controls paint on, embedded in the app (Images/*.png).
    /// </summary>
    public class ContentManager
    {
        private readonly Assembly _assembly = typeof(ContentManager).Assembly;

        public Stream GetTankImage() => GetImage("Tank");

        public Stream GetSpotImage() => GetImage("Spot");

        /// <summary>
        /// The tilt background: the angle sensor has its own, the level sensors share one.
        /// </summary>
        public Stream GetAngleImage(TypePrefixFw prefixFw) => GetImage(prefixFw == TypePrefixFw.AMWL ? "AngleAmwl" : "AngleTkls");

        private Stream GetImage(string name) => _assembly.GetManifestResourceStream($"DrameTo.Images.{name}.png");
    }
}
