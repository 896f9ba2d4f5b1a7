/*
 * Holds one entry's name, file state, full path, two indexes and video type as plain get/set
 * properties; CompareTo lets entries sort by their text name.
 */
using System;

namespace Moto_DR_Player
{
    public class SecondList : IComparable
    {
        private string _FName;
        private FileState _FState;
        private int _RecIndex;
        private int _IndIndex;
        private VideoType _Select;
        public int CompareTo(object obj)
        {
            SecondList other = obj as SecondList;
            // Ordering uses string.CompareTo on both text values, which is a culture-sensitive
            // comparison, so List.Sort or Array.Sort puts entries in name order.
            return text.CompareTo(other.text);
        }

        public string FullFilePath { get; set; }

        public string text
        {
            get { return _FName; }
            set { _FName = value; }

        }
        public FileState State
        {
            get { return _FState; }
            set { _FState = value; }
        }
        public int RecIndex

        {
            get { return _RecIndex; }

            set
            {
                _RecIndex = value;
            }

        }
        public int IndIndex
        {
            get { return _IndIndex; }

            set { _IndIndex = value; }

        }
        public VideoType Select
        {
            get { return _Select; }

            set
            {
                _Select = value;
            }

        }

        public SecondList() { }
    }
}
