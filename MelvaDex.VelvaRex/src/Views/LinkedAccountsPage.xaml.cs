/*
 * Builds the linked-accounts page by giving two bindable stack layouts their item templates in the
 * constructor. LoadLinkedAccountItem builds each row in code: a name, a "linked on" date, a
 * verification status and an unlink button, followed by a thin separator. Colours, styles and
 * converters come from GetResource, which checks the page's resources before the application's.
 * Labels come from Translate.
 */
using System;
using System.ComponentModel;
using MelvaDex.VelvaRex.MarkupExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LinkedAccountsPage : BasePage
	{
		public LinkedAccountsPage ()
		{
			InitializeComponent ();
			// The method is passed as the template's factory, so each item gets its own fresh set
			// of views, and the item becomes their binding context.
			BindableLayout.SetItemTemplate (xMyLinkedAccountsStackLayout, new DataTemplate (LoadLinkedAccountItem));
			BindableLayout.SetItemTemplate (xAccountsLinkedToMeStackLayout, CreateLinkedAccountTemplate ());
		}

		private View LoadLinkedAccountItem ()
		{
			var grid = new Grid ();
			// The text takes the star column and the button the auto column, with three
			// auto-height text rows.
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

			var smallFontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label));

			var nameLabel = new Label
			{
				FontSize = smallFontSize,
				TextColor = (Color)GetResource ("fgDefaultLabelColor")
			};
			nameLabel.SetBinding (Label.TextProperty, new Binding ("LinkedFullName"));
			grid.Children.Add (nameLabel, 0, 0);

			var linkedDateSpan = new Span ();
			// The nested path reads the DateTime of LinkedDateTime, and the resource converter
			// formats it after the static "linked on" span.
			linkedDateSpan.SetBinding (Span.TextProperty, new Binding ("LinkedDateTime.DateTime", converter: (IValueConverter)GetResource ("DateTimeConverter")));
			var linkedOnLabel = new Label
			{
				FontSize = smallFontSize,
				TextColor = (Color)GetResource ("fgDefaultLabelColor"),
				FormattedText = new FormattedString
				{
					Spans =
					{
						new Span { Text = Translate ("LinkedOnSpan") },
						linkedDateSpan
					}
				}
			};
			grid.Children.Add (linkedOnLabel, 0, 1);

			var verifiedLabel = new Label
			{
				FontSize = smallFontSize,
				TextColor = (Color)GetResource ("fgLinkedAccountVerifiedColor"),
				Text = Translate ("LinkVerifiedLabel")
			};
			verifiedLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsVerified"));
			grid.Children.Add (verifiedLabel, 0, 2);

			var pendingLabel = new Label
			{
				FontSize = smallFontSize,
				TextColor = (Color)GetResource ("fgLinkedAccountPendingVerificationColor"),
				Text = Translate ("LinkPendingVerificationLabel")
			};
			// This label shares cell (0,2) with the verified label; both bind IsVerified, but this
			// one passes it through the converter resource.
			pendingLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("IsVerified", converter: (IValueConverter)GetResource ("InvertBooleanConverter")));
			grid.Children.Add (pendingLabel, 0, 2);

			var unlinkButton = new Button
			{
				Style = (Style)GetResource ("DafButtonStyle"),
				Padding = new Thickness (10, 0),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Text = Translate ("UnlinkAccountBtn")
			};
			// The row's own context is the item, so the command is read from the outer layout's
			// BindingContext, and "." passes the item as the parameter.
			unlinkButton.SetBinding (Button.CommandProperty, new Binding ("BindingContext.UnlinkAccountCommand", source: xMyLinkedAccountsStackLayout));
			unlinkButton.SetBinding (Button.CommandParameterProperty, new Binding ("."));
			Grid.SetColumn (unlinkButton, 1);
			Grid.SetRowSpan (unlinkButton, 3);
			grid.Children.Add (unlinkButton);

			var separator = new BoxView
			{
				Margin = new Thickness (0, 0, 0, 12),
				HorizontalOptions = LayoutOptions.Fill,
				HeightRequest = 1,
				Opacity = 0.3,
				BackgroundColor = (Color)GetResource ("fgLinkBreakBoxViewColor")
			};

			return new StackLayout
			{
				Children =
				{
					grid,
					separator
				}
			};
		}

		private object GetResource (string key)
		{
			// Resources may be null, so that check comes first.
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			return Application.Current.Resources [key];
		}

		private static string Translate (string key)
		{
			// The extension is called directly with a null service provider, and its result is
			// cast to string.
			return (string)new TranslateExtension { Text = key }.ProvideValue (null);
		}
	}
}
