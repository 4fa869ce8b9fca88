/*
 * Builds a collapsible section out of a StackLayout. The constructor adds a bold ScaledLabel as
 * the first child and binds it to this control's Header, NamedFontSize and FontSizeFactor, and any
 * ExpandedContent is added after it. IsExpanded changes only the IsVisible of that content,
 * through OnIsExpandedChanged. OnExpandedContentChanged swaps the content child and gives a new
 * view the current state. A tap on the header flips IsExpanded and then raises Clicked with the
 * header text.
 */
using System;
using MelvaDex.CommonCode.EventData;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.CustomControls
{
    /// <summary>
    /// A tappable header with content below it that is shown only while the expander is expanded.
    /// Tapping the header toggles IsExpanded first and then raises Clicked.
    /// </summary>
    [ContentProperty(nameof(ExpandedContent))]
    public class Expander : StackLayout
    {
        #region Bindable properties

        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(
            nameof(Header), typeof(string), typeof(Expander), null);

        /// <summary>
        /// TwoWay by default, so the value flipped by a tap flows back to a bound source.
        /// </summary>
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(
            nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay, propertyChanged: OnIsExpandedChanged);

        /// <summary>
        /// ContentProperty makes this the target of child content written inside the expander in
        /// XAML.
        /// </summary>
        public static readonly BindableProperty ExpandedContentProperty = BindableProperty.Create(
            nameof(ExpandedContent), typeof(View), typeof(Expander), null, propertyChanged: OnExpandedContentChanged);

        public static readonly BindableProperty NamedFontSizeProperty = BindableProperty.Create(
            nameof(NamedFontSize), typeof(NamedSize), typeof(Expander), NamedSize.Default);

        public static readonly BindableProperty FontSizeFactorProperty = BindableProperty.Create(
            nameof(FontSizeFactor), typeof(double), typeof(Expander), 1.0);

        public string Header
        {
            get => (string)this.GetValue(HeaderProperty);
            set => this.SetValue(HeaderProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)this.GetValue(IsExpandedProperty);
            set => this.SetValue(IsExpandedProperty, value);
        }

        public View ExpandedContent
        {
            get => (View)this.GetValue(ExpandedContentProperty);
            set => this.SetValue(ExpandedContentProperty, value);
        }

        /// <summary>
        /// Named size and factor of the header text, as on ScaledLabel.
        /// </summary>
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

        #region Fields

        /// <summary>
        /// Added in the constructor, so it comes before any ExpandedContent in Children.
        /// </summary>
        private readonly ScaledLabel m_headerLabel;

        #endregion

        public event EventHandler<ExpanderEventArgs> Clicked;

        public Expander()
        {
            // No gap between header and content; the label's padding of 8 gives the spacing.
            this.Spacing = 0;

            this.m_headerLabel = new ScaledLabel { FontAttributes = FontAttributes.Bold, Padding = new Thickness(8) };
            // The expander itself is the binding source, so the header follows these properties
            // whatever the BindingContext is.
            this.m_headerLabel.SetBinding(Label.TextProperty, new Binding(nameof(this.Header), source: this));
            this.m_headerLabel.SetBinding(ScaledLabel.NamedFontSizeProperty, new Binding(nameof(this.NamedFontSize), source: this));
            this.m_headerLabel.SetBinding(ScaledLabel.FontSizeFactorProperty, new Binding(nameof(this.FontSizeFactor), source: this));

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += this.OnHeaderTapped;
            this.m_headerLabel.GestureRecognizers.Add(tapGestureRecognizer);

            this.Children.Add(this.m_headerLabel);
        }

        #region Methods

        private void OnHeaderTapped(object sender, EventArgs e)
        {
            // A disabled expander ignores taps, so neither IsExpanded nor Clicked changes.
            if (!this.IsEnabled)
            {
                return;
            }

            // Toggled before Clicked is raised, so handlers already see the new IsExpanded value.
            this.IsExpanded = !this.IsExpanded;
            this.Clicked?.Invoke(this, new ExpanderEventArgs { ExpanderHeader = this.Header });
        }

        private static void OnIsExpandedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var expander = (Expander)bindable;
            // With no content yet there is nothing to show or hide; content set later takes the
            // state in OnExpandedContentChanged.
            if (expander.ExpandedContent != null)
            {
                expander.ExpandedContent.IsVisible = (bool)newValue;
            }
        }

        private static void OnExpandedContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var expander = (Expander)bindable;
            // The old view is removed first, so replacing the content never leaves two content
            // views, and setting null only removes it.
            if (oldValue is View oldView)
            {
                expander.Children.Remove(oldView);
            }

            if (newValue is View newView)
            {
                // Visibility is set before the view is added, so a new view matches the current
                // state, e.g. it is hidden while collapsed.
                newView.IsVisible = expander.IsExpanded;
                expander.Children.Add(newView);
            }
        }

        #endregion
    }
}
