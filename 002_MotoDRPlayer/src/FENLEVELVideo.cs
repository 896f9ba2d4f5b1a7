/*
 * Describes one video segment: its start and end times, video type, source list item, parse result
 * and empty flag, with DisplayText returned as its string form.
 */
using Moto_DR_Player;
using System;

namespace Moto_DR_Player
{
    public class FENLEVELVideo
    {
        public TimeSpan StartAt { get; set; }
        public TimeSpan EndAt { get; set; }

        public VideoType VideoType { get; set; }
        public string DisplayText { get; set; }
        public ListData Item { get; set; }
        public FolderParser.FileParseInfo parseInfo { get; set; }
        public bool IsEmptyVideo { get; set; }

        public override string ToString()
        {
            return DisplayText;
        }
    }

}
