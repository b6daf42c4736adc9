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

		private PaymentProgressHandler statusUpdateInternal;

		private PaymentDoneHandler resultUpdateInternal;

		public event PaymentProgressHandler ProgressChanged
		{
			add
			{
				PaymentProgressHandler paymentProgressHandler = statusUpdateInternal;
				PaymentProgressHandler paymentProgressHandler2;
				do
				{
					paymentProgressHandler2 = paymentProgressHandler;
					PaymentProgressHandler value2 = (PaymentProgressHandler)global::System.Delegate.Combine(paymentProgressHandler2, value);
					paymentProgressHandler = global::System.Threading.Interlocked.CompareExchange(ref statusUpdateInternal, value2, paymentProgressHandler2);
				}
				while (paymentProgressHandler != paymentProgressHandler2);
			}
			remove
			{
				PaymentProgressHandler paymentProgressHandler = statusUpdateInternal;
				PaymentProgressHandler paymentProgressHandler2;
				do
				{
					paymentProgressHandler2 = paymentProgressHandler;
					PaymentProgressHandler value2 = (PaymentProgressHandler)global::System.Delegate.Remove(paymentProgressHandler2, value);
					paymentProgressHandler = global::System.Threading.Interlocked.CompareExchange(ref statusUpdateInternal, value2, paymentProgressHandler2);
				}
				while (paymentProgressHandler != paymentProgressHandler2);
			}
		}

		public event PaymentDoneHandler ProgressDone
		{
			add
			{
				PaymentDoneHandler paymentDoneHandler = resultUpdateInternal;
				PaymentDoneHandler paymentDoneHandler2;
				do
				{
					paymentDoneHandler2 = paymentDoneHandler;
					PaymentDoneHandler value2 = (PaymentDoneHandler)global::System.Delegate.Combine(paymentDoneHandler2, value);
					paymentDoneHandler = global::System.Threading.Interlocked.CompareExchange(ref resultUpdateInternal, value2, paymentDoneHandler2);
				}
				while (paymentDoneHandler != paymentDoneHandler2);
			}
			remove
			{
				PaymentDoneHandler paymentDoneHandler = resultUpdateInternal;
				PaymentDoneHandler paymentDoneHandler2;
				do
				{
					paymentDoneHandler2 = paymentDoneHandler;
					PaymentDoneHandler value2 = (PaymentDoneHandler)global::System.Delegate.Remove(paymentDoneHandler2, value);
					paymentDoneHandler = global::System.Threading.Interlocked.CompareExchange(ref resultUpdateInternal, value2, paymentDoneHandler2);
				}
				while (paymentDoneHandler != paymentDoneHandler2);
			}
		}

		public void Update(PaymentEventArgs e)
		{
			if (statusUpdateInternal != null)
			{
				statusUpdateInternal(this, e);
			}
		}

		public void Done(PaymentDoneEventArgs e)
		{
			if (resultUpdateInternal != null)
			{
				resultUpdateInternal(this, e);
			}
		}
	}
}
