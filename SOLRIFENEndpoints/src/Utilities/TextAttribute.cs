using System;

namespace SOLRIFENEndpoints.Utilities
{
    /// <summary>
    /// The text the service uses for an enum member, e.g. [Text("cs-data-sharing-desktop")].
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TextAttribute : Attribute
    {
        public TextAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
