/*
 * Records where a parsed piece sits in its source: Start and End offsets, End exclusive, and the
 * matching Text.
 */
namespace CyvaRex.Subtitle.Tags
{
    public class Meta
    {
        public int Start { get; set; }
        public int End { get; set; }
        public string Text { get; set; }
    }
}
