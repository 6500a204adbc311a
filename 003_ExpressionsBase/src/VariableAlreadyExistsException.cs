/*
 * Thrown by Variables.CreateVariable when the shared scope already holds the requested name.
 */
using System;

namespace Expressions.Base
{
    public class VariableAlreadyExistsException : Exception
    {
        public VariableAlreadyExistsException(string message) : base(message)
        {

        }
    }
}
