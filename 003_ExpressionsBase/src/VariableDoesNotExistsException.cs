/*
 * Thrown by Variables when a named variable is absent from the shared scope.
 */
using System;

namespace Expressions.Base
{
    public class VariableDoesNotExistsException : Exception
    {
        public VariableDoesNotExistsException(string message) : base(message)
        {

        }
    }
}
