// Stand-in for the Unity engine: Android Java bridge. This is not Android, so, as Unity off
// Android, calls do nothing and return defaults.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        internal AndroidJavaObject() { }

        public void Call(string methodName, params object[] args) { }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) => default(ReturnType);
        public void CallStatic(string methodName, params object[] args) { }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => default(ReturnType);
        public FieldType Get<FieldType>(string fieldName) => default(FieldType);
        public void Set<FieldType>(string fieldName, FieldType val) { }
        public FieldType GetStatic<FieldType>(string fieldName) => default(FieldType);
        public void SetStatic<FieldType>(string fieldName, FieldType val) { }
        public IntPtr GetRawObject() => IntPtr.Zero;
        public IntPtr GetRawClass() => IntPtr.Zero;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }

    public class AndroidJavaProxy
    {
        public readonly AndroidJavaClass javaInterface;

        public AndroidJavaProxy(string javaInterface) { this.javaInterface = null; }
        public AndroidJavaProxy(AndroidJavaClass javaInterface) { this.javaInterface = javaInterface; }

        public virtual AndroidJavaObject Invoke(string methodName, object[] args) => null;
        public virtual AndroidJavaObject Invoke(string methodName, AndroidJavaObject[] javaArgs) => null;
        public virtual bool equals(AndroidJavaObject obj) => false;
        public virtual int hashCode() => GetHashCode();
        public virtual string toString() => ToString();
    }

    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message, string javaStackTrace) : base(message) { }
    }

    public sealed class AndroidJavaRunnable
    {
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread() => 0;
        public static int DetachCurrentThread() => 0;
        public static IntPtr FindClass(string name) => IntPtr.Zero;
        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static IntPtr GetFieldID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) => 0;
        public static string GetStaticStringField(IntPtr clazz, IntPtr fieldID) => null;
        public static bool GetStaticBooleanField(IntPtr clazz, IntPtr fieldID) => false;
        public static IntPtr GetStaticObjectField(IntPtr clazz, IntPtr fieldID) => IntPtr.Zero;
        public static int GetIntField(IntPtr obj, IntPtr fieldID) => 0;
        public static IntPtr NewStringUTF(string bytes) => IntPtr.Zero;
        public static string GetStringUTFChars(IntPtr str) => null;
        public static void DeleteLocalRef(IntPtr obj) { }
        public static void DeleteGlobalRef(IntPtr obj) { }
        public static IntPtr NewGlobalRef(IntPtr obj) => IntPtr.Zero;
        public static IntPtr ExceptionOccurred() => IntPtr.Zero;
        public static void ExceptionClear() { }
        public static int GetVersion() => 0;
    }

    public static class AndroidJNIHelper
    {
        public static bool debug { get; set; }
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature, bool isStatic) => IntPtr.Zero;
        public static jvalue[] CreateJNIArgArray(object[] args) => new jvalue[args?.Length ?? 0];
    }

    public struct jvalue
    {
        public bool z;
        public byte b;
        public char c;
        public short s;
        public int i;
        public long j;
        public float f;
        public double d;
        public IntPtr l;
    }
}
