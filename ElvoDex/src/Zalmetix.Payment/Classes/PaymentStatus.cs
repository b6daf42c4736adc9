namespace Zalmetix.Payment.Classes
{
    /// <summary>
    /// Describes the possible payment (packet) status codes.
    /// </summary>
    public enum PaymentStatus { NotFinished = 0, Failed, Succeeded, MoneyLost };
}
