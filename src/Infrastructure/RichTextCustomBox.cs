/*
 * RichTextBox whose File property names an RTF resource in the application package. When File
 * changes to a non-null value, that resource is read and loaded as RTF over the whole current
 * document.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace DraleRen.Infrastructure
{
    public class RichTextCustomBox : RichTextBox
    {
        public static DependencyProperty FileProperty = DependencyProperty.Register("File", typeof(string), typeof(RichTextCustomBox), new PropertyMetadata(OnFileChanged));
        
        public string File
        {
            get => (string)GetValue(FileProperty);
            set => SetValue(FileProperty, value);
        }
        
        private static void OnFileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RichTextCustomBox richTextBox)
            {
                // Without a Document there is no range to load into, and a null File leaves
                // nothing to read.
                if (richTextBox.File == null || richTextBox.Document == null)
                    return;

                ReadFile(richTextBox.File, richTextBox.Document);
            }
        }
        
        private static void ReadFile(string inFilename, FlowDocument inFlowDocument)
        {
            var textRange = new TextRange(inFlowDocument.ContentStart, inFlowDocument.ContentEnd);
            
            // The name is resolved as a relative pack URI, and the using block closes the stream
            // once loading finishes.
            using (var stream = Application.GetResourceStream(new Uri(inFilename, UriKind.Relative))?.Stream)
            {
                textRange.Load(stream, DataFormats.Rtf);
            }
        }
    }
}
