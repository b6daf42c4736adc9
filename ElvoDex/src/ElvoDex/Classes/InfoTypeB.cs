/*
 * Copies Type B card data from an RTPInfoTypeB: the whole ATQB array, and ATTRIB trimmed to its
 * stated length.
 */
using System;

namespace ElvoDex.Classes
{
	public class InfoTypeB
	{
		public readonly byte[] ATQB;

		public readonly byte[] ATTRIB;

		public InfoTypeB(RTPInfoTypeB B)
		{
			ATQB = new byte[B.acATQB.Length];
			Buffer.BlockCopy(B.acATQB, 0, ATQB, 0, B.acATQB.Length);
			ATTRIB = new byte[B.ucATTRIBLength];
			Buffer.BlockCopy(B.acATTRIB, 0, ATTRIB, 0, B.ucATTRIBLength);
		}
	}
}
