/// <summary>
/// Stand-in for the program's own string table, which stays hidden from the reader: every id gives
/// string.Empty, so each path that needs a hidden string stops where it needs it.
/// </summary>
internal sealed class StringLookup
{
    public static string Get(int id)
    {
        return string.Empty;
    }
}
