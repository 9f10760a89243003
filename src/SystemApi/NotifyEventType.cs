/*
 * Event kinds numbered 1 to 4: plug-and-play add or remove, property change, or a need to
 * reregister.
 */
namespace NationalInstruments.SystemApi
{
    /// System notifications
    public enum NotifyEventType : int
    {
        PlugPlayAdd = 1,
        PlugPlayRemove = 2,
        PropertyChange = 3,
        MustReregister = 4
    }
}
