// Stand-in for the Xamarin.CommunityToolkit.UI.Views namespace; the code imports it but uses no member.
namespace Xamarin.CommunityToolkit.UI.Views
{
    internal static class ViewsNamespace
    {
    }
}
