using System;
using System.Runtime.Serialization;

namespace EW.Duenna
{
    /// <summary>
    /// An online tracker's refusal, with a message meant for the user.
    /// </summary>
    [Serializable]
    public class TrackingException : Exception
    {
        public TrackingException(string message) : base(message)
        {
        }

        protected TrackingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
