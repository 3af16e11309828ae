/// <summary>
/// Abstracts an optional value that callers check with HasValue, read as object, and Reset.
/// </summary>
internal interface IValueSource
{
    bool HasValue();

    object GetValue();

    void Reset();
}
