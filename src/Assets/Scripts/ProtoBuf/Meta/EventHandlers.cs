/*
 * Event handler signatures taking a sender and either LockContentedEventArgs or
 * TypeFormatEventArgs.
 */
namespace ProtoBuf.Meta
{
    public delegate void LockContentedEventHandler(object sender, LockContentedEventArgs args);

    public delegate void TypeFormatEventHandler(object sender, TypeFormatEventArgs args);
}
