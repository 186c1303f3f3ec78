// Stand-in for System.ComponentModel.Composition.Registration: a reflection context that adds MEF export attributes
// by convention. ForTypesDerivedFrom<T>() selects the concrete classes that derive from or implement T, and
// Export<TContract>() exports them under TContract, as the catalogs built with this context then see them. Mono's
// CustomReflectionContext is not implemented, so the projection is made here: the assembly gives its types through
// this context, and each type answers its attributes with the added exports.
namespace System.ComponentModel.Composition.Registration
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public class RegistrationBuilder : ReflectionContext
    {
        private readonly List<PartBuilder> parts = new List<PartBuilder>();

        public PartBuilder ForTypesDerivedFrom<T>()
        {
            var part = new PartBuilder(type => type != typeof(T) && type.IsClass && !type.IsAbstract && typeof(T).IsAssignableFrom(type));
            this.parts.Add(part);
            return part;
        }

        public override Assembly MapAssembly(Assembly assembly)
        {
            return new ProjectedAssembly(assembly, this);
        }

        public override TypeInfo MapType(TypeInfo type)
        {
            var exports = this.parts.Where(part => part.Selects(type)).SelectMany(part => part.Contracts).Select(contract => (Attribute)new ExportAttribute(contract)).ToArray();
            return exports.Length == 0 ? type : new ProjectedType(type, exports);
        }

        /// <summary>
        /// Only the members overridden here reach the wrapped assembly; every other Assembly member
        /// keeps the base class's body, unlike the assemblies the library's context projects, which
        /// answer all of them.
        /// </summary>
        private sealed class ProjectedAssembly : Assembly
        {
            private readonly Assembly assembly;
            private readonly RegistrationBuilder context;

            public ProjectedAssembly(Assembly assembly, RegistrationBuilder context)
            {
                this.assembly = assembly;
                this.context = context;
            }

            public override string FullName => this.assembly.FullName;

            public override string Location => this.assembly.Location;

            public override string CodeBase => this.assembly.CodeBase;

            public override AssemblyName GetName() => this.assembly.GetName();

            public override Type[] GetTypes() => this.assembly.GetTypes().Select(t => (Type)this.context.MapType(t.GetTypeInfo())).ToArray();

            public override object[] GetCustomAttributes(bool inherit) => this.assembly.GetCustomAttributes(inherit);

            public override object[] GetCustomAttributes(Type attributeType, bool inherit) => this.assembly.GetCustomAttributes(attributeType, inherit);

            public override bool IsDefined(Type attributeType, bool inherit) => this.assembly.IsDefined(attributeType, inherit);
        }

        private sealed class ProjectedType : TypeDelegator
        {
            private readonly Attribute[] added;

            public ProjectedType(Type type, Attribute[] added)
                : base(type)
            {
                this.added = added;
            }

            public override object[] GetCustomAttributes(bool inherit) => base.GetCustomAttributes(inherit).Concat(this.added).ToArray();

            public override object[] GetCustomAttributes(Type attributeType, bool inherit)
            {
                var attributes = base.GetCustomAttributes(attributeType, inherit).Concat(this.added.Where(attributeType.IsInstanceOfType)).ToArray();
                var typed = Array.CreateInstance(attributeType, attributes.Length);
                Array.Copy(attributes, typed, attributes.Length);
                return (object[])typed;
            }

            public override bool IsDefined(Type attributeType, bool inherit) => base.IsDefined(attributeType, inherit) || this.added.Any(attributeType.IsInstanceOfType);
        }
    }

    public class PartBuilder
    {
        private readonly Predicate<Type> selector;
        private readonly List<Type> contracts = new List<Type>();

        internal PartBuilder(Predicate<Type> selector)
        {
            this.selector = selector;
        }

        internal IEnumerable<Type> Contracts
        {
            get { return this.contracts; }
        }

        public PartBuilder Export<T>()
        {
            this.contracts.Add(typeof(T));
            return this;
        }

        internal bool Selects(Type type)
        {
            return this.selector(type);
        }
    }
}
