/*
 * Hosts license text in an HTML panel, supplies that panel's stylesheet, and copies the whole text
 * when the button is clicked. The click handler uses reflection to walk private fields of the HTML
 * renderer down to its selection handler. It then selects every word from the root, copies the
 * selection as HTML and clears the selection again. Any failure along the way is silently ignored.
 */
using RalroRex.Models;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TheArtOfDev.HtmlRenderer.WPF;

namespace RalroRex.Views
{
    public partial class EulaView : UserControl
    {
        public EulaView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Marking the press handled stops the routed event here, so ancestor elements'
        /// MouseLeftButtonDown handlers do not receive it.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each step uses the null-conditional operator, so if a private field is not found
                // the chain yields null and the later invocations are skipped.
                object container = eulaPanel.GetType()
                    .GetField("_htmlContainer", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(eulaPanel);
                object containerInt = container?.GetType()
                    .GetField("_htmlContainerInt", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(container);
                object selectionHandler = containerInt?.GetType()
                    .GetField("_selectionHandler", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(containerInt);
                object root = selectionHandler?.GetType()
                    .GetField("_root", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(selectionHandler);
                selectionHandler?.GetType().GetMethod("ClearSelection", BindingFlags.Instance | BindingFlags.Public);
                // Clearing any existing selection first means the copy covers exactly the words
                // selected from the root.
                eulaPanel.ClearSelection();
                selectionHandler?.GetType().GetMethod("SelectAllWords", BindingFlags.Instance | BindingFlags.Public)
                    ?.Invoke(selectionHandler, new object[] { root });
                selectionHandler?.GetType().GetMethod("CopySelectedHtml", BindingFlags.Instance | BindingFlags.Public)
                    ?.Invoke(selectionHandler, new object[0]);
                // Clearing again afterwards leaves no visible highlight once the copy is done.
                eulaPanel.ClearSelection();
            }
            catch
            {
            }
        }

        private void eulaPanel_StylesheetLoad(object sender, RoutedEvenArgs<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlStylesheetLoadEventArgs> args)
        {
            // nameof gives the member name as a string, so this matches only a stylesheet
            // reference whose src is exactly that name, compared case-sensitively. Other sources
            // fall through unhandled.
            if (args.Data?.Src?.Equals(nameof(Constants.SpecialHtmlSrc.StyleSheet)) == true)
            {
                args.Data.SetStyleSheet = @"
                    body { font-size: 10pt }
                    h1, h2, h3 { color: #133980; }
                    h3 { font-weight: normal; }
                ";
                args.Handled = true;
            }
        }
    }
}
