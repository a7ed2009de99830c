/*
 * Binds the Java classes DrawableCompat and its nested ConstantStateCompat, plus the Java
 * interface Tintable, to .NET through JNI. Managed code calls into Java by looking up a method ID
 * once, caching it in a field, and invoking it on the object's Handle. Java calls back into
 * managed overrides through static n_ methods, which the Get...Handler factories named in the
 * Register attributes expose as delegates; each one rebuilds the managed wrapper from the raw
 * pointer and forwards the call to the virtual member. Invoker classes wrap Java instances whose
 * managed type is abstract or an interface. Class references are resolved lazily and kept in
 * fields that later calls reuse.
 */
using System;
using System.Runtime.CompilerServices;
using Java.Interop;
using Android.Runtime;
using Java.Lang;
using Java.Util;
using Android.Graphics;
using Android.Content.Res;
using Android.Content.PM;
using Android.Content;

namespace VectorCompat {
	[Register ("com/milara/vector/compat/DrawableCompat", DoNotGenerateAcw=true)]
	public abstract partial class DrawableCompat : global::Android.Graphics.Drawables.Drawable {

		/// <summary>
		/// Abstract managed peer of the nested Java class; managed subclasses are tied to Java
		/// objects through the constructor below.
		/// </summary>
		[global::Android.Runtime.Register ("com/milara/vector/compat/DrawableCompat$ConstantStateCompat", DoNotGenerateAcw=true)]
		public abstract class ConstantStateCompat : global::Android.Graphics.Drawables.Drawable.ConstantState {
			/// <summary>
			/// Filled by FindClass on the first read of class_ref, then reused by every later read
			/// instead of searching for the class again.
			/// </summary>
			internal new static global::System.IntPtr java_class_handle;
			internal static global::System.IntPtr class_ref {
				get {
					return global::Android.Runtime.JNIEnv.FindClass ("com/milara/vector/compat/DrawableCompat$ConstantStateCompat", ref java_class_handle);
				}
			}
			/// <summary>
			/// ThresholdClass and ThresholdType together name the Java class and managed type this
			/// binding stands for; the runtime compares against them to decide how calls dispatch.
			/// </summary>
			protected override global::System.IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType
			{
				get { return typeof (ConstantStateCompat); }
			}

			/// <summary>
			/// Used when the runtime wraps a Java object that already exists; transfer says whether
			/// this wrapper takes ownership of the JNI reference.
			/// </summary>
			protected ConstantStateCompat (global::System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			static global::System.IntPtr id_ctor;
			[global::Android.Runtime.Register (".ctor", "()V", "")]
			public ConstantStateCompat ()
				: base (global::System.IntPtr.Zero, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)
			{
				// The base call passed IntPtr.Zero, so a nonzero Handle means a Java object is
				// already attached, and creating another would leave that one orphaned.
				if (Handle != global::System.IntPtr.Zero)
					return;

				try {
					// A managed subclass needs a Java instance of its own wrapper class, so
					// creation goes by the managed type and the "()V" signature; otherwise Java
					// would not route overridden calls back to the managed overrides.
					if (GetType () != typeof (ConstantStateCompat)) {
						SetHandle (global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), "()V"), global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
						global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "()V");
						return;
					}

					// The method ID is looked up once and cached in the static field, then reused
					// on later constructions.
					if (id_ctor == IntPtr.Zero)
						id_ctor = global::Android.Runtime.JNIEnv.GetMethodID (class_ref, "<init>", "()V");
					// SetHandle has to run before FinishCreateInstance, because the Java
					// constructor is invoked on Handle; TransferLocalRef makes this wrapper own
					// the local reference that StartCreateInstance returns.
					SetHandle (global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor), global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
				} finally {
				}
			}

		}

		[global::Android.Runtime.Register ("com/milara/vector/compat/DrawableCompat$ConstantStateCompat", DoNotGenerateAcw=true)]
		internal class ConstantStateCompatInvoker : ConstantStateCompat {

