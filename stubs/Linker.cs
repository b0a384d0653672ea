// Stand-in for the host frame's linker: it tells its owner when a linked attribute changes.
using ArchitectureLayer.Kernel;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace Linker
{
    public interface ILinkerOwner
    {
        void NotificationLinkedDataHasChanged(object objectId, object newValue);
    }

    public interface ILinker
    {
        void RegisterLink(object linkId, string path);
    }

    public class Linker : ILinker
    {
        private readonly ILinkerOwner owner;
        private readonly KernelBrick kernel;

        public Linker(ILinkerOwner owner, KernelBrick kernel)
        {
            this.owner = owner;
            this.kernel = kernel;
        }

        /// <summary>
        /// Links an attribute, named by its brick path, '|', then its path in that brick. Each
        /// change of its value reaches the owner with linkId and the new value.
        /// </summary>
        public void RegisterLink(object linkId, string path)
        {
            string[] parts = path.Split(new[] { '|' }, 2);
            IAttribute attribute = kernel.ElementsProvider.GetElement<ParametersManagerBrick>(parts[0]).GetElement(parts[1]).AsIAttribute();
            attribute.ValueChanged += (changeOwner, e) => owner.NotificationLinkedDataHasChanged(linkId, attribute.AsObject());
        }
    }
}
