// Stands in for the phone's host (the Android head project): the part of its CarouselView renderer that
// scrolls to an item and keeps Position and CurrentItem on the item shown when the items change.
namespace MelvaDex.Device
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using Xamarin.Forms;

	/// <summary>
	/// Moves a carousel as a swipe or a ScrollTo does on a phone: one item shown, Position and CurrentItem on it.
	/// </summary>
	public static class Carousel
	{
		private static readonly ConditionalWeakTable<CarouselView, object> s_attached = new ConditionalWeakTable<CarouselView, object>();
		private static readonly HashSet<CarouselView> s_pending = new HashSet<CarouselView>();

		/// <summary>Starts following the carousel's scroll requests and item changes (once per carousel).</summary>
		public static void Attach(CarouselView carousel)
		{
			if (s_attached.TryGetValue(carousel, out _))
				return;
			s_attached.Add(carousel, null);
			carousel.ScrollToRequested += (sender, e) => Show(carousel, e.Mode == ScrollToMode.Position ? e.Index : Items(carousel).IndexOf(e.Item));
			if (carousel.ItemsSource is INotifyCollectionChanged items)
				items.CollectionChanged += (sender, e) => Settle(carousel);
			if (carousel.CurrentItem == null)
				Show(carousel, carousel.Position);
		}

		/// <summary>Shows the item at <paramref name="index"/>; an index out of range moves nothing.</summary>
		public static void Show(CarouselView carousel, int index)
		{
			var items = Items(carousel);
			if (index < 0 || index >= items.Count)
			{
				if (items.Count == 0)
					carousel.CurrentItem = null;
				return;
			}
			carousel.Position = index;
			carousel.CurrentItem = items[index];
		}

		// As the renderer's next layout pass: once the app's change (e.g. a clear and refill) is done.
		private static void Settle(CarouselView carousel)
		{
			if (s_pending.Add(carousel))
				Device.BeginInvokeOnMainThread(() =>
				{
					s_pending.Remove(carousel);
					Show(carousel, Math.Min(carousel.Position, Items(carousel).Count - 1));
				});
		}

		private static List<object> Items(CarouselView carousel) => carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
	}
}
