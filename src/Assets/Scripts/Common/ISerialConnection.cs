/*
 * Declares a contract for a byte-level serial link that is opened, written to, polled for incoming
 * data, and then closed.
 */
namespace common
{
	public interface ISerialConnection
	{
		bool isOpen { get; }

		void open();

		void close();

		void dispose();

		void send(byte[] buff);

		bool tryReadData(out byte[] data);
	}
}
