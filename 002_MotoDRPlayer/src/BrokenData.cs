namespace Moto_DR_Player
{
    // BrokenData converts its list data to file full name
    // if it returns empty it means it has to swiped out 

    public class BrokenData
    {
        public ListData list;
        public bool isFront = true;

        public BrokenData(ListData list, bool is_front)
        {
            this.list = list;
            isFront = is_front;
        }

        public override string ToString()
        {
            if (list == null )
            {
                return string.Empty;
            }
            switch(list.Select)
            {
                case VideoType.Always:
                    return "\\Normal\\" + list.full_file_name + ".mp4";
                case VideoType.Impact:
                    return "\\Event\\" + list.full_file_name + ".mp4";
                case VideoType.Manual:
                    return "\\Manual\\" + list.full_file_name + ".mp4";
            }
            // Any VideoType not listed above is treated as Manual.
            return "\\Manual\\" + list.full_file_name + ".mp4";
        }
    }
}
