using System;

namespace JalmeRo
{
    /// <summary>
    /// Exception raised by the client modules
    /// </summary>
    class BrameroException : Exception
    {
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="message">Error message</param>
        public BrameroException(string message)
            : base(message)
        {
        }
    }
}
