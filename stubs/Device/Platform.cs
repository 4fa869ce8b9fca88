// Stands in for the phone's host (the Android head project): the Xamarin.Forms platform services that
// Forms.Init and the activity supply on a phone, over one UI thread with its own message loop.
namespace MelvaDex.Device
{
	using System;
	using System.Collections.Concurrent;
	using System.IO;
	using System.Net.Http;
	using System.Reflection;
	using System.Security.Cryptography;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;
	using Xamarin.Forms;
	using Xamarin.Forms.Internals;

	/// <summary>
	/// The UI thread: runs posted work in order, as Android's main looper does.
	/// </summary>
	public sealed class UiLoop : SynchronizationContext
	{
		#region Fields

		private readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
		private readonly Thread m_thread;
		private int m_pending;

		#endregion

		#region Constructors

		public UiLoop()
		{
			this.m_thread = new Thread(this.Run) { IsBackground = true, Name = "UI" };
			this.m_thread.Start();
		}

		#endregion

		#region Properties

		public bool IsCurrent => Thread.CurrentThread == this.m_thread;

		/// <summary>True while no work is queued or running.</summary>
		public bool IsIdle => Volatile.Read(ref this.m_pending) == 0;

		/// <summary>Called with what the app's code throws on the UI thread (a crash on a phone).</summary>
		public Action<Exception> Crashed { get; set; }

		#endregion

		#region Methods

		public override void Post(SendOrPostCallback d, object state) => this.Enqueue(() => d(state));

		public override void Send(SendOrPostCallback d, object state) => this.Invoke(() => d(state));

		public override SynchronizationContext CreateCopy() => this;

		public void Enqueue(Action action)
		{
			Interlocked.Increment(ref this.m_pending);
			try
			{
				this.m_queue.Add(action);
			}
			catch (InvalidOperationException)
			{
				// The loop has stopped: work for a closed app is dropped.
				Interlocked.Decrement(ref this.m_pending);
			}
		}

		/// <summary>Runs <paramref name="func"/> on the UI thread and waits for its result.</summary>
		public T Invoke<T>(Func<T> func)
		{
			if (this.IsCurrent)
				return func();
			var done = new TaskCompletionSource<T>();
			this.Enqueue(() =>
			{
				try { done.SetResult(func()); }
				catch (Exception ex) { done.SetException(ex); }
			});
			return done.Task.GetAwaiter().GetResult();
		}

		public void Invoke(Action action) => this.Invoke<object>(() => { action(); return null; });

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => this.Enqueue(() =>
			{
				if (callback())
					timer.Change(interval, Timeout.InfiniteTimeSpan);
				else
					timer.Dispose();
			}), null, interval, Timeout.InfiniteTimeSpan);
		}

		public void Stop() => this.m_queue.CompleteAdding();

		private void Run()
		{
			SynchronizationContext.SetSynchronizationContext(this);
			foreach (var action in this.m_queue.GetConsumingEnumerable())
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					this.Crashed?.Invoke(ex);
				}
				finally
				{
					Interlocked.Decrement(ref this.m_pending);
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// What Forms.Init registers on Android, for this machine.
	/// </summary>
	public sealed class PlatformServices : IPlatformServices
	{
		#region Fields

		private static readonly HttpClient s_http = new HttpClient();
		private readonly UiLoop m_loop;
		private readonly string m_storeFolder;

		#endregion

		#region Constructors

		public PlatformServices(UiLoop loop, string storeFolder)
		{
			this.m_loop = loop;
			this.m_storeFolder = storeFolder;
		}

		#endregion

		#region Properties

		public bool IsInvokeRequired => !this.m_loop.IsCurrent;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public string RuntimePlatform => Device.Android;

		#endregion

		#region Methods

		public void BeginInvokeOnMainThread(Action action) => this.m_loop.Enqueue(action);

		public Ticker CreateTicker() => new LoopTicker(this.m_loop);

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

		public string GetMD5Hash(string input) => this.GetHash(input);

		// Android's sizes for the named font sizes, in scaled pixels.
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Header: return 96;
				case NamedSize.Title: return 24;
				case NamedSize.Subtitle: return 16;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			var response = await s_http.GetAsync(uri, cancellationToken);
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsStreamAsync(cancellationToken);
		}

		public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(this.m_storeFolder);

		public void OpenUriAction(Uri uri) => Console.WriteLine($"browser: {uri}");

		public void StartTimer(TimeSpan interval, Func<bool> callback) => this.m_loop.StartTimer(interval, callback);

		public void QuitApplication() => Console.WriteLine("quit: the app asked to close");

		// Nothing is drawn here: a view measures as its text would at 8 x 20 per character.
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? string.Empty;
			return new SizeRequest(new Size(Math.Min(widthConstraint, 8 * text.Length), 20));
		}

		#endregion
	}

	/// <summary>
	/// Animation ticks at 60 per second on the UI thread.
	/// </summary>
	internal sealed class LoopTicker : Ticker
	{
		private readonly UiLoop m_loop;
		private bool m_enabled;

		public LoopTicker(UiLoop loop) => this.m_loop = loop;

		protected override void EnableTimer()
		{
			this.m_enabled = true;
			this.m_loop.StartTimer(TimeSpan.FromMilliseconds(16), () => { if (this.m_enabled) this.SendSignals(); return this.m_enabled; });
		}

		protected override void DisableTimer() => this.m_enabled = false;
	}

	/// <summary>
	/// A phone-sized screen: 411 x 731 at density 2.625.
	/// </summary>
	internal sealed class PhoneInfo : DeviceInfo
	{
		public override Size PixelScreenSize => new Size(1080, 1920);

		public override Size ScaledScreenSize => new Size(411, 731);

		public override double ScalingFactor => 2.625;
	}

	/// <summary>
	/// The Device.Styles a platform supplies as system resources.
	/// </summary>
	internal sealed class SystemResources : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			var dictionary = new ResourceDictionary();
			foreach (var (key, size) in new[] { (Device.Styles.TitleStyleKey, 24.0), (Device.Styles.SubtitleStyleKey, 16.0), (Device.Styles.BodyStyleKey, 16.0), (Device.Styles.CaptionStyleKey, 12.0), (Device.Styles.ListItemTextStyleKey, 16.0), (Device.Styles.ListItemDetailTextStyleKey, 14.0) })
			{
				var style = new Style(typeof(Label));
				style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
				dictionary[key] = style;
			}
			return dictionary;
		}
	}

	/// <summary>
	/// The app's isolated storage, a folder under the app data.
	/// </summary>
	internal sealed class FolderStore : IIsolatedStorageFile
	{
		private readonly string m_root;

		public FolderStore(string root) => this.m_root = root;

		public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(this.Full(path)));

		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(this.Full(path)));

		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(this.Full(path)));

		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(this.Full(path))));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => this.OpenFileAsync(path, mode, access, FileShare.Read);

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(this.Full(path), mode, access, share));

		private string Full(string path) => Path.Combine(this.m_root, path);
	}
}
