// Stand-in for HtmlRenderer.Core's HtmlStylesheetLoadEventArgs (no registry here serves it): the
// stylesheet request that HtmlPanel raises for a linked stylesheet.
using System;

namespace TheArtOfDev.HtmlRenderer.Core.Entities
{
    public sealed class HtmlStylesheetLoadEventArgs : EventArgs
    {
        public HtmlStylesheetLoadEventArgs(string src)
        {
            Src = src;
        }

        /// <summary>
        /// The href of the stylesheet link.
        /// </summary>
        public string Src { get; }

        /// <summary>
        /// The stylesheet text a handler answers with.
        /// </summary>
        public string SetStyleSheet { get; set; }
    }
}
