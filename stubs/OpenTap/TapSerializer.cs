// Stand-in for the test-automation engine (namespace OpenTap): writes a test plan to XML and reads it
// back. A step element names its type and Id; its child elements are its settings (the readable and
// writable members of its type data, as text) and its child steps. The plan element holds its own
// members the same way, so the members that plug-ins attach to TestPlan are saved too.
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace OpenTap
{
    public class TapSerializer
    {
        public string SerializeToString(object obj)
        {
            // Only a TestPlan is accepted here and any other object fails the cast, whereas
            // OpenTAP's serializer writes any object.
            var plan = (TestPlan)obj;
            var root = new XElement("TestPlan", new XAttribute("type", typeof(TestPlan).FullName));
            WriteMembers(root, plan);
            root.Add(new XElement("Steps", plan.ChildTestSteps.Select(WriteStep)));
            return new XDocument(root).ToString();
        }

        /// <summary>
        /// This stub ignores the type argument and always builds a TestPlan, unlike OpenTAP, which
        /// reads the text as that type.
        /// </summary>
        public object DeserializeFromString(string text, ITypeData type = null)
        {
            var root = XDocument.Parse(text).Root;
            var plan = new TestPlan();
            ReadMembers(root, plan);
            foreach (var stepElement in root.Element("Steps")?.Elements("TestStep") ?? Enumerable.Empty<XElement>())
                plan.ChildTestSteps.Add(ReadStep(stepElement));
            return plan;
        }

        private static XElement WriteStep(ITestStep step)
        {
            var element = new XElement("TestStep", new XAttribute("type", step.GetType().FullName), new XAttribute("Id", step.Id));
            WriteMembers(element, step);
            if (step.ChildTestSteps.Count > 0)
                element.Add(new XElement("ChildTestSteps", step.ChildTestSteps.Select(WriteStep)));
            return element;
        }

        private static ITestStep ReadStep(XElement element)
        {
            var typeName = (string)element.Attribute("type");
            var type = TypeData.GetTypeData(typeName) ?? throw new InvalidOperationException($"Unknown step type '{typeName}'.");
            var step = (ITestStep)type.CreateInstance(new object[0]);
            if (element.Attribute("Id") != null)
                step.Id = Guid.Parse((string)element.Attribute("Id"));
            ReadMembers(element, step);
            foreach (var child in element.Element("ChildTestSteps")?.Elements("TestStep") ?? Enumerable.Empty<XElement>())
                step.ChildTestSteps.Add(ReadStep(child));
            return step;
        }

        private static IOrderedEnumerable<IMemberData> SettingMembers(object obj)
        {
            return TypeData.GetTypeData(obj).GetMembers()
                .Where(m => m.Readable && m.Writable && !m.Attributes.OfType<XmlIgnoreAttribute>().Any())
                .OrderBy(m => m.Name);
        }

        private static void WriteMembers(XElement element, object obj)
        {
            foreach (var member in SettingMembers(obj))
            {
                var value = member.GetValue(obj);
                if (value == null)
                    continue;
                var child = new XElement(XmlConvert.EncodeName(member.Name));
                if (value is Array array)
                    child.Add(array.Cast<object>().Select(x => new XElement("Item", ToText(x))));
                else
                    child.Value = ToText(value);
                element.Add(child);
            }
        }

        internal static void ReadMembers(XElement element, object obj)
        {
            foreach (var member in SettingMembers(obj))
            {
                var child = element.Element(XmlConvert.EncodeName(member.Name));
                if (child == null)
                    continue;
                var type = ((TypeData)member.TypeDescriptor).Type;
                if (type.IsArray)
                {
                    var items = child.Elements("Item").Select(x => FromText(x.Value, type.GetElementType())).ToArray();
                    var array = Array.CreateInstance(type.GetElementType(), items.Length);
                    Array.Copy(items, array, items.Length);
                    member.SetValue(obj, array);
                }
                else
                {
                    member.SetValue(obj, FromText(child.Value, type));
                }
            }
        }

        private static string ToText(object value)
        {
            if (value is double d)
                return d.ToString("R", CultureInfo.InvariantCulture);
            if (value is float f)
                return f.ToString("R", CultureInfo.InvariantCulture);
            return value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        private static object FromText(string text, Type type)
        {
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Guid))
                return Guid.Parse(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
