/*
 * Declares two exception types for the program to throw. Each has the usual three constructors and
 * passes its message and inner exception straight to System.Exception, adding no state.
 */
using System;
using Newtonsoft.Json;

namespace WelveVo.Helpers
{
    public class QuarevikAMException : Exception
    {
        public QuarevikAMException()
        {

        }

        public QuarevikAMException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Stores the causing exception as InnerException, so its type and stack trace are kept
        /// when it is wrapped.
        /// </summary>
        public QuarevikAMException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }

    /// <summary>
    /// Derives from Exception, not QuarevikAMException, so a catch for QuarevikAMException never
    /// catches this type.
    /// </summary>
    public class QuarevikAMConnectivityException : Exception
    {
        public QuarevikAMConnectivityException()
        {

        }

        public QuarevikAMConnectivityException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// As with the first type, the wrapped cause stays reachable through InnerException.
        /// </summary>
        public QuarevikAMConnectivityException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
