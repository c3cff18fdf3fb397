using System;
using System.Reflection;

namespace SOLRIFENEndpoints.Utilities
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The [Text] of an enum member; null where the member has none.
        /// </summary>
        public static string GetText(this Enum value)
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<TextAttribute>()?.Text;
        }
    }
}
