/*
 * A serializable exception type with the three usual constructors: none, a message, or a message
 * with an inner exception.
 */
using System;

// ReSharper disable CheckNamespace
namespace Briraria.Delo.Platform.Storage.Exceptions
{
    [Serializable]
    public class DeniedEntityAccessException : Exception
    {
        /// <summary>
        /// The base Exception supplies the default message.
        /// </summary>
        public DeniedEntityAccessException()
        { }


        public DeniedEntityAccessException(string message)
            : base(message)
        { }


        public DeniedEntityAccessException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
