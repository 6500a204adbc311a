/*
 * OpenTap component settings, shown under PDF Report Settings, that hold a run's operator,
 * station, DUT and test details for the PDF report. Station and operator names are not stored here
 * but read from and written to EngineSettings.Current. The test software version comes from the
 * attached property of the static TestPlan, so that plan must be set first. PopupEnableVisibility
 * decides whether the two pop-up switches are shown.
 */
using OpenTap;
using System;
using PDFResultListener_GARRALIA.AttachedProperties;
using QuestPDF.Drawing;
using System.ComponentModel;

namespace PDFResultListener_GARRALIA
{
    [SettingsGroup("PDF Report Settings", true)]
    [Display("Execution Settings", "Contains runtime options for TestPlanner PDF Report", "PDF Formats", -10000, false, "TestPlanner Report Formats", "PDF Formats")]
    public class TestSettings : ComponentSettings<TestSettings>
    {
        /// <summary>
        /// Browsable(false) keeps these run values out of the settings editor.
        /// </summary>
        [Browsable(false)]
        public string StartTime { get; set; }

        [Browsable(false)]
        public string EndTime { get; set; }

        [Browsable(false)]
        public string TestResult { get; set; }
        /// <summary>
        /// Static, so it is shared by every instance; TestSoftwareVersion reads from it.
        /// </summary>
        public static TestPlan TestPlan { get; set; }

        /// <summary>
        /// MetaData(false) marks the value as run metadata without prompting for it, and EnabledIf
        /// hides the switch whenever PopupEnableVisibility is false.
        /// </summary>
        [MetaData(false)]
        [Display("Enable Test Settings pop-up", "Enables or disables the test run settings window at test plan run start.", Order: 19)]
        [EnabledIf(nameof(PopupEnableVisibility), true, HideIfDisabled = true)]
        public bool EnableTestSettingsPopUp { get; set; }
        [EnabledIf(nameof(PopupEnableVisibility), true, HideIfDisabled = true)]
        [Display("Enable Operation Note pop-up", "Enables or disables the test run settings window at test plan run start.", Order: 19.1)]
        [MetaData(false)]
        public bool EnableOperationNotePopUp { get; set; }

        [Display("Station name", "Name of the station. This name will be saved along with the results.", "Operator", 20)]
        [MetaData(false)]
        public string StationName
        {
            get
            {
                // Delegates to the engine settings, so editing this value also changes the
                // engine's station name.
                return EngineSettings.Current.StationName;
            }
            set
            {
                EngineSettings.Current.StationName = value;
            }
        }

        [Display("Operator name", "Name of operator. This name will be saved along with the results.", "Operator", 21)]
        [MetaData(false)]
        public string OperatorName
        {
            get
            {
                return EngineSettings.Current.OperatorName;
            }
            set
            {
                EngineSettings.Current.OperatorName = value;
            }
        }

        [Display("Operator ID", "ID of operator. This ID will be saved along with the results.", "Operator", 21.0)]
        [MetaData(false)]
        public string OperatorId { get; set; }

        [Display("Test Software Version", "Version of the test plan. This name will be saved along with the results.", "Test Software Settings", Order: 27)]
        [MetaData(false)]
        [Browsable(true)]
        public string TestSoftwareVersion
        {
            get
            {
                if (TestPlan == null)
                    return "";

                return TestPlanTPSVersionProperty.GetValue(TestPlan);
            }
        }

        private string _testName = "";
        [Browsable(false)]
        [MetaData(false)]
        [Display("Test Name", "Name of the test plan.This name will be saved along with the results.", "Test Software Settings", Order: 21.1)]
        public string TestName
        {
            get
            {
                return _testName;
            }
            set
            {
                _testName = value;
                // Raises a change notification so listeners see the new name.
                OnPropertyChanged("TestName");
            }
        }

        [Display("Test Description", "Description of the test plan.This name will be saved along with the results.", "Test Software  Settings", Order: 21.2)]
        [Browsable(false)]
        [MetaData(false)]
        [Obsolete]
        public string TestDescription { get; set; }

        [Display("DUT Name", "Name of the device under test.", "Device Under Test (DUT) Settings", Order: 22)]
        [MetaData(false, "DUT Name")]
        public string DutName { get; set; }

        [Display("DUT Serial Number", "Serial number of the device under test.", "Device Under Test (DUT) Settings", 25.0)]
        [MetaData(false, "DUT SN")]
        public string DutSn { get; set; }
        [Display("DUT Product Number", "Product number of the device under test.", "Device Under Test (DUT) Settings", 24.0)]
        [MetaData(false, "DUT PN")]
        public string DutPn { get; set; }
        [MetaData(false)]
        [Display("DUT Revision Number", "Revision number of the device under test.", "Device Under Test (DUT) Settings", Order: 26)]
        public string DutRevisionNumber { get; set; }

        [Browsable(false)]
        public string OperatorNote { get; set; }

        /// <summary>
        /// Defaults to true, so both pop-up switches are shown unless this is cleared.
        /// </summary>
        [Browsable(false)]
        public bool PopupEnableVisibility { get; set; } = true;
    }

}
