/*
 * Lists seven payment operation kinds, implicitly numbered zero through six.
 */
namespace Zalmetix.Payment.Classes
{
    public enum PaymentTask { Token, Balance, Payment, Raise, Reservation, Commit, Cancel };
}
