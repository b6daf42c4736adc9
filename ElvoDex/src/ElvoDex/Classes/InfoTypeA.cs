/*
 * Copies Type A card identification bytes out of an RTPInfoTypeA, trimming ATS and NFCID1 to their
 * stated lengths; a length larger than the source array makes BlockCopy throw.
 */
using System;

namespace ElvoDex.Classes
{
	public class InfoTypeA
	{
		public readonly byte SENS_RES_MSB;

		public readonly byte SENS_RES_LSB;

		public readonly byte SEL_RES;

		public readonly byte[] NFCID1;

		public readonly byte[] ATS;

		public InfoTypeA(RTPInfoTypeA A)
		{
			SENS_RES_MSB = A.ucSENS_RES_MSB;
			SENS_RES_LSB = A.ucSENS_RES_LSB;
			SEL_RES = A.ucSEL_RES;
			ATS = new byte[A.ucATSLength];
			Buffer.BlockCopy(A.acATS, 0, ATS, 0, A.ucATSLength);
			NFCID1 = new byte[A.ucNFCIDLength];
			Buffer.BlockCopy(A.acNFCID1, 0, NFCID1, 0, A.ucNFCIDLength);
		}
	}
}
