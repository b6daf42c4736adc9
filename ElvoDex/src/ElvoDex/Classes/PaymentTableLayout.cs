using Zalmetix.Payment.Classes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoDex.Classes
{
    public class PaymentTableLayout
    {
        /// <summary>
        /// object[] implements IList&lt;object&gt;, so this cast only forwards to the constructor.
        /// </summary>
        public static explicit operator PaymentTableLayout(object[] x)
        {
            return new PaymentTableLayout(x);
        }

        /// <summary>
        /// This is not the primary key of the database,
        /// however this is the buffer id, which is assigned in the
        /// RTP and created by means of an RFID card reading
        /// this id can also be reused on a next call
        /// </summary>
        public const string UIDName = "uid";

        /// <summary>
        /// This is not the primary key of the database,
        /// this variable represents the buffer time. When
        /// did the corresponding buffer took place
        /// </summary>
        public const string LastChangeName = "txn_time";

        /// <summary>
        /// This serves as the primary key for
        /// this table.
        /// </summary>
        public const string GuidName = "guid";

        /// <summary>
        /// current status of the entry. This value is
        /// one of (<see cref="Zalmetix.Payment.Classes.PaymentStatus"/>):
        /// Failed,
        /// Succeeded,
        /// NotFinished,
        /// MoneyLost,
        /// </summary>
        public const string StatusName = "status";

        /// <summary>
        /// acceptant id for this entry.
        /// </summary>
        public const string AidName = "aid";

        /// <summary>
        /// the financial amount of the buffer entry
        /// </summary>
        public const string AmountName = "amount";

        /// <summary>
        /// the RTP PaymentEntrys array (1 or 2 entries)
        /// we parse it as an array, because it is easier to deserialize (attempt)
        /// </summary>
        public const string PaymentEntryName = "payment_entry";

        /// <summary>
        /// UID of the buffer entry (obtained by means of RFID card reading)
        /// </summary>
        public int UID;

        /// <summary>
        /// timing of when the buffer operation took place
        /// </summary>
        public DateTime TxnTime;

        /// <summary>
        /// guid of the buffer entry
        /// </summary>
        public Guid GUID;

        /// <summary>
        /// status number, see <see cref="Zalmetix.Payment.Classes.PaymentStatus"/> for detailed information
        /// </summary>
        public int Status;

        /// <summary>
        /// acceptant id of this entry
        /// </summary>
        public int AID;

        /// <summary>
        /// the amount of money, in cents, corresponding to this payment buffer entry
        /// </summary>
        public int Amount;

        /// <summary>
        /// the RTP PaymentEntry field array (either 1 or 2 entries)
        /// </summary>
        public byte[] PaymentEntry;

        /// <summary>
        /// Take an array of objects as input (should probably already be the type of the array you receive from the database).
        /// It will convert everything to the correct format
        /// </summary>
        /// <param name="x">buffer array</param>
        public PaymentTableLayout(IList<object> x)
        {
            // Indexes follow the column order uid, txn_time, guid, status, aid, amount,
            // payment_entry, so x needs at least seven items. A boxed long must be unboxed as
            // Int64 first, because a direct int cast of it throws InvalidCastException.
            UID = (int)(Int64)x[0];
            TxnTime = (DateTime)x[1];
            // Throws FormatException if the text is not in a Guid format, and
            // ArgumentNullException if it is null.
            GUID = new Guid((String)x[2]);
            Status = (int)(Int64)x[3];
            AID = (int)(Int64)x[4];
            // Narrowing is unchecked by default, so an amount beyond the int range wraps instead
            // of failing.
            Amount = (int)(Int64)x[5];
            // A null column leaves PaymentEntry null, while a null in any other column throws.
            PaymentEntry = (Byte[])x[6];
        }
    }
}
