/*
 * Plain settings for transaction buffering; every field defaults to zero or false.
 */
namespace ElvoDex
{
	public class BufferSettings
	{
		public int AmountMaxInBuffer;

		public int AmountMaxTxn;

		public bool BufferingEnabled;

		public int Timeout;

		public int TimeBetweenRetries;
	}
}
