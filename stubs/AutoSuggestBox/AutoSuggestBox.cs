// Stand-in for the AutoSuggestBox control (text entry with a suggestion list) that EmailVouchersPage uses.
using System;
using System.Collections;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.CustomControls
{
	/// <summary>
	/// Why the text of an AutoSuggestBox changed.
	/// </summary>
	public enum AutoSuggestionBoxTextChangeReason
	{
		UserInput,
		ProgrammaticChange,
		SuggestionChosen
	}

	public class AutoSuggestBoxTextChangedEventArgs : EventArgs
	{
		public AutoSuggestBoxTextChangedEventArgs(AutoSuggestionBoxTextChangeReason reason)
		{
			this.Reason = reason;
		}

		public AutoSuggestionBoxTextChangeReason Reason { get; }
	}

	/// <summary>
	/// An entry with a list of suggestions below it. Typing raises TextChanged with UserInput;
	/// tapping a suggestion puts its DisplayMemberPath value into the text, raises TextChanged with
	/// SuggestionChosen and closes the list.
	/// </summary>
	public class AutoSuggestBox : StackLayout
	{
		#region Bindable properties

		public static readonly BindableProperty TextProperty = BindableProperty.Create(
			nameof(Text), typeof(string), typeof(AutoSuggestBox), string.Empty, BindingMode.TwoWay, propertyChanged: OnTextPropertyChanged);

		public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create(
			nameof(PlaceholderText), typeof(string), typeof(AutoSuggestBox), null, propertyChanged: (b, o, n) => ((AutoSuggestBox)b).m_entry.Placeholder = (string)n);

		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
			nameof(ItemsSource), typeof(IEnumerable), typeof(AutoSuggestBox), null, propertyChanged: (b, o, n) => ((AutoSuggestBox)b).ShowSuggestions());

		public string Text
		{
			get => (string)this.GetValue(TextProperty);
			set => this.SetValue(TextProperty, value);
		}

		public string PlaceholderText
		{
			get => (string)this.GetValue(PlaceholderTextProperty);
			set => this.SetValue(PlaceholderTextProperty, value);
		}

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)this.GetValue(ItemsSourceProperty);
			set => this.SetValue(ItemsSourceProperty, value);
		}

		/// <summary>
		/// The property of a suggestion that is shown and chosen; the item itself when empty.
		/// </summary>
		public string DisplayMemberPath { get; set; }

		#endregion

		#region Fields

		private readonly Entry m_entry;
		private readonly StackLayout m_suggestions;
		private AutoSuggestionBoxTextChangeReason m_reason = AutoSuggestionBoxTextChangeReason.ProgrammaticChange;

		#endregion

		public event EventHandler<AutoSuggestBoxTextChangedEventArgs> TextChanged;

		public AutoSuggestBox()
		{
			this.Spacing = 0;
			this.m_entry = new Entry { Keyboard = Keyboard.Email };
			this.m_entry.TextChanged += this.OnEntryTextChanged;
			this.m_suggestions = new StackLayout { IsVisible = false };
			this.Children.Add(this.m_entry);
			this.Children.Add(this.m_suggestions);
		}

		#region Methods

		private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.Text != e.NewTextValue)
			{
				this.SetText(e.NewTextValue, AutoSuggestionBoxTextChangeReason.UserInput);
			}
		}

		private static void OnTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var box = (AutoSuggestBox)bindable;
			box.m_entry.Text = (string)newValue;
			box.TextChanged?.Invoke(box, new AutoSuggestBoxTextChangedEventArgs(box.m_reason));
		}

		private void ShowSuggestions()
		{
			this.m_suggestions.Children.Clear();
			foreach (var item in this.ItemsSource ?? new object[0])
			{
				var text = this.DisplayText(item);
				var label = new Label { Text = text };
				var tap = new TapGestureRecognizer();
				tap.Tapped += (s, e) => this.Choose(text);
				label.GestureRecognizers.Add(tap);
				this.m_suggestions.Children.Add(label);
			}

			this.m_suggestions.IsVisible = this.m_suggestions.Children.Count > 0;
		}

		private void Choose(string text)
		{
			this.ItemsSource = null;
			this.SetText(text, AutoSuggestionBoxTextChangeReason.SuggestionChosen);
		}

		private void SetText(string text, AutoSuggestionBoxTextChangeReason reason)
		{
			this.m_reason = reason;
			this.Text = text;
			this.m_reason = AutoSuggestionBoxTextChangeReason.ProgrammaticChange;
		}

		private string DisplayText(object item)
		{
			if (string.IsNullOrEmpty(this.DisplayMemberPath))
			{
				return item?.ToString();
			}

			return item?.GetType().GetProperty(this.DisplayMemberPath)?.GetValue(item)?.ToString();
		}

		#endregion
	}
}
