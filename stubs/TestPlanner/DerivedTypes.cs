// Stand-in for the host application's plug-in SDK (namespace TestPlanner.PluginDevelopment.DerivedTypes):
// the step bases that plug-ins derive from. ExtTestStep judges its enabled [Output] value against its
// limits and publishes one result table (limit type, limits, result, unit, data format, verdict).
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using OpenTap;

namespace TestPlanner.PluginDevelopment.DerivedTypes
{
    public abstract class ExtTestStep : TestStep
    {
        [Display("Enable Publish", "Publish this step's result.", "Results", 100)]
        public bool EnablePublish { get; set; } = true;

        [Display("Limit Type", "How the output is judged.", "Limits", 101)]
        public LimitType LimitType { get; set; }

        [Display("Lower Limit", Group: "Limits", Order: 102)]
        [EnabledIf(nameof(LimitType), LimitType.Between, LimitType.Array)]
        public double LowerLimit { get; set; }

        [Display("Upper Limit", Group: "Limits", Order: 103)]
        [EnabledIf(nameof(LimitType), LimitType.Between, LimitType.Array)]
        public double UpperLimit { get; set; }

        [Display("Unit", Group: "Limits", Order: 104)]
        public string Unit { get; set; } = "";

        [Display("Data Format", "Numeric format of the limits and result in reports.", "Limits", 105)]
        public string DataFormat { get; set; } = "G";

        /// <summary>
        /// The first [Output] property whose EnabledIf conditions hold.
        /// </summary>
        protected object OutputValue
        {
            get
            {
                var output = GetType().GetProperties()
                    .Where(p => p.GetCustomAttribute<OutputAttribute>() != null)
                    .FirstOrDefault(p => EnabledIfAttribute.IsEnabled(p, this));
                return output?.GetValue(this);
            }
        }

        private bool WithinLimits(object value)
        {
            var number = Convert.ToDouble(value);
            return number >= LowerLimit && number <= UpperLimit;
        }

        public void LimitCheck()
        {
            switch (LimitType)
            {
                case LimitType.Between:
                    UpgradeVerdict(WithinLimits(OutputValue) ? Verdict.Pass : Verdict.Fail);
                    break;
                case LimitType.Array:
                    UpgradeVerdict(((IEnumerable)OutputValue).Cast<object>().All(WithinLimits) ? Verdict.Pass : Verdict.Fail);
                    break;
                default:
                    UpgradeVerdict(Verdict.Pass);
                    break;
            }
        }

        public void PublishResults()
        {
            if (!EnablePublish)
                return;
            ResultColumn Column(string name, object value) => new ResultColumn(name, new[] { value });
            Results.Publish(new ResultTable(Name, new[]
            {
                Column("LimitType", LimitType),
                Column("LowerLimit", LowerLimit),
                Column("UpperLimit", UpperLimit),
                Column("Result", OutputValue),
                Column("Unit", Unit),
                Column("DataFormat", DataFormat),
                Column("Verdict", Verdict)
            }));
        }
    }

    /// <summary>
    /// A step that makes a picture; ImagePath names the picture file it publishes.
    /// </summary>
    public abstract class ImagePublishingStep : TestStep
    {
        [Display("Enable Picture Publishing", Group: "Results", Order: 100)]
        public bool EnablePicturePublishing { get; set; } = true;

        [Display("Image Path", Group: "Results", Order: 101)]
        public string ImagePath { get; set; }

        /// <summary>
        /// Publishes ImagePath as a one-row "Image" result table while picture publishing is on.
        /// </summary>
        public void PublishImage()
        {
            if (EnablePicturePublishing)
                Results.Publish(new ResultTable("Image", new[] { new ResultColumn("ImagePath", new[] { ImagePath }) }));
        }
    }

    public abstract class InformativeTestStepBase : TestStep
    {
        [Display("Enable Publish", Group: "Results", Order: 100)]
        public bool EnablePublish { get; set; } = true;
    }
}
