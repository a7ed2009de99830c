// Stand-in for Xamarin.Forms.Platform.Android (not the real library): Forms.Init installs a headless platform on
// the phone stand-in (main-thread queue, timers, ticker, named sizes, Application.Properties in a file) and the
// activity shows the app's pages: it lays them out on a phone-sized screen, sends appearing/disappearing,
// creates the renderer registered with [ExportRenderer] for each element, and prints one line per page shown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using AndroidStandIn;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer))]

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static string[] _flags = new string[0];

        public static bool IsInitialized { get; private set; }
        public static Context Context { get; private set; }

        /// <summary>
        /// Flags given after Init are passed straight to Device in this stub, whereas the Android
        /// platform's Forms.SetFlags throws InvalidOperationException once Init has run.
        /// </summary>
        public static void SetFlags(params string[] flags)
        {
            _flags = flags;
            if (IsInitialized)
            {
                Device.SetFlags(_flags);
            }
        }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
            {
                return;
            }

            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Device.SetFlags(_flags);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesFile>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    internal sealed class HeadlessPlatformServices : IPlatformServices
    {
        private static readonly HttpClient _http = new HttpClient();

        public bool IsInvokeRequired => !Phone.Looper.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here; the Android platform reports Dark while the device is in night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Phone.Looper.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => _http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

        public void OpenUriAction(Uri uri) => Phone.OpenLink(uri.ToString());

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Phone.Looper.Post(() =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }, interval);
        }

        public void QuitApplication()
        {
            foreach (var activity in Phone.Activities)
            {
                activity.Finish();
            }
        }

        // No text engine here: text is measured at a fixed advance per character and wrapped to the width.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = view switch
            {
                Label label => label.Text ?? label.FormattedText?.ToString(),
                Button button => button.Text,
                Entry entry => entry.Text ?? entry.Placeholder,
                Editor editor => editor.Text ?? editor.Placeholder,
                SearchBar searchBar => searchBar.Text ?? searchBar.Placeholder,
                _ => null,
            };
            if (text == null)
            {
                return new SizeRequest(view is InputView || view is Switch || view is CheckBox || view is ActivityIndicator ? new Size(48, 48) : Size.Zero);
            }

            var fontSize = (double?)view.GetType().GetProperty("FontSize")?.GetValue(view) ?? 14;
            var width = text.Length * fontSize * 0.55;
            var lines = double.IsInfinity(widthConstraint) || width <= widthConstraint ? 1 : Math.Ceiling(width / widthConstraint);
            var padding = view is Label ? 0 : 16;
            return new SizeRequest(new Size(Math.Min(width, widthConstraint) + padding, (lines * fontSize * 1.2) + padding));
        }
    }

    internal sealed class LooperTicker : Ticker
    {
        private readonly long _start = Environment.TickCount64;
        private bool _enabled;

        protected override void EnableTimer()
        {
            if (!_enabled)
            {
                _enabled = true;
                Phone.Looper.Post(Tick);
            }
        }

        protected override void DisableTimer() => _enabled = false;

        private void Tick()
        {
            if (_enabled)
            {
                SendSignals(Environment.TickCount64 - _start);
                Phone.Looper.Post(Tick, TimeSpan.FromMilliseconds(16));
            }
        }
    }

    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// A fixed screen of 1080 by 1920 pixels at factor 2.625, so ScaledScreenSize is about
        /// 411.4 by 731.4; on Android these values come from the device's display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);
        public override double ScalingFactor => 2.625;
    }

    internal sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary in this stub, so the Device.Styles keys such as TitleStyle resolve
        /// to nothing; the Android platform fills the dictionary with a style for each of those
        /// keys.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // Application.Properties, kept in the app's files folder as the real platform keeps them.
    internal sealed class PropertiesFile : IDeserializer
    {
        private static readonly DataContractSerializer _serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        private static string FilePath => Path.Combine(Phone.FilesDir, "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(FilePath))
            {
                return Task.FromResult<IDictionary<string, object>>(null);
            }

            using var stream = File.OpenRead(FilePath);
            return Task.FromResult<IDictionary<string, object>>((Dictionary<string, object>)_serializer.ReadObject(stream));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var temp = FilePath + ".tmp";
            using (var stream = File.Create(temp))
            {
                _serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }

            File.Move(temp, FilePath, true);
            return Task.CompletedTask;
        }
    }

    internal sealed class AppStorage : IIsolatedStorageFile
    {
        private static string Full(string path) => Path.Combine(Phone.FilesDir, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }

    // The screen: shows Application.MainPage (or its top modal page) after every main-thread message.
    internal static class Screen
    {
        private static readonly Rectangle _bounds = new Rectangle(0, 0, 411, 731);
        private static readonly ConditionalWeakTable<VisualElement, IRenderer> _renderers = new ConditionalWeakTable<VisualElement, IRenderer>();
        private static List<Page> _shown = new List<Page>();
        private static Application _application;

        public static readonly AppLinks AppLinks = new AppLinks();

        static Screen()
        {
            Phone.Looper.Frame += Frame;
        }

        public static void Show(Application application)
        {
            _application = application;
            Frame();
        }

        public static void Hide(Application application)
        {
            if (_application == application)
            {
                _application = null;
                foreach (var page in Enumerable.Reverse(_shown))
                {
                    page.SendDisappearing();
                }

                _shown = new List<Page>();
            }
        }

        // A ListView's rows in view: from the row it was last scrolled to, as many as its height holds. Their cells are
        // made from its template and rendered with the page, and reported appearing and disappearing as the device's list does.
        private sealed class ListRows
        {
            public int First;
            public bool Watched;
            public readonly List<Cell> Shown = new List<Cell>();
            public readonly Dictionary<object, Cell> Cells = new Dictionary<object, Cell>();
        }

        private static readonly ConditionalWeakTable<ListView, ListRows> _lists = new ConditionalWeakTable<ListView, ListRows>();

        private static List<Cell> RowsInView(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var rows = _lists.GetOrCreateValue(list);
            // A grouped ListView gets no rows here, so no cells are made, rendered or reported as
            // appearing for it, while the device's list shows the rows of each group and reports
            // them.
            if (list.IsGroupingEnabled)
            {
                return new List<Cell>();
            }

            if (!rows.Watched)
            {
                rows.Watched = true;
                list.ScrollToRequested += (s, e) => rows.First = Math.Max(0, items.GetGlobalIndexOfItem(((ITemplatedItemsListScrollToRequestedEventArgs)e).Item));
            }

            var count = Math.Max(1, (int)Math.Ceiling(list.Height / (list.RowHeight > 0 ? list.RowHeight : 48)));
            // A row keeps its cell while it stays in view (a recycling list would otherwise make a new one on every look).
            var inView = Enumerable.Range(rows.First, Math.Max(0, Math.Min(count, items.Count - rows.First)))
                .Where(i => items.ListProxy[i] != null).GroupBy(i => items.ListProxy[i]).ToDictionary(g => g.Key, g => g.First());
            foreach (var item in rows.Cells.Keys.Except(inView.Keys).ToList())
            {
                rows.Cells.Remove(item);
            }

            return inView.Select(row => rows.Cells.TryGetValue(row.Key, out var cell) ? cell : rows.Cells[row.Key] = items[row.Value]).ToList();
        }

        private static void Frame()
        {
            var root = _application?.MainPage;
            if (root == null)
            {
                return;
            }

            var pages = new[] { root }.Concat(root.Navigation.ModalStack).ToList();
            var elements = pages.SelectMany(p => new Element[] { p }.Concat(p.Descendants())).ToList();
            var lists = elements.OfType<ListView>().Select(l => (List: l, Rows: RowsInView(l))).ToList();
            foreach (var element in elements.Concat(lists.SelectMany(l => l.Rows.SelectMany(c => c.Descendants()))).OfType<VisualElement>())
            {
                element.IsPlatformEnabled = true;
                if (!_renderers.TryGetValue(element, out _) && Registrar.Registered.GetHandlerTypeForObject(element) is Type rendererType)
                {
                    var renderer = (IRenderer)Activator.CreateInstance(rendererType, Phone.TopActivity ?? (Context)Phone.AppContext);
                    _renderers.Add(element, renderer);
                    renderer.SetElement(element);
                }
            }

            foreach (var page in pages.Where(p => p.Bounds != _bounds))
            {
                page.Layout(_bounds);
            }

            foreach (var (list, rows) in lists)
            {
                var inView = _lists.GetOrCreateValue(list).Shown;
                foreach (var cell in inView.Except(rows).ToList())
                {
                    inView.Remove(cell);
                    list.SendCellDisappearing(cell);
                }

                foreach (var cell in rows.Except(inView).ToList())
                {
                    inView.Add(cell);
                    list.SendCellAppearing(cell);
                }
            }

            var chain = new List<Page>();
            for (var page = pages.Last(); page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
            {
                chain.Add(page);
            }

            var shown = _shown;
            _shown = chain;
            foreach (var page in shown.Except(chain).Reverse())
            {
                page.SendDisappearing();
            }

            foreach (var page in chain.Except(shown))
            {
                page.SendAppearing();
                if (!(page is NavigationPage))
                {
                    Console.WriteLine($"Page shown: {page.GetType().FullName} \"{page.Title}\"");
                }
            }
        }
    }

    internal sealed class AppLinks : IAppIndexingProvider, IAppLinks
    {
        private readonly Dictionary<string, IAppLinkEntry> _entries = new Dictionary<string, IAppLinkEntry>();

        IAppLinks IAppIndexingProvider.AppLinks => this;

        public void RegisterLink(IAppLinkEntry appLink) => _entries[appLink.AppLinkUri.ToString()] = appLink;

        public void DeregisterLink(IAppLinkEntry appLink) => DeregisterLink(appLink.AppLinkUri);

        public void DeregisterLink(Uri appLinkUri) => _entries.Remove(appLinkUri.ToString());
    }
}

namespace Xamarin.Forms.Platform.Android
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    internal interface IRenderer
    {
        void SetElement(VisualElement element);
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IRegisterable, IRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        void IRenderer.SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            }

            Element = (TElement)element;
            if (Element != null)
            {
                Element.PropertyChanged += OnElementPropertyChanged;
            }

            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class SearchBarRenderer : ViewRenderer<SearchBar, global::Android.Views.View>
    {
        public SearchBarRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// The native control is a bare View with no text, query or events, whereas the Android
        /// renderer creates a SearchView.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);
            if (Control == null && e.NewElement != null)
            {
                SetNativeControl(new global::Android.Views.View(Context));
            }
        }
    }

    // A CollectionView's list: its layout manager follows ItemsLayout, its adapter counts the items,
    // with a header and a footer row when set (item view types as Forms numbers them).
    public class CollectionViewRenderer : global::Android.Support.V7.Widget.RecyclerView, IRegisterable, IRenderer
    {
        public CollectionViewRenderer(Context context) : base(context)
        {
        }

        public ItemsView Element { get; private set; }

        protected IItemsLayout ItemsLayout => (Element as StructuredItemsView)?.ItemsLayout;

        void IRenderer.SetElement(VisualElement element)
        {
            Element = (ItemsView)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            SetLayoutManager(SelectLayoutManager(ItemsLayout));
            SetAdapter(new ItemsAdapter(Element));
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs changedProperty)
        {
            if (changedProperty.PropertyName == StructuredItemsView.ItemsLayoutProperty.PropertyName)
            {
                SetLayoutManager(SelectLayoutManager(ItemsLayout));
            }
        }

        protected virtual LayoutManager SelectLayoutManager(IItemsLayout layoutSpecification) => layoutSpecification switch
        {
            GridItemsLayout grid => new global::Android.Support.V7.Widget.GridLayoutManager(Context, grid.Span, (int)grid.Orientation, false),
            LinearItemsLayout linear => new global::Android.Support.V7.Widget.LinearLayoutManager(Context, (int)linear.Orientation, false),
            _ => new global::Android.Support.V7.Widget.LinearLayoutManager(Context, 1, false),
        };

        private sealed class ItemsAdapter : Adapter
        {
            private readonly ItemsView _itemsView;

            public ItemsAdapter(ItemsView itemsView)
            {
                _itemsView = itemsView;
            }

            private object Header => (_itemsView as StructuredItemsView)?.Header;
            private object Footer => (_itemsView as StructuredItemsView)?.Footer;
            private int Items => _itemsView.ItemsSource is ICollection collection ? collection.Count : _itemsView.ItemsSource?.Cast<object>().Count() ?? 0;

            public override int ItemCount => Items + (Header != null ? 1 : 0) + (Footer != null ? 1 : 0);

            public override int GetItemViewType(int position)
            {
                if (position < 0 || position >= ItemCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(position));
                }

                return Header != null && position == 0 ? 43 : Footer != null && position == ItemCount - 1 ? 44 : _itemsView.ItemTemplate != null ? 42 : 41;
            }
        }
    }

    public class FormsAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        private Application _application;
        private bool _started;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application;
            Application.Current = application;
            application.SetAppIndexingProvider(Screen.AppLinks);
            Screen.Show(application);
            CheckForAppLink(Intent);
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (_application != null && !_started)
            {
                _started = true;
                _application.SendStart();
            }
            else
            {
                _application?.SendResume();
            }
        }

        protected internal override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }

        protected internal override void OnDestroy()
        {
            base.OnDestroy();
            Screen.Hide(_application);
        }

        protected internal override void OnNewIntent(global::Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        private void CheckForAppLink(global::Android.Content.Intent intent)
        {
            if (intent?.Action == global::Android.Content.Intent.ActionView && Uri.TryCreate(intent.DataString, UriKind.Absolute, out var link))
            {
                _application?.SendOnAppLinkRequestReceived(link);
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer(Context context) : base(context)
        {
        }

        // As on the device, a pop ends with the page transition, on a later turn of the main thread.
        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            if (e.NewElement != null)
            {
                ((INavigationPageController)e.NewElement).PopRequested += (sender, args) =>
                {
                    var done = new TaskCompletionSource<bool>();
                    Phone.Looper.Post(() => done.SetResult(true), TimeSpan.FromMilliseconds(1));
                    args.Task = done.Task;
                };
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppLinks
{
    // Links the app registers are kept by the platform (Application.AppLinks); nothing to set up here.
    public static class AndroidAppLinks
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.App.Activity activity) => IsInitialized = true;
    }
}
