/*
 * Exception type that adds no message or data of its own.
 */
using System;

namespace Seltevik.App.Drafting
{
    public class InvalidBendorderException : Exception
    {
        public InvalidBendorderException() { }
    }
}
