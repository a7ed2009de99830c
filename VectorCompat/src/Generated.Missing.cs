/*
 * Adds JNI wrappers for Java void methods to the binding's partial classes, and each one passes
 * its arguments as JValue values to the Java object behind Handle. A method id is looked up with
 * JNIEnv.GetMethodID, using class_ref, the Java method name and its JNI signature, only while its
 * id_ field is IntPtr.Zero, and is then stored there so later calls skip the lookup. MorphButton's
 * setters share these steps through CallVoid, while DrawableCompat.GetOutline and the listener
 * invoker repeat them inline. Outline can only wrap a Java reference that already exists.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace VectorCompat {
	// Java methods the binding calls but was not generated for; reached through JNI like the generated ones.
	[Register ("com/milara/vector/compat/Outline", DoNotGenerateAcw=true)]
	public class Outline : Java.Lang.Object {
		/// <summary>
		/// Runs when a Java Outline reaches managed code; transfer says whether this wrapper takes
		/// over the JNI reference.
		/// </summary>
		protected Outline (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}

	public abstract partial class DrawableCompat {
		[Register ("getOutline", "(Lcom/milara/vector/compat/Outline;)V", "GetGetOutline_Lcom_milara_vector_compat_Outline_Handler")]
		public virtual void GetOutline (Outline outline)
		{
			if (id_getOutline_Lcom_milara_vector_compat_Outline_ == IntPtr.Zero)
				id_getOutline_Lcom_milara_vector_compat_Outline_ = JNIEnv.GetMethodID (class_ref, "getOutline", "(Lcom/milara/vector/compat/Outline;)V");
			// CallVoidMethod dispatches virtually, so when the Java object is a subclass its own
			// getOutline runs.
			JNIEnv.CallVoidMethod (Handle, id_getOutline_Lcom_milara_vector_compat_Outline_, new JValue (outline));
		}
	}

	public partial class MorphButton {
		/// <summary>
		/// id is passed by ref so the looked-up value lands in the caller's own field, and every
		/// later call with that field skips GetMethodID.
		/// </summary>
		void CallVoid (ref IntPtr id, string name, string sig, params JValue[] args)
		{
			if (id == IntPtr.Zero)
				id = JNIEnv.GetMethodID (class_ref, name, sig);
			JNIEnv.CallVoidMethod (Handle, id, args);
		}

		/// <summary>
		/// Each setter passes its own cache field, name and signature, with the JValue arguments in
		/// the order the signature lists them: for (ILandroid/graphics/PorterDuff$Mode;)V the color
		/// comes first and the mode second.
		/// </summary>
		public virtual void SetBackgroundColorFilter (int color, PorterDuff.Mode mode) => CallVoid (ref id_setBackgroundColorFilter_ILandroid_graphics_PorterDuff_Mode_, "setBackgroundColorFilter", "(ILandroid/graphics/PorterDuff$Mode;)V", new JValue (color), new JValue (mode));
		public virtual void SetForegroundColorFilter (int color, PorterDuff.Mode mode) => CallVoid (ref id_setForegroundColorFilter_ILandroid_graphics_PorterDuff_Mode_, "setForegroundColorFilter", "(ILandroid/graphics/PorterDuff$Mode;)V", new JValue (color), new JValue (mode));
		public virtual void SetEndDrawable (Drawable dValue) => CallVoid (ref id_setEndDrawable_Landroid_graphics_drawable_Drawable_, "setEndDrawable", "(Landroid/graphics/drawable/Drawable;)V", new JValue (dValue));
		/// <summary>
		/// Overloads of one Java name need separate id fields, because GetMethodID picks the
		/// overload by signature: (I)V here, the Drawable form above.
		/// </summary>
		public virtual void SetEndDrawable (int rId) => CallVoid (ref id_setEndDrawable_I, "setEndDrawable", "(I)V", new JValue (rId));
		public virtual void SetStartDrawable (Drawable dValue) => CallVoid (ref id_setStartDrawable_Landroid_graphics_drawable_Drawable_, "setStartDrawable", "(Landroid/graphics/drawable/Drawable;)V", new JValue (dValue));
		public virtual void SetStartDrawable (int rId) => CallVoid (ref id_setStartDrawable_I, "setStartDrawable", "(I)V", new JValue (rId));
		public virtual void SetOnStateChangedListener (IOnStateChangedListener lValue) => CallVoid (ref id_setOnStateChangedListener_Lcom_wnafee_vector_MorphButton_OnStateChangedListener_, "setOnStateChangedListener", "(Lcom/wnafee/vector/MorphButton$OnStateChangedListener;)V", new JValue (lValue));
		public virtual void SetScaleType (ScaleType scaleType) => CallVoid (ref id_setScaleType_Lcom_wnafee_vector_MorphButton_ScaleType_, "setScaleType", "(Lcom/wnafee/vector/MorphButton$ScaleType;)V", new JValue (scaleType));
		internal partial class IOnStateChangedListenerInvoker {
			/// <summary>
			/// Calls into a Java implementation of the listener, passing the state as an object
			/// reference and isAnimating as the boolean that Z stands for in the signature.
			/// </summary>
			public void OnStateChanged (MorphState changedTo, bool isAnimating)
			{
				if (id_onStateChanged_Lcom_wnafee_vector_MorphButton_MorphState_Z == IntPtr.Zero)
					id_onStateChanged_Lcom_wnafee_vector_MorphButton_MorphState_Z = JNIEnv.GetMethodID (class_ref, "onStateChanged", "(Lcom/wnafee/vector/MorphButton$MorphState;Z)V");
				JNIEnv.CallVoidMethod (Handle, id_onStateChanged_Lcom_wnafee_vector_MorphButton_MorphState_Z, new JValue (changedTo), new JValue (isAnimating));
			}
		}

		public virtual void SetState (MorphState state, bool animate) => CallVoid (ref id_setState_Lcom_wnafee_vector_MorphButton_MorphState_Z, "setState", "(Lcom/wnafee/vector/MorphButton$MorphState;Z)V", new JValue (state), new JValue (animate));
	}
}
