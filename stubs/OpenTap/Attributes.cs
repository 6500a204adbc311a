// Stand-in for the test-automation engine (namespace OpenTap): the attributes the plug-ins put on
// their steps and settings. Plain data, read by the stand-in's type data and serializer.
using System;
using System.Linq;
using System.Reflection;

namespace OpenTap
{
    [AttributeUsage(AttributeTargets.All)]
    public class DisplayAttribute : Attribute
    {
        public string Name { get; }
        public string Description { get; }
        public string[] Group { get; }
        public double Order { get; }

        /// <summary>
        /// Collapsed is accepted but not kept in this stub, unlike OpenTAP, whose DisplayAttribute
        /// exposes it as a property.
        /// </summary>
        public DisplayAttribute(string Name, string Description = "", string Group = null, double Order = 0, bool Collapsed = false, params string[] Groups)
        {
            this.Name = Name;
            this.Description = Description;
            this.Group = Groups != null && Groups.Length > 0 ? Groups : Group == null ? new string[0] : new[] { Group };
            this.Order = Order;
        }
    }

    /// <summary>
    /// The member is enabled while the named property holds one of the values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class EnabledIfAttribute : Attribute
    {
        public string PropertyName { get; }
        public object[] PropertyValues { get; }
        public bool HideIfDisabled { get; set; }

        public EnabledIfAttribute(string propertyName, params object[] propertyValues)
        {
            PropertyName = propertyName;
            PropertyValues = propertyValues;
        }

        /// <summary>
        /// True when every EnabledIf on the property holds for the instance.
        /// </summary>
        public static bool IsEnabled(PropertyInfo property, object instance)
        {
            return property.GetCustomAttributes<EnabledIfAttribute>()
                .All(e => e.PropertyValues.Contains(instance.GetType().GetProperty(e.PropertyName).GetValue(instance)));
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OutputAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MetaDataAttribute : Attribute
    {
        public bool AllowOverride { get; }
        public string Name { get; }

        public MetaDataAttribute(bool allowOverride = false, string macroName = null)
        {
            AllowOverride = allowOverride;
            Name = macroName;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SettingsGroupAttribute : Attribute
    {
        public string GroupName { get; }
        public bool Profile { get; }

        public SettingsGroupAttribute(string groupName, bool profile = true)
        {
            GroupName = groupName;
            Profile = profile;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FilePathAttribute : Attribute
    {
        public enum BehaviorChoice
        {
            Open,
            Save
        }

        public BehaviorChoice Behavior { get; }
        public string FileExtension { get; }

        public FilePathAttribute(BehaviorChoice behavior = BehaviorChoice.Open, string fileExtension = null)
        {
            Behavior = behavior;
            FileExtension = fileExtension;
        }
    }
}
