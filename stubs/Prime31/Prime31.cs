// Stands in for Prime31's shared helpers (namespace Prime31): P31Error, HTTPVerb and Utils.logObject.
using System;
using System.Collections;
using System.Text;

namespace Prime31
{
    public class P31Error
    {
        public P31Error(string message)
        {
            this.message = message;
        }

        public string message { get; private set; }

        public override string ToString()
        {
            return message;
        }
    }

    public enum HTTPVerb { GET, POST, DELETE }

    public static class Utils
    {
        public static void logObject(object obj)
        {
            // Writes to the console, where Prime31's helper logs through Unity's Debug.Log.
            Console.WriteLine(ToText(obj));
        }

        // Dictionaries and lists (Graph results) written out in full, like JSON.
        internal static string ToText(object obj)
        {
            if (obj == null)
                return "null";
            if (obj is string)
                return "\"" + obj + "\"";
            StringBuilder text = new StringBuilder();
            if (obj is IDictionary)
            {
                foreach (DictionaryEntry entry in (IDictionary)obj)
                    text.Append(text.Length == 0 ? "{" : ", ").Append(entry.Key).Append(": ").Append(ToText(entry.Value));
                return text.Length == 0 ? "{}" : text.Append("}").ToString();
            }
            if (obj is IList)
            {
                foreach (object item in (IList)obj)
                    text.Append(text.Length == 0 ? "[" : ", ").Append(ToText(item));
                return text.Length == 0 ? "[]" : text.Append("]").ToString();
            }
            return obj.ToString();
        }
    }
}
