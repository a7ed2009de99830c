/*
 * Provides a texture view that keeps the width it is offered and, once given an aspect ratio,
 * derives its height from it. No ratio is set at first, so measuring uses the parent's sizes until
 * setAspectRatio stores positive values and asks for a new layout.
 */
using System;

namespace Selsavia.Droid.Renderers.Camera
{
    using Android.Content;
    using Android.Util;
    using Android.Views;

    public class CustomTextureView : TextureView
    {
        private int _ratioWidth;
        private int _ratioHeight;

        public CustomTextureView(Context context)
            : base(context)
        { }

        public CustomTextureView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        { }

        public CustomTextureView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        { }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            int width = MeasureSpec.GetSize(widthMeasureSpec);
            int height = MeasureSpec.GetSize(heightMeasureSpec);

            // Zero means no ratio has been set yet, so the offered sizes are used unchanged.
            if (this._ratioWidth == 0 || this._ratioHeight == 0)
            {
                this.SetMeasuredDimension(width, height);
            }
            else
            {
                // The larger side is always divided by the smaller, so 3:4 and 4:3 both give a
                // height of width times 4/3; a width of 720 yields 960.
                if (this._ratioWidth < this._ratioHeight)
                    this.SetMeasuredDimension(width, (int)(width * ((double)this._ratioHeight / this._ratioWidth)));
                else
                    this.SetMeasuredDimension(width, (int)(width * ((double)this._ratioWidth / this._ratioHeight)));
            }
        }

        public void setAspectRatio(int ratioWidth, int ratioHeight)
        {
            if (ratioWidth <= 0 || ratioHeight <= 0)
            {
                throw new ArgumentOutOfRangeException("Size must be positive.");
            }

            _ratioWidth = ratioWidth;
            _ratioHeight = ratioHeight;

            // Makes the view measure again so the new ratio takes effect.
            RequestLayout();
        }
    }
}
