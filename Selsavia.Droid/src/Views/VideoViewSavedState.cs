/*
 * Carries a video view's playback position through Android's view state save and restore.
 * WriteToParcel writes the base state and then the position, and the Parcel constructor reads them
 * back in that same order, so the two must stay aligned.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Selsavia.Droid.Views
{
    public class VideoViewSavedState : View.BaseSavedState
    {
        public int CurrentPosition { get; set; }

        public VideoViewSavedState(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public VideoViewSavedState(Parcel source) : base(source)
        {
            CurrentPosition = source.ReadInt();
        }

        public VideoViewSavedState(IParcelable superState) : base(superState)
        {
        }

        public override void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
            base.WriteToParcel(dest, flags);
            dest.WriteInt(CurrentPosition);
        }
    }
}
