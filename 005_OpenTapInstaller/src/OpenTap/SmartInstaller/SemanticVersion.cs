/*
 * Parses version text of the form Major.Minor.Patch, with an optional pre-release tag and build
 * tag, and prints it back. TryParse matches the whole string against one pattern and then converts
 * the three number groups. ToString joins the stored parts again and adds each separator only for
 * a tag that was present. Leading zeros are lost on the way, so "01.2.3" prints as "1.2.3".
 */
using System.Text.RegularExpressions;

namespace OpenTap.SmartInstaller
{
    /// <summary>
    /// A version of the form Major.Minor.Patch[-PreRelease][+BuildMetadata].
    /// </summary>
    public class SemanticVersion
    {
        /// <summary>
        /// The pattern is anchored, so surrounding spaces or extra text fail. The pre-release tag
        /// cannot contain '+', so "1.2.3-rc.1+b.5" splits into the pre-release tag "rc.1" and the
        /// build tag "b.5".
        /// </summary>
        static readonly Regex pattern = new Regex(@"^(\d+)\.(\d+)\.(\d+)(?:-([0-9A-Za-z.-]+))?(?:\+([0-9A-Za-z.-]+))?$");

        public int Major { get; private set; }
        public int Minor { get; private set; }
        int patch;
        string preRelease;
        string buildMetadata;

        public static bool TryParse(string text, out SemanticVersion version)
        {
            version = null;
            // Null text is matched as empty text, which fails, so TryParse returns false instead
            // of throwing.
            var match = pattern.Match(text ?? "");
            // A number too large for int still matches the pattern but fails here:
            // "99999999999.0.0" gives false, with version left null.
            if (!match.Success || !int.TryParse(match.Groups[1].Value, out var major) || !int.TryParse(match.Groups[2].Value, out var minor) || !int.TryParse(match.Groups[3].Value, out var patch))
                return false;
            version = new SemanticVersion
            {
                Major = major,
                Minor = minor,
                patch = patch,
                preRelease = match.Groups[4].Success ? match.Groups[4].Value : null,
                buildMetadata = match.Groups[5].Success ? match.Groups[5].Value : null
            };
            return true;
        }

        public override string ToString()
        {
            return $"{Major}.{Minor}.{patch}" + (preRelease != null ? "-" + preRelease : "") + (buildMetadata != null ? "+" + buildMetadata : "");
        }
    }
}
