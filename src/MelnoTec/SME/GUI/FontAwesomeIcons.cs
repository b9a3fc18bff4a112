/*
 * Holds a fixed table of icon entries, each pairing a hexadecimal code with a name.
 */
namespace MelnoTec.SME.GUI
{
    internal static partial class FontAwesomeIcons
    {
        /// <summary>
        /// Entries are in neither code nor name order, so code that reads this array cannot rely on
        /// ordering.
        /// </summary>
        public static IconInfo[] Icons =
        {
            new IconInfo( 0xf03d, "video" ),
            new IconInfo( 0xf6af, "acquisitions-incorporated" ),
            new IconInfo( 0xf170, "adn" ),
            new IconInfo( 0xf037, "align-center" ), 
        };
    }
}
