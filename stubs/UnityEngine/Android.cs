// Stands in for Unity 4's AndroidJavaClass/AndroidJavaObject: no Java VM; the package manager answers an empty package list.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string _what;
        public AndroidJavaObject(string className, params object[] args) { _what = className; }

        /// <summary>currentActivity → getPackageManager → getInstalledPackages: a list whose size is 0.</summary>
        public T Call<T>(string methodName, params object[] args)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(_what + "." + methodName);
            if (methodName == "size") return default(T);
            throw new InvalidOperationException("No Java VM: " + _what + "." + methodName);
        }
        public T Get<T>(string fieldName) { throw new InvalidOperationException("No Java VM: " + _what + "." + fieldName); }
        public T GetStatic<T>(string fieldName)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(_what + "." + fieldName);
            throw new InvalidOperationException("No Java VM: " + _what + "." + fieldName);
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
