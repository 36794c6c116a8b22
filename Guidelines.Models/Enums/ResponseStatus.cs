namespace Guidelines.Models.Enums
{
    /// <summary>
    /// The outcome of a server call. Pages read a successful call both as Success and as Ok, so
    /// the two names stand for the one value.
    /// </summary>
    public enum ResponseStatus
    {
        Success,
        Ok = Success,
        Error
    }
}
