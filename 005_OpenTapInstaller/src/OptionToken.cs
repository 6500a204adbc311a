/*
 * Token kinds for an option expression: parentheses, dollar, identifiers, and/or/not.
 */
namespace OpenTap.Installer
{
    enum OptionToken
    {
        EOF = 0,
        Error = 1,
        LParan = 2,
        RParan = 3,
        Dollar = 4,
        Identifier = 5,
        And = 6,
        Or = 7,
        Not = 8,
    }
}
