using System;
using System.Linq;

namespace GarreNex
{
    [Serializable()]
    public class GarreNexException : Exception
    {
        public GarreNexException() : base() { }
        public GarreNexException(string message) : base(message) { }
        public GarreNexException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        public GarreNexException(System.Runtime.Serialization.SerializationInfo info,
             System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
