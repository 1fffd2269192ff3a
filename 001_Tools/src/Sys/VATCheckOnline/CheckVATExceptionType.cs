namespace Tools.Sys.VATCheckOnline
{
    /// <summary>
    /// Druh chyby overenia DIC: FormatException pre zly vstup (aj INVALID_INPUT zo sluzby), inak None.
    /// </summary>
    public enum CheckVATExceptionType
    {
        None,
        FormatException
    }
}
