using Daldevel.Drawing;

namespace Client.Views.Connections
{
    /// <summary>
    /// The images of the entry settings pages, from the program's images
    /// (Daldevel.RemoteDesktopManager.Properties.ImageResources). The pages name them without that
    /// namespace, so they find them here, in the namespace that holds them.
    /// </summary>
    public static class ImageResources
    {
        public static Image RibbonLockSmall => Daldevel.RemoteDesktopManager.Properties.ImageResources.RibbonLockSmall;

        public static Image RibbonPasswordGeneratorSmall => Daldevel.RemoteDesktopManager.Properties.ImageResources.RibbonPasswordGeneratorSmall;

        public static Image RibbonViewSmall => Daldevel.RemoteDesktopManager.Properties.ImageResources.RibbonViewSmall;
    }
}
