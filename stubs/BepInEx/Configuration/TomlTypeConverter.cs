// Stand-in for the BepInEx plug-in loader (BepInEx.Configuration.TomlTypeConverter): plain replacement so RogueGolf runs without the loader; turns setting values into .cfg text and back.
using System;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    public static class TomlTypeConverter
    {
        /// <summary>
        /// Only enums, strings, primitives and decimal pass here, whereas BepInEx also converts
        /// Unity's Color, Vector2, Vector3, Vector4 and Quaternion, so binding those types throws
        /// in this stub.
        /// </summary>
        public static bool CanConvert(Type type) => type.IsEnum || type == typeof(string) || type == typeof(bool) || type.IsPrimitive || type == typeof(decimal);

        public static string ConvertToString(object value, Type valueType)
        {
            if (!CanConvert(valueType)) throw new InvalidOperationException("Cannot convert from type " + valueType);
            switch (value)
            {
                case null: return "";
                case string s: return Escape(s);
                case bool b: return b ? "true" : "false";
                case Enum e: return e.ToString();
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            if (!CanConvert(valueType)) throw new InvalidOperationException("Cannot convert to type " + valueType);
            value = value.Trim();
            if (valueType == typeof(string)) return Unescape(value);
            if (valueType == typeof(bool)) return bool.Parse(value);
            if (valueType.IsEnum) return Enum.Parse(valueType, value, true);
            return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t").Replace("\"", "\\\"");
        static string Unescape(string s)
        {
            var b = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
                var c = s[++i];
                b.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 't' ? '\t' : c);
            }
            return b.ToString();
        }
    }
}
