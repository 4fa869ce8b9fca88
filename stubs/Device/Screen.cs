// Stands in for the phone's host (the Android head project): its renderers, reduced to text. Draws the
// visible elements of a page as lines and keeps what can be touched, numbered as printed.
namespace MelvaDex.Device
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Runtime.CompilerServices;
	using System.Text.RegularExpressions;
	using Xamarin.Forms;
	using Xamarin.Forms.Internals;

	/// <summary>
	/// Something on the screen that takes a touch or text.
	/// </summary>
	public sealed class Target
	{
		public int Index { get; set; }

		/// <summary>What it shows (its text, or the lines of an item).</summary>
		public string Text { get; set; }

		/// <summary>x:Name, AutomationId, placeholder: the names it answers to.</summary>
		public string[] Names { get; set; }

		public Element Element { get; set; }

		/// <summary>The touch; null for inputs, which take text.</summary>
		public Action Tap { get; set; }
	}

	/// <summary>
	/// One drawing of a page: its lines and targets.
	/// </summary>
	public sealed class Screen
	{
		#region Fields

		private static readonly ConditionalWeakTable<Element, Dictionary<object, View>> s_itemViews = new ConditionalWeakTable<Element, Dictionary<object, View>>();
		private readonly List<string> m_lines = new List<string>();
		private readonly Dictionary<object, string> m_names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);

		#endregion

		#region Constructors

		public Screen(Page page)
		{
			this.Page = page;
			this.AddNames(page);
			this.m_lines.Add(string.IsNullOrEmpty(page.Title) ? $"== {page.GetType().Name} ==" : $"== {page.GetType().Name}: {page.Title} ==");
			if (NavigationPage.GetTitleView(page) is View titleView)
				this.Walk(titleView);
			foreach (var item in page.ToolbarItems)
				this.Add($"({item.Text})", item.Text, item, () => ((IMenuItemController)item).Activate());
			this.Walk(page);
		}

		#endregion

		#region Properties

		public Page Page { get; }

		/// <summary>True while an activity indicator runs.</summary>
		public bool Busy { get; private set; }

		public List<Target> Targets { get; } = new List<Target>();

		public string Text => string.Join(Environment.NewLine, this.m_lines);

		#endregion

		#region Methods

		/// <summary>Finds a target by its number (#3 or 3), exact text or name, or else a unique part of its text.</summary>
		public Target Find(string key, bool inputs)
		{
			var candidates = this.Targets.Where(t => (t.Tap == null) == inputs).ToList();
			var number = key.TrimStart('#');
			bool Named(Target t) => string.Equals(t.Text, key, StringComparison.OrdinalIgnoreCase) || t.Names.Contains(key, StringComparer.OrdinalIgnoreCase);
			// A bare number is a control's text first (a keypad's "2"), else its index; "#n" is always the index.
			var found = (key.StartsWith("#") ? null : candidates.FirstOrDefault(Named))
				?? candidates.FirstOrDefault(t => number.All(char.IsDigit) && t.Index.ToString() == number)
				?? candidates.FirstOrDefault(Named);
			if (found != null)
				return found;
			var parts = candidates.Where(t => t.Text?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
			if (parts.Count > 1)
				throw new ArgumentException($"'{key}' matches {string.Join(", ", parts.Select(t => "#" + t.Index))}");
			return parts.FirstOrDefault() ?? throw new ArgumentException($"nothing on the screen matches '{key}'");
		}

		private Target Add(string line, string text, Element element, Action tap, string alias = null)
		{
			var names = new[] { this.m_names.GetValueOrDefault(element), element.AutomationId, alias }.Where(n => !string.IsNullOrEmpty(n)).ToArray();
			// A label broken over lines ("View\nitinerary") is matched as one line of text.
			var target = new Target { Index = this.Targets.Count + 1, Text = text == null ? null : string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)), Names = names, Element = element, Tap = tap };
			this.Targets.Add(target);
			this.m_lines.Add($"#{target.Index} {line}");
			return target;
		}

		private void Walk(Element element)
		{
			if (element is VisualElement visual && !visual.IsVisible)
				return;
			this.AddNames(element);
			var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
			switch (element)
			{
				case Label label:
					var text = LabelText(label);
					if (taps.Count > 0)
						this.Add($"{{{text}}}", text, label, () => taps.ForEach(t => t.SendTapped(label)));
					else if (text.Length > 0)
						this.m_lines.AddRange(text.Split('\n'));
					return;
				case Button button:
					this.Add(button.IsEnabled ? $"({button.Text})" : $"({button.Text}) disabled", button.Text, button, () => { if (button.IsEnabled) button.SendClicked(); });
					return;
				case ImageButton imageButton:
					var name = this.NameOf(imageButton) ?? (imageButton.Source as FileImageSource)?.File ?? "image";
					this.Add($"({name})", name, imageButton, () => { if (imageButton.IsEnabled) imageButton.SendClicked(); });
					return;
				case InputView input when input is Entry || input is Editor || input is SearchBar:
					var value = input is Entry entry && entry.IsPassword ? new string('*', input.Text?.Length ?? 0) : input.Text;
					this.Add($"[{KindOf(input)} {this.NameOf(input) ?? input.Placeholder}: {value}]", input.Text, input, null, input.Placeholder);
					return;
				case Picker picker:
					var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null;
					this.Add($"[Picker {this.NameOf(picker) ?? picker.Title}: {selected}]", selected, picker, null, picker.Title);
					return;
				case Switch toggle:
					this.Add($"<Switch{this.NameOf(toggle)?.Insert(0, " ")}: {(toggle.IsToggled ? "on" : "off")}>", null, toggle, () => toggle.IsToggled = !toggle.IsToggled);
					return;
				case RadioButton radio:
					this.Add($"<Radio {radio.Content}: {(radio.IsChecked ? "on" : "off")}>", radio.Content?.ToString(), radio, () => radio.IsChecked = true);
					return;
				case CheckBox check:
					this.Add($"<CheckBox{this.NameOf(check)?.Insert(0, " ")}: {(check.IsChecked ? "on" : "off")}>", null, check, () => check.IsChecked = !check.IsChecked);
					return;
				case ActivityIndicator busy:
					if (busy.IsRunning)
						this.m_lines.Add("[busy]");
					this.Busy |= busy.IsRunning;
					return;
				case WebView web:
					var source = (web.Source as UrlWebViewSource)?.Url ?? StripHtml((web.Source as HtmlWebViewSource)?.Html ?? string.Empty);
					this.m_lines.Add($"<Web: {source}>");
					return;
				case ListView list:
					this.WalkList(list);
					return;
				case ItemsView items:
					this.WalkItems(items);
					return;
			}
			if (taps?.Count > 0)
				this.Group(element, () => taps.ForEach(t => t.SendTapped((View)element)), () => this.WalkChildren(element));
			else
				this.WalkChildren(element);
		}

		private void WalkChildren(Element element)
		{
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				this.Walk(child);
		}

		/// <summary>Draws one touchable group (an item, a tappable layout): its first line numbered, the rest indented.</summary>
		private void Group(Element element, Action tap, Action draw)
		{
			var start = this.m_lines.Count;
			var target = this.Add(string.Empty, null, element, tap);
			this.m_lines.RemoveAt(start);
			draw();
			var lines = this.m_lines.Skip(start).ToList();
			target.Text = string.Join(" ", lines);
			if (lines.Count == 0)
				this.m_lines.Add($"{{{target.Names.FirstOrDefault() ?? element.GetType().Name}}}");
			for (var i = start; i < this.m_lines.Count; i++)
				this.m_lines[i] = (i == start ? $"#{target.Index} " : "   ") + this.m_lines[i];
		}

		private void WalkList(ListView list)
		{
			this.WalkExtra(list.Header);
			var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
			for (var i = 0; i < cells.Count; i++)
			{
				if (!list.IsGroupingEnabled)
				{
					var (index, cell) = (i, cells[i]);
					this.Group(cell, () => list.NotifyRowTapped(index, cell), () => this.WalkCell(cell));
					continue;
				}
				this.WalkCell(cells[i]);
				var group = cells.GetGroup(i);
				for (var j = 0; j < group.Count; j++)
				{
					int g = i, k = j;
					var cell = group[j];
					this.Group(cell, () => list.NotifyRowTapped(g, k, cell), () => this.WalkCell(cell));
				}
			}
			this.WalkExtra(list.Footer);
		}

		private void WalkCell(Cell cell)
		{
			this.AddNames(cell);
			switch (cell)
			{
				case ViewCell viewCell when viewCell.View != null:
					this.Walk(viewCell.View);
					break;
				case TextCell textCell:
					this.m_lines.AddRange(new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)));
					break;
				case SwitchCell switchCell:
					this.m_lines.Add($"<Switch {switchCell.Text}: {(switchCell.On ? "on" : "off")}>");
					break;
			}
		}

		private void WalkItems(ItemsView view)
		{
			var structured = view as StructuredItemsView;
			this.WalkExtra(structured?.Header);
			if (view is CarouselView carousel)
				Carousel.Attach(carousel);
			var items = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
			if (items.Count == 0)
				this.WalkExtra(view.EmptyView);
			foreach (var item in items)
			{
				if (view is GroupableItemsView grouped && grouped.IsGrouped)
				{
					if (grouped.GroupHeaderTemplate != null)
						this.Walk(this.ItemView(view, grouped.GroupHeaderTemplate, item));
					foreach (var child in (IEnumerable)item)
						this.WalkItem(view, child);
				}
				else
					this.WalkItem(view, item);
			}
			this.WalkExtra(structured?.Footer);
		}

		private void WalkItem(ItemsView view, object item)
		{
			var content = this.ItemView(view, view.ItemTemplate, item);
			Action tap = null;
			if (view is SelectableItemsView selectable && selectable.SelectionMode == SelectionMode.Single)
				tap = () => selectable.SelectedItem = item;
			else if (view is SelectableItemsView multiple && multiple.SelectionMode == SelectionMode.Multiple)
				tap = () => { if (!multiple.SelectedItems.Remove(item)) multiple.SelectedItems.Add(item); };
			else if (view is CarouselView carousel)
				tap = () => Carousel.Show(carousel, view.ItemsSource.Cast<object>().ToList().IndexOf(item));
			if (tap == null)
				this.Walk(content);
			else
				this.Group(content, tap, () => this.Walk(content));
		}

		/// <summary>The view made from an item's template, kept while the list holds the item.</summary>
		private View ItemView(ItemsView view, DataTemplate template, object item)
		{
			var views = s_itemViews.GetOrCreateValue(view);
			if (template is DataTemplateSelector selector)
				template = selector.SelectTemplate(item, view);
			if (item == null || !views.TryGetValue(item, out var content))
			{
				content = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
				content.BindingContext = item;
				content.Parent = view;
				if (item != null)
					views[item] = content;
			}
			return content;
		}

		private void WalkExtra(object extra)
		{
			if (extra is View view)
				this.Walk(view);
			else if (extra is string text)
				this.m_lines.Add(text);
		}

		private void AddNames(Element element)
		{
			if (NameScope.GetNameScope(element) is NameScope scope && typeof(NameScope).GetField("_values", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(scope) is Dictionary<object, string> values)
			{
				foreach (var pair in values)
					this.m_names.TryAdd(pair.Key, pair.Value);
			}
		}

		private string NameOf(Element element)
		{
			return this.m_names.GetValueOrDefault(element) ?? (string.IsNullOrEmpty(element.AutomationId) ? null : element.AutomationId);
		}

		private string LabelText(Label label)
		{
			var text = label.FormattedText == null ? label.Text ?? string.Empty : string.Concat(label.FormattedText.Spans.Select(span =>
			{
				var taps = span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
				if (taps.Count == 0)
					return span.Text;
				var target = this.Add(string.Empty, span.Text, span, () => taps.ForEach(t => t.SendTapped(label)));
				this.m_lines.RemoveAt(this.m_lines.Count - 1);
				return $"{{#{target.Index} {span.Text}}}";
			}));
			return label.TextType == TextType.Html ? StripHtml(text) : text.Trim();
		}

		private static string StripHtml(string html)
		{
			var text = Regex.Replace(html, @"<br\s*/?>|</p>|</div>|</li>", "\n", RegexOptions.IgnoreCase);
			text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
			return string.Join("\n", text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
		}

		private static string KindOf(InputView input) => input is Entry ? "Entry" : input is Editor ? "Editor" : "SearchBar";

		#endregion
	}
}
