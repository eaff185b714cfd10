/*
 * Fixed ribbon layout sizes as floats.
 */
namespace Daldevel.RemoteDesktopManager
{
    public static class RibbonConsts
    {
        /// <summary>
        /// Buttons are 60 by 60, with a 28 image dimension and 2 padding.
        /// </summary>
        public const float BUTTON_NORMAL_HEIGHT = 60f;
        public const float BUTTON_NORMAL_IMAGE_DIMENSION = 28f;
        public const float BUTTON_NORMAL_WIDTH = 60f;
        public const float RIBBON_BUTTON_PADDING = 2f;
        public const float RIBBON_FOOTER_HEIGHT = 24f;
        /// <summary>
        /// RIBBON_HEIGHT of 94 equals RIBBON_TABS_HEIGHT 24 plus RIBBON_PAGES_HEIGHT 70.
        /// </summary>
        public const float RIBBON_HEIGHT = 94f;
        public const float RIBBON_PAGE_GROUP_BUTTON_SPACING = 5f;
        public const float RIBBON_PAGE_GROUP_RIGHT_MARGIN = 6f;
        public const float RIBBON_PAGE_GROUP_SEPARATOR_WIDTH = 1f;
        public const float RIBBON_PAGE_GROUP_TOP_MARGIN = 5f;
        public const float RIBBON_PAGES_HEIGHT = 70f;
        public const float RIBBON_TABS_HEIGHT = 24f;
    }
}
