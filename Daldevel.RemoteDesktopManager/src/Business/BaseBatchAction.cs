/*
 * Defines the default, do-nothing batch action that concrete actions override. Setup returns an
 * empty parameter object for the chosen connections, CanExecute rejects every connection, Execute
 * yields no result, and Commit passes the collected results to the UI service for display.
 * Subclasses replace the category and name, and set the images through the protected setters.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class BaseBatchAction
    {
        private Core.Graphics.IImage largeImage = ImageResources.RibbonEditBatchLarge;
        private Core.Graphics.IImage smallImage = ImageResources.RibbonEditBatchLarge;

        public virtual BatchActionCategory Category => BatchActionCategory.Undefined;

        public Core.Graphics.IImage LargeImage
        {
            get => largeImage;
            protected set => largeImage = value;
        }

        public virtual string Name => null;

        public Core.Graphics.IImage SmallImage
        {
            get => smallImage;
            protected set => smallImage = value;
        }

        /// <summary>
        /// Returning false by default means a subclass that does not override this accepts no
        /// connection.
        /// </summary>
        public virtual bool CanExecute(Connection connection, BatchActionParameter parameter)
        {
            return false;
        }

        public virtual void Commit(BatchActionResults batchActionResults)
        {
            Kernel.UIService.ShowBatchActionResults(batchActionResults);
        }

        public virtual BatchActionResult Execute(Connection connection, BatchActionParameter parameter)
        {
            return null;
        }

        public virtual BatchActionParameter Setup(Connection[] connections)
        {
            return new BatchActionParameter();
        }
    }
}
