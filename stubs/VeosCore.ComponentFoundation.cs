// Stand-in for the simulator host's component foundation (VeosCore.ComponentFoundation): it
// creates a component's parts, connects them and hands out the part offered as a port. Not the
// host's own library.
namespace torneTec.Veos.Common.Libraries.VeosCore.ComponentFoundation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Names a port that a component offers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MultiPortProviderAttribute : Attribute
    {
        public MultiPortProviderAttribute(Type portType)
        {
            PortType = portType;
        }

        public Type PortType { get; private set; }
    }

    public abstract class ComponentBase
    {
        private readonly List<object> parts = new List<object>();

        /// <summary>
        /// The host's start of the component: creates the parts, then connects them.
        /// </summary>
        public void Start()
        {
            CreateParts();
            ConnectRequiredInternal();
        }

        /// <summary>
        /// Returns the part that the component offers as the port <typeparamref name="TPort"/>.
        /// </summary>
        public TPort GetPort<TPort>() where TPort : class
        {
            bool offered = GetType().GetCustomAttributes(typeof(MultiPortProviderAttribute), true)
                .Cast<MultiPortProviderAttribute>().Any(attribute => attribute.PortType == typeof(TPort));
            TPort port = offered ? parts.OfType<TPort>().FirstOrDefault() : null;
            if (port == null)
            {
                throw new InvalidOperationException("The component offers no port " + typeof(TPort).Name + ".");
            }

            return port;
        }

        protected abstract void CreateParts();

        protected abstract void ConnectRequiredInternal();

        /// <summary>
        /// Creates a part of this component and keeps it.
        /// </summary>
        protected T CreateIncludedComponentPart<T>() where T : new()
        {
            T part = new T();
            parts.Add(part);
            return part;
        }
    }
}
