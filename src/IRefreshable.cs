/// <summary>
/// Lets callers ask an object to refresh itself through one parameterless call.
/// </summary>
internal interface IRefreshable
{
    void Refresh();
}
