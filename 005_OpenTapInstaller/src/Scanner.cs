/*
 * Turns an option expression into a list of TokenEntry values in one pass at construction. The
 * constructor loads the first character, then Tokenize walks the input. It recognises
 * single-character operators, quoted strings, words and the keywords and, or and not, and appends
 * each token with its character offset. Invalid input is recorded as Error tokens rather than
 * thrown, so callers inspect Tokens afterwards.
 */
using System;
using System.Collections.Generic;

namespace OpenTap.Installer
{
    class Scanner
    {
        string Str;
        /// <summary>
        /// Starts before the first character; each GetChar advances by one and loads ch, so the
        /// constructor calls it once before scanning.
        /// </summary>
        int idx = -1;
        /// <summary>
        /// Current character, or '\0' once the end is passed.
        /// </summary>
        char ch;
        public List<TokenEntry> Tokens { get; private set; }
        bool EOF => idx >= Str.Length;

        public Scanner(string Input)
        {
            Tokens = new List<TokenEntry>();
            Str = Input;
            GetChar();

            Tokenize();
        }

        /// <summary>
        /// With an end offset, the length is end minus start rather than the text length.
        /// </summary>
        void AddToken(OptionToken Token, string TokenStr = "", int Position = -1, int EndPosition = -1)
        {
            if (EndPosition >= 0)
                Tokens.Add(new TokenEntry(Token, TokenStr, Position, EndPosition - Position));
            else
                Tokens.Add(new TokenEntry(Token, TokenStr, Position));
        }

        void GetChar()
        {
            idx++;
            if (EOF)
            {
                ch = (char)0;
            }
            else
            {
                ch = Str[idx];
            }
        }

        /// <summary>
        /// Skips spaces and all control characters, meaning anything at or below ' '.
        /// </summary>
        void Trim()
        {
            while (!EOF && (ch <= ' '))
            {
                if (EOF)
                    return;
                GetChar();
            }
        }

        void Tokenize()
        {
            while (!EOF)
            {
                Trim();
                if (EOF)
                    break;

                int start = idx;

                if ((ch == '(') || (ch == ')') || (ch == '&') || (ch == '|') || (ch == '!') || ch == '$')
                {
                    switch (ch)
                    {
                        case '(':
                            AddToken(OptionToken.LParan, "(", start);
                            break;
                        case ')':
                            AddToken(OptionToken.RParan, ")", start);
                            break;
                        case '&':
                            AddToken(OptionToken.And, "&", start);
                            break;
                        case '|':
                            AddToken(OptionToken.Or, "|", start);
                            break;
                        case '!':
                            AddToken(OptionToken.Not, "!", start);
                            break;
                        case '$':
                            AddToken(OptionToken.Dollar, "$", start);
                            break;
                    }

                    GetChar();
                    continue;
                }

                // Quoted text becomes an Identifier and may hold characters bare words reject; "a
                // b" in quotes at offset 0 gives text a b and length 4, since idx stops on the
                // closing quote.
                if (ch == '"')
                {
                    string strVal = "";
                    GetChar();
                    while (ch != '"')
                    {
                        // An unterminated string adds an Error token, then still adds the
                        // collected text as an Identifier.
                        if (EOF)
                        {
                            Error("String exceeded end of line");
                            break;
                        }

                        strVal += ch.ToString();
                        GetChar();
                    }
                    AddToken(OptionToken.Identifier, strVal, start, idx);

                    GetChar();
                    continue;
                }

                // Words start with a letter or digit and may go on with '_' or '-'; and, or and
                // not in any case become operators, so "A AND b" gives Identifier, And,
                // Identifier.
                if (char.IsLetterOrDigit(ch))
                {
                    var sIdent = "";
                    while ((char.IsLetterOrDigit(ch) || ch == '_' || ch == '-') && !EOF)
                    {
                        sIdent += ch.ToString();
                        GetChar();
                    }

                    switch (sIdent.ToLowerInvariant())
                    {
                        case "and":
                            AddToken(OptionToken.And, sIdent, start);
                            break;
                        case "or":
                            AddToken(OptionToken.Or, sIdent, start);
                            break;
                        case "not":
                            AddToken(OptionToken.Not, sIdent, start);
                            break;
                        default:
                            AddToken(OptionToken.Identifier, sIdent, start);
                            break;
                    }

                    continue;
                }

                // Any other character adds an Error at its offset and is skipped so scanning
                // continues.
                Error("Cannot parse expression");
                GetChar();
            }
        }

        void Error(string message)
        {
            AddToken(OptionToken.Error, message, idx);
        }
    }
}
