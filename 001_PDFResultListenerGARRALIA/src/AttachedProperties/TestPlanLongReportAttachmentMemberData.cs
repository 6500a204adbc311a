/*
 * Attaches a string-or-null value to each TestPlan object so OpenTap's type system can show, read
 * and write it like a member, though TestPlan declares no such field. Values sit in a
 * ConditionalWeakTable keyed by the plan, so an entry does not keep its plan alive. A plan with no
 * entry reads back the default given to the constructor. Owners that are not TestPlan are ignored
 * on write and read back as an empty string.
 */
using OpenTap;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PDFResultListener_GARRALIA.AttachedProperties
{
    public class TestPlanLongReportAttachmentMemberData : IMemberData
    {
        private readonly object defaultValue;
        public bool Writable { get; } = true;
        public bool Readable { get; } = true;
        /// <summary>
        /// SetValue and GetValue both lock this table before touching it.
        /// </summary>
        ConditionalWeakTable<object, object> valueTable = new ConditionalWeakTable<object, object>();


        public TestPlanLongReportAttachmentMemberData(ITypeData type, string name, object defaultValue, params object[] attributes)
        {
            Name = name;
            TypeDescriptor = type;
            DeclaringType = TypeData.FromType(typeof(TestPlan));
            this.defaultValue = defaultValue;

            Attributes = attributes;
        }

        public IEnumerable<object> Attributes { get; }
        public string Name { get; }

        public void SetValue(object owner, object value)
        {
            if (!(owner is TestPlan plan))
            {
                return;
            }

            if (value is string || value == null)
            {
                lock (valueTable)
                {
                    // ConditionalWeakTable.Add throws when the key is already present, so any old
                    // entry is removed first; the lock keeps the remove and the add together.
                    valueTable.Remove(owner);
                    valueTable.Add(owner, value);
                }
            }
            else
            {
                throw new ArgumentException("Value must be a string or null.", nameof(value));
            }
        }

        public object GetValue(object owner)
        {
            if (owner is TestPlan plan)
            {
                lock (valueTable)
                {
                    // On a plan's first read the default is stored for that plan, so later reads
                    // return the same object.
                    return valueTable.GetValue(owner, x => defaultValue);
                }
            }

            return "";
        }

        public ITypeData DeclaringType { get; }
        public ITypeData TypeDescriptor { get; }
    }
}
