/*
 * Carries a finished payment's amount, id and TransactionDetails, which stays null with the
 * two-argument constructor; ServerCode starts at 0 and ServerMessage starts empty.
 */
using System;

namespace ElvoDex.Classes
{
	public class PaymentDoneEventArgs : EventArgs
	{
		public int Amount;

		public int ServerCode;

		public string Id;

		public TransactionDetails Details;

		public string ServerMessage = "";

		public PaymentDoneEventArgs(int amount, string id, TransactionDetails details)
		{
			Amount = amount;
			Id = id;
			Details = details;
		}

		public PaymentDoneEventArgs(int amount, string id)
		{
			Amount = amount;
			Id = id;
		}
	}
}
