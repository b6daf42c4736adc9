/*
 * Progress event data: a Status value from Init through Canceled, an optional message and an id.
 * The one-argument constructor sets Message to empty, and Id stays null unless the three-argument
 * form is used.
 */
using System;

namespace ElvoDex.Classes
{
	public class PaymentEventArgs : EventArgs
	{
		public enum Status
		{
			Init = 0,
			CardScanning = 1,
			CardFound = 2,
			HostTxnStarted = 3,
			Failed = 4,
			Canceled = 5
		}

		public Status PaymentStatus;

		public string Message;

		public string Id;

		public PaymentEventArgs(Status status)
		{
			PaymentStatus = status;
			Message = "";
		}

		public PaymentEventArgs(Status status, string message)
		{
			PaymentStatus = status;
			Message = message;
		}

		public PaymentEventArgs(Status status, string message, string id)
		{
			PaymentStatus = status;
			Message = message;
			Id = id;
		}
	}
}
