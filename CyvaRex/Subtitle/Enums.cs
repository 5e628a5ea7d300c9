/*
 * Kinds used to tag parsed subtitle data: file format, event type and attachment type.
 */
namespace CyvaRex.Subtitle
{
    public enum SubtitleFormat
    {
        AdvancedSubStationAlpha,
        SubRipText,
        WebVideoTextTracks,
        Binary
    }

    public enum EventType
    {
        Dialogue,
        Comment
    }

    public enum AttachmentType
    {
        Font,
        Graphic
    }
}
