/*
 * Defines the exception thrown for an invalid trading session setup. Each constructor that takes a
 * message puts a fixed English label in front of it, and the protected constructor rebuilds the
 * exception from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Puzzle.Predefine.Exceptions
{
    /// <summary>
    /// 交易时段设置错误
    /// </summary>
    public class TradingSessionMisConfigurationException : Exception
    {
        public TradingSessionMisConfigurationException()
            : base("Trading Session Miss Configuration")
        { }

        /// <summary>
        /// A message of "abc" becomes "Trading Session Miss Configuration:abc", with no space after
        /// the colon.
        /// </summary>
        public TradingSessionMisConfigurationException(string message)
            : base("Trading Session Miss Configuration:" + message)
        {
        }

        public TradingSessionMisConfigurationException(string message, Exception inner)
            : base("Trading Session Miss Configuration:" + message, inner)
        { }

        protected TradingSessionMisConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
