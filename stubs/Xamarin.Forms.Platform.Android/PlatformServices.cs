// Stand-in for the platform services that Xamarin.Forms.Platform.Android installs (that assembly needs the
// Android workload, which is not here): main-thread dispatch, timers and the animation ticker run on
// AndroidHost's loop; sizes are a phone's (360x640 dp at density 3); storage is a folder of the app's files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !AndroidHost.IsMainThread;
        /// <summary>
        /// Always Light in this stub; Xamarin.Forms on Android reads the night-mode bits of the
        /// current configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => AndroidHost.Post(action);
        public Ticker CreateTicker() => new AndroidTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input ?? ""));
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>Android's sizes in sp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14,
        };

        /// <summary>
        /// Every name gives Color.Default in this stub; Xamarin.Forms on Android maps the named
        /// platform colors to Android colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                Log.Warning("HTTP Request", $"Could not retrieve {uri}, status code {response.StatusCode}");
                return null;
            }
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// A plain folder under the app's files directory, created if absent; Xamarin.Forms on
        /// Android wraps the application's isolated storage instead.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication()
            => new FolderStorage(global::Android.App.Application.Context.FilesDir.AbsolutePath);

        /// <summary>
        /// Only prints a screen line here; on Android the URI is opened by starting an activity
        /// with a view intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => Screen.Print($"[screen] open: {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Schedule() => AndroidHost.PostDelayed(() => { if (callback()) Schedule(); }, interval);
            Schedule();
        }

        public void QuitApplication() => AndroidHost.Quit();

        /// <summary>A rough measure: text at about half its font size per character, one line high.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double Fit(double w) => double.IsPositiveInfinity(widthConstraint) || widthConstraint <= 0 ? w : Math.Min(w, widthConstraint);
            Size size;
            // Estimates instead of measuring a native view as Xamarin.Forms on Android does: a
            // 10-character label at size 14 is 70 wide and 16.8 high, or 35 wide and 33.6 high
            // under a width limit of 35; unlisted view types get 0 by 0.
            switch (view)
            {
                case Label label:
                {
                    var fontSize = label.FontSize > 0 ? label.FontSize : 14;
                    var text = label.Text ?? string.Concat(label.FormattedText?.Spans.Select(s => s.Text) ?? Enumerable.Empty<string>());
                    var width = text.Length * fontSize * 0.5;
                    var fitted = Fit(width);
                    var lines = fitted > 0 ? Math.Max(1, Math.Ceiling(width / fitted)) : 1;
                    size = new Size(fitted, lines * fontSize * 1.2);
                    break;
                }
                case Button button:
                    size = new Size(Fit((button.Text?.Length ?? 0) * button.FontSize * 0.55 + 32), 48);
                    break;
                case Entry _: case Editor _: case SearchBar _: case Picker _: case DatePicker _: case TimePicker _:
                    size = new Size(Fit(200), 48);
                    break;
                case Switch _: size = new Size(51, 31); break;
                case CheckBox _: size = new Size(40, 40); break;
                case ActivityIndicator _: size = new Size(48, 48); break;
                case Image _: case ImageButton _: size = new Size(24, 24); break;
                default: size = new Size(0, 0); break;
            }
            return new SizeRequest(size, size);
        }
    }

    /// <summary>Animation frames at about 60 per second, run on the main loop.</summary>
    sealed class AndroidTicker : Ticker
    {
        Timer _timer;
        int _pending;

        /// <summary>
        /// Frames come from a 16 ms thread-pool timer here, not the platform's animator; a tick
        /// while the last frame still waits on the main loop is dropped.
        /// </summary>
        protected override void EnableTimer()
        {
            _timer?.Dispose();
            _timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref _pending, 1) == 1) return;
                AndroidHost.Post(() => { Interlocked.Exchange(ref _pending, 0); SendSignals(); });
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo() { CurrentOrientation = DeviceOrientation.Portrait; }
        /// <summary>
        /// Fixed phone metrics and portrait orientation in this stub; the real device info reads
        /// the display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>The styles that Device.Styles names, with Android's text sizes.</summary>
    sealed class AndroidSystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Fixed sizes here; Xamarin.Forms on Android takes these styles from the theme's text
        /// appearances.
        /// </summary>
        public IResourceDictionary GetSystemResources()
        {
            Style LabelStyle(double fontSize) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(24),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(16),
                [Device.Styles.BodyStyleKey] = LabelStyle(16),
                [Device.Styles.CaptionStyleKey] = LabelStyle(12),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14),
            };
        }
    }

    /// <summary>Application.Properties, kept in the app's files folder.</summary>
    sealed class AndroidDeserializer : IDeserializer
    {
        const string FileName = "PropertyStore.forms";
        static string PathName => System.IO.Path.Combine(global::Android.App.Application.Context.FilesDir.AbsolutePath, FileName);

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = null;
            try
            {
                if (File.Exists(PathName))
                    using (var stream = File.OpenRead(PathName))
                        result = (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream);
            }
            catch (Exception e) { Log.Warning("Xamarin.Forms PropertyStore", $"Exception while reading Application properties: {e}"); }
            return Task.FromResult(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var copy = new Dictionary<string, object>(properties);
            var temp = PathName + ".tmp";
            using (var stream = File.Create(temp))
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, copy);
            File.Move(temp, PathName, true);
            return Task.CompletedTask;
        }
    }

    /// <summary>Finds the objects of type T that an expression reads (closure fields and constants).</summary>
    sealed class AndroidExpressionSearch : ExpressionVisitor, IExpressionSearch
    {
        readonly List<object> _results = new List<object>();
        Type _type;

        public List<T> FindObjects<T>(Expression expression) where T : class
        {
            lock (this)
            {
                _results.Clear();
                _type = typeof(T);
                Visit(expression);
                return _results.OfType<T>().ToList();
            }
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            if (node.Expression is ConstantExpression constant && constant.Value != null)
            {
                var value = node.Member is FieldInfo field ? field.GetValue(constant.Value)
                    : node.Member is PropertyInfo property ? property.GetValue(constant.Value) : null;
                if (value != null && _type.IsInstanceOfType(value)) _results.Add(value);
            }
            return base.VisitMember(node);
        }

        protected override Expression VisitConstant(ConstantExpression node)
        {
            if (node.Value != null && _type.IsInstanceOfType(node.Value)) _results.Add(node.Value);
            return base.VisitConstant(node);
        }
    }

    /// <summary>Isolated storage as a folder.</summary>
    sealed class FolderStorage : IIsolatedStorageFile
    {
        readonly string _root;
        public FolderStorage(string root) { _root = root; Directory.CreateDirectory(root); }
        string Full(string path) => System.IO.Path.Combine(_root, path ?? "");

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
