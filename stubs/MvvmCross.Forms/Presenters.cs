// Stand-in for MvvmCross.Forms (not the real library): the page presenter, finding a view model's page by name, and the presentation attributes.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Exceptions;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Logging;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Forms.Presenters.Attributes
{
    public enum TabbedPosition
    {
        Root,
        Tab
    }

    public abstract class MvxPagePresentationAttribute : Attribute
    {
        public bool WrapInNavigationPage { get; set; } = true;
        public bool NoHistory { get; set; }
        public bool Animated { get; set; } = true;
        public string Icon { get; set; }
        public Type HostViewModelType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MvxContentPagePresentationAttribute : MvxPagePresentationAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MvxTabbedPagePresentationAttribute : MvxPagePresentationAttribute
    {
        public MvxTabbedPagePresentationAttribute(TabbedPosition position = TabbedPosition.Tab)
        {
            Position = position;
        }

        public TabbedPosition Position { get; set; }
    }
}

namespace MvvmCross.Forms.Presenters
{
    public interface IMvxFormsViewPresenter : IMvxViewPresenter
    {
        Application FormsApplication { get; }
        IMvxFormsPagePresenter FormsPagePresenter { get; set; }
    }

    public interface IMvxFormsPagePresenter : IMvxViewPresenter
    {
        Task<bool> Close(IMvxViewModel viewModel);
        TPage GetPageOfType<TPage>(Page rootPage = null) where TPage : Page;
    }

    /// <summary>The platform side: gives the Forms application and passes requests to the page presenter.</summary>
    public class MvxFormsViewPresenter : IMvxFormsViewPresenter
    {
        private readonly Func<Application> _formsApplication;

        public MvxFormsViewPresenter(Func<Application> formsApplication)
        {
            _formsApplication = formsApplication;
        }

        public Application FormsApplication => _formsApplication();

        public IMvxFormsPagePresenter FormsPagePresenter { get; set; }

        public Task<bool> Show(IMvxViewModel viewModel) => FormsPagePresenter.Show(viewModel);

        public Task<bool> ChangePresentation(MvxPresentationHint hint) => FormsPagePresenter.ChangePresentation(hint);
    }

    /// <summary>
    /// Shows XxxViewModel with the page class XxxPage (any loaded assembly that references Forms).
    /// Pages go on the root NavigationPage; the first page or a NoHistory page replaces MainPage.
    /// </summary>
    public class MvxFormsPagePresenter : IMvxFormsPagePresenter
    {
        private static readonly ConcurrentDictionary<Type, Type> _pageTypes = new ConcurrentDictionary<Type, Type>();

        public MvxFormsPagePresenter(IMvxFormsViewPresenter platformPresenter)
        {
            PlatformPresenter = platformPresenter;
        }

        public IMvxFormsViewPresenter PlatformPresenter { get; }

        public Application FormsApplication => PlatformPresenter?.FormsApplication ?? Application.Current;

        /// <summary>
        /// Of the presentation attributes this stub reads only WrapInNavigationPage, NoHistory and
        /// Animated, so a page marked MvxTabbedPagePresentationAttribute is shown like a content
        /// page. MvvmCross instead places a Tab-position page as a child of its host tabbed page.
        /// </summary>
        public virtual async Task<bool> Show(IMvxViewModel viewModel)
        {
            var application = FormsApplication;
            var pageType = _pageTypes.GetOrAdd(viewModel.GetType(), FindPageType)
                ?? throw new MvxException("No page found for " + viewModel.GetType().Name);
            var page = (Page)Activator.CreateInstance(pageType);
            if (page is IMvxPage mvxPage)
            {
                mvxPage.ViewModel = viewModel;
            }
            else
            {
                page.BindingContext = viewModel;
            }
            var attribute = GetPresentationAttribute(pageType);
            var root = application.MainPage == null ? null : GetPageOfType<NavigationPage>();
            if (root == null || attribute.NoHistory || !attribute.WrapInNavigationPage)
            {
                application.MainPage = attribute.WrapInNavigationPage ? new NavigationPage(page) : page;
                return true;
            }
            await root.PushAsync(page, attribute.Animated);
            return true;
        }

        /// <summary>
        /// This stub searches only the navigation stacks, never the modal stacks, so it cannot
        /// close a page that was pushed modally. MvvmCross also finds and pops pages shown modally.
        /// </summary>
        public virtual async Task<bool> Close(IMvxViewModel viewModel)
        {
            // The page may stand in any navigation stack down the shown pages (a tab's own stack too).
            NavigationPage root = null;
            Page page = null;
            for (var shown = FormsApplication?.MainPage; shown != null && page == null; shown = (shown as IPageContainer<Page>)?.CurrentPage)
            {
                root = shown as NavigationPage;
                page = root?.Navigation.NavigationStack.FirstOrDefault(p => p is IMvxPage mvxPage && ReferenceEquals(mvxPage.ViewModel, viewModel));
            }
            if (page == null)
            {
                MvxLog.Instance?.Warn("No page to close for {0}", viewModel?.GetType().Name);
                return false;
            }
            return await ClosePage(root, page, GetPresentationAttribute(page.GetType()));
        }

        protected virtual Task<bool> ClosePage(Page rootPage, Page page, MvxPagePresentationAttribute attribute)
        {
            rootPage.Navigation.RemovePage(page);
            return Task.FromResult(true);
        }

        public virtual async Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is MvxClosePresentationHint closeHint)
            {
                return await Close(closeHint.ViewModelToClose);
            }
            var navigation = GetPageOfType<NavigationPage>()?.Navigation;
            if (navigation == null)
            {
                return false;
            }
            if (hint is MvxPopToRootPresentationHint toRoot)
            {
                while (navigation.ModalStack.Count > 0)
                {
                    await navigation.PopModalAsync(toRoot.Animated);
                }
                await navigation.PopToRootAsync(toRoot.Animated);
            }
            else if (hint is MvxPopRecursivePresentationHint recursive)
            {
                for (var i = 0; i < recursive.LevelsDeep && navigation.NavigationStack.Count > 1; i++)
                {
                    await navigation.PopAsync(recursive.Animated);
                }
            }
            return true;
        }

        public virtual TPage GetPageOfType<TPage>(Page rootPage = null) where TPage : Page
        {
            return FindPage<TPage>(rootPage ?? FormsApplication?.MainPage);
        }

        private static TPage FindPage<TPage>(Page page) where TPage : Page
        {
            switch (page)
            {
                case TPage found:
                    return found;
                case NavigationPage navigationPage:
                    return FindPage<TPage>(navigationPage.CurrentPage);
                case MultiPage<Page> multiPage:
                    return FindPage<TPage>(multiPage.CurrentPage);
                default:
                    return null;
            }
        }

        protected virtual MvxPagePresentationAttribute GetPresentationAttribute(Type pageType)
        {
            return pageType.GetCustomAttribute<MvxPagePresentationAttribute>(true) ?? new MvxContentPagePresentationAttribute();
        }

        private static Type FindPageType(Type viewModelType)
        {
            var name = viewModelType.Name;
            name = (name.EndsWith("ViewModel") ? name.Substring(0, name.Length - "ViewModel".Length) : name) + "Page";
            var formsAssembly = typeof(Page).Assembly.GetName().Name;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == formsAssembly))
                .SelectMany(LoadableTypes)
                .FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(Page).IsAssignableFrom(t));
        }

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
