/*
 * Event hub for one payment: holds the amount and task kind, and relays progress through Update
 * and the final result through Done. Each of them does nothing when no handler is subscribed.
 */
namespace ElvoDex.Classes
{
	public class PaymentProgress
	{
		public enum PaymentTask
		{
			Balance = 0,
			Payment = 1,
			Raise = 2
		}

		public delegate void PaymentProgressHandler(PaymentProgress m, PaymentEventArgs e);

		public delegate void PaymentDoneHandler(PaymentProgress m, PaymentDoneEventArgs e);

		public int Amount;

		public PaymentTask Task;

		public event PaymentProgressHandler ProgressChanged;

		public event PaymentDoneHandler ProgressDone;

		public void Update(PaymentEventArgs e)
		{
			if (ProgressChanged != null)
			{
				ProgressChanged(this, e);
			}
		}

		public void Done(PaymentDoneEventArgs e)
		{
			if (ProgressDone != null)
			{
				ProgressDone(this, e);
			}
		}
	}
}
