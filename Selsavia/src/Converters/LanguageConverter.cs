/*
 * Looks up localized interface strings through a ResourceManager, taking the culture from a
 * language stored by ILocalPropertiesService resolved from the MvvmCross container. One Convert
 * overload serves XAML bindings and the other serves code. Both record the applied code in
 * _lastLangCodeUsed, which LastLanguageCodeUsed exposes. ActualLanguageCode reports the language a
 * lookup would use now. Failures are swallowed and yield empty or null text instead of exceptions.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using Selsavia.Core.Interfaces;
using MvvmCross;
using Xamarin.Forms;
namespace Selsavia.Converters
{
    /// <summary>
    /// Looks up interface labels in the Selsavia.Resources.Resources set of the Selsavia
    /// assembly. The user's selected language overrides the culture passed in.
    /// </summary>
    public class LanguageConverter : IValueConverter, ILanguageConverter
    {
        /// <summary>
        /// Set only when a Convert call finds a selected language. It stays null until then and
        /// keeps its old value when a later call finds no selection.
        /// </summary>
        private string _lastLangCodeUsed;

        public string LastLanguageCodeUsed { get => _lastLangCodeUsed; }
        public string ActualLanguageCode
        {
            get
            {
                // Starts from the thread culture. A selected code with a hyphen, e.g. "pt-BR", is
                // returned unchanged, while one without, e.g. "es", goes through CultureInfo and
                // comes back as its two-letter name. With no selection, an en-US thread gives
                // "en".
                CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
                var name = new AssemblyName("Selsavia");
                Assembly thisAssembly = Assembly.Load(name);
                ResourceManager resourceManager = new ResourceManager("Selsavia.Resources.Resources", thisAssembly);

                try
                {
                    var localPropertiesService = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();
                    if (localPropertiesService.IsThereLangSelected())
                    {
                        cultureInfo = new CultureInfo(localPropertiesService.GetLanguageSelected());
                        if (localPropertiesService.GetLanguageSelected().Contains("-"))
                            return localPropertiesService.GetLanguageSelected();
                    }
                }
                catch (Exception ex)
                {
                }
                // If resolving the service or building the culture throws, the empty catch leaves
                // the thread culture in place, so a two-letter code is still returned.
                return cultureInfo.TwoLetterISOLanguageName;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string translatedValue = string.Empty;
            // The resource key comes from the binding's ConverterParameter, and the bound value
            // itself is ignored.
            string parameterAsString = parameter as string;
            if (string.IsNullOrEmpty(parameterAsString))
            {
                return string.Empty;
            }

            try
            {
                var name = new AssemblyName("Selsavia");
                Assembly thisAssembly = Assembly.Load(name);
                ResourceManager resourceManager = new ResourceManager("Selsavia.Resources.Resources", thisAssembly);
                // This inner try means a failure to read the selection keeps the culture passed by
                // the binding instead of abandoning the lookup.
                try
                {
                    var localPropertiesService = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();
                    if (localPropertiesService.IsThereLangSelected())
                    {
                        _lastLangCodeUsed =  localPropertiesService.GetLanguageSelected();
                        culture = new CultureInfo(_lastLangCodeUsed);
                    }
                }
                catch (Exception ex)
                {
                }
                // GetString returns null for an unknown key. The Replace below then throws, the
                // outer catch swallows it, and null is returned because translatedValue was
                // already overwritten.
                translatedValue = resourceManager.GetString(parameterAsString, culture);
                // Resource text may hold a literal backslash-n pair, which becomes a real line
                // break here.
                translatedValue = translatedValue.Replace("\\n", Environment.NewLine);

            }
            catch (Exception ex)
            {
            }
            return translatedValue;
        }

        /// <summary>
        /// Code-side variant that starts from CultureInfo.CurrentCulture and uses a single try. If
        /// the service cannot be resolved, the whole lookup is abandoned and an empty string is
        /// returned.
        /// </summary>
        public string Convert(string parameter)
        {
            string translatedValue = string.Empty;
            if (string.IsNullOrEmpty(parameter))
            {
                return string.Empty;
            }

            try
            {
                var name = new AssemblyName("Selsavia");
                Assembly thisAssembly = Assembly.Load(name);
                ResourceManager resourceManager = new ResourceManager("Selsavia.Resources.Resources", thisAssembly);
                var culture = CultureInfo.CurrentCulture;
                var localPropertiesService = Mvx.IoCProvider.Resolve<ILocalPropertiesService>();
                if (localPropertiesService.IsThereLangSelected())
                {
                    _lastLangCodeUsed = localPropertiesService.GetLanguageSelected();
                    culture = new CultureInfo(_lastLangCodeUsed);
                }
                translatedValue = resourceManager.GetString(parameter, culture);
                translatedValue = translatedValue.Replace("\\n", Environment.NewLine);

            }
            catch (Exception ex)
            {
            }
            return translatedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Repeats the lookup from parameter, so a two-way binding writes back the localized
            // label rather than the edited value.
            return Convert(value, targetType, parameter, culture);
        }
    }
}
