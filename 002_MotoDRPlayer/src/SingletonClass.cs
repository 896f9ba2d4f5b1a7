/*
 * Keeps the player's shared state in one lazily created instance: the data folder path, the GPS
 * trace, and three groups of video lists for the Always, Impact and Manual kinds. Analysis code
 * fills the plain List staging lists, CloneList copies them into the ObservableCollection lists
 * and then empties the staging lists, and lookups read the Time_Video_All and Filtered
 * collections. Initialization empties everything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;




using System.Linq;

namespace Moto_DR_Player
{
    public sealed class SingletonClass 
    {
        /// <summary>
        /// Created on the first GetInstance call and not replaced afterwards.
        /// </summary>
        private static SingletonClass _singleInstance;

        /// <summary>
        /// Null until SetDataFolderPath is called; only the get and set methods below touch it.
        /// </summary>
        private string m_SelectDataFolder;

        // Current play list
        public ObservableCollection<ListData> Always_Date_VideoFile;
        /// <summary>
        /// The Filtered collections are not filled in this class: CloneList leaves them as they
        /// are, Initialization empties them, and GetListData reads them by index.
        /// </summary>
        public ObservableCollection<ListData> Always_Time_Video_Filtered;
        public ObservableCollection<ListData> Always_Time_Video_All;

        public ObservableCollection<ListData> Impact_Date_VideoFile;
        public ObservableCollection<ListData> Impact_Time_Video_Filtered;
        public ObservableCollection<ListData> Impact_Time_Video_All;

        public ObservableCollection<ListData> Manual_Date_VideoFile;
        public ObservableCollection<ListData> Manual_Time_Video_Filtered;
        public ObservableCollection<ListData> Manual_Time_Video_All;


        // Day and Time list that assigned loading
        public List<ListData> Always_Date_Video_List;
        public List<ListData> Always_Time_Video_List;
        public List<ListData> Impact_Date_Video_List;
        public List<ListData> Impact_Time_Video_List;
        public List<ListData> Manual_Date_Video_List;
        public List<ListData> Manual_Time_Video_List;
        /// <summary>
        /// Initialization assigns a new list instead of clearing this one, so a reference taken
        /// earlier keeps its old contents.
        /// </summary>
        public List<GPSLOG> GPSTrace;

        /// <summary>
        /// The first call creates the instance, all fifteen video collections and the GPS list, so
        /// every caller sees them non-null; later calls return the same object.
        /// </summary>
        public static SingletonClass GetInstance()
        {
            if(_singleInstance == null)
            {
                _singleInstance = new SingletonClass();
                _singleInstance.Always_Date_VideoFile = new ObservableCollection<ListData>();
                _singleInstance.Always_Time_Video_Filtered = new ObservableCollection<ListData>();
                _singleInstance.Always_Time_Video_All = new ObservableCollection<ListData>();

                _singleInstance.Impact_Date_VideoFile = new ObservableCollection<ListData>();
                _singleInstance.Impact_Time_Video_Filtered = new ObservableCollection<ListData>();
                _singleInstance.Impact_Time_Video_All = new ObservableCollection<ListData>();

                _singleInstance.Manual_Date_VideoFile = new ObservableCollection<ListData>();
                _singleInstance.Manual_Time_Video_Filtered = new ObservableCollection<ListData>();
                _singleInstance.Manual_Time_Video_All = new ObservableCollection<ListData>();

                _singleInstance.Always_Date_Video_List = new List<ListData>();
                _singleInstance.Always_Time_Video_List = new List<ListData>();
                _singleInstance.Impact_Date_Video_List = new List<ListData>();
                _singleInstance.Impact_Time_Video_List = new List<ListData>();
                _singleInstance.Manual_Date_Video_List = new List<ListData>();
                _singleInstance.Manual_Time_Video_List = new List<ListData>();

                _singleInstance.GPSTrace = new List<GPSLOG>();
            }
            return _singleInstance;
        }

        private SingletonClass()
        {
        }

        // Clear list all
        public void Initialization()
        {
            // List Clear
            Always_Date_VideoFile.Clear();
            Always_Time_Video_Filtered.Clear();
            Always_Time_Video_All.Clear();

            Impact_Date_VideoFile.Clear();
            Impact_Time_Video_Filtered.Clear();
            Impact_Time_Video_All.Clear();

            Manual_Date_VideoFile.Clear();
            Manual_Time_Video_Filtered.Clear();
            Manual_Time_Video_All.Clear();

            Always_Date_Video_List.Clear();
            Always_Time_Video_List.Clear();
            Impact_Date_Video_List.Clear();
            Impact_Time_Video_List.Clear();
            Manual_Date_Video_List.Clear();
            Manual_Time_Video_List.Clear();

            // Replaced rather than cleared, unlike the video lists above.
            GPSTrace = new List<GPSLOG>();
        }

        // Clone List All for viewing current Play partion 
        // for faster loading
        public void CloneList()
        {
            // Only the Date and Time_All collections are emptied; the Filtered collections keep
            // their items.
            Always_Date_VideoFile.Clear();
            Always_Time_Video_All.Clear();
            
            Impact_Date_VideoFile.Clear();
            Impact_Time_Video_All.Clear();

            Manual_Date_VideoFile.Clear();
            Manual_Time_Video_All.Clear();

            // Hour Clone
            foreach (ListData _list in Always_Date_Video_List)
            {
                // Each item is added as a new ListData built from the staging item, so the
                // collection holds objects separate from those in the staging list.
                Always_Date_VideoFile.Add(new ListData(_list));
            }
            foreach (ListData _list in Always_Time_Video_List)
            {
                Always_Time_Video_All.Add(new ListData(_list));
            }

            foreach (ListData _list in Impact_Date_Video_List)
            {
                Impact_Date_VideoFile.Add(new ListData(_list));
            }
            foreach (ListData _list in Impact_Time_Video_List)
            {
                Impact_Time_Video_All.Add(new ListData(_list));
            }

            foreach (ListData _list in Manual_Date_Video_List)
            {
                Manual_Date_VideoFile.Add(new ListData(_list));
            }
            foreach (ListData _list in Manual_Time_Video_List)
            {
                Manual_Time_Video_All.Add(new ListData(_list));
            }

            // The staging lists are emptied after copying, so the content moves into the
            // collections; calling CloneList again before they are refilled leaves all six
            // collections empty.
            Always_Date_Video_List.Clear();
            Always_Time_Video_List.Clear();
            Impact_Date_Video_List.Clear();
            Impact_Time_Video_List.Clear();
            Manual_Date_Video_List.Clear();
            Manual_Time_Video_List.Clear();
        }

        public string GetDataFolderPath()
        {
            return m_SelectDataFolder;
        }

        public void SetDataFolderPath(String path)
        {
            m_SelectDataFolder = path;
        }

        /// <summary>
        /// Returns a new List snapshot of the Time_All collection for the kind, or null for any
        /// other VideoType value.
        /// </summary>
        public List<ListData> GetDatesOfType(VideoType videoType)
        {
            switch (videoType)
            {
                case VideoType.Always:
                    return Always_Time_Video_All.ToList();
                case VideoType.Impact:
                    return Impact_Time_Video_All.ToList();
                case VideoType.Manual:
                    return Manual_Time_Video_All.ToList();
            }
            return null;
        }

        /// <summary>
        /// Indexes the Filtered collection of the given kind; a negative or too-large index returns
        /// null, and an unrecognised kind reads the Always collection. It reads through
        /// GetInstance, which returns this same object.
        /// </summary>
        public ListData GetListData(VideoType ListSelect, int PlayFileIndex)
        {
            ListData _data =null;
            SingletonClass instance = SingletonClass.GetInstance();
            if(PlayFileIndex >=0)
            {
                switch(ListSelect)
                {
                    

                    case VideoType.Always:
                        if(instance.Always_Time_Video_Filtered.Count > PlayFileIndex)
                        {
                            _data = instance.Always_Time_Video_Filtered[PlayFileIndex];
                        }
                        break;
                    case VideoType.Impact:
                        if (instance.Impact_Time_Video_Filtered.Count > PlayFileIndex)
                        {
                            _data = instance.Impact_Time_Video_Filtered[PlayFileIndex];
                        }
                        break;
                    case VideoType.Manual:
                        if (instance.Manual_Time_Video_Filtered.Count > PlayFileIndex)
                        {
                            _data = instance.Manual_Time_Video_Filtered[PlayFileIndex];
                        }
                        break;
                    default:
                        if (instance.Always_Time_Video_Filtered.Count > PlayFileIndex)
                        {
                            _data = instance.Always_Time_Video_Filtered[PlayFileIndex];
                        }
                        break;
                }
            }
            return _data;
        }
    }
}
