/*
 * Attached property that lets an RTF string be bound to a RichTextBox. Each new value is encoded
 * as UTF-8 and loaded as RTF into the document's whole content range.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EmbeddedUI.Views
{
    [ExcludeFromCodeCoverage]
    public static class RichTextBoxHelper
    {
        public static string GetRtfText(DependencyObject obj)
        {
            return (string)obj.GetValue(RtfTextProperty);
        }

        public static void SetRtfText(DependencyObject obj, string value)
        {
            obj.SetValue(RtfTextProperty, value);
        }

        public static readonly DependencyProperty RtfTextProperty =
            DependencyProperty.RegisterAttached("RtfText", typeof(string), typeof(RichTextBoxHelper),
                new FrameworkPropertyMetadata("", OnRtfTextChanged));

        private static void OnRtfTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property only works on a RichTextBox, because the cast throws for any other
            // element type.
            var richTextBox = (RichTextBox)d;
            if (richTextBox != null)
            {
                // The range spans the document from start to end, so Load replaces the entire
                // content instead of inserting into it.
                TextRange range = new(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                // A null value is turned into an empty string before it is encoded.
                var stream = new MemoryStream(Encoding.UTF8.GetBytes(e.NewValue as string ?? string.Empty));
                range.Load(stream, DataFormats.Rtf);
            }
        }
    }
}
