using OpenTap;

namespace PDFResultListener_GARRALIA.AttachedProperties
{
    /// <summary>
    /// The plan's test software version, a TestPlan member listed by
    /// TestPlanLongReportAttachmentTypeData and set in the plan file. Returns null when no version has
    /// been set.
    /// </summary>
    public class TestPlanTPSVersionProperty
    {
        public static readonly TestPlanLongReportAttachmentMemberData TestPlanTPSVersionMember = new TestPlanLongReportAttachmentMemberData(TypeData.FromType(typeof(string)), "TestPlan.TPSVersion",
                 null, new DisplayAttribute("Test Software Version", "Version of the test software this plan belongs to.", Order: 5));

        public static string GetValue(TestPlan plan)
        {
            return TestPlanTPSVersionMember.GetValue(plan) as string;
        }
    }
}
