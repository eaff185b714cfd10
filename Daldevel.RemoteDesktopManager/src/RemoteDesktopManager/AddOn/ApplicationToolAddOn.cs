using System;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// An application tool as the program keeps it: the add-on that provides it and whether it
    /// came from an installed add-on (true) or from the program itself (false).
    /// </summary>
    public class ApplicationToolAddOn
    {
        public ApplicationToolAddOn(IApplicationToolAddOn addOn)
        {
            AddOn = addOn ?? throw new ArgumentNullException(nameof(addOn));
        }

        public IApplicationToolAddOn AddOn { get; }

        public Guid AddOnID => AddOn.AddOnID;

        public bool IsAddOn { get; set; }
    }
}