			public ConstantStateCompatInvoker (global::System.IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (handle, transfer) {}

			protected override global::System.Type ThresholdType {
				get { return typeof (ConstantStateCompatInvoker); }
			}


			static IntPtr id_getChangingConfigurations;
			/// <summary>
			/// The Java int is cast directly to ConfigChanges, so every bit is kept, including bits
			/// that have no named enum member.
			/// </summary>
			public override unsafe global::Android.Content.PM.ConfigChanges ChangingConfigurations {
				// Metadata.xml XPath method reference: path="/api/package[@name='com.milara.vector.compat']/class[@name='DrawableCompat.ConstantStateCompat']/method[@name='getChangingConfigurations' and count(parameter)=0]"
				[global::Android.Runtime.Register ("getChangingConfigurations", "()I", "GetGetChangingConfigurationsHandler")]
				get {
					if (id_getChangingConfigurations == IntPtr.Zero)
						id_getChangingConfigurations = JNIEnv.GetMethodID (class_ref, "getChangingConfigurations", "()I");
					try {
						// CallIntMethod makes a virtual Java call, so an override in a Java
						// subclass is the one that runs.
						return (Android.Content.PM.ConfigChanges) JNIEnv.CallIntMethod (Handle, id_getChangingConfigurations);
					} finally {
					}
				}
			}

			static IntPtr id_newDrawable;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.milara.vector.compat']/class[@name='DrawableCompat.ConstantStateCompat']/method[@name='newDrawable' and count(parameter)=0]"
			[global::Android.Runtime.Register ("newDrawable", "()Landroid/graphics/drawable/Drawable;", "GetNewDrawableHandler")]
			public override unsafe global::Android.Graphics.Drawables.Drawable NewDrawable ()
			{
				if (id_newDrawable == IntPtr.Zero)
					id_newDrawable = JNIEnv.GetMethodID (class_ref, "newDrawable", "()Landroid/graphics/drawable/Drawable;");
				try {
					// CallObjectMethod returns a local reference; TransferLocalRef lets GetObject
					// take it over and release it, reusing a registered managed peer for that Java
					// object when one exists.
					return global::Java.Lang.Object.GetObject<Android.Graphics.Drawables.Drawable> (JNIEnv.CallObjectMethod (Handle, id_newDrawable), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}

		}

		/// <summary>
		/// Same lazy class-reference cache as the nested class, but for DrawableCompat itself.
		/// </summary>
		internal new static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/milara/vector/compat/DrawableCompat", ref java_class_handle);
			}
		}
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}
		protected override global::System.Type ThresholdType
		{
			get { return typeof (DrawableCompat); }
		}

