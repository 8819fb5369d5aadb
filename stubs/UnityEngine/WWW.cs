// Stands in for Unity 4's WWW and WWWForm: there is no network, so every request is done at once with an error.
using System;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        public void AddField(string fieldName, string value) { }
    }

    public sealed class WWW : IDisposable
    {
        public WWW(string url) { }
        public WWW(string url, WWWForm form) { }
        public bool isDone { get { return true; } }
        public string error { get { return "Could not resolve host: no network"; } }
        public string text { get { return ""; } }
        public Texture2D texture { get { return new Texture2D(1, 1); } }
        public void Dispose() { }
    }
}
