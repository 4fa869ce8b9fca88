// Stand-in for the FFImageLoading.Forms namespace; the code imports it (C# and XAML) but uses no member.
namespace FFImageLoading.Forms
{
    internal static class FormsNamespace
    {
    }
}
