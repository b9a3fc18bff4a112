using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace MelnoTec.Common.WPF.Translation
{
    /// <summary>
    /// Inline element that parses its Text as XAML inline markup, so translations may contain
    /// formatting and hyperlinks.
    /// </summary>
    [ContentProperty("Content")]
    public class Formatted : System.Windows.Documents.Span
    {
        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
            "Text", typeof(string), typeof(Formatted),
            new FrameworkPropertyMetadata((string)null,
                new PropertyChangedCallback(OnTextPropertyChanged)));

        /// <summary>
        /// Identifies the <see cref="Content"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(
            "Content", typeof(object), typeof(Formatted),
            new FrameworkPropertyMetadata((object)null,
                new PropertyChangedCallback(OnContentPropertyChanged)));

        /// <summary>
        /// Get or set the text whose content should be displayed in translated form.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Get or set the content whose content should be displayed in translated form.
        /// </summary>
        /// <remarks>
        /// This property is meant to be the equivalent of the "Run.Text" property in XAML contexts.
        /// 
        /// This property will accept either a string or a "Run" object as its input.
        /// A string will be added as the Text of the element, and a "Run" will bind its Text property.
        /// In either case, the Text set here will be what is displayed and utilized by the translation system.
        /// </remarks>
        public object Content
        {
            get
            {
                return GetValue(ContentProperty);
            }
            set
            {
                SetValue(ContentProperty, value);
            }
        }

        private static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Formatted formattedTranslation = (Formatted)d;

            // Ensure any previously existing external sourced (Run) bindings are removed
            System.Windows.Data.BindingOperations.ClearBinding(formattedTranslation, Formatted.TextProperty);

            string text = e.NewValue as string;
            if (text != null)
            {
                // If the content for this is "declared" outright, simply assign the text
                formattedTranslation.Text = text;
            }
            else if (e.NewValue is System.Windows.Documents.Run)
            {
                // Transfer any bindings from the Run's Text property to this element
                System.Windows.Data.Binding contentTextBinding = new System.Windows.Data.Binding("Text")
                {
                    Source = e.NewValue,
                    Mode = System.Windows.Data.BindingMode.OneWay
                };
                // One-way binding makes changes to the Run's Text, such as those from a
                // translating tr element, flow into this element's Text.
                formattedTranslation.SetBinding(Formatted.TextProperty, contentTextBinding);
            }
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Formatted formattedTranslation = (Formatted)d;
            try
            {
                string rawText = e.NewValue as string;
                // An empty or null Text leaves the current inlines in place instead of clearing
                // them.
                if (!string.IsNullOrEmpty(rawText))
                {
                    // Wrap the text with open format elements to make it actual interpretable XML
                    string markup = "<Paragraph xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" +
                        rawText +
                        "</Paragraph>";

                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(ms))
                        {
                            sw.Write(markup);
                            sw.Flush();
                            // The stream is rewound because the writer leaves the position at the
                            // end of the written data.
                            ms.Seek(0, System.IO.SeekOrigin.Begin);

                            System.Windows.Documents.Paragraph para = System.Windows.Markup.XamlReader.Load(ms) as System.Windows.Documents.Paragraph;
                            var linkHandler = GetLinkClick(d);
                            if (linkHandler != null)
                            {
                                // Only hyperlinks at the top level of the paragraph get the
                                // handler; links nested inside other inlines, such as Bold, are
                                // not reached.
                                var hyperlinks = para.Inlines?.OfType<System.Windows.Documents.Hyperlink>();
                                if (hyperlinks != null && hyperlinks.Any())
                                {
                                    foreach (var hyperlink in hyperlinks)
                                    {
                                        hyperlink.Click += linkHandler;
                                    }
                                }
                            }

                            // Existing inlines are cleared only after a successful parse, so
                            // invalid markup never leaves the element empty.
                            formattedTranslation.Inlines.Clear();

                            if (para != null && para.Inlines.Any())
                            {
                                // The inlines are copied into an array first because adding one to
                                // this span removes it from the paragraph, which would change the
                                // collection while it is being iterated.
                                System.Windows.Documents.Inline[] inlineItems = para.Inlines.ToArray();
                                foreach (System.Windows.Documents.Inline inlineItem in inlineItems)
                                {
                                    formattedTranslation.Inlines.Add(inlineItem);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any parse or load error is swallowed and the previous display stays unchanged.
                return;
            }
        }
#region LinkClick

        /// <summary>
        /// Reads and returns the value of the property <see cref="LinkClickProperty"/>.
        /// </summary>
        /// <param name="obj">Object whose property to read.</param>
        /// <returns>The value of the property <see cref="Formatted.LinkClickProperty"/>.</returns>
        /// <remarks>
        /// The value of this property is the event handler that will be added to any formatted
        /// hyperlink added by this class.
        /// </remarks>
        public static RoutedEventHandler GetLinkClick(DependencyObject obj)
        {
            return (RoutedEventHandler)obj.GetValue(LinkClickProperty);
        }

        /// <summary>
        /// Writes the property <see cref="LinkClickProperty"/>.
        /// </summary>
        /// <param name="obj">The object to set the value of the property on.</param>
        /// <param name="value">The handler to add to the formatted hyperlinks.</param>
        public static void SetLinkClick(DependencyObject obj, EventHandler<RoutedEventArgs> value)
        {
            // The generic handler is wrapped in a RoutedEventHandler because that is the
            // property's registered type; null clears the value.
            obj.SetValue(LinkClickProperty, value != null ? new RoutedEventHandler(value) : null);
        }

        /// <summary>
        /// Identifies the <see cref="LinkClickProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LinkClickProperty =
                DependencyProperty.Register("LinkClick",
                typeof(RoutedEventHandler), typeof(Formatted),
                new PropertyMetadata(null, UpdateLinkClick));

        /// <summary>
        /// Property change event handler for <see cref="LinkClickProperty"/>.
        /// </summary>
        /// <param name="d">The object, whose property value changed.</param>
        /// <param name="e">The event data describing what happened.</param>
        static void UpdateLinkClick(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The new handler replaces the old one on the existing links.
            RoutedEventHandler handler = e.NewValue as RoutedEventHandler;
            RoutedEventHandler oldHandler = e.OldValue as RoutedEventHandler;
            if (handler != null)
            {
                Formatted formatted = d as Formatted;
                if (formatted != null)
                {
                    try
                    {
                        var hyperlinks = formatted.Inlines?.OfType<System.Windows.Documents.Hyperlink>();
                        if (hyperlinks != null && hyperlinks.Any())
                        {
                            foreach (var hyperlink in hyperlinks)
                            {
                                if (oldHandler != null)
                                    hyperlink.Click -= oldHandler;
                                hyperlink.Click += handler;
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        #endregion
    }
}
