// Stand-in for Mono.Android's Java interop (not the real library): there is no Java VM here, so a Java
// object's handle is a number in a table of live managed peers, and calls into Java classes that exist
// nowhere (class, method and field lookups) find nothing and return zero or null.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector) : this(name)
        {
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string Signature { get; }
        public string Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public struct JValue
    {
        public JValue(int value)
        {
            Value = value;
        }

        public JValue(bool value)
        {
            Value = value;
        }

        public JValue(IntPtr value)
        {
            Value = value;
        }

        public JValue(IJavaObject value)
        {
            Value = value?.Handle ?? IntPtr.Zero;
        }

        public object Value { get; }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// Returns the delegate unchanged in this stub, whereas Mono.Android wraps it so that
        /// managed exceptions are caught at the JNI boundary.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public static class ResourceIdManager
    {
        // Resource ids are compiled in as they are; there is no package whose ids could differ.
        public static void UpdateIdValues()
        {
        }
    }

    public static class JNIEnv
    {
        public static IntPtr FindClass(string name, ref IntPtr cached) => cached;
        public static IntPtr FindClass(string name) => IntPtr.Zero;
        public static IntPtr GetMethodID(IntPtr cls, string name, string sig) => IntPtr.Zero;
        public static IntPtr GetStaticMethodID(IntPtr cls, string name, string sig) => IntPtr.Zero;
        public static IntPtr GetStaticFieldID(IntPtr cls, string name, string sig) => IntPtr.Zero;
        public static IntPtr GetStaticObjectField(IntPtr cls, IntPtr field) => IntPtr.Zero;
        public static IntPtr StartCreateInstance(Type type, string sig, params JValue[] args) => IntPtr.Zero;
        public static IntPtr StartCreateInstance(IntPtr cls, IntPtr ctor, params JValue[] args) => IntPtr.Zero;
        public static IntPtr StartCreateInstance(string jniClass, string sig, params JValue[] args) => IntPtr.Zero;
        public static void FinishCreateInstance(IntPtr instance, string sig, params JValue[] args)
        {
        }

        public static void FinishCreateInstance(IntPtr instance, IntPtr cls, IntPtr ctor, params JValue[] args)
        {
        }

        public static int CallIntMethod(IntPtr obj, IntPtr method, params JValue[] args) => 0;
        public static int CallNonvirtualIntMethod(IntPtr obj, IntPtr cls, IntPtr method, params JValue[] args) => 0;
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr method, params JValue[] args) => IntPtr.Zero;
        public static IntPtr CallNonvirtualObjectMethod(IntPtr obj, IntPtr cls, IntPtr method, params JValue[] args) => IntPtr.Zero;
        public static IntPtr CallStaticObjectMethod(IntPtr cls, IntPtr method, params JValue[] args) => IntPtr.Zero;
        public static void CallVoidMethod(IntPtr obj, IntPtr method, params JValue[] args)
        {
        }

        public static void CallNonvirtualVoidMethod(IntPtr obj, IntPtr cls, IntPtr method, params JValue[] args)
        {
        }

        /// <summary>
        /// Ignores the handle and gives an empty array of the element type in this stub, unlike
        /// Mono.Android, which copies in the Java array's elements.
        /// </summary>
        public static Array GetArray(IntPtr array, JniHandleOwnership transfer, Type elementType) => Array.CreateInstance(elementType, 0);
        /// <summary>
        /// Ignores the class and is true for any handle that has a live peer, unlike Mono.Android,
        /// which runs a Java instanceof check against that class.
        /// </summary>
        public static bool IsInstanceOf(IntPtr obj, IntPtr cls) => Java.Lang.Object.Peer(obj) != null;
        public static string GetClassNameFromInstance(IntPtr obj) => Java.Lang.Object.Peer(obj)?.GetType().FullName;
        public static IntPtr GetObjectClass(IntPtr obj) => IntPtr.Zero;
        /// <summary>
        /// Hands back the same handle in this stub, whereas Mono.Android creates a new global
        /// reference with its own handle.
        /// </summary>
        public static IntPtr NewGlobalRef(IntPtr obj) => obj;
        public static void DeleteGlobalRef(IntPtr obj)
        {
        }

        public static void DeleteLocalRef(IntPtr obj)
        {
        }

        public static IntPtr ToLocalJniHandle(IJavaObject value) => value?.Handle ?? IntPtr.Zero;
    }
}

namespace Java.Lang
{
    public interface IObject : IJavaObject
    {
    }

    public class Object : IJavaObject
    {
        private static readonly Dictionary<IntPtr, WeakReference<Object>> _peers = new Dictionary<IntPtr, WeakReference<Object>>();
        private static long _lastHandle;

        public Object()
        {
            SetHandle(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        }

        protected Object(IntPtr handle, JniHandleOwnership transfer)
        {
            SetHandle(handle, transfer);
        }

        public IntPtr Handle { get; private set; }

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => GetType();

        // A zero handle gets a fresh number, so every managed peer can be found again from its handle.
        protected void SetHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            lock (_peers)
            {
                Handle = handle != IntPtr.Zero ? handle : new IntPtr(++_lastHandle);
                _peers[Handle] = new WeakReference<Object>(this);
            }
        }

        internal static Object Peer(IntPtr handle)
        {
            lock (_peers)
            {
                return _peers.TryGetValue(handle, out var peer) && peer.TryGetTarget(out var target) ? target : null;
            }
        }

        /// <summary>
        /// Gives null when no live peer has this handle, unlike Mono.Android, which creates a new
        /// managed wrapper around the Java object.
        /// </summary>
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => Peer(handle) as T;

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => Peer(handle) as T;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (_peers)
            {
                _peers.Remove(Handle);
            }
        }
    }

    public class Enum : Object
    {
        protected Enum(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
    }

    /// <summary>
    /// Not an IJavaObject in this stub, unlike Mono.Android's Throwable, so it has no handle and no
    /// peer entry.
    /// </summary>
    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class EventHelper
    {
        // The first handler creates the listener and hands it to the Java object; later ones join it.
        public static void AddEventHandler<TInterface, TImplementor>(ref WeakReference implementor, Func<TImplementor> creator, Action<TInterface> setListener, Action<TImplementor> add)
            where TImplementor : Java.Lang.Object, TInterface
        {
            if (!(implementor?.Target is TImplementor impl))
            {
                impl = creator();
                implementor = new WeakReference(impl, true);
                setListener(impl);
            }

            add(impl);
        }

        public static void RemoveEventHandler<TInterface, TImplementor>(ref WeakReference implementor, Func<TImplementor, bool> empty, Action<TInterface> unsetListener, Action<TImplementor> remove)
            where TImplementor : Java.Lang.Object, TInterface
        {
            if (implementor?.Target is TImplementor impl)
            {
                remove(impl);
                if (empty(impl))
                {
                    unsetListener(impl);
                    implementor = null;
                }
            }
        }
    }
}

namespace Java.Util
{
    internal static class Namespace
    {
    }
}
