/*
 * Abstract COM-visible base for host results: subclasses expose values by string key through
 * GetTransactionAttribute and turn themselves into bytes and back with Serialize and Deserialize.
 * The constants supply the shared keys and status values.
 */
using System.Runtime.InteropServices;

using ElvoDex.Interfaces;

namespace ElvoDex
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	[Guid("FC5F825F-538C-3AEC-83AE-0ECDF909B23D")]
	public abstract class TransactionDetails : ITransactionDetails
	{
		public const string StatusKey = "PAYMENT_STATUS";

		public const string SucceededStatus = "SUCCEEDED";

		public const string BufferedStatus = "BUFFERED";

        public const string BalanceKey = "BALANCE";

		public const string TransactionRef = "TRX_REF";

        public abstract string GetTransactionAttribute(string key);

        public abstract byte[] Serialize();

        public abstract TransactionDetails Deserialize(byte[] input);
	}
}
