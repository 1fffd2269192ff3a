/*
 * SK is 0 and CZ is 1 by declaration order, so an unset CountryCode is SK.
 */
using Galviren.Classes;

namespace Galviren.Core
{
    public enum CountryCode
    {
        SK,
        CZ
    }
}
