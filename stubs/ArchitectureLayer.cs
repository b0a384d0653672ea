// Stand-in for the host frame's architecture layer: the kernel with the bricks it provides by
// path, and the service base classes that the host creates and runs by service id.
using System;
using System.Collections.Generic;
using ArchitectureLayer.Kernel;

namespace ArchitectureLayer.Kernel
{
    /// <summary>
    /// Kernel of the host: its domain and the bricks it provides.
    /// </summary>
    public class KernelBrick
    {
        public KernelBrick(string domainId)
        {
            DomainId = domainId;
            ElementsProvider = new ElementsProvider();
        }

        public string DomainId { get; }

        public ElementsProvider ElementsProvider { get; }
    }

    /// <summary>
    /// Bricks registered by the host under their path.
    /// </summary>
    public class ElementsProvider
    {
        private readonly Dictionary<string, object> elements = new Dictionary<string, object>();

        public void Register(string path, object element)
        {
            elements[path] = element;
        }

        /// <summary>
        /// Returns null when no brick of that type is registered under the path.
        /// </summary>
        public T GetElement<T>(string path) where T : class
        {
            object element;
            return elements.TryGetValue(path, out element) ? element as T : null;
        }
    }
}

namespace ArchitectureLayer.Architecture.Attributes
{
    /// <summary>
    /// Marks the service that the host uses by default for its service id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultServiceAttribute : Attribute
    {
        public DefaultServiceAttribute(bool isDefault)
        {
            IsDefault = isDefault;
        }

        public bool IsDefault { get; }
    }
}

namespace ArchitectureLayer.Services
{
    /// <summary>
    /// Owner of services: a brick of the kernel.
    /// </summary>
    public interface IServiceOwner
    {
        KernelBrick Kernel { get; }
    }

    public abstract class Service
    {
        public readonly KernelBrick kernel;

        protected Service(string serviceId, IServiceOwner serviceOwner)
        {
            Id = serviceId;
            kernel = serviceOwner.Kernel;
        }

        public string Id { get; }
    }

    /// <summary>
    /// Service run by the host: BeforeExecute, DoExecute, then EndExecute for a one-shot run;
    /// BeforeExecute once, then DoExecute on every cycle for a periodic run.
    /// </summary>
    public abstract class SynchronousService : Service
    {
        private bool started;

        protected SynchronousService(string serviceId, IServiceOwner serviceOwner)
            : base(serviceId, serviceOwner)
        {
        }

        public virtual bool BeforeExecute()
        {
            return true;
        }

        protected abstract object[] DoExecute(params object[] arguments);

        /// <summary>
        /// Ends the run: a periodic run starts again with BeforeExecute.
        /// </summary>
        public virtual void EndExecute()
        {
            started = false;
        }

        /// <summary>
        /// One-shot run. Returns null when BeforeExecute refuses the run.
        /// </summary>
        public object[] Execute(params object[] arguments)
        {
            if (!BeforeExecute())
                return null;
            try
            {
                return DoExecute(arguments);
            }
            finally
            {
                EndExecute();
            }
        }

        /// <summary>
        /// One cycle of a periodic run. Returns null while BeforeExecute refuses the run.
        /// </summary>
        public object[] ExecuteCycle(params object[] arguments)
        {
            if (!started)
                started = BeforeExecute();
            return started ? DoExecute(arguments) : null;
        }
    }
}
