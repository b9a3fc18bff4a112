// Stand-in for HtmlRenderer.WPF's HtmlPanel, a renderer that no registry here serves: it shows the
// HTML as plain text and asks for each linked stylesheet, as its callers expect.
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using TheArtOfDev.HtmlRenderer.Core.Entities;

namespace TheArtOfDev.HtmlRenderer.WPF
{
    public delegate void RoutedEventHandler<T>(object sender, RoutedEvenArgs<T> args) where T : class;

    /// <summary>
    /// Routed event arguments that carry the renderer's own event data.
    /// </summary>
    public class RoutedEvenArgs<T> : RoutedEventArgs where T : class
    {
        public RoutedEvenArgs(RoutedEvent routedEvent, T data) : base(routedEvent)
        {
            Data = data;
        }

        public T Data { get; }
    }

    /// <summary>
    /// Shows the HTML in Text as plain text. A stylesheet link raises StylesheetLoad; the answer is
    /// taken but not applied, since nothing here renders CSS.
    /// </summary>
    public class HtmlPanel : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(HtmlPanel), new PropertyMetadata(null, OnTextChanged));

        public static readonly RoutedEvent StylesheetLoadEvent = EventManager.RegisterRoutedEvent(
            "StylesheetLoad", RoutingStrategy.Bubble, typeof(RoutedEventHandler<HtmlStylesheetLoadEventArgs>), typeof(HtmlPanel));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public event RoutedEventHandler<HtmlStylesheetLoadEventArgs> StylesheetLoad
        {
            add { AddHandler(StylesheetLoadEvent, value); }
            remove { RemoveHandler(StylesheetLoadEvent, value); }
        }

        public void ClearSelection()
        {
            (Content as TextBox)?.Select(0, 0);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (HtmlPanel)d;
            var html = (string)e.NewValue ?? string.Empty;
            foreach (Match link in Regex.Matches(html, @"<link[^>]*href=""([^""]*)""", RegexOptions.IgnoreCase))
            {
                var args = new HtmlStylesheetLoadEventArgs(link.Groups[1].Value);
                panel.RaiseEvent(new RoutedEvenArgs<HtmlStylesheetLoadEventArgs>(StylesheetLoadEvent, args));
            }
            var body = Regex.Replace(html, @"<head>.*?</head>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var text = Regex.Replace(Regex.Replace(body, @"<[^>]+>", string.Empty), @"\n\s*\n\s*", "\n\n");
            panel.Content = new TextBox
            {
                Text = WebUtility.HtmlDecode(text).Trim(),
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
        }
    }
}
