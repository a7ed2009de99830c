/*
 * A Grid-based filters popup that exposes its frame to other code through a read-only property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Pages.Tabs.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FiltersPopup : Grid
    {
        /// <summary>
        /// There is no setter, so callers can use this frame but cannot replace it.
        /// </summary>
        public Frame MainFrame
        {
            get => _mainFrame;
        }

        public FiltersPopup()
        {
            InitializeComponent();
        }
    }
}
