/*
 * Static helpers that read, write and check a TestPlan's long-report attachment path through the
 * shared attached member.
 */
using OpenTap;
using PDFResultListener_GARRALIA.AttachedProperties;
using System;

namespace PDFResultListener_GARRALIA.AttachedProperties
{
    public class TestPlanLongReportAttachmentProperty
    {
        private static TraceSource _longReportLog = Log.CreateSource("Long Report Attachment");
        public static bool IsAttachmentValid(TestPlan plan)
        {
            try
            {
                // File.Exists gives false for a null or empty path, so an unset or cleared
                // attachment counts as invalid; any exception while reading the value is logged
                // and also counts as invalid.
                if (System.IO.File.Exists(TestPlanLongReportAttachmentTypeData.TestPlanLongReportAttachmentMember.GetValue(plan) as string))
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                Log.Error(_longReportLog, e);
                return false;
            }
        }

        public static string GetValue(TestPlan plan)
        {
            return TestPlanLongReportAttachmentTypeData.TestPlanLongReportAttachmentMember.GetValue(plan) as string;
        }

        public static void SetValue(TestPlan plan, string path)
        {
            TestPlanLongReportAttachmentTypeData.TestPlanLongReportAttachmentMember.SetValue(plan, path);
        }
    }
}
