// Stands in for the phone's host (the Android head project): it starts the app on a UI thread, shows its
// pages, alerts and action sheets as text and passes the user's touches, typing and hardware keys to it.
namespace MelvaDex.Device
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;
	using Xamarin.Forms;
	using Xamarin.Forms.Internals;

	/// <summary>
	/// The phone as tests and the console drive it: <see cref="Start"/>, then <see cref="Do"/> per command, then <see cref="Stop"/>.
	/// </summary>
	public sealed partial class Phone
	{
		#region Fields

		private static int s_requests;
		private static IDisposable s_watch;
		private readonly List<object> m_alerts = new List<object>();
		private readonly StringBuilder m_actions = new StringBuilder();
		private UiLoop m_loop;
		private Application m_app;
		private Screen m_screen;
		private Page m_shown;
		private bool m_asleep;
		private TextWriter m_console;
		private string[] m_args;

		#endregion

		#region Properties

		/// <summary>The folder the app keeps its data in.</summary>
		public static string DataFolder => Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME") is string home && home.Length > 0 ? home : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share"), "MelvaDex.VelvaRex");

		/// <summary>The device-action lines (browser:, dial:, notification: …) printed since the step before.</summary>
		public string Actions { get; private set; } = string.Empty;

		/// <summary>What the app threw on its UI thread (on a phone, each would be a crash).</summary>
		public List<Exception> Crashes { get; } = new List<Exception>();

		#endregion

		#region Methods

		/// <summary>Starts the UI thread and the app (args: --server HOST:PORT, --start PAGE) and returns the first screen.</summary>
		public string Start(string[] args)
		{
			WatchHttp();
			this.m_args = args;
			this.m_console = Console.Out;
			Console.SetOut(TextWriter.Synchronized(new ActionWriter(this.m_console, this.m_actions)));
			this.m_loop = new UiLoop();
			this.m_loop.Crashed = ex => { this.Crashes.Add(ex); Console.Error.WriteLine($"crash: {ex}"); };
			Device.PlatformServices = new PlatformServices(this.m_loop, Path.Combine(DataFolder, "store"));
			Device.Info = new PhoneInfo();
			Ticker.SetDefault(null);
			Device.SetIdiom(TargetIdiom.Phone);
			Device.SetFlags(Array.Empty<string>());
			DependencyService.Register<ISystemResourcesProvider, SystemResources>();
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => this.m_alerts.Add(alert));
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) => this.m_alerts.Add(sheet));
			this.m_loop.Invoke(() =>
			{
				this.m_app = this.CreateApp(args);
				this.m_app.SendStart();
			});
			var screen = this.Settle();
			return this.m_loop.Invoke(() => this.AfterStart(args)) ? this.Settle() : screen;
		}

		/// <summary>Runs one console command and returns the screen once the app has settled.</summary>
		public string Do(string command)
		{
			var words = (command ?? string.Empty).Trim().Split(' ', 2);
			var rest = words.Length > 1 ? words[1].Trim() : string.Empty;
			if (words[0].ToLowerInvariant() == "restart")
			{
				// The app is closed as quit closes it and opened again; the backend keeps running.
				this.Stop();
				return this.Start(this.m_args);
			}
			string message = null;
			try
			{
				this.m_loop.Invoke(() => message = this.Run(words[0].ToLowerInvariant(), rest));
			}
			catch (ArgumentException ex)
			{
				message = ex.Message;
			}
			catch (Exception ex)
			{
				this.Crashes.Add(ex);
				message = $"crash: {ex}";
			}
			var screen = this.Settle();
			lock (this.m_actions)
			{
				this.Actions = this.m_actions.ToString();
				this.m_actions.Clear();
			}
			return message == null ? screen : $"?? {message}{Environment.NewLine}{screen}";
		}

		/// <summary>Closes the app and its UI thread; a later <see cref="Start"/> begins afresh.</summary>
		public void Stop()
		{
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
			this.m_loop?.Stop();
			Application.Current = null;
			if (this.m_console != null)
				Console.SetOut(this.m_console);
			this.m_alerts.Clear();
			this.m_shown = null;
			this.m_asleep = false;
		}

		private string Run(string verb, string rest)
		{
			switch (verb)
			{
				case "":
				case "look":
					return null;
				case "tap" when this.m_asleep:
				case "type" when this.m_asleep:
				case "toggle" when this.m_asleep:
				case "answer" when this.m_asleep:
				case "back" when this.m_asleep:
					return "the app is in the background: resume";
				case "tap" when this.m_alerts.Count > 0:
				case "answer" when this.m_alerts.Count > 0 || !this.FingerprintPending:
					return this.Answer(rest);
				case "answer":
					this.AnswerFingerprint(string.Equals(rest, "success", StringComparison.OrdinalIgnoreCase));
					return null;
				case "tap":
				case "toggle":
					this.Current.Find(rest, false).Tap();
					return null;
				case "type":
					return this.Type(rest);
				case "back":
					return this.Back();
				case "sleep":
					this.m_asleep = true;
					this.m_app.SendSleep();
					return null;
				case "resume":
					this.m_asleep = false;
					this.m_app.SendResume();
					return null;
				case "network":
					this.SetNetwork(rest != "off");
					return null;
				case "push":
					var parts = rest.Split(" / ", 2);
					var (title, body) = (parts[0], parts.Length > 1 ? parts[1] : string.Empty);
					Task.Run(() => this.Push(title, body));
					return null;
				default:
					return "commands: tap TEXT|#N, type NAME TEXT, toggle NAME, answer TEXT, back, sleep, resume, network off|on, push TITLE / BODY, restart, quit";
			}
		}

		private Screen Current => this.m_screen ?? throw new ArgumentException("no page is shown");

		private string Answer(string text)
		{
			var top = this.m_alerts.LastOrDefault() ?? throw new ArgumentException("no alert is open");
			if (top is AlertArguments alert && string.Equals(text, alert.Accept, StringComparison.OrdinalIgnoreCase))
				alert.SetResult(true);
			else if (top is AlertArguments cancel && string.Equals(text, cancel.Cancel, StringComparison.OrdinalIgnoreCase))
				cancel.SetResult(false);
			else if (top is ActionSheetArguments sheet && Buttons(sheet).FirstOrDefault(b => string.Equals(text, b, StringComparison.OrdinalIgnoreCase)) is string button)
				sheet.SetResult(button);
			else
				return $"the alert has no button '{text}'";
			this.m_alerts.Remove(top);
			return null;
		}

		private string Type(string rest)
		{
			// The longest name (names and placeholders may hold spaces) that the text starts with.
			var found = this.Current.Targets.Where(t => t.Tap == null)
				.SelectMany(t => t.Names.Append("#" + t.Index).Append(t.Index.ToString()).Select(n => (t, n)))
				.Where(x => rest.Equals(x.n, StringComparison.OrdinalIgnoreCase) || rest.StartsWith(x.n + " ", StringComparison.OrdinalIgnoreCase))
				.OrderByDescending(x => x.n.Length).FirstOrDefault();
			if (found.t == null)
				return $"no entry is named as '{rest}' starts";
			var text = rest.Substring(found.n.Length).TrimStart();
			if (found.t.Element is Picker picker)
				picker.SelectedIndex = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase)));
			else
				((InputView)found.t.Element).Text = text;
			// The line ends as the keyboard's return key does.
			(found.t.Element as Entry)?.SendCompleted();
			return null;
		}

		// As Android's back key: an open alert is cancelled; else the top page may handle it (NavigationPage pops);
		// else a modal page is popped; else the app goes to the background.
		private string Back()
		{
			if (this.m_alerts.LastOrDefault() is object top)
			{
				if (top is AlertArguments alert)
					alert.SetResult(false);
				else
					((ActionSheetArguments)top).SetResult(((ActionSheetArguments)top).Cancel);
				this.m_alerts.Remove(top);
				return null;
			}
			var modals = this.m_app.MainPage?.Navigation.ModalStack;
			var page = modals?.Count > 0 ? modals.Last() : this.m_app.MainPage;
			if (page == null || page.SendBackButtonPressed())
				return null;
			if (modals?.Count > 0)
			{
				this.m_app.MainPage.Navigation.PopModalAsync();
				return null;
			}
			this.m_asleep = true;
			this.m_app.SendSleep();
			return null;
		}

		/// <summary>Waits until the UI thread and the app's HTTP calls are idle and the screen has not changed for 300 ms (10 s at most).</summary>
		private string Settle()
		{
			var watch = Stopwatch.StartNew();
			var still = Stopwatch.StartNew();
			string last = null;
			while (true)
			{
				while ((!this.m_loop.IsIdle || Volatile.Read(ref s_requests) > 0) && watch.ElapsedMilliseconds < 10000)
					Thread.Sleep(10);
				var text = this.m_loop.Invoke(this.Draw);
				if (text != last)
				{
					last = text;
					still.Restart();
				}
				else if ((still.ElapsedMilliseconds >= 300 && this.m_screen?.Busy != true) || watch.ElapsedMilliseconds >= 10000)
				{
					return text;
				}
				Thread.Sleep(30);
			}
		}

		private string Draw()
		{
			if (this.m_asleep)
				return "(the app is in the background: resume)";
			// Pages on screen are "rendered": Forms holds back their alerts until then.
			Page page = null;
			foreach (var root in new[] { this.m_app.MainPage }.Concat(this.m_app.MainPage?.Navigation.ModalStack ?? Enumerable.Empty<Page>()))
			{
				for (page = root; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
				{
					page.IsPlatformEnabled = true;
					if ((page as IPageContainer<Page>)?.CurrentPage == null)
						break;
				}
			}
			if (page == null)
			{
				this.m_screen = null;
				return "(no page)";
			}
			if (page != this.m_shown)
			{
				// What a phone does when a page comes on screen or leaves it.
				this.m_shown?.SendDisappearing();
				this.m_shown = page;
				page.SendAppearing();
			}
			this.m_screen = new Screen(page);
			var text = new StringBuilder(this.m_screen.Text);
			switch (this.m_alerts.LastOrDefault())
			{
				case AlertArguments alert:
					text.AppendLine().Append($"!! alert: {alert.Title} | {alert.Message} ").AppendJoin(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"[{b}]"));
					break;
				case ActionSheetArguments sheet:
					text.AppendLine().Append($"!! action sheet: {sheet.Title} ").AppendJoin(" ", Buttons(sheet).Select(b => $"[{b}]"));
					break;
			}
			if (this.FingerprintPending)
				text.AppendLine().Append("!! fingerprint prompt: answer success|fail");
			return text.ToString();
		}

		private static IEnumerable<string> Buttons(ActionSheetArguments sheet)
		{
			return (sheet.Buttons ?? Enumerable.Empty<string>()).Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null);
		}

		/// <summary>Counts the HTTP requests in flight, through the events HttpClient raises.</summary>
		private static void WatchHttp()
		{
			if (s_watch == null)
				s_watch = DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
				{
					if (listener.Name == "HttpHandlerDiagnosticListener")
						listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
						{
							if (e.Key.EndsWith("HttpRequestOut.Start"))
								Interlocked.Increment(ref s_requests);
							else if (e.Key.EndsWith("HttpRequestOut.Stop"))
								Interlocked.Decrement(ref s_requests);
						}));
				}));
		}

		#endregion

		private sealed class Observer<T> : IObserver<T>
		{
			private readonly Action<T> m_next;

			public Observer(Action<T> next) => this.m_next = next;

			public void OnCompleted() { }

			public void OnError(Exception error) { }

			public void OnNext(T value) => this.m_next(value);
		}

		/// <summary>Console.Out while the phone runs: passes everything on and keeps it for <see cref="Actions"/>.</summary>
		private sealed class ActionWriter : TextWriter
		{
			private readonly TextWriter m_inner;
			private readonly StringBuilder m_log;

			public ActionWriter(TextWriter inner, StringBuilder log) => (this.m_inner, this.m_log) = (inner, log);

			public override Encoding Encoding => this.m_inner.Encoding;

			public override void Write(char value) => this.Write(value.ToString());

			public override void Write(string value)
			{
				this.m_inner.Write(value);
				lock (this.m_log)
					this.m_log.Append(value);
			}

			public override void WriteLine(string value) => this.Write(value + this.NewLine);

			public override void Flush() => this.m_inner.Flush();
		}
	}
}
