/*
 * Collects application tool add-ons in a private list, wrapping each valid IApplicationToolAddOn
 * in an ApplicationToolAddOn flagged with whether it came from an add-on.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ApplicationToolManager
    {
        private static readonly List<ApplicationToolAddOn> applicationToolAddOns = new List<ApplicationToolAddOn>();

        public static void AddDefaultApplicationTools()
        {
        }

	    public static void RegisterAddOn(IApplicationToolAddOn applicationToolAddOn, bool isAddOn)
	    {
		    // Null add-ons or ones with an empty AddOnID are ignored; duplicates are not checked.
		    if (applicationToolAddOn == null || applicationToolAddOn.AddOnID == Guid.Empty)
			    return;

		    var addOn = new ApplicationToolAddOn(applicationToolAddOn)
		    {
			    IsAddOn = isAddOn
		    };

		    applicationToolAddOns.Add(addOn);
	    }
    }
}
