/*
 * Declares an exception type derived from Exception whose three constructors pass any message and
 * inner exception straight to the base class.
 */
using System;

namespace BitMap.Protocol
{
    public class XXTEAException : Exception
    {
        public XXTEAException()
            : base()
        {
        }

        public XXTEAException(string message)
            : base(message)
        {
        }

        public XXTEAException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
