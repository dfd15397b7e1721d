/*
 * Global, mutable play options read as static fields, each starting at the default set here.
 */
namespace CalleRio
{
    public static class PlaySettings
    {
        /// <summary>
        /// Enum values start at 1, so a zero, as from an unset int or default(), matches no named
        /// style.
        /// </summary>
        public enum LabelDisplayStyle
        {
            AlwaysVisible = 1,
            FadeOnZoom    = 2,
            Hidden        = 3
        }

        public enum TriangleSnapStyle
        {
            Drag         = 1,
            Drop         = 2,
            DragImproved = 3
        }

        public enum DrawerFillStyle
        {
            Ordered     = 1,
            Shuffled    = 2,
        }

        public static LabelDisplayStyle LabelStyle = LabelDisplayStyle.FadeOnZoom;
        public static TriangleSnapStyle SnapStyle  = TriangleSnapStyle.DragImproved;
        public static DrawerFillStyle DrawerFill   = DrawerFillStyle.Shuffled;
        public static bool TapToZoom               = true;
        public static bool DragTriangleAboveFinger = true;
    }
}