		/// <summary>
		/// Wrapping constructor for existing Java objects; it does not create a new Java instance.
		/// </summary>
		protected DrawableCompat (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static IntPtr id_ctor;
		[Register (".ctor", "()V", "")]
		public DrawableCompat ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			try {
				// Same two creation paths and the same order of steps as ConstantStateCompat's
				// constructor above.
				if (GetType () != typeof (DrawableCompat)) {
					SetHandle (JNIEnv.StartCreateInstance (GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}

				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}

		/// <summary>
		/// The static field keeps the delegate reachable for as long as Java may call it, and
		/// CreateDelegate runs only on the first request.
		/// </summary>
		static Delegate cb_getLayoutDirection;
#pragma warning disable 0169
		/// <summary>
		/// Named by the Register attribute on the getter; the runtime calls it while registering
		/// native methods for a managed subclass and binds the returned delegate as the Java
		/// implementation.
		/// </summary>
		static Delegate GetGetLayoutDirectionHandler ()
		{
			if (cb_getLayoutDirection == null)
				cb_getLayoutDirection = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetLayoutDirection);
			return cb_getLayoutDirection;
		}

		/// <summary>
		/// DoNotTransfer, because the reference belongs to the calling JNI frame and the wrapper
		/// must not delete it. Reading the virtual property returns a managed override's value to
		/// Java.
		/// </summary>
		static int n_GetLayoutDirection (IntPtr jnienv, IntPtr native__this)
		{
			global::VectorCompat.DrawableCompat __this = global::Java.Lang.Object.GetObject<global::VectorCompat.DrawableCompat> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.LayoutDirection;
		}
#pragma warning restore 0169

		static Delegate cb_setLayoutDirection_I;
#pragma warning disable 0169
		static Delegate GetSetLayoutDirection_IHandler ()
		{
			if (cb_setLayoutDirection_I == null)
				cb_setLayoutDirection_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetLayoutDirection_I);
			return cb_setLayoutDirection_I;
		}

		/// <summary>
		/// Setter counterpart: Java's setLayoutDirection(int) ends up in the managed property
		/// setter, which may be overridden.
		/// </summary>
		static void n_SetLayoutDirection_I (IntPtr jnienv, IntPtr native__this, int layoutDirection)
		{
			global::VectorCompat.DrawableCompat __this = global::Java.Lang.Object.GetObject<global::VectorCompat.DrawableCompat> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.LayoutDirection = layoutDirection;
		}
#pragma warning restore 0169

		static IntPtr id_getLayoutDirection;
		static IntPtr id_setLayoutDirection_I;
		/// <summary>
		/// Dispatch depends on the runtime type: the bound class itself gets a virtual call, while
		/// a managed subclass gets a nonvirtual call.
		/// </summary>
		public virtual unsafe int LayoutDirection {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.milara.vector.compat']/class[@name='DrawableCompat']/method[@name='getLayoutDirection' and count(parameter)=0]"
			[Register ("getLayoutDirection", "()I", "GetGetLayoutDirectionHandler")]
			get {
				if (id_getLayoutDirection == IntPtr.Zero)
					id_getLayoutDirection = JNIEnv.GetMethodID (class_ref, "getLayoutDirection", "()I");
				try {
					// For a subclass, a virtual call would go to its Java wrapper, come back
					// through n_GetLayoutDirection into an override, and an override that reads
					// base.LayoutDirection would loop forever. The nonvirtual call runs the bound
					// class's Java code instead, and its method ID is looked up on every call
					// rather than cached.
					if (GetType () == ThresholdType)
						return JNIEnv.CallIntMethod  (Handle, id_getLayoutDirection);
					else
						return JNIEnv.CallNonvirtualIntMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getLayoutDirection", "()I"));
				} finally {
				}
			}
			[Register ("setLayoutDirection", "(I)V", "GetSetLayoutDirection_IHandler")]
			set {
				if (id_setLayoutDirection_I == IntPtr.Zero)
					id_setLayoutDirection_I = JNIEnv.GetMethodID (class_ref, "setLayoutDirection", "(I)V");
				try {
					// Same virtual versus nonvirtual choice as the getter; JValue carries the int
					// argument to Java.
					if (GetType () == ThresholdType)
						JNIEnv.CallVoidMethod  (Handle, id_setLayoutDirection_I, new JValue (value));
					else
						JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setLayoutDirection", "(I)V"), new JValue (value));
				} finally {
				}
			}
		}

		/// <summary>
		/// Callback for Java getHotspotBounds(Rect). The Rect is an output argument, and p0 wraps
		/// that same Java object, so whatever the managed method writes into it is what the Java
		/// caller sees.
		/// </summary>
		static Delegate cb_getHotspotBounds_Landroid_graphics_Rect_;
#pragma warning disable 0169
		static Delegate GetGetHotspotBounds_Landroid_graphics_Rect_Handler ()
		{
			if (cb_getHotspotBounds_Landroid_graphics_Rect_ == null)
				cb_getHotspotBounds_Landroid_graphics_Rect_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_GetHotspotBounds_Landroid_graphics_Rect_);
			return cb_getHotspotBounds_Landroid_graphics_Rect_;
		}

		static void n_GetHotspotBounds_Landroid_graphics_Rect_ (IntPtr jnienv, IntPtr native__this, IntPtr native_outRect)
		{
			global::VectorCompat.DrawableCompat __this = global::Java.Lang.Object.GetObject<global::VectorCompat.DrawableCompat> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Graphics.Rect p0 = global::Java.Lang.Object.GetObject<global::Android.Graphics.Rect> (native_outRect, JniHandleOwnership.DoNotTransfer);
			__this.GetHotspotBounds (p0);
		}
#pragma warning restore 0169

		static IntPtr id_getHotspotBounds_Landroid_graphics_Rect_;

		/// <summary>
		/// Callback for getOutline with the same delegate caching and wrapping pattern; the outline
		/// object is wrapped as VectorCompat.Outline and handed to the managed method to fill.
		/// </summary>
		static Delegate cb_getOutline_Lcom_milara_vector_compat_Outline_;
#pragma warning disable 0169
		static Delegate GetGetOutline_Lcom_milara_vector_compat_Outline_Handler ()
		{
			if (cb_getOutline_Lcom_milara_vector_compat_Outline_ == null)
				cb_getOutline_Lcom_milara_vector_compat_Outline_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_GetOutline_Lcom_milara_vector_compat_Outline_);
			return cb_getOutline_Lcom_milara_vector_compat_Outline_;
		}

		static void n_GetOutline_Lcom_milara_vector_compat_Outline_ (IntPtr jnienv, IntPtr native__this, IntPtr native_outline)
		{
			global::VectorCompat.DrawableCompat __this = global::Java.Lang.Object.GetObject<global::VectorCompat.DrawableCompat> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::VectorCompat.Outline p0 = global::Java.Lang.Object.GetObject<global::VectorCompat.Outline> (native_outline, JniHandleOwnership.DoNotTransfer);
			__this.GetOutline (p0);
		}
