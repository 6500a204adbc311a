// Stand-in for the test-automation engine (namespace OpenTap): type data. A type's members are its
// public properties; TypeData.GetTypeData goes through the IStackedTypeDataProvider plug-ins found
// among the loaded types (highest Priority first), so members that a plug-in attaches to a type are
// real members of it. Plug-in assemblies are the .dll files beside this one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace OpenTap
{
    public interface ITypeData
    {
        IEnumerable<object> Attributes { get; }
        string Name { get; }
        IEnumerable<IMemberData> GetMembers();
        IMemberData GetMember(string name);
        object CreateInstance(object[] arguments);
        ITypeData BaseType { get; }
        bool CanCreateInstance { get; }
    }

    public interface IMemberData
    {
        IEnumerable<object> Attributes { get; }
        string Name { get; }
        bool Writable { get; }
        bool Readable { get; }
        void SetValue(object owner, object value);
        object GetValue(object owner);
        ITypeData DeclaringType { get; }
        ITypeData TypeDescriptor { get; }
    }

    public interface IStackedTypeDataProvider : ITapPlugin
    {
        ITypeData GetTypeData(string identifier, TypeDataProviderStack stack);
        ITypeData GetTypeData(object obj, TypeDataProviderStack stack);
        double Priority { get; }
    }

    /// <summary>
    /// Asks each provider below the current one in turn; under the last one is the plain type data
    /// of the object's class.
    /// </summary>
    public class TypeDataProviderStack
    {
        private readonly IStackedTypeDataProvider[] _providers;
        private readonly int _offset;

        internal TypeDataProviderStack(IStackedTypeDataProvider[] providers, int offset)
        {
            _providers = providers;
            _offset = offset;
        }

        public ITypeData GetTypeData(object obj)
        {
            for (var i = _offset; i < _providers.Length; i++)
            {
                var typeData = _providers[i].GetTypeData(obj, new TypeDataProviderStack(_providers, i + 1));
                if (typeData != null)
                    return typeData;
            }
            return obj == null ? null : TypeData.FromType(obj.GetType());
        }

        public ITypeData GetTypeData(string identifier)
        {
            for (var i = _offset; i < _providers.Length; i++)
            {
                var typeData = _providers[i].GetTypeData(identifier, new TypeDataProviderStack(_providers, i + 1));
                if (typeData != null)
                    return typeData;
            }
            var type = PluginManager.FindType(identifier);
            return type == null ? null : TypeData.FromType(type);
        }
    }

    public class TypeData : ITypeData
    {
        private static readonly Dictionary<Type, TypeData> _cache = new Dictionary<Type, TypeData>();

        public Type Type { get; }

        private TypeData(Type type)
        {
            Type = type;
        }

        public static TypeData FromType(Type type)
        {
            lock (_cache)
            {
                if (!_cache.TryGetValue(type, out var typeData))
                    _cache[type] = typeData = new TypeData(type);
                return typeData;
            }
        }

        public static ITypeData GetTypeData(object obj)
        {
            return new TypeDataProviderStack(PluginManager.Providers, 0).GetTypeData(obj);
        }

        public static ITypeData GetTypeData(string identifier)
        {
            return new TypeDataProviderStack(PluginManager.Providers, 0).GetTypeData(identifier);
        }

        public IEnumerable<object> Attributes => Type.GetCustomAttributes(true);

        public string Name => Type.FullName;

        /// <summary>
        /// The public instance properties; a step type also has "OpenTap.Description", its Display
        /// description.
        /// </summary>
        public IEnumerable<IMemberData> GetMembers()
        {
            var members = Type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => (IMemberData)new PropertyMemberData(p, this));
            if (typeof(ITestStep).IsAssignableFrom(Type))
                members = members.Concat(new[] { new DescriptionMemberData(this) });
            return members.ToList();
        }

        public IMemberData GetMember(string name)
        {
            return GetMembers().FirstOrDefault(m => m.Name == name);
        }

        public object CreateInstance(object[] arguments)
        {
            return Activator.CreateInstance(Type, arguments);
        }

        public ITypeData BaseType => Type.BaseType == null ? null : FromType(Type.BaseType);

        public bool CanCreateInstance => !Type.IsAbstract && Type.GetConstructor(Type.EmptyTypes) != null;

        private class PropertyMemberData : IMemberData
        {
            private readonly PropertyInfo _property;

            public PropertyMemberData(PropertyInfo property, ITypeData declaringType)
            {
                _property = property;
                DeclaringType = declaringType;
            }

            public IEnumerable<object> Attributes => _property.GetCustomAttributes(true);
            public string Name => _property.Name;
            public bool Writable => _property.GetSetMethod() != null;
            public bool Readable => _property.GetGetMethod() != null;
            public void SetValue(object owner, object value) => _property.SetValue(owner, value);
            public object GetValue(object owner) => _property.GetValue(owner);
            public ITypeData DeclaringType { get; }
            public ITypeData TypeDescriptor => FromType(_property.PropertyType);
        }

        private class DescriptionMemberData : IMemberData
        {
            public DescriptionMemberData(TypeData declaringType)
            {
                DeclaringType = declaringType;
            }

            public IEnumerable<object> Attributes => new object[0];
            public string Name => "OpenTap.Description";
            public bool Writable => false;
            public bool Readable => true;
            public void SetValue(object owner, object value) => throw new InvalidOperationException(Name + " is read-only.");

            public object GetValue(object owner)
            {
                return (owner?.GetType().GetCustomAttributes(typeof(DisplayAttribute), true).FirstOrDefault() as DisplayAttribute)?.Description ?? "";
            }

            public ITypeData DeclaringType { get; }
            public ITypeData TypeDescriptor => FromType(typeof(string));
        }
    }

    /// <summary>
    /// Loads the plug-in assemblies beside the engine once, and finds types among all loaded ones.
    /// Assemblies whose types cannot all load (WPF under Mono) give the types that can.
    /// </summary>
    internal static class PluginManager
    {
        private static readonly Lazy<Type[]> _types = new Lazy<Type[]>(LoadTypes);
        private static readonly Lazy<IStackedTypeDataProvider[]> _providers = new Lazy<IStackedTypeDataProvider[]>(() =>
            _types.Value
                .Where(IsProvider)
                .Select(t => (IStackedTypeDataProvider)Activator.CreateInstance(t))
                .OrderByDescending(p => p.Priority)
                .ToArray());

        public static IStackedTypeDataProvider[] Providers => _providers.Value;

        /// <summary>
        /// A type whose fields name a type that cannot load (WPF under Mono) cannot be checked: it
        /// is no provider.
        /// </summary>
        private static bool IsProvider(Type type)
        {
            try
            {
                return typeof(IStackedTypeDataProvider).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && type.GetConstructor(Type.EmptyTypes) != null;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        public static Type FindType(string name)
        {
            return _types.Value.FirstOrDefault(t => t.FullName == name);
        }

        /// <summary>
        /// The engine's folder. CodeBase is where the engine was loaded from, also when a test
        /// runner shadow-copies it.
        /// </summary>
        public static string Folder => Path.GetDirectoryName(new Uri(typeof(PluginManager).Assembly.CodeBase).LocalPath);

        private static Type[] LoadTypes()
        {
            foreach (var file in Directory.GetFiles(Folder, "*.dll"))
            {
                try
                {
                    Assembly.LoadFrom(file);
                }
                catch (Exception)
                {
                    // Not an assembly this runtime can load: not a plug-in.
                }
            }
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(GetLoadableTypes).ToArray();
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
            catch (Exception)
            {
                return new Type[0];
            }
        }
    }
}
