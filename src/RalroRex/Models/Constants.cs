namespace RalroRex.Models
{
    public static class Constants
    {
        /// <summary>
        /// Sources that an HTML page of the wizard requests by these names; the views answer them.
        /// </summary>
        public enum SpecialHtmlSrc
        {
            StyleSheet,
        }
    }
}