#pragma warning restore 0169

		static IntPtr id_getOutline_Lcom_milara_vector_compat_Outline_;

		static IntPtr id_obtainAttributes_Landroid_content_res_Resources_Landroid_content_res_Resources_Theme_Landroid_util_AttributeSet_arrayI;

		static IntPtr id_parseTintMode_ILandroid_graphics_PorterDuff_Mode_;
	}
}
namespace VectorCompat {
	/// <summary>
	/// Managed view of the Java Tintable interface. Each Register entry names its handler together
	/// with the invoker type and assembly, so the runtime can find the callbacks for managed
	/// implementers.
	/// </summary>
	[global::Android.Runtime.Register ("com/milara/vector/compat/Tintable", DoNotGenerateAcw=true)]
	internal interface ITintable : global::Java.Lang.IObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.milara.vector.compat']/class[@name='Tintable']/method[@name='setTintList' and count(parameter)=1 and parameter[1][@type='android.content.res.ColorStateList']]"
		[global::Android.Runtime.Register ("setTintList", "(Landroid/content/res/ColorStateList;)V", "GetSetTintList_Landroid_content_res_ColorStateList_Handler:VectorCompat.ITintableInvoker, VectorCompat")]
		void SetTintList (global::Android.Content.Res.ColorStateList tint);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.milara.vector.compat']/class[@name='Tintable']/method[@name='setTintMode' and count(parameter)=1 and parameter[1][@type='android.graphics.PorterDuff.Mode']]"
		[global::Android.Runtime.Register ("setTintMode", "(Landroid/graphics/PorterDuff$Mode;)V", "GetSetTintMode_Landroid_graphics_PorterDuff_Mode_Handler:VectorCompat.ITintableInvoker, VectorCompat")]
		void SetTintMode (global::Android.Graphics.PorterDuff.Mode tintMode);

	}

	/// <summary>
	/// Wraps a Java object that implements Tintable but has no managed implementation, forwarding
	/// each call over JNI.
	/// </summary>
	[global::Android.Runtime.Register ("com/milara/vector/compat/Tintable", DoNotGenerateAcw=true)]
	internal class ITintableInvoker : global::Java.Lang.Object, ITintable {

		/// <summary>
		/// Global reference to this object's actual Java class; method IDs are resolved against it,
		/// and it is released in Dispose.
		/// </summary>
		IntPtr class_ref;

		public static ITintable GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<ITintable> (handle, transfer);
		}

		/// <summary>
		/// Called inside the base constructor argument, so a wrong object is rejected before any
		/// wrapping happens; the exception names the object's real Java class.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.milara.vector.compat.Tintable"));
			return handle;
		}

		/// <summary>
		/// Deletes the global class reference before base cleanup runs; setting it to zero makes a
		/// second Dispose skip the delete.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// GetObjectClass gives a local reference that dies with the JNI frame, so it is promoted
		/// to a global reference for the object's lifetime and the local one is then deleted.
		/// </summary>
		public ITintableInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr c = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (c);
			JNIEnv.DeleteLocalRef (c);
		}

		protected override IntPtr ThresholdClass {
			get { return this.class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (ITintableInvoker); }
		}

		/// <summary>
		/// Resolved when the type is initialized; in this code only Validate reads it, to check
		/// that a handle implements the interface.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/milara/vector/compat/Tintable");

		static Delegate cb_setTintList_Landroid_content_res_ColorStateList_;
#pragma warning disable 0169
		static Delegate GetSetTintList_Landroid_content_res_ColorStateList_Handler ()
		{
			if (cb_setTintList_Landroid_content_res_ColorStateList_ == null)
				cb_setTintList_Landroid_content_res_ColorStateList_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetTintList_Landroid_content_res_ColorStateList_);
			return cb_setTintList_Landroid_content_res_ColorStateList_;
		}

		static void n_SetTintList_Landroid_content_res_ColorStateList_ (IntPtr jnienv, IntPtr native__this, IntPtr native_tint)
		{
			global::VectorCompat.ITintable __this = global::Java.Lang.Object.GetObject<global::VectorCompat.ITintable> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Content.Res.ColorStateList p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Res.ColorStateList> (native_tint, JniHandleOwnership.DoNotTransfer);
			__this.SetTintList (p0);
		}
