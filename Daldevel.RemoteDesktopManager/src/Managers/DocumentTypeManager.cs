using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The document types, as the registered IDocumentTypeService knows them.
    /// </summary>
    public static class DocumentTypeManager
    {
        public static DocumentTypeDescriptor[] Descriptors => ServiceLocator.Get<IDocumentTypeService>().Descriptors;
    }
}
