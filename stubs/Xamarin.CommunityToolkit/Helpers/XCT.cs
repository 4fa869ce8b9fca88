// Stand-in for Xamarin.CommunityToolkit's XCT initializer; the toolkit has nothing to set up here.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
