// Stand-in for the Android host's Android.Text: text-changed events, HTML turned into plain text, the text enums and the password transformation.
using System;
using System.Text.RegularExpressions;

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public string Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public interface ISpanned : Java.Lang.ICharSequence { }

    public static class Html
    {
        private sealed class Spanned : Java.Lang.Object, ISpanned
        {
            private readonly string text;
            public Spanned(string text) { this.text = text; }
            public int Length() => text.Length;
            public override string ToString() => text;
        }

        /// <summary>The text of the HTML: tags dropped, &lt;br&gt; and paragraphs as new lines, entities decoded.</summary>
        public static ISpanned FromHtml(string source)
        {
            var text = Regex.Replace(source ?? "", @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", "");
            return new Spanned(System.Net.WebUtility.HtmlDecode(text));
        }
    }

    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, TextFlagMultiLine = 131072 }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod { }

    /// <summary>Shows a text field's characters as dots.</summary>
    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}
