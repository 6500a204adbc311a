/*
 * Static helpers that read, write and check a TestPlan's short-report attachment path through the
 * member held by TestPlanShortReportAttachmentTypeData.
 */
using OpenTap;
using PDFResultListener_GARRALIA.AttachedProperties;
using System;

namespace PDFResultListener_GARRALIA.AttachedProperties
{
    public class TestPlanShortReportAttachmentProperty
    {
        private static TraceSource _shortReportLog = Log.CreateSource("Long Report Attachment");
        public static bool IsAttachmentValid(TestPlan plan)
        {
            try
            {
                // File.Exists gives false for a null or empty path, so an unset attachment counts
                // as invalid; any exception while reading the value is logged and also counts as
                // invalid.
                if (System.IO.File.Exists(TestPlanShortReportAttachmentTypeData.TestPlanShortReportAttachmentMember.GetValue(plan) as string))
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                Log.Error(_shortReportLog, e);
                return false;
            }
        }

        public static string GetValue(TestPlan plan)
        {
            return TestPlanShortReportAttachmentTypeData.TestPlanShortReportAttachmentMember.GetValue(plan) as string;
        }

        public static void SetValue(TestPlan plan, string path)
        {
            TestPlanShortReportAttachmentTypeData.TestPlanShortReportAttachmentMember.SetValue(plan, path);
        }
    }
}
