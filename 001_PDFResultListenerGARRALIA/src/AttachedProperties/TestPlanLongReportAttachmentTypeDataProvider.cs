/*
 * Stacked type data provider that hands OpenTap the wrapped TestPlan type data, both for TestPlan
 * objects and for type names that carry the wrapper's prefix. For anything else it returns null,
 * so other providers handle the request.
 */
using OpenTap;
using System;

namespace PDFResultListener_GARRALIA.AttachedProperties
{
    public class TestPlanLongReportAttachmentTypeDataProvider : IStackedTypeDataProvider, ITapPlugin
    {
        internal static bool Enabled => true;

        public ITypeData GetTypeData(string identifier, TypeDataProviderStack stack)
        {
            if (!Enabled)
                    return null;

            if (identifier.StartsWith(TestPlanLongReportAttachmentTypeData.pre))
            {
                // Example: for pre followed by an inner type name, the prefix is stripped, the
                // rest of the stack resolves the inner name, and the result is wrapped again.
                return TestPlanLongReportAttachmentTypeData.FromInnerType(stack.GetTypeData(identifier.Substring(TestPlanLongReportAttachmentTypeData.pre.Length)));
            }
            return null;
        }

        public ITypeData GetTypeData(object obj, TypeDataProviderStack stack)
        {
            if (!Enabled)
                return null;

            if (obj is TestPlan != true)
            {
                return null;
            }

            return TestPlanLongReportAttachmentTypeData.FromInnerType(stack.GetTypeData(obj));
        }

        public double Priority { get; } = 2;
    }
}
