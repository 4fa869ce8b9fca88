/*
 * Renders a list as plain stacked children. OnItemsChanged runs when either property is set. It
 * clears all children and builds one view per item only when both ItemsSource and ItemTemplate are
 * present, so the order in which they are set does not matter. Only setting a property rebuilds
 * the views.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.CustomControls
{
    /// <summary>
    /// Stacks one view per item of ItemsSource, built from ItemTemplate with the item as its
    /// binding context. The views are rebuilt whenever either property is set.
    /// </summary>
    public class RepeaterView<T> : StackLayout
    {
        #region Bindable properties

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable<T>), typeof(RepeaterView<T>), null, propertyChanged: OnItemsChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView<T>), null, propertyChanged: OnItemsChanged);

        public IEnumerable<T> ItemsSource
        {
            get => (IEnumerable<T>)this.GetValue(ItemsSourceProperty);
            set => this.SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)this.GetValue(ItemTemplateProperty);
            set => this.SetValue(ItemTemplateProperty, value);
        }

        #endregion

        #region Methods

        private static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var repeater = (RepeaterView<T>)bindable;
            // Cleared first, so setting either property to null empties the view.
            repeater.Children.Clear();
            if (repeater.ItemsSource == null || repeater.ItemTemplate == null)
            {
                return;
            }

            foreach (var item in repeater.ItemsSource)
            {
                var content = repeater.ItemTemplate.CreateContent();
                // A template may hold a ViewCell, as for a ListView, and its inner View is used.
                // Content that is neither is skipped, so that item adds no view.
                var view = content is ViewCell viewCell ? viewCell.View : content as View;
                if (view != null)
                {
                    // Each view binds to its own item instead of inheriting the repeater's
                    // context.
                    view.BindingContext = item;
                    repeater.Children.Add(view);
                }
            }
        }

        #endregion
    }
}
