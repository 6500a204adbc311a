/*
 * Declares the string member TestPlan.ShortReportAttachment, which holds the path of a PDF whose
 * pages are appended to the short report, and which is edited through an open-file picker.
 */
using OpenTap;

namespace PDFResultListener_GARRALIA.AttachedProperties
{
    /// <summary>
    /// Holds the short report attachment member; TestPlanLongReportAttachmentTypeData lists it among
    /// TestPlan's members.
    /// </summary>
    public class TestPlanShortReportAttachmentTypeData
    {
        /// <summary>
        /// The picker opens existing files only and filters for pdf, because the attachment is
        /// later read as a PDF document.
        /// </summary>
        public static readonly TestPlanLongReportAttachmentMemberData TestPlanShortReportAttachmentMember = new TestPlanLongReportAttachmentMemberData(TypeData.FromType(typeof(string)), "TestPlan.ShortReportAttachment",
                 null, new DisplayAttribute("Short Report attachment",
                            "If path is valid, specified file will be attached to the end of the short report.",
                            Order: 7),
                 new FilePathAttribute(FilePathAttribute.BehaviorChoice.Open, "pdf")
                        );
    }
}