#pragma warning restore 0169


		/// <summary>
		/// The cache is per instance rather than static, because the ID comes from this instance's
		/// own class_ref.
		/// </summary>
		IntPtr id_setTintList_Landroid_content_res_ColorStateList_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.milara.vector.compat']/class[@name='Tintable']/method[@name='setTintList' and count(parameter)=1 and parameter[1][@type='android.content.res.ColorStateList']]"
		[global::Android.Runtime.Register ("setTintList", "(Landroid/content/res/ColorStateList;)V", "GetSetTintList_Landroid_content_res_ColorStateList_Handler:VectorCompat.ITintableInvoker, VectorCompat")]
		public unsafe void SetTintList (global::Android.Content.Res.ColorStateList tint)
		{
			if (id_setTintList_Landroid_content_res_ColorStateList_ == IntPtr.Zero)
				id_setTintList_Landroid_content_res_ColorStateList_ = JNIEnv.GetMethodID (class_ref, "setTintList", "(Landroid/content/res/ColorStateList;)V");
			// The local reference made for the argument is deleted after the call, so repeated
			// calls within one native frame do not pile up local references.
			IntPtr native_tint = JNIEnv.ToLocalJniHandle (tint);
			JNIEnv.CallVoidMethod (Handle, id_setTintList_Landroid_content_res_ColorStateList_, new JValue (native_tint));
			JNIEnv.DeleteLocalRef (native_tint);
		}

		static Delegate cb_setTintMode_Landroid_graphics_PorterDuff_Mode_;
#pragma warning disable 0169
		static Delegate GetSetTintMode_Landroid_graphics_PorterDuff_Mode_Handler ()
		{
			if (cb_setTintMode_Landroid_graphics_PorterDuff_Mode_ == null)
				cb_setTintMode_Landroid_graphics_PorterDuff_Mode_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetTintMode_Landroid_graphics_PorterDuff_Mode_);
			return cb_setTintMode_Landroid_graphics_PorterDuff_Mode_;
		}

		/// <summary>
		/// PorterDuff.Mode is a Java enum, so the mode arrives as an object reference and is
		/// wrapped through GetObject rather than passed as an int.
		/// </summary>
		static void n_SetTintMode_Landroid_graphics_PorterDuff_Mode_ (IntPtr jnienv, IntPtr native__this, IntPtr native_tintMode)
		{
			global::VectorCompat.ITintable __this = global::Java.Lang.Object.GetObject<global::VectorCompat.ITintable> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Graphics.PorterDuff.Mode p0 = global::Java.Lang.Object.GetObject<global::Android.Graphics.PorterDuff.Mode> (native_tintMode, JniHandleOwnership.DoNotTransfer);
			__this.SetTintMode (p0);
		}
#pragma warning restore 0169


		IntPtr id_setTintMode_Landroid_graphics_PorterDuff_Mode_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.milara.vector.compat']/class[@name='Tintable']/method[@name='setTintMode' and count(parameter)=1 and parameter[1][@type='android.graphics.PorterDuff.Mode']]"
		[global::Android.Runtime.Register ("setTintMode", "(Landroid/graphics/PorterDuff$Mode;)V", "GetSetTintMode_Landroid_graphics_PorterDuff_Mode_Handler:VectorCompat.ITintableInvoker, VectorCompat")]
		public unsafe void SetTintMode (global::Android.Graphics.PorterDuff.Mode tintMode)
		{
			if (id_setTintMode_Landroid_graphics_PorterDuff_Mode_ == IntPtr.Zero)
				id_setTintMode_Landroid_graphics_PorterDuff_Mode_ = JNIEnv.GetMethodID (class_ref, "setTintMode", "(Landroid/graphics/PorterDuff$Mode;)V");
			// Same local-reference handling as SetTintList: create a reference for the enum
			// object, make the call, then delete the reference.
			IntPtr native_tintMode = JNIEnv.ToLocalJniHandle (tintMode);
			JNIEnv.CallVoidMethod (Handle, id_setTintMode_Landroid_graphics_PorterDuff_Mode_, new JValue (native_tintMode));
			JNIEnv.DeleteLocalRef (native_tintMode);
		}

	}

}
