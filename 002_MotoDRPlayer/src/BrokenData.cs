namespace Moto_DR_Player
{
    // BrokenData converts its item to file full name
    // if it returns empty it means it has to swiped out 

    public class BrokenData
    {
        public ListData item;
        public bool isFront = true;

        public BrokenData(ListData item, bool is_front)
        {
            this.item = item;
            isFront = is_front;
        }

        public override string ToString()
        {
            if (item == null )
            {
                return string.Empty;
            }
            switch(item.Select)
            {
                case VideoType.Always:
                    return "\\Normal\\" + item.full_file_name + ".mp4";
                case VideoType.Impact:
                    return "\\Event\\" + item.full_file_name + ".mp4";
                case VideoType.Manual:
                    return "\\Manual\\" + item.full_file_name + ".mp4";
            }
            // Any VideoType not listed above is treated as Manual.
            return "\\Manual\\" + item.full_file_name + ".mp4";
        }
    }
}
