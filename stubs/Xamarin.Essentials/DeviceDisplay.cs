// Stand-in for Xamarin.Essentials' DeviceDisplay: this phone's screen has density 2.
namespace Xamarin.Essentials
{
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double density)
        {
            this.Density = density;
        }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(2);
    }
}
