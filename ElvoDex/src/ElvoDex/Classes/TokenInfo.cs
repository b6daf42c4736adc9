using System;
using System.IO;
using System.Linq;

namespace ElvoDex.Classes
{
    /// <summary>
    /// Contains all the info of a RTP Token Info
    /// </summary>
    [Serializable]
    public class TokenInfo
    {
        public byte[] UID;
        public byte[] token;
        public int tokenVersion;
        public byte[] extraInfo;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build instances in Deserialize.
        /// </summary>
        public TokenInfo()
        {
        }

        public TokenInfo(ZalmetixRTPNative.RTPTokenInfo token)
        {
            SetData(token);
        }

        private void SetData(ZalmetixRTPNative.RTPTokenInfo rtpToken)
        {
            // The lengths come from the native struct, and BlockCopy copies exactly that many
            // bytes. If a source array is shorter than UIDLen, tokenLength or extraLen, BlockCopy
            // throws an ArgumentException.
            UID = new byte[rtpToken.UIDLen];
            token = new byte[rtpToken.tokenLength];
            tokenVersion = rtpToken.tokenVersion;
            extraInfo = new byte[rtpToken.extraLen];

            System.Buffer.BlockCopy(rtpToken.UID, 0, UID, 0, rtpToken.UIDLen);
            System.Buffer.BlockCopy(rtpToken.token, 0, token, 0, rtpToken.tokenLength);
            System.Buffer.BlockCopy(rtpToken.extraInfo, 0, extraInfo, 0, rtpToken.extraLen);
        }

        /// <summary>
        /// Returns the uid of the tokeninfo
        /// This is the UID of the card.
        /// </summary>
        public string getUidStringHex()
        {
            // Each byte becomes two uppercase hex digits, so a 4-byte UID gives 8 characters. An
            // empty UID gives an empty string.
            string strValue = "";
            for (int i = 0; i < UID.Length; i++)
            {
                strValue += UID[i].ToString("X2");
            }

            return strValue;
        }

        /// <summary>
        /// Return the Token as a string in Hex
        /// The token is the creditinformation of the card.
        /// </summary>
        public string getTokenStringHex()
        {
            string strValue = "";
            for (int i = 0; i < token.Length; i++)
            {
                strValue += token[i].ToString("X2");
            }

            return strValue;
        }

        /// <summary>
        /// Returns the puid of the tokeninfo
        /// This is the UID of the card in a decimal representation.
        /// </summary>
        public string getUidStringDec()
        {
            // The UID is always read as an unsigned big-endian number on either byte order. For
            // example, {0x01, 0x02} gives 0x0102 = 258. The extra zero byte ends up as the most
            // significant byte.
            byte[] buffer = new byte[UID.Length + 1];
            System.Buffer.BlockCopy(UID, 0, buffer, 1, UID.Length);

            // On little-endian machines the bytes are reversed and then read little-endian. On
            // big-endian machines they are read as they are. Both paths give the same value.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(buffer);

            return new System.Numerics.BigInteger(buffer, true, !BitConverter.IsLittleEndian).ToString();
        }

        public byte[] Serialize()
        {
            byte[] res;
            // XmlSerializer writes the public fields. The byte arrays are written as base64 text.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(TokenInfo));
            using (MemoryStream msStreamData = new MemoryStream())
            {
                serializer.Serialize(msStreamData, this);
                res = msStreamData.ToArray();
                msStreamData.Close();
            }
            return res;
        }

        public static TokenInfo Deserialize(byte[] input)
        {
            TokenInfo res;
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(TokenInfo));
            using (MemoryStream msStreamData = new MemoryStream(input))
            {
                res = (TokenInfo)serializer.Deserialize(msStreamData);
                msStreamData.Close();
            }
            return res;
        }
    }
}
