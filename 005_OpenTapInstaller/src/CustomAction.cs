/*
 * Parses option expressions, such as licence requirements, into a tree of OptionBase nodes by
 * recursive descent. ParseString runs the Scanner over the text and rejects it if any Error token
 * was produced. It then hands the token list to ParseLicensesAny, which calls ParseLicensesAll,
 * which calls ParseLicense. Each level consumes tokens by removing them from the front of that one
 * shared list. Or binds loosest and And tighter, while ParseLicense handles single identifiers,
 * negations, parenthesised groups and $( ) references.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OpenTap.Installer
{
    /// <summary>
    /// Negation node: it matches exactly when the wrapped expression does not match the given
    /// licence set.
    /// </summary>
    class OptionNot : OptionBase
    {
        internal readonly OptionBase License;

        internal override bool Matches(HashSet<string> licenses)
        {
            return !License.Matches(licenses);
        }

        internal override IEnumerable<OptionBase> FindMatch(HashSet<string> licenses)
        {
            if (Matches(licenses))
                return License.FindMatch(licenses);
            return Enumerable.Empty<OptionBase>();
        }

        public OptionNot(OptionBase licenseBase)
        {
            this.License = licenseBase;
        }
    }

    /// <summary>
    /// One token from the Scanner: its kind, its text, its start offset in the input and its length
    /// in characters.
    /// </summary>
    class TokenEntry
    {
        public OptionToken Token;
        public int Position;
        public int Length;
        public string Text;
        public TokenEntry(OptionToken token, string tokenStr, int position)
        {
            Token = token;
            Text = tokenStr;
            Position = position;
            Length = tokenStr.Length;
        }
        /// <summary>
        /// Used when the span in the input differs from Text, as for quoted identifiers whose
        /// quotes are not stored.
        /// </summary>
        public TokenEntry(OptionToken token, string tokenStr, int position, int length)
        {
            Token = token;
            Text = tokenStr;
            Position = position;
            Length = length;
        }
    }

    internal class OptionParser
    {
        /// <summary>
        /// Names a token for error messages; kinds not listed here come back as "Error".
        /// </summary>
        private static string GetTokenName(OptionToken tok)
        {
            switch (tok)
            {
                case OptionToken.EOF:
                    return "End";
                case OptionToken.LParan:
                    return "(";
                case OptionToken.RParan:
                    return ")";
                case OptionToken.Identifier:
                    return "Identifier";
                case OptionToken.And:
                    return "&";
                case OptionToken.Or:
                    return "|";
                case OptionToken.Dollar:
                    return "$";
                default:
                    return "Error";
            }
        }

        internal static OptionBase ParseString(string licenseString)
        {
            Scanner scanner = new Scanner(licenseString);

            // The Scanner records bad input as Error tokens instead of throwing, so they are
            // checked here and the first one's offset is reported.
            if (scanner.Tokens.Any(t => t.Token == OptionToken.Error))
                throw (new Exception(string.Format("Error while parsing option string at position {0}.", scanner.Tokens.First(t => t.Token == OptionToken.Error).Position)));

            OptionBase retObject = ParseLicensesAny(scanner.Tokens);

            // Parsing removes tokens from scanner.Tokens in place, so anything left is unparsed:
            // "a b" parses a and reports b as an unexpected Identifier.
            if (scanner.Tokens.Count > 0)
            {
                string name = GetTokenName(scanner.Tokens[0].Token);
                throw (new Exception(string.Format("Invalid option string. Unexpected token: {0}", name)));
            }
            return retObject;

        }

        /// <summary>
        /// Lowest precedence: one or more And-groups joined by Or. A single operand is returned as
        /// is; otherwise all operands go into one flat OptionAny, so "a | b | c" gives three
        /// children.
        /// </summary>
        private static OptionBase ParseLicensesAny(List<TokenEntry> tokens)
        {
            OptionBase ret = ParseLicensesAll(tokens);
            if (tokens.Count > 0 && tokens[0].Token == OptionToken.Or)
            {
                List<OptionBase> list = new List<OptionBase>();
                list.Add(ret);

                while (tokens.Count > 0 && tokens[0].Token == OptionToken.Or)
                {
                    tokens.RemoveAt(0);
                    list.Add(ParseLicensesAll(tokens));
                }

                return new OptionAny(list.ToArray());
            }
            return ret;
        }

        /// <summary>
        /// Same shape one level down, so "a | b &amp; c" groups as a | (b &amp; c).
        /// </summary>
        private static OptionBase ParseLicensesAll(List<TokenEntry> tokens)
        {
            OptionBase ret = ParseLicense(tokens);

            if (tokens.Count > 0 && tokens[0].Token == OptionToken.And)
            {
                List<OptionBase> list = new List<OptionBase>();
                list.Add(ret);
                while (tokens.Count > 0 && tokens[0].Token == OptionToken.And)
                {
                    tokens.RemoveAt(0);
                    list.Add(ParseLicense(tokens));
                }

                return new OptionAll(list.ToArray());
            }

            return ret;
        }

        /// <summary>
        /// Reads the "(name)" part after a consumed $ and keeps the reference as a literal required
        /// option: "$(Foo)" yields OptionRequired("$(Foo)").
        /// </summary>
        private static OptionBase ParseEmbedded(List<TokenEntry> tokens)
        {
            void Throw()
            {
                throw new Exception("Failed to get license.");
            }

            // Left parenthesis, identifier and right parenthesis need three tokens; fewer fail
            // before any index is read.
            if (tokens.Count <= 2)
            {
                Throw();
            }

            if (tokens[0].Token != OptionToken.LParan)
            {
                Throw();
            }
            tokens.RemoveAt(0);
            if (tokens[0].Token != OptionToken.Identifier)
            {
                Throw();
            }

            var identifier = tokens[0].Text;
            tokens.RemoveAt(0);
            if (tokens[0].Token != OptionToken.RParan)
            {
                Throw();
            }

            tokens.RemoveAt(0);
            return new OptionRequired("$(" + identifier + ")");
        }

        private static OptionBase ParseLicense(List<TokenEntry> tokens)
        {
            if (tokens.Count <= 0)
            {
                throw new Exception("Failed to get license.");
            }

            if (tokens[0].Token == OptionToken.Identifier)
            {
                TokenEntry identifier = tokens[0];
                tokens.RemoveAt(0);

                return new OptionRequired(identifier.Text);
            }

            // The operand is parsed with ParseLicensesAny, so the negation covers everything to
            // the end of the group: "!a & b" becomes not (a & b).
            if (tokens[0].Token == OptionToken.Not)
            {
                tokens.RemoveAt(0);

                return new OptionNot(ParseLicensesAny(tokens));
            }

            if (tokens[0].Token == OptionToken.LParan)
            {
                tokens.RemoveAt(0);
                OptionBase subLicense = ParseLicensesAny(tokens);
                // Drops the token that closes the group; anything else, or nothing, fails.
                if (tokens.Count == 0 || tokens[0].Token != OptionToken.RParan)
                {
                    throw new Exception("Failed to parse license string.");
                }
                tokens.RemoveAt(0);
                return subLicense;
            }

            if (tokens[0].Token == OptionToken.Dollar)
            {
                tokens.RemoveAt(0);

                return ParseEmbedded(tokens);
            }

            // Any other token here, such as a stray ) or an operator, cannot start an operand.
            throw new Exception("Failed to parse license string.");
        }
    }
}
