/*
 * Signature for callbacks that take a single Notification argument.
 */
namespace common
{
	public delegate void NotificationCallback(Notification notification);
}
