/*
 * An exception that carries an optional integer error code, which survives serialization because
 * it is written and read under the same key.
 */
using System;
using System.Runtime.Serialization;

namespace Torbetor.Discovery.Server
{
    /// <summary>
    /// 自定义异常. 不带时间戳的异常
    /// </summary>
    [Serializable]
    public class DiscoveryServerException : Exception
    {
        /// <summary>
        /// Stays 0 unless the constructor taking a message and a code sets it.
        /// </summary>
        private readonly int _errorCode;
        public DiscoveryServerException() { }

        public DiscoveryServerException(string message) : base(message) { }

        public DiscoveryServerException(string message, Exception inner) : base(message, inner) { }

        public DiscoveryServerException(string message, int errorCode) : base(message) { _errorCode = errorCode; }

        public int ErrorCode { get { return _errorCode; } }

        #region ISerializable
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // This key must match the one read in the deserialization constructor, or the code is
            // lost or the read throws.
            info.AddValue("props", _errorCode);
        }

        protected DiscoveryServerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Restores the code that GetObjectData wrote.
            _errorCode = (int)info.GetValue("props", typeof(int));
        }

        #endregion
    }
}
