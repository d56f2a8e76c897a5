namespace RCEdit.Controls
{
    /// <summary>
    /// The state a status icon shows for an item.
    /// </summary>
    public enum ItemStatus
    {
        Ok,
        Warning,
        Error,
        None
    }
}
