/*
 * Exposes a Java button view, with its two nested enums and its state-change listener interface,
 * to C# over JNI. Calls go both ways. Managed property and method calls look up a JNI method ID,
 * cache it and call into Java. Java reaches managed overrides through static n_ callbacks, whose
 * delegates are built lazily by the Get…Handler connector named in each Register attribute. The
 * StateChanged event sits on the single Java listener slot through an implementor object that
 * holds the managed handlers, and the invoker wraps Java-side listener objects for managed
 * callers. Shared state is static caches of class handles, IDs and delegates, plus a weak
 * reference to the current implementor.
 */
using System;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace VectorCompat {
	[global::Android.Runtime.Register ("com/wnafee/vector/MorphButton", DoNotGenerateAcw=true)]
	public partial class MorphButton : global::Android.Widget.CompoundButton {
		/// <summary>
		/// Global class reference filled in by JNIEnv.FindClass on first use of class_ref; `new`
		/// hides the base type's field of the same name, so this type caches its own Java class
		/// rather than CompoundButton's.
		/// </summary>
		internal  new static IntPtr java_class_handle;
		/// <summary>
		/// Every access goes through FindClass, which returns the cached handle once
		/// java_class_handle is non-zero, so the lookup by class name happens only on the first
		/// access.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/wnafee/vector/MorphButton", ref java_class_handle);
			}
		}

		/// <summary>
		/// Class used for nonvirtual calls when the runtime type is a managed subclass; the
		/// accessors below compare GetType() with ThresholdType to choose between a virtual and a
		/// nonvirtual JNI call.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Exactly MorphButton, so a managed subclass never matches and always takes the nonvirtual
		/// branch in the accessors.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (MorphButton); }
		}

		/// <summary>
		/// Used by the runtime to wrap a Java instance that already exists; transfer says whether
		/// this wrapper takes over the JNI reference or leaves it with the caller.
		/// </summary>
		protected MorphButton (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Cache slots for JNI method IDs, keyed by the Java constructor signature each name spells
		/// out.
		/// </summary>
		static IntPtr id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_I;
		static IntPtr id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_;
		static IntPtr id_ctor_Landroid_content_Context_;
		/// <summary>
		/// Getter method ID, zero until first looked up, and the callback delegate, null until its
		/// connector first runs; both are shared by every instance.
		/// </summary>
		static IntPtr id_getForegroundTintList;		static Delegate cb_getForegroundTintList;
		/// <summary>
		/// Entry point Java uses to reach the managed getter, so a managed subclass that overrides
		/// ForegroundTintList answers calls made from Java.
		/// </summary>
		[global::Android.Runtime.Register ("getForegroundTintList", "()Landroid/content/res/ColorStateList;", "GetGetForegroundTintListHandler")]
		static IntPtr n_GetForegroundTintList (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer because native__this belongs to the calling JNI frame; the wrapper
			// must not release it.
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The managed result goes back as a new local reference, which the Java caller then
			// owns.
			return JNIEnv.ToLocalJniHandle (__this.ForegroundTintList);
		}
		/// <summary>
		/// Connector named in the Register attribute; the runtime calls it to get the delegate it
		/// binds to the Java native method.
		/// </summary>
		static Delegate GetGetForegroundTintListHandler ()
		{
			// Built once and reused; JNINativeWrapper.CreateDelegate wraps the callback so a
			// managed exception is routed through the runtime instead of unwinding into native
			// code.
			if (cb_getForegroundTintList == null)
				cb_getForegroundTintList = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetForegroundTintList);
			return cb_getForegroundTintList;
		}

		/// <summary>
		/// Setter method ID and callback delegate, cached separately from the getter's because the
		/// JNI signature differs.
		/// </summary>
		static IntPtr id_setForegroundTintList_Landroid_content_res_ColorStateList_;
		static Delegate cb_setForegroundTintList_Landroid_content_res_ColorStateList_;
		[global::Android.Runtime.Register ("setForegroundTintList", "(Landroid/content/res/ColorStateList;)V", "GetSetForegroundTintList_Landroid_content_res_ColorStateList_Handler")]
		static void n_SetForegroundTintList_Landroid_content_res_ColorStateList_ (IntPtr jnienv, IntPtr native__this, IntPtr native_tint)
		{
			// Both handles are borrowed from the Java caller, hence DoNotTransfer for each.
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Content.Res.ColorStateList tint = global::Java.Lang.Object.GetObject<global::Android.Content.Res.ColorStateList> (native_tint, JniHandleOwnership.DoNotTransfer);
			// Goes through the virtual property, so a managed override receives the value.
			__this.ForegroundTintList = tint;
		}
		static Delegate GetSetForegroundTintList_Landroid_content_res_ColorStateList_Handler ()
		{
			if (cb_setForegroundTintList_Landroid_content_res_ColorStateList_ == null)
				cb_setForegroundTintList_Landroid_content_res_ColorStateList_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetForegroundTintList_Landroid_content_res_ColorStateList_);
			return cb_setForegroundTintList_Landroid_content_res_ColorStateList_;
		}

		/// <summary>
		/// Virtual so managed subclasses can override it; the Register attributes on get and set
		/// tie each accessor to its Java method and callback connector.
		/// </summary>
		public virtual global::Android.Content.Res.ColorStateList ForegroundTintList {
			[global::Android.Runtime.Register ("getForegroundTintList", "()Landroid/content/res/ColorStateList;", "GetGetForegroundTintListHandler")]
			get {
				// Lazy cache: zero means not yet looked up, and the lookup is keyed on class_ref,
				// not on ThresholdClass.
				if (id_getForegroundTintList == IntPtr.Zero)
					id_getForegroundTintList = JNIEnv.GetMethodID (class_ref, "getForegroundTintList", "()Landroid/content/res/ColorStateList;");
				try {
					// For an exact MorphButton a virtual call lets Java dispatch normally. For a
					// managed subclass, a virtual call would reach the subclass's Java wrapper,
					// which calls back into the managed override, which may call base and loop.
					// The nonvirtual call pins the implementation in ThresholdClass, and that
					// branch looks up the method ID on every call instead of using the cache.
					if (GetType () == ThresholdType)
						return global::Java.Lang.Object.GetObject<global::Android.Content.Res.ColorStateList> (JNIEnv.CallObjectMethod  (Handle, id_getForegroundTintList), JniHandleOwnership.TransferLocalRef);
					else
						return global::Java.Lang.Object.GetObject<global::Android.Content.Res.ColorStateList> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getForegroundTintList", "()Landroid/content/res/ColorStateList;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			// The setter routes through the same virtual/nonvirtual split as the getter, using its
			// own cached ID.
			[global::Android.Runtime.Register ("setForegroundTintList", "(Landroid/content/res/ColorStateList;)V", "GetSetForegroundTintList_Landroid_content_res_ColorStateList_Handler")]
			set {
				if (id_setForegroundTintList_Landroid_content_res_ColorStateList_ == IntPtr.Zero)
					id_setForegroundTintList_Landroid_content_res_ColorStateList_ = JNIEnv.GetMethodID (class_ref, "setForegroundTintList", "(Landroid/content/res/ColorStateList;)V");
				// new JValue(value) passes the Java handle of the managed wrapper; a null value
				// crosses as a null reference.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_setForegroundTintList_Landroid_content_res_ColorStateList_, new JValue (value));
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setForegroundTintList", "(Landroid/content/res/ColorStateList;)V"), new JValue (value));
			}
		}
		/// <summary>
		/// Same cache pair as above, for the tint-mode getter.
		/// </summary>
		static IntPtr id_getForegroundTintMode;		static Delegate cb_getForegroundTintMode;
		[global::Android.Runtime.Register ("getForegroundTintMode", "()Landroid/graphics/PorterDuff$Mode;", "GetGetForegroundTintModeHandler")]
		static IntPtr n_GetForegroundTintMode (IntPtr jnienv, IntPtr native__this)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// PorterDuff.Mode is a Java enum object here, not a number, so it crosses JNI as an
			// object reference exactly like the tint list.
			return JNIEnv.ToLocalJniHandle (__this.ForegroundTintMode);
		}
		static Delegate GetGetForegroundTintModeHandler ()
		{
			if (cb_getForegroundTintMode == null)
				cb_getForegroundTintMode = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetForegroundTintMode);
			return cb_getForegroundTintMode;
		}

		/// <summary>
		/// Setter ID and delegate for the tint mode, kept apart from the getter's for the same
		/// signature reason.
		/// </summary>
		static IntPtr id_setForegroundTintMode_Landroid_graphics_PorterDuff_Mode_;
		static Delegate cb_setForegroundTintMode_Landroid_graphics_PorterDuff_Mode_;
		[global::Android.Runtime.Register ("setForegroundTintMode", "(Landroid/graphics/PorterDuff$Mode;)V", "GetSetForegroundTintMode_Landroid_graphics_PorterDuff_Mode_Handler")]
		static void n_SetForegroundTintMode_Landroid_graphics_PorterDuff_Mode_ (IntPtr jnienv, IntPtr native__this, IntPtr native_tintMode)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The mode arrives as a borrowed handle and is turned into the managed enum wrapper
			// before the property is assigned.
			global::Android.Graphics.PorterDuff.Mode tintMode = global::Java.Lang.Object.GetObject<global::Android.Graphics.PorterDuff.Mode> (native_tintMode, JniHandleOwnership.DoNotTransfer);
			__this.ForegroundTintMode = tintMode;
		}
		static Delegate GetSetForegroundTintMode_Landroid_graphics_PorterDuff_Mode_Handler ()
		{
			if (cb_setForegroundTintMode_Landroid_graphics_PorterDuff_Mode_ == null)
				cb_setForegroundTintMode_Landroid_graphics_PorterDuff_Mode_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetForegroundTintMode_Landroid_graphics_PorterDuff_Mode_);
			return cb_setForegroundTintMode_Landroid_graphics_PorterDuff_Mode_;
		}

		/// <summary>
		/// Reads and writes go straight to the Java object each time; nothing is stored on the
		/// managed side.
		/// </summary>
		public virtual global::Android.Graphics.PorterDuff.Mode ForegroundTintMode {
			[global::Android.Runtime.Register ("getForegroundTintMode", "()Landroid/graphics/PorterDuff$Mode;", "GetGetForegroundTintModeHandler")]
			get {
				// Looked up once against class_ref and reused by every later exact-type call.
				if (id_getForegroundTintMode == IntPtr.Zero)
					id_getForegroundTintMode = JNIEnv.GetMethodID (class_ref, "getForegroundTintMode", "()Landroid/graphics/PorterDuff$Mode;");
				try {
					// The type check decides how the call is dispatched, not what value comes
					// back.
					if (GetType () == ThresholdType)
						return global::Java.Lang.Object.GetObject<global::Android.Graphics.PorterDuff.Mode> (JNIEnv.CallObjectMethod  (Handle, id_getForegroundTintMode), JniHandleOwnership.TransferLocalRef);
					else
						return global::Java.Lang.Object.GetObject<global::Android.Graphics.PorterDuff.Mode> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getForegroundTintMode", "()Landroid/graphics/PorterDuff$Mode;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			[global::Android.Runtime.Register ("setForegroundTintMode", "(Landroid/graphics/PorterDuff$Mode;)V", "GetSetForegroundTintMode_Landroid_graphics_PorterDuff_Mode_Handler")]
			set {
				if (id_setForegroundTintMode_Landroid_graphics_PorterDuff_Mode_ == IntPtr.Zero)
					id_setForegroundTintMode_Landroid_graphics_PorterDuff_Mode_ = JNIEnv.GetMethodID (class_ref, "setForegroundTintMode", "(Landroid/graphics/PorterDuff$Mode;)V");
				// A managed subclass goes nonvirtual so the Java implementation in ThresholdClass
				// is the one that stores the mode.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_setForegroundTintMode_Landroid_graphics_PorterDuff_Mode_, new JValue (value));
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setForegroundTintMode", "(Landroid/graphics/PorterDuff$Mode;)V"), new JValue (value));
			}
		}
		/// <summary>
		/// Cache pair for the state getter; the returned value is a MorphState wrapper, whose two
		/// constants are Start and End.
		/// </summary>
		static IntPtr id_getState;		static Delegate cb_getState;
		[global::Android.Runtime.Register ("getState", "()Lcom/wnafee/vector/MorphButton$MorphState;", "GetGetStateHandler")]
		static IntPtr n_GetState (IntPtr jnienv, IntPtr native__this)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Uses the virtual State property, so an override's value is what Java sees.
			return JNIEnv.ToLocalJniHandle (__this.State);
		}
		static Delegate GetGetStateHandler ()
		{
			if (cb_getState == null)
				cb_getState = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetState);
			return cb_getState;
		}

		/// <summary>
		/// Setter ID and delegate for the one-argument setState; the two-argument overload further
		/// down has its own pair.
		/// </summary>
		static IntPtr id_setState_Lcom_wnafee_vector_MorphButton_MorphState_;
		static Delegate cb_setState_Lcom_wnafee_vector_MorphButton_MorphState_;
		[global::Android.Runtime.Register ("setState", "(Lcom/wnafee/vector/MorphButton$MorphState;)V", "GetSetState_Lcom_wnafee_vector_MorphButton_MorphState_Handler")]
		static void n_SetState_Lcom_wnafee_vector_MorphButton_MorphState_ (IntPtr jnienv, IntPtr native__this, IntPtr native_state)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Resolves the borrowed enum handle to its MorphState wrapper before assigning.
			global::VectorCompat.MorphButton.MorphState state = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.MorphState> (native_state, JniHandleOwnership.DoNotTransfer);
			__this.State = state;
		}
		static Delegate GetSetState_Lcom_wnafee_vector_MorphButton_MorphState_Handler ()
		{
			if (cb_setState_Lcom_wnafee_vector_MorphButton_MorphState_ == null)
				cb_setState_Lcom_wnafee_vector_MorphButton_MorphState_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetState_Lcom_wnafee_vector_MorphButton_MorphState_);
			return cb_setState_Lcom_wnafee_vector_MorphButton_MorphState_;
		}

		/// <summary>
		/// One-argument form of setting the state; SetState(state, animate) is the Java overload
		/// that also takes a boolean.
		/// </summary>
		public virtual global::VectorCompat.MorphButton.MorphState State {
			[global::Android.Runtime.Register ("getState", "()Lcom/wnafee/vector/MorphButton$MorphState;", "GetGetStateHandler")]
			get {
				// The ID is fetched against the exact Java signature, which is what tells this
				// getter apart from other methods named alike.
				if (id_getState == IntPtr.Zero)
					id_getState = JNIEnv.GetMethodID (class_ref, "getState", "()Lcom/wnafee/vector/MorphButton$MorphState;");
				try {
					if (GetType () == ThresholdType)
						return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.MorphState> (JNIEnv.CallObjectMethod  (Handle, id_getState), JniHandleOwnership.TransferLocalRef);
					else
						return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.MorphState> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getState", "()Lcom/wnafee/vector/MorphButton$MorphState;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			[global::Android.Runtime.Register ("setState", "(Lcom/wnafee/vector/MorphButton$MorphState;)V", "GetSetState_Lcom_wnafee_vector_MorphButton_MorphState_Handler")]
			set {
				if (id_setState_Lcom_wnafee_vector_MorphButton_MorphState_ == IntPtr.Zero)
					id_setState_Lcom_wnafee_vector_MorphButton_MorphState_ = JNIEnv.GetMethodID (class_ref, "setState", "(Lcom/wnafee/vector/MorphButton$MorphState;)V");
				// Same dispatch split as the other setters; the value crosses as a Java enum
				// reference.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_setState_Lcom_wnafee_vector_MorphButton_MorphState_, new JValue (value));
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setState", "(Lcom/wnafee/vector/MorphButton$MorphState;)V"), new JValue (value));
			}
		}
		/// <summary>
		/// Cache pair for getScaleType, bound as a method rather than a property.
		/// </summary>
		static IntPtr id_getScaleType;		static Delegate cb_getScaleType;
		[global::Android.Runtime.Register ("getScaleType", "()Lcom/wnafee/vector/MorphButton$ScaleType;", "GetGetScaleTypeHandler")]
		static IntPtr n_GetScaleType (IntPtr jnienv, IntPtr native__this)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Calls the virtual GetScaleType so a managed override answers Java callers.
			return JNIEnv.ToLocalJniHandle (__this.GetScaleType ());
		}
		static Delegate GetGetScaleTypeHandler ()
		{
			if (cb_getScaleType == null)
				cb_getScaleType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetScaleType);
			return cb_getScaleType;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.wnafee.vector']/class[@name='MorphButton']/method[@name='getScaleType' and count(parameter)=0]"
		[global::Android.Runtime.Register ("getScaleType", "()Lcom/wnafee/vector/MorphButton$ScaleType;", "GetGetScaleTypeHandler")]
		public virtual unsafe global::VectorCompat.MorphButton.ScaleType GetScaleType ()
		{
			// Lazily cached like the property IDs; zero means not yet looked up.
			if (id_getScaleType == IntPtr.Zero)
				id_getScaleType = JNIEnv.GetMethodID (class_ref, "getScaleType", "()Lcom/wnafee/vector/MorphButton$ScaleType;");
			try {

				// Exact type calls virtually; a managed subclass calls the Java implementation
				// directly to avoid re-entering its own override.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.ScaleType> (JNIEnv.CallObjectMethod  (Handle, id_getScaleType), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.ScaleType> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getScaleType", "()Lcom/wnafee/vector/MorphButton$ScaleType;")), JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}


		/// <summary>
		/// Callback plumbing for the Java setBackgroundColorFilter(int, Mode).
		/// </summary>
		static IntPtr id_setBackgroundColorFilter_ILandroid_graphics_PorterDuff_Mode_;
		static Delegate cb_setBackgroundColorFilter_ILandroid_graphics_PorterDuff_Mode_;
		[global::Android.Runtime.Register ("setBackgroundColorFilter", "(ILandroid/graphics/PorterDuff$Mode;)V", "GetSetBackgroundColorFilter_ILandroid_graphics_PorterDuff_Mode_Handler")]
		static void n_SetBackgroundColorFilter_ILandroid_graphics_PorterDuff_Mode_ (IntPtr jnienv, IntPtr native__this, int color, IntPtr native_mode)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Graphics.PorterDuff.Mode mode = global::Java.Lang.Object.GetObject<global::Android.Graphics.PorterDuff.Mode> (native_mode, JniHandleOwnership.DoNotTransfer);
			// Forwards to the managed SetBackgroundColorFilter so an override sees calls that
			// start in Java.
			__this.SetBackgroundColorFilter (color, mode);
		}
		static Delegate GetSetBackgroundColorFilter_ILandroid_graphics_PorterDuff_Mode_Handler ()
		{
			if (cb_setBackgroundColorFilter_ILandroid_graphics_PorterDuff_Mode_ == null)
				cb_setBackgroundColorFilter_ILandroid_graphics_PorterDuff_Mode_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, IntPtr>) n_SetBackgroundColorFilter_ILandroid_graphics_PorterDuff_Mode_);
			return cb_setBackgroundColorFilter_ILandroid_graphics_PorterDuff_Mode_;
		}
		/// <summary>
		/// Callback plumbing for the Drawable overload of setEndDrawable.
		/// </summary>
		static IntPtr id_setEndDrawable_Landroid_graphics_drawable_Drawable_;
		static Delegate cb_setEndDrawable_Landroid_graphics_drawable_Drawable_;
		[global::Android.Runtime.Register ("setEndDrawable", "(Landroid/graphics/drawable/Drawable;)V", "GetSetEndDrawable_Landroid_graphics_drawable_Drawable_Handler")]
		static void n_SetEndDrawable_Landroid_graphics_drawable_Drawable_ (IntPtr jnienv, IntPtr native__this, IntPtr native_dValue)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The drawable handle is borrowed from Java and wrapped without taking ownership.
			global::Android.Graphics.Drawables.Drawable dValue = global::Java.Lang.Object.GetObject<global::Android.Graphics.Drawables.Drawable> (native_dValue, JniHandleOwnership.DoNotTransfer);
			__this.SetEndDrawable (dValue);
		}
		static Delegate GetSetEndDrawable_Landroid_graphics_drawable_Drawable_Handler ()
		{
			if (cb_setEndDrawable_Landroid_graphics_drawable_Drawable_ == null)
				cb_setEndDrawable_Landroid_graphics_drawable_Drawable_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetEndDrawable_Landroid_graphics_drawable_Drawable_);
			return cb_setEndDrawable_Landroid_graphics_drawable_Drawable_;
		}
		/// <summary>
		/// Separate slot for the int overload, because Register matches on method name plus
		/// signature, so "(I)V" and the Drawable form each need their own ID, delegate and
		/// connector.
		/// </summary>
		static IntPtr id_setEndDrawable_I;
		static Delegate cb_setEndDrawable_I;
		[global::Android.Runtime.Register ("setEndDrawable", "(I)V", "GetSetEndDrawable_IHandler")]
		static void n_SetEndDrawable_I (IntPtr jnienv, IntPtr native__this, int rId)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// rId is passed through as the raw int Java supplied.
			__this.SetEndDrawable (rId);
		}
		static Delegate GetSetEndDrawable_IHandler ()
		{
			if (cb_setEndDrawable_I == null)
				cb_setEndDrawable_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetEndDrawable_I);
			return cb_setEndDrawable_I;
		}

		/// <summary>
		/// Callback plumbing for setForegroundColorFilter, shaped like the background variant.
		/// </summary>
		static IntPtr id_setForegroundColorFilter_ILandroid_graphics_PorterDuff_Mode_;
		static Delegate cb_setForegroundColorFilter_ILandroid_graphics_PorterDuff_Mode_;
		[global::Android.Runtime.Register ("setForegroundColorFilter", "(ILandroid/graphics/PorterDuff$Mode;)V", "GetSetForegroundColorFilter_ILandroid_graphics_PorterDuff_Mode_Handler")]
		static void n_SetForegroundColorFilter_ILandroid_graphics_PorterDuff_Mode_ (IntPtr jnienv, IntPtr native__this, int color, IntPtr native_mode)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Graphics.PorterDuff.Mode mode = global::Java.Lang.Object.GetObject<global::Android.Graphics.PorterDuff.Mode> (native_mode, JniHandleOwnership.DoNotTransfer);
			// Color as int, mode as a wrapped Java enum, both forwarded unchanged.
			__this.SetForegroundColorFilter (color, mode);
		}
		static Delegate GetSetForegroundColorFilter_ILandroid_graphics_PorterDuff_Mode_Handler ()
		{
			if (cb_setForegroundColorFilter_ILandroid_graphics_PorterDuff_Mode_ == null)
				cb_setForegroundColorFilter_ILandroid_graphics_PorterDuff_Mode_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, IntPtr>) n_SetForegroundColorFilter_ILandroid_graphics_PorterDuff_Mode_);
			return cb_setForegroundColorFilter_ILandroid_graphics_PorterDuff_Mode_;
		}
		/// <summary>
		/// Callback plumbing for setOnStateChangedListener, the one Java listener slot the
		/// StateChanged event also uses.
		/// </summary>
		static IntPtr id_setOnStateChangedListener_Lcom_wnafee_vector_MorphButton_OnStateChangedListener_;
		static Delegate cb_setOnStateChangedListener_Lcom_wnafee_vector_MorphButton_OnStateChangedListener_;
		[global::Android.Runtime.Register ("setOnStateChangedListener", "(Lcom/wnafee/vector/MorphButton$OnStateChangedListener;)V", "GetSetOnStateChangedListener_Lcom_wnafee_vector_MorphButton_OnStateChangedListener_Handler")]
		static void n_SetOnStateChangedListener_Lcom_wnafee_vector_MorphButton_OnStateChangedListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_lValue)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// A Java listener with no managed peer is wrapped through the invoker type named on
			// the interface's Register attribute.
			global::VectorCompat.MorphButton.IOnStateChangedListener lValue = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.IOnStateChangedListener> (native_lValue, JniHandleOwnership.DoNotTransfer);
			__this.SetOnStateChangedListener (lValue);
		}
		static Delegate GetSetOnStateChangedListener_Lcom_wnafee_vector_MorphButton_OnStateChangedListener_Handler ()
		{
			if (cb_setOnStateChangedListener_Lcom_wnafee_vector_MorphButton_OnStateChangedListener_ == null)
				cb_setOnStateChangedListener_Lcom_wnafee_vector_MorphButton_OnStateChangedListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetOnStateChangedListener_Lcom_wnafee_vector_MorphButton_OnStateChangedListener_);
			return cb_setOnStateChangedListener_Lcom_wnafee_vector_MorphButton_OnStateChangedListener_;
		}
		/// <summary>
		/// Callback plumbing for setScaleType; the argument is a ScaleType enum wrapper.
		/// </summary>
		static IntPtr id_setScaleType_Lcom_wnafee_vector_MorphButton_ScaleType_;
		static Delegate cb_setScaleType_Lcom_wnafee_vector_MorphButton_ScaleType_;
		[global::Android.Runtime.Register ("setScaleType", "(Lcom/wnafee/vector/MorphButton$ScaleType;)V", "GetSetScaleType_Lcom_wnafee_vector_MorphButton_ScaleType_Handler")]
		static void n_SetScaleType_Lcom_wnafee_vector_MorphButton_ScaleType_ (IntPtr jnienv, IntPtr native__this, IntPtr native_scaleType)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::VectorCompat.MorphButton.ScaleType scaleType = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.ScaleType> (native_scaleType, JniHandleOwnership.DoNotTransfer);
			// Forwards to the managed SetScaleType so an override receives Java-side calls.
			__this.SetScaleType (scaleType);
		}
		static Delegate GetSetScaleType_Lcom_wnafee_vector_MorphButton_ScaleType_Handler ()
		{
			if (cb_setScaleType_Lcom_wnafee_vector_MorphButton_ScaleType_ == null)
				cb_setScaleType_Lcom_wnafee_vector_MorphButton_ScaleType_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetScaleType_Lcom_wnafee_vector_MorphButton_ScaleType_);
			return cb_setScaleType_Lcom_wnafee_vector_MorphButton_ScaleType_;
		}
		/// <summary>
		/// Callback plumbing for the Drawable overload of setStartDrawable.
		/// </summary>
		static IntPtr id_setStartDrawable_Landroid_graphics_drawable_Drawable_;
		static Delegate cb_setStartDrawable_Landroid_graphics_drawable_Drawable_;
		[global::Android.Runtime.Register ("setStartDrawable", "(Landroid/graphics/drawable/Drawable;)V", "GetSetStartDrawable_Landroid_graphics_drawable_Drawable_Handler")]
		static void n_SetStartDrawable_Landroid_graphics_drawable_Drawable_ (IntPtr jnienv, IntPtr native__this, IntPtr native_dValue)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Graphics.Drawables.Drawable dValue = global::Java.Lang.Object.GetObject<global::Android.Graphics.Drawables.Drawable> (native_dValue, JniHandleOwnership.DoNotTransfer);
			__this.SetStartDrawable (dValue);
		}
		static Delegate GetSetStartDrawable_Landroid_graphics_drawable_Drawable_Handler ()
		{
			if (cb_setStartDrawable_Landroid_graphics_drawable_Drawable_ == null)
				cb_setStartDrawable_Landroid_graphics_drawable_Drawable_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetStartDrawable_Landroid_graphics_drawable_Drawable_);
			return cb_setStartDrawable_Landroid_graphics_drawable_Drawable_;
		}
		/// <summary>
		/// The int overload of setStartDrawable, distinguished from the Drawable one by its "(I)V"
		/// signature.
		/// </summary>
		static IntPtr id_setStartDrawable_I;
		static Delegate cb_setStartDrawable_I;
		[global::Android.Runtime.Register ("setStartDrawable", "(I)V", "GetSetStartDrawable_IHandler")]
		static void n_SetStartDrawable_I (IntPtr jnienv, IntPtr native__this, int rId)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetStartDrawable (rId);
		}
		static Delegate GetSetStartDrawable_IHandler ()
		{
			if (cb_setStartDrawable_I == null)
				cb_setStartDrawable_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetStartDrawable_I);
			return cb_setStartDrawable_I;
		}

		/// <summary>
		/// Callback plumbing for the two-argument setState; the trailing Z in the signature is the
		/// Java boolean.
		/// </summary>
		static IntPtr id_setState_Lcom_wnafee_vector_MorphButton_MorphState_Z;
		static Delegate cb_setState_Lcom_wnafee_vector_MorphButton_MorphState_Z;
		[global::Android.Runtime.Register ("setState", "(Lcom/wnafee/vector/MorphButton$MorphState;Z)V", "GetSetState_Lcom_wnafee_vector_MorphButton_MorphState_ZHandler")]
		static void n_SetState_Lcom_wnafee_vector_MorphButton_MorphState_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_state, bool animate)
		{
			global::VectorCompat.MorphButton __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::VectorCompat.MorphButton.MorphState state = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.MorphState> (native_state, JniHandleOwnership.DoNotTransfer);
			// Goes to the virtual managed SetState, so an override runs for calls that start in
			// Java.
			__this.SetState (state, animate);
		}
		static Delegate GetSetState_Lcom_wnafee_vector_MorphButton_MorphState_ZHandler ()
		{
			if (cb_setState_Lcom_wnafee_vector_MorphButton_MorphState_Z == null)
				cb_setState_Lcom_wnafee_vector_MorphButton_MorphState_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, bool>) n_SetState_Lcom_wnafee_vector_MorphButton_MorphState_Z);
			return cb_setState_Lcom_wnafee_vector_MorphButton_MorphState_Z;
		}


		/// <summary>
		/// Holds the listener implementor currently registered for StateChanged. It is weak, so
		/// this field alone does not keep the implementor alive; if it has been collected, the next
		/// add creates and registers a new one.
		/// </summary>
		WeakReference weak_implementor_SetOnStateChangedListener;
		/// <summary>
		/// Immutable payload for StateChanged: the state reached and the boolean the Java listener
		/// reported with it.
		/// </summary>
		public class StateChangedEventArgs : global::System.EventArgs {
			private MorphButton.MorphState changedTo;
			private bool isAnimating;
			public StateChangedEventArgs (MorphButton.MorphState changedTo, bool isAnimating)
							{
								this.changedTo = changedTo;
								this.isAnimating = isAnimating;
							}

			public MorphButton.MorphState ChangedTo {
				get {
					return changedTo;
				}
			}

			public bool IsAnimating {
				get {
					return isAnimating;
				}
			}
		}

		/// <summary>
		/// The first add builds an implementor with __CreateIOnStateChangedListenerImplementor,
		/// registers it through SetOnStateChangedListener and records it in the weak field. Every
		/// add, including the first, appends value to the implementor's Handler, and later adds
		/// reuse the live implementor.
		/// </summary>
		public event System.EventHandler<MorphButton.StateChangedEventArgs> StateChanged {
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::VectorCompat.MorphButton.IOnStateChangedListener, global::VectorCompat.MorphButton.IOnStateChangedListenerImplementor> (
						ref weak_implementor_SetOnStateChangedListener,
						__CreateIOnStateChangedListenerImplementor,
						SetOnStateChangedListener,
						__v => __v.Handler += value);
			}
			// Removes value from the implementor's Handler; once __IsEmpty reports no handlers
			// left, SetOnStateChangedListener(null) clears the Java listener slot.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::VectorCompat.MorphButton.IOnStateChangedListener, global::VectorCompat.MorphButton.IOnStateChangedListenerImplementor> (
						ref weak_implementor_SetOnStateChangedListener,
						global::VectorCompat.MorphButton.IOnStateChangedListenerImplementor.__IsEmpty,
						__v => SetOnStateChangedListener (null),
						__v => __v.Handler -= value);
			}
		}

		/// <summary>
		/// Passes this button as the sender, so handlers receive the button rather than the
		/// implementor.
		/// </summary>
		private global::VectorCompat.MorphButton.IOnStateChangedListenerImplementor __CreateIOnStateChangedListenerImplementor ()
		{
			return new global::VectorCompat.MorphButton.IOnStateChangedListenerImplementor (this);
		}
		[global::Android.Runtime.Register ("com/wnafee/vector/MorphButton$MorphState", DoNotGenerateAcw=true)]
		public sealed partial class MorphState : global::Java.Lang.Enum {
			
			/// <summary>
			/// Hides the outer class's cache so this nested type keeps its own Java class handle.
			/// </summary>
			internal  new static IntPtr java_class_handle;
			internal static IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/wnafee/vector/MorphButton$MorphState", ref java_class_handle);
				}
			}

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (MorphState); }
			}

			/// <summary>
			/// Internal, so managed code cannot make new enum values; it can only wrap Java's
			/// existing ones.
			/// </summary>
			internal MorphState (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// The field ID is cached, but the field itself is read from Java on every access to
			/// End.
			/// </summary>
			static IntPtr END_jfieldId;
			[global::Android.Runtime.Register ("END")]
			public static global::VectorCompat.MorphButton.MorphState End {
				get {
					if (END_jfieldId == IntPtr.Zero)
						END_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "END", "Lcom/wnafee/vector/MorphButton$MorphState;");
					// GetStaticObjectField returns a local reference that the wrapper takes over
					// via TransferLocalRef.
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, END_jfieldId);
					return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.MorphState> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr START_jfieldId;
			[global::Android.Runtime.Register ("START")]
			public static global::VectorCompat.MorphButton.MorphState Start {
				get {
					if (START_jfieldId == IntPtr.Zero)
						START_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "START", "Lcom/wnafee/vector/MorphButton$MorphState;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, START_jfieldId);
					return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.MorphState> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// ID cache slots for the enum's static valueOf and values methods.
			/// </summary>
			static IntPtr id_valueOf_Ljava_lang_String_;
			static IntPtr id_values;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.wnafee.vector']/class[@name='MorphButton.MorphState']/method[@name='values' and count(parameter)=0]"
			[global::Android.Runtime.Register ("values", "()[Lcom/wnafee/vector/MorphButton$MorphState;", "")]
			public static unsafe global::VectorCompat.MorphButton.MorphState[] Values ()
			{
				if (id_values == IntPtr.Zero)
					id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/wnafee/vector/MorphButton$MorphState;");
				try {
					return (global::VectorCompat.MorphButton.MorphState[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::VectorCompat.MorphButton.MorphState));
				} finally {
				}
			}
		}

		[global::Android.Runtime.RegisterAttribute ("mono/com/wnafee/vector/MorphButton_OnStateChangedListenerImplementor")]
		internal sealed partial class IOnStateChangedListenerImplementor : global::Java.Lang.Object, global::VectorCompat.MorphButton.IOnStateChangedListener {
			
			/// <summary>
			/// Object passed as sender to every handler; the event's factory sets it to the owning
			/// button.
			/// </summary>
			object sender;
			/// <summary>
			/// Multicast delegate the event's add and remove accessors change; null means no
			/// handlers.
			/// </summary>
			public EventHandler<MorphButton.StateChangedEventArgs> Handler;
			/// <summary>
			/// Two-step construction: the Java object is allocated inside the base-constructor
			/// argument so this peer owns its handle, then FinishCreateInstance runs the
			/// no-argument Java constructor.
			/// </summary>
			public IOnStateChangedListenerImplementor (object sender) : base (
					global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/wnafee/vector/MorphButton_OnStateChangedListenerImplementor", "()V"),
					JniHandleOwnership.TransferLocalRef)
			{
				JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
				this.sender = sender;
			}

			/// <summary>
			/// Called when the Java side reports a state change; the Java state and flag become
			/// StateChangedEventArgs.
			/// </summary>
			public void OnStateChanged (global::VectorCompat.MorphButton.MorphState changedTo, bool isAnimating)
			{
				// Copying Handler first means a handler removed on another thread between the
				// check and the call cannot cause a null invocation.
				var __h = Handler;
				if (__h != null)
					__h (sender, new StateChangedEventArgs (changedTo, isAnimating));
			}

			/// <summary>
			/// Used by the event's remove accessor to decide when to clear the Java listener.
			/// </summary>
			internal static bool __IsEmpty (IOnStateChangedListenerImplementor value)
			{
				return value.Handler == null;
			}
		}
		[global::Android.Runtime.Register ("com/wnafee/vector/MorphButton$ScaleType", DoNotGenerateAcw=true)]
		public sealed partial class ScaleType : global::Java.Lang.Enum {
			
			internal  new static IntPtr java_class_handle;
			internal static IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/wnafee/vector/MorphButton$ScaleType", ref java_class_handle);
				}
			}

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (ScaleType); }
			}

			/// <summary>
			/// Internal for the same reason as MorphState's: values are only ever wrapped from
			/// Java.
			/// </summary>
			internal ScaleType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Each constant below caches its field ID on first access and rereads the Java static
			/// field on every get.
			/// </summary>
			static IntPtr CENTER_jfieldId;
			[global::Android.Runtime.Register ("CENTER")]
			public static global::VectorCompat.MorphButton.ScaleType Center {
				get {
					if (CENTER_jfieldId == IntPtr.Zero)
						CENTER_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CENTER", "Lcom/wnafee/vector/MorphButton$ScaleType;");
					// The local reference is handed to the wrapper via TransferLocalRef, which
					// releases it.
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CENTER_jfieldId);
					return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.ScaleType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr CENTER_CROP_jfieldId;
			[global::Android.Runtime.Register ("CENTER_CROP")]
			public static global::VectorCompat.MorphButton.ScaleType CenterCrop {
				get {
					if (CENTER_CROP_jfieldId == IntPtr.Zero)
						CENTER_CROP_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CENTER_CROP", "Lcom/wnafee/vector/MorphButton$ScaleType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CENTER_CROP_jfieldId);
					return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.ScaleType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr CENTER_INSIDE_jfieldId;
			[global::Android.Runtime.Register ("CENTER_INSIDE")]
			public static global::VectorCompat.MorphButton.ScaleType CenterInside {
				get {
					if (CENTER_INSIDE_jfieldId == IntPtr.Zero)
						CENTER_INSIDE_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CENTER_INSIDE", "Lcom/wnafee/vector/MorphButton$ScaleType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CENTER_INSIDE_jfieldId);
					return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.ScaleType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr FIT_CENTER_jfieldId;
			[global::Android.Runtime.Register ("FIT_CENTER")]
			public static global::VectorCompat.MorphButton.ScaleType FitCenter {
				get {
					if (FIT_CENTER_jfieldId == IntPtr.Zero)
						FIT_CENTER_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "FIT_CENTER", "Lcom/wnafee/vector/MorphButton$ScaleType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, FIT_CENTER_jfieldId);
					return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.ScaleType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr FIT_END_jfieldId;
			[global::Android.Runtime.Register ("FIT_END")]
			public static global::VectorCompat.MorphButton.ScaleType FitEnd {
				get {
					if (FIT_END_jfieldId == IntPtr.Zero)
						FIT_END_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "FIT_END", "Lcom/wnafee/vector/MorphButton$ScaleType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, FIT_END_jfieldId);
					return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.ScaleType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr FIT_START_jfieldId;
			[global::Android.Runtime.Register ("FIT_START")]
			public static global::VectorCompat.MorphButton.ScaleType FitStart {
				get {
					if (FIT_START_jfieldId == IntPtr.Zero)
						FIT_START_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "FIT_START", "Lcom/wnafee/vector/MorphButton$ScaleType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, FIT_START_jfieldId);
					return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.ScaleType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr FIT_XY_jfieldId;
			[global::Android.Runtime.Register ("FIT_XY")]
			public static global::VectorCompat.MorphButton.ScaleType FitXy {
				get {
					if (FIT_XY_jfieldId == IntPtr.Zero)
						FIT_XY_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "FIT_XY", "Lcom/wnafee/vector/MorphButton$ScaleType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, FIT_XY_jfieldId);
					return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.ScaleType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr MATRIX_jfieldId;
			[global::Android.Runtime.Register ("MATRIX")]
			public static global::VectorCompat.MorphButton.ScaleType Matrix {
				get {
					if (MATRIX_jfieldId == IntPtr.Zero)
						MATRIX_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "MATRIX", "Lcom/wnafee/vector/MorphButton$ScaleType;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, MATRIX_jfieldId);
					return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.ScaleType> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// ID cache slots for this enum's valueOf and values.
			/// </summary>
			static IntPtr id_valueOf_Ljava_lang_String_;
			static IntPtr id_values;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.wnafee.vector']/class[@name='MorphButton.ScaleType']/method[@name='values' and count(parameter)=0]"
			[global::Android.Runtime.Register ("values", "()[Lcom/wnafee/vector/MorphButton$ScaleType;", "")]
			public static unsafe global::VectorCompat.MorphButton.ScaleType[] Values ()
			{
				if (id_values == IntPtr.Zero)
					id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/wnafee/vector/MorphButton$ScaleType;");
				try {
					return (global::VectorCompat.MorphButton.ScaleType[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::VectorCompat.MorphButton.ScaleType));
				} finally {
				}
			}
		}

		[global::Android.Runtime.Register ("com/wnafee/vector/MorphButton$OnStateChangedListener", DoNotGenerateAcw=true)]
		internal partial class IOnStateChangedListenerInvoker : global::Java.Lang.Object, IOnStateChangedListener {
			
			/// <summary>
			/// Interface class looked up once when the type initializes; Validate checks candidate
			/// handles against it.
			/// </summary>
			static IntPtr java_class_ref = JNIEnv.FindClass ("com/wnafee/vector/MorphButton$OnStateChangedListener");
			/// <summary>
			/// Runtime class of the specific wrapped object, held per instance as a global
			/// reference.
			/// </summary>
			IntPtr class_ref;

			/// <summary>
			/// Turns a handle into the interface, reusing an existing managed peer when one is
			/// registered.
			/// </summary>
			public static IOnStateChangedListener GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.IOnStateChangedListener> (handle, transfer);
			}

			/// <summary>
			/// Runs inside the base-constructor argument, so a handle of the wrong Java type throws
			/// InvalidCastException before any wrapper exists.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.wnafee.vector.MorphButton.OnStateChangedListener"));
				return handle;
			}

			/// <summary>
			/// GetObjectClass returns a local reference that is only valid in the current native
			/// frame, so it is promoted to a global reference and the local one freed at once.
			/// </summary>
			public IOnStateChangedListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}

			/// <summary>
			/// Releases the global class reference; zeroing it afterwards makes a second Dispose
			/// skip the delete instead of freeing it twice.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			/// <summary>
			/// Returns the wrapped object's actual Java class rather than the interface, so
			/// nonvirtual lookups resolve against its own implementation.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (IOnStateChangedListenerInvoker); }
			}

			/// <summary>
			/// Per-instance ID slot, since the class it would be resolved against differs per
			/// wrapped object; the callback delegate stays static.
			/// </summary>
			IntPtr id_onStateChanged_Lcom_wnafee_vector_MorphButton_MorphState_Z;
			static Delegate cb_onStateChanged_Lcom_wnafee_vector_MorphButton_MorphState_Z;
			static Delegate GetOnStateChanged_Lcom_wnafee_vector_MorphButton_MorphState_ZHandler ()
			{
				if (cb_onStateChanged_Lcom_wnafee_vector_MorphButton_MorphState_Z == null)
					cb_onStateChanged_Lcom_wnafee_vector_MorphButton_MorphState_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, bool>) n_OnStateChanged_Lcom_wnafee_vector_MorphButton_MorphState_Z);
				return cb_onStateChanged_Lcom_wnafee_vector_MorphButton_MorphState_Z;
			}

			/// <summary>
			/// Java calls this when a managed listener implementation is invoked from Java: it
			/// resolves both handles and forwards to the managed OnStateChanged.
			/// </summary>
			static void n_OnStateChanged_Lcom_wnafee_vector_MorphButton_MorphState_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_changedTo, bool isAnimating)
			{
				global::VectorCompat.MorphButton.IOnStateChangedListener __this = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.IOnStateChangedListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::VectorCompat.MorphButton.MorphState changedTo = global::Java.Lang.Object.GetObject<global::VectorCompat.MorphButton.MorphState> (native_changedTo, JniHandleOwnership.DoNotTransfer);
				__this.OnStateChanged (changedTo, isAnimating);
			}
		}
		
		[global::Android.Runtime.Register ("com/wnafee/vector/MorphButton$OnStateChangedListener", "", "VectorCompat.MorphButton/IOnStateChangedListenerInvoker")]
		public partial interface IOnStateChangedListener : IJavaObject {
			
			/// <summary>
			/// The connector string names the invoker's handler and the assembly that holds it, so
			/// Java calls on managed implementations are wired through the invoker's callback.
			/// </summary>
			[global::Android.Runtime.Register ("onStateChanged", "(Lcom/wnafee/vector/MorphButton$MorphState;Z)V", "GetOnStateChanged_Lcom_wnafee_vector_MorphButton_MorphState_ZHandler:VectorCompat.MorphButton/IOnStateChangedListenerInvoker, VectorCompat")]
			void OnStateChanged (global::VectorCompat.MorphButton.MorphState changedTo, bool isAnimating);
		}

	}
}
