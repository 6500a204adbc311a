/*
 * Wraps OpenTap's type data for TestPlan so that, besides the plan's own members, it exposes the
 * long-report attachment, the short-report attachment and the TPS version members. Attributes,
 * instance creation and unmatched member lookups are forwarded to the inner type. Wrappers are
 * cached per inner type, so each inner type maps to one wrapper. Name carries the prefix in pre,
 * which the provider strips when it resolves the name back.
 */
using OpenTap;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PDFResultListener_GARRALIA.AttachedProperties
{
    public class TestPlanLongReportAttachmentTypeData : ITypeData
    {
        /// <summary>
        /// Prefix that marks wrapped type names: Name adds it and
        /// TestPlanLongReportAttachmentTypeDataProvider removes it, so the two must agree.
        /// </summary>
        internal const string pre = "Software Version:";
        private readonly ITypeData innerType;
        static readonly ConditionalWeakTable<ITypeData, TestPlanLongReportAttachmentTypeData> cache = new ConditionalWeakTable<ITypeData, TestPlanLongReportAttachmentTypeData>();

        /// <summary>
        /// The default is null, so a plan never given a path reads back null; the file-path
        /// attribute marks the value as a path to open with the pdf extension.
        /// </summary>
        public static readonly TestPlanLongReportAttachmentMemberData TestPlanLongReportAttachmentMember =  new TestPlanLongReportAttachmentMemberData(OpenTap.TypeData.FromType(typeof(string)), "TestPlan.LongReportAttachment",
                 null, new DisplayAttribute("Long Report attachment",
                            "If path is valid, specified file will be attached to the end of the long report.",
                            Order: 6),
                 new FilePathAttribute(FilePathAttribute.BehaviorChoice.Open, "pdf")
                        );
                       
        public static ITypeData FromInnerType(ITypeData innerType)
        {
            return cache.GetValue(innerType, t => new TestPlanLongReportAttachmentTypeData(t));
        }

        TestPlanLongReportAttachmentTypeData(ITypeData innerType)
        {
            this.innerType = innerType;
        }

        public IEnumerable<object> Attributes => innerType.Attributes;

        public string Name => pre + innerType.Name;

        public IEnumerable<IMemberData> GetMembers()
        {
            // The attached members are listed after all inner members.
            return innerType.GetMembers().Concat(new[] { TestPlanLongReportAttachmentMember, TestPlanShortReportAttachmentTypeData.TestPlanShortReportAttachmentMember, TestPlanTPSVersionProperty.TestPlanTPSVersionMember });
        }

        /// <summary>
        /// Only members whose runtime type is TestPlanLongReportAttachmentMemberData match in the
        /// first step; any other name, attached or not, goes on to the inner type.
        /// </summary>
        public IMemberData GetMember(string name)
        {
            // The attached names are checked before the inner type is asked.
            var attachedMember = GetMembers().OfType<TestPlanLongReportAttachmentMemberData>().FirstOrDefault(x => x.Name == name);
            if (attachedMember != null)
            {
                return attachedMember;
            }
            return innerType.GetMember(name);
        }

        public object CreateInstance(object[] arguments) =>  innerType.CreateInstance(arguments );

        public ITypeData BaseType => innerType;

        public bool CanCreateInstance => innerType.CanCreateInstance;
    }
}
