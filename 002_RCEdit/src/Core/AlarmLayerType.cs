namespace RCEdit.Core
{
    /// <summary>
    /// Kind of the hidden layer group built for the alarm channels; the names equal the keys of
    /// the Alarm and Message control layers.
    /// </summary>
    public enum AlarmLayerType
    {
        Alarm,
        Message,
    }
}
