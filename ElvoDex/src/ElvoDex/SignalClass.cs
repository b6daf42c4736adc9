using System;

namespace ElvoDex
{
    public class SignalClass
    {
        /// <summary>
        /// Kill is 0, so a default or uninitialized SignalEnum reads as Kill.
        /// </summary>
        public enum SignalEnum
        {
            /// <summary>
            /// tells thread to stop operation
            /// </summary>
            Kill = 0,
            
            /// <summary>
            /// tells thread there is new work
            /// </summary>
            DatabaseChanged = 1
        }

        public readonly SignalEnum Signal;
        public readonly Guid GUID;

        public SignalClass(SignalEnum s, Guid guid)
        {
            Signal = s;
            GUID = guid;
        }
    }
}
