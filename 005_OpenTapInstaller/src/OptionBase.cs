using System.Collections.Generic;
using System.Linq;

namespace OpenTap.Installer
{
    /// <summary>
    /// A parsed option expression. Matches tells whether the selected names satisfy it; FindMatch
    /// gives the required names that make it match, or nothing when it does not.
    /// </summary>
    abstract class OptionBase
    {
        internal abstract bool Matches(HashSet<string> licenses);

        internal abstract IEnumerable<OptionBase> FindMatch(HashSet<string> licenses);
    }

    /// <summary>
    /// Matches when one of its options matches.
    /// </summary>
    class OptionAny : OptionBase
    {
        internal readonly OptionBase[] Options;

        public OptionAny(OptionBase[] options)
        {
            Options = options;
        }

        internal override bool Matches(HashSet<string> licenses)
        {
            return Options.Any(o => o.Matches(licenses));
        }

        internal override IEnumerable<OptionBase> FindMatch(HashSet<string> licenses)
        {
            return Options.Where(o => o.Matches(licenses)).SelectMany(o => o.FindMatch(licenses));
        }
    }

    /// <summary>
    /// Matches when all of its options match.
    /// </summary>
    class OptionAll : OptionBase
    {
        internal readonly OptionBase[] Options;

        public OptionAll(OptionBase[] options)
        {
            Options = options;
        }

        internal override bool Matches(HashSet<string> licenses)
        {
            return Options.All(o => o.Matches(licenses));
        }

        internal override IEnumerable<OptionBase> FindMatch(HashSet<string> licenses)
        {
            if (Matches(licenses))
                return Options.SelectMany(o => o.FindMatch(licenses));
            return Enumerable.Empty<OptionBase>();
        }
    }

    /// <summary>
    /// Matches when its name is among the selected names; names are compared as the set compares
    /// them.
    /// </summary>
    class OptionRequired : OptionBase
    {
        internal readonly string Name;

        public OptionRequired(string name)
        {
            Name = name;
        }

        internal override bool Matches(HashSet<string> licenses)
        {
            return licenses.Contains(Name);
        }

        internal override IEnumerable<OptionBase> FindMatch(HashSet<string> licenses)
        {
            if (Matches(licenses))
                return new[] { this };
            return Enumerable.Empty<OptionBase>();
        }
    }
}
