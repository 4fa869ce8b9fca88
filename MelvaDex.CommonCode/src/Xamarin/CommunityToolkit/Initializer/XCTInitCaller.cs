/*
 * Wraps a single call to Helpers.XCT.Init in an instance method.
 */
namespace Xamarin.CommunityToolkit.Initializer
{
	internal sealed class XCTInitCaller
	{
		public void CallInit()
		{
			Helpers.XCT.Init();
		}
	}
}
