/*
 * Manages named values in the single scope that ExpressionContext shares, so variables created
 * here can be read and changed by scripts run through RunScript. Operations check the name first
 * and throw VariableAlreadyExistsException or VariableDoesNotExistsException instead of silently
 * adding or missing an entry. CheckVariableExists and GetVariableNames only query.
 */
using System.Collections.Generic;
using Microsoft.Scripting.Hosting;

namespace Expressions.Base
{
    public static class Variables
    {
        /// <summary>
        /// This is re-read on each access, yet it always returns the same static scope, so every
        /// method here shares one state.
        /// </summary>
        private static ScriptScope Context => ExpressionContext.GetExpressionContext();

        public static void CreateVariable<T>(string name, T value)
        {
            if (Context.ContainsVariable(name))
            {
                throw new VariableAlreadyExistsException($"Variable with name '{name}' already exists.");
            }

            Context.SetVariable(name, value);
        }

        public static void RemoveVariable(string name)
        {
            if (!Context.ContainsVariable(name))
            {
                throw new VariableDoesNotExistsException($"Variable with name '{name}' does not exist in context.");
            }

            Context.RemoveVariable(name);
        }

        public static void SetVariableValue(string name, object value)
        {
            if (!Context.ContainsVariable(name))
            {
                throw new VariableDoesNotExistsException($"Variable with name '{name}' does not exist in context.");
            }

            // Replaces the existing value; the new value may be of any type.
            Context.SetVariable(name, value);
        }

        public static object GetVariableValue(string name)
        {
            if (!Context.TryGetVariable(name, out var value))
            {
                throw new VariableDoesNotExistsException($"Variable with name '{name}' does not exist in context.");
            }

            return value;
        }

        public static bool CheckVariableExists(string name)
        {
            return Context.ContainsVariable(name);
        }

        public static void EditVariableName(string oldName, string newName)
        {
            if (!Context.ContainsVariable(oldName))
            {
                throw new VariableDoesNotExistsException($"Variable with name '{oldName}' does not exist in context.");
            }

            // The value is fetched, the old name is removed and the value is set under the new
            // name. An existing variable called newName is overwritten without a check, and when
            // oldName equals newName the variable stays in place.
            var value = Context.GetVariable(oldName);
            Context.RemoveVariable(oldName);
            Context.SetVariable(newName, value);
        }

        public static IEnumerable<string> GetVariableNames()
        {
            return Context.GetVariableNames();
        }
    }
}
