/*
 * Registers a renderer for CustomCollectionView that swaps in a grid layout manager whose span
 * lookup lets some rows fill the full width. On the first element property change it builds a
 * PlainGridLayoutManager from the GridItemsLayout span and orientation and installs it once. The
 * manager replaces any lookup it is given with a GridLayoutSpanSizeLookup bound to the same span
 * and renderer. The lookup then asks the renderer's adapter for the view type at each position.
 */
[assembly: Xamarin.Forms.Platform.Android.ExportRenderer(typeof(Selsavia.CustomControls.CustomCollectionView), typeof(Selsavia.Droid.Renderers.CustomCollectionViewRenderer))]
namespace Selsavia.Droid.Renderers
{
    using System;
    using System.ComponentModel;
    using Android.Content;
    using Android.Support.V7.Widget;
    using Microsoft.AppCenter.Crashes;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;
    using Xamarin.Forms.Internals;
    using AGridLayoutManager = Android.Support.V7.Widget.GridLayoutManager;


    public class CustomCollectionViewRenderer : CollectionViewRenderer
    {
        bool _layoutInitialized;

        public CustomCollectionViewRenderer(Android.Content.Context ctx) : base(ctx)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs changedProperty)
        {
            base.OnElementPropertyChanged(sender, changedProperty);

            // The flag makes the custom manager get installed only once, so later property changes
            // keep it. The casts assume ItemsLayout is a GridItemsLayout and throw
            // InvalidCastException if it is not.
            if (!_layoutInitialized)
            {
                var layoutManager = new PlainGridLayoutManager(Context, ((GridItemsLayout)ItemsLayout).Span,
                    ((GridItemsLayout)ItemsLayout).Orientation, this);
                // Passing null is harmless because the override ignores its argument and builds
                // its own lookup.
                layoutManager.SetSpanSizeLookup(null);
                SetLayoutManager(layoutManager);
                _layoutInitialized = true;
            }
        }

        protected override RecyclerView.LayoutManager SelectLayoutManager(IItemsLayout layoutSpecification)
        {
            var layoutManager = new PlainGridLayoutManager(Context, ((GridItemsLayout)layoutSpecification).Span,
                ((GridItemsLayout)layoutSpecification).Orientation, this);
            layoutManager.SetSpanSizeLookup(new GridLayoutSpanSizeLookup(((GridItemsLayout)layoutSpecification).Span, this));
            return base.SelectLayoutManager(layoutSpecification);
        }
    }

    public class PlainGridLayoutManager : AGridLayoutManager
    {
        int _span;
        CustomCollectionViewRenderer _customCollectionViewRenderer;

        public PlainGridLayoutManager(Android.Content.Context ctx, int spanCount, ItemsLayoutOrientation orientation, CustomCollectionViewRenderer customCollectionViewRenderer) : base(ctx, spanCount, (int)orientation, false)
        {
            _span = spanCount; _customCollectionViewRenderer = customCollectionViewRenderer;
        }

        /// <summary>
        /// Returning false turns off predictive item animations for this grid.
        /// </summary>
        public override bool SupportsPredictiveItemAnimations()
        {
            return false;
        }

        public override void SetSpanSizeLookup(AGridLayoutManager.SpanSizeLookup spanSizeLookup)
        {
            // The argument is discarded, so the lookup always comes from the span and renderer
            // stored at construction.
            base.SetSpanSizeLookup(new GridLayoutSpanSizeLookup(_span, _customCollectionViewRenderer));
        }
    }
    class GridLayoutSpanSizeLookup : AGridLayoutManager.SpanSizeLookup
    {
        readonly int _spanCount;
        readonly CustomCollectionViewRenderer _customCollectionViewRenderer;

        public GridLayoutSpanSizeLookup(int spanCount, CustomCollectionViewRenderer customCollectionViewRenderer)
        {
            _spanCount = spanCount;
            _customCollectionViewRenderer = customCollectionViewRenderer;
        }

        /// <summary>
        /// Items of view type 43, 44, 45 or 46 at an in-range position take the whole row. All
        /// other items take one column. For example, with span 3, position 5 of type 44 gives 3,
        /// while a type 0 item gives 1. A position below zero or at or past ItemCount also gives 1.
        /// </summary>
        public override int GetSpanSize(int position)
        {
            try
            {
                if (position >= 0 && position < _customCollectionViewRenderer.GetAdapter().ItemCount)
                {
                    int itemViewType = _customCollectionViewRenderer.GetAdapter().GetItemViewType(position);

                    if (itemViewType == 43 ||
                        itemViewType == 44 ||
                        itemViewType == 45 ||
                        itemViewType == 46)
                    {
                        return _spanCount;
                    }
                }
            }
            catch (ArgumentOutOfRangeException e)
            {
                // An ArgumentOutOfRangeException from the adapter is reported to App Center and
                // the item falls back to span 1.
                Crashes.TrackError(e);
            }
            return 1;
        }
    }
}
