/*
 * Declares a contract that turns a command number and raw bytes into a decoded message object.
 */
namespace common
{
	public interface IProtoTransfer
	{
		object translate(int cmd, byte[] bytes);
	}
}
