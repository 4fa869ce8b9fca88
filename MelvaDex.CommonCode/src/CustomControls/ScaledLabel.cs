using Xamarin.Forms;

namespace MelvaDex.CommonCode.CustomControls
{
    /// <summary>
    /// A label whose font size is a named size multiplied by a factor, e.g. Small × 1.2.
    /// </summary>
    public class ScaledLabel : Label
    {
        #region Bindable properties

        public static readonly BindableProperty NamedFontSizeProperty = BindableProperty.Create(
            nameof(NamedFontSize), typeof(NamedSize), typeof(ScaledLabel), NamedSize.Default, propertyChanged: OnScaleChanged);

        public static readonly BindableProperty FontSizeFactorProperty = BindableProperty.Create(
            nameof(FontSizeFactor), typeof(double), typeof(ScaledLabel), 1.0, propertyChanged: OnScaleChanged);

        public NamedSize NamedFontSize
        {
            get => (NamedSize)this.GetValue(NamedFontSizeProperty);
            set => this.SetValue(NamedFontSizeProperty, value);
        }

        public double FontSizeFactor
        {
            get => (double)this.GetValue(FontSizeFactorProperty);
            set => this.SetValue(FontSizeFactorProperty, value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The size is only set once either property changes, so a label left at the defaults keeps
        /// the font size of its style.
        /// </summary>
        private static void OnScaleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var label = (ScaledLabel)bindable;
            label.FontSize = Device.GetNamedSize(label.NamedFontSize, label) * label.FontSizeFactor;
        }

        #endregion
    }
}
