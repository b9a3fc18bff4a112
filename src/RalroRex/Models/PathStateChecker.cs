/*
 * Sorts a directory path into one PathState by running checks in a fixed order and returning the
 * first one that fails. CheckPath is the entry point, and GetPathStateDescription turns its result
 * into a German message passed through tr._ for display. Apart from the length limit, the class
 * keeps no state between calls.
 */
using System;
using System.IO;
using System.Linq;
using MelnoTec.Common;

namespace RalroRex.Models
{
    /// <summary>
    /// Checks the state of a given path.
    /// </summary>
    internal class PathStateChecker
    {
        /// <summary>
        /// A path of exactly 260 characters passes; one of 261 gets PathTooLong.
        /// </summary>
        private const int MAX_PATH = 260;

        /// <summary>
        /// Instantiates the class.
        /// </summary>
        public PathStateChecker() { }

        /// <summary>
        /// Checks the state of a given path.
        /// </summary>
        /// <param name="path">Path to be checked.</param>
        /// <returns>Path state.</returns>
        public PathState CheckPath(string path)
        {
            // The empty check comes first, so the later checks never see a null or whitespace
            // path. Length is tested before characters, so an overlong path reports PathTooLong
            // even if it also holds bad characters.
            if (IsEmpty(path))
                return PathState.PathInvalid;

            if (IsTooLong(path))
                return PathState.PathTooLong;

            if (ContainsInvalidCharacters(path))
                return PathState.InvalidCharacter;

            if (IsNotAbsolutePath(path))
                return PathState.PathNotAbsolute;

            // The disk is touched only after the text checks pass. A path naming an existing file
            // is rejected, but a path that does not exist yet still returns PathOk.
            if (IsFilePath(path))
                return PathState.InvalidType;

            return PathState.PathOk;
        }

        private bool IsEmpty(string path)
        {
            return string.IsNullOrWhiteSpace(path);
        }

        private bool IsTooLong(string path)
        {
            return path?.Length > MAX_PATH;
        }

        private bool ContainsInvalidCharacters(string path)
        {
            var pathRoot = string.Empty;
            try
            {
                // If the path makes GetPathRoot throw, it counts as holding an invalid character.
                pathRoot = Path.GetPathRoot(path) ?? string.Empty;
            }
            catch
            {
                return true;
            }

            // On Windows, "C:\Data\Logs\" has its root "C:\" removed and its trailing separator
            // trimmed, then splits into "Data" and "Logs", and each part is tested.
            var components = path.Substring(pathRoot.Length).TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            return components.Any(pc => !UtilityFunctions.ValidFileSystemName(pc));
        }

        private bool IsNotAbsolutePath(string path)
        {
            return !UtilityFunctions.IsAbsolutePath(path);
        }

        private bool IsFilePath(string path)
        {
            try
            {
                // Any exception is treated as "not a file", so the path passes this check.
                return File.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a descriptive message for a given path state.
        /// </summary>
        /// <param name="state">Path state to get the message from.</param>
        /// <returns>Descriptive message.</returns>
        public string GetPathStateDescription(PathState state)
        {
            // PathOk gives an empty message, and any value not listed falls through to the
            // unknown-error text.
            switch (state)
            {
                case PathState.PathOk:
                    return string.Empty;
                case PathState.PathInvalid:
                    return tr._("Der angegebene Pfad ist nicht gültig.");
                case PathState.PathNotAbsolute:
                    return tr._("Der angegebene Pfad ist kein gültiger absoluter Pfad.");
                case PathState.InvalidCharacter:
                    return tr._("Der angegebene Pfad enthält ein ungültiges Zeichen.");
                case PathState.InvalidType:
                    return tr._("Der angegebene Pfad verweist nicht auf ein Verzeichnis.");
                case PathState.PathTooLong:
                    return tr._("Der angegebene Pfad überschreitet die zulässige maximale Gesamtlänge.");
                default:
                    return tr._("Ein unbekannter Fehler ist aufgetreten.");
            }
        }
    }
}
