namespace RalroRex.Models
{
    /// <summary>
    /// State of a checked path.
    /// </summary>
    public enum PathState
    {
        /// <summary>
        /// Explicit values keep each state's number stable if members are reordered.
        /// </summary>
        PathOk = 0,
        PathInvalid = 1,
        PathNotAbsolute = 2,
        InvalidCharacter = 3,
        InvalidType = 4,
        PathTooLong = 5,
    }
}
