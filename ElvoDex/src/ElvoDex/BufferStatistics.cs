/*
 * Holds buffered-transaction counters, in amount and in payment count, for four states: pending,
 * failed, succeeded and lost. Equals compares all eight fields and returns true only when every
 * one matches; a null argument throws NullReferenceException. It overloads rather than overrides
 * object.Equals and the class does not implement IEquatable, so GetHashCode, EqualityComparer and
 * collections keep reference equality.
 */
namespace ElvoDex
{
    public class BufferStatistics
    {
        public long AmountFailed;
        public long AmountLost;
        public long AmountPending;
        public long AmountSucceeded;
        public long PaymentsFailed;
        public long PaymentsLost;
        public long PaymentsPending;
        public long PaymentsSucceeded;

        /*
        * Returns true if the passed obj is equal to the current comparison object.
        * */

        public bool Equals(BufferStatistics obj)
        {
            if (obj.AmountPending != AmountPending) return false;
            if (obj.AmountFailed != AmountFailed) return false;
            if (obj.AmountSucceeded != AmountSucceeded) return false;
            if (obj.AmountLost != AmountLost) return false;

            if (obj.PaymentsPending != PaymentsPending) return false;
            if (obj.PaymentsFailed != PaymentsFailed) return false;
            if (obj.PaymentsSucceeded != PaymentsSucceeded) return false;
            if (obj.PaymentsLost != PaymentsLost) return false;

            return true;
        }
    }
}
