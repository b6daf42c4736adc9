/*
 * Holds one payment — the card token, the amount, the user reference and the order lines — as
 * public fields, and turns it into XML bytes and back with XmlSerializer. PrepareTxn builds an
 * instance whose order-line list is independent of the caller's. Deserialize reads what Serialize
 * wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ElvoDex.Classes;
using schemas.multicard.nl.cashless.services;

namespace TaldaRen.Classes
{
    /// <summary>
    /// A payment as the Cashless provider keeps it in the payment queue, to be replayed later.
    /// </summary>
    [Serializable]
    public class CashlessTxnData
    {
        public TokenInfo Token;

        public int Amount;

        public string UserRef;

        public List<TransactionItem> Orderlines;

        public static CashlessTxnData PrepareTxn(TokenInfo token, int amount, string userRef, List<TransactionItem> orderLines)
        {
            var ret = new CashlessTxnData();

            ret.Token = token;
            ret.Amount = amount;
            ret.UserRef = userRef;
            // This makes a new list, so later changes to the caller's list don't alter the
            // payment; a null list throws ArgumentNullException.
            ret.Orderlines = new List<TransactionItem>(orderLines);

            return ret;
        }

        public byte[] Serialize()
        {
            // XmlSerializer writes public fields and needs the implicit parameterless constructor;
            // a field made private would silently drop out of the bytes.
            var xmlSerializer = new XmlSerializer(typeof (CashlessTxnData));
            using (var ms = new MemoryStream())
            {
                xmlSerializer.Serialize(ms, this);
                return ms.ToArray();
            }
        }

        public static CashlessTxnData Deserialize(byte[] input)
        {
            var xmlSerializer = new XmlSerializer(typeof (CashlessTxnData));
            using (var ms = new MemoryStream(input))
            {
                // Bytes that are not XML of this type make XmlSerializer throw
                // InvalidOperationException.
                return (CashlessTxnData) xmlSerializer.Deserialize(ms);
            }
        }
    }
}
