/*
 * Backs a WPF settings dialog for six recorder options: resolution, quality, impact sensitivity,
 * normal looping, event looping and audio. It stores them as a key-value text file in the folder
 * of a given path. Setting_Reset takes the path, parses the existing file into the six m_ fields,
 * falls back to defaults when parsing fails, and colors each button group to match. The click
 * handlers for each group then recolor that group and update one field. ExecuteButton_Click maps
 * the fields back to names through the string tables and rewrites the whole file in the layout the
 * reader accepts. Saving, cancelling and closing all hide the window rather than destroy it, and
 * IsCancel records whether the user saved.
 */
using System;
using System.Text;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;


namespace Moto_DR_Player
{
    /// <summary>
    /// Setting
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// The position of a name in each table is the value kept in the matching m_ field, the
        /// value of the matching DRVREC_SET_ constant and the number compared with the button Tags.
        /// One index therefore links file text, field and button: "720P" is index 1, and
        /// DRVREC_SET_RESOLUTION_720P is 1.
        /// </summary>
        private string[] DSize = { "1080P", "720P", "VGA" };
        private string[] Grade = { "HIGH", "MED", "LOW" };
        /// <summary>
        /// Impact lists OFF first and then L5 down to L1, so a higher index means a lower level
        /// number. The help text written into the file lists the levels in another order, but that
        /// text is never parsed.
        /// </summary>
        private string[] Impact = { "OFF", "L5", "L4", "L3", "L2", "L1" };
        /// <summary>
        /// Over and OverImpact both put ON at index 0, matching DRVREC_SET_REC_ALWAYS_ON and
        /// DRVREC_SET_REC_IMPACT_ON, so the stored fields index them directly when the file is
        /// written.
        /// </summary>
        private string[] Over = { "ON", "OFF" };
        private string[] OverImpact = { "ON", "OFF" };
        /// <summary>
        /// Audio also puts ON at index 0, matching DRVREC_SET_AUDIO_ON, so m_Voice indexes it
        /// directly.
        /// </summary>
        private string[] Audio = { "ON", "OFF" };

        /// <summary>
        /// Each constant group numbers its options from 0 in the same order as its name table; the
        /// two must stay aligned, or the names written for a field stop matching the button that
        /// shows it.
        /// </summary>
        private const int DRVREC_SET_RESOLUTION_1080P      = 0;
        private const int DRVREC_SET_RESOLUTION_720P       = 1;
        private const int DRVREC_SET_RESOLUTION_VGA        = 2;

        private const int DRVREC_SET_GRADE_HIGH            = 0;
        private const int DRVREC_SET_GRADE_MID             = 1;
        private const int DRVREC_SET_GRADE_LOW             = 2;

        private const int DRVREC_SET_IMPACT_OFF            = 0;
        private const int DRVREC_SET_IMPACT_L5             = 1;
        private const int DRVREC_SET_IMPACT_L4             = 2;
        private const int DRVREC_SET_IMPACT_L3             = 3;
        private const int DRVREC_SET_IMPACT_L2             = 4;
        private const int DRVREC_SET_IMPACT_L1             = 5;

        private const int DRVREC_SET_REC_ALWAYS_ON         = 0;
        private const int DRVREC_SET_REC_ALWAYS_OFF        = 1;

        private const int DRVREC_SET_REC_IMPACT_ON         = 0;
        private const int DRVREC_SET_REC_IMPACT_OFF        = 1;

        private const int DRVREC_SET_AUDIO_ON              = 0;
        private const int DRVREC_SET_AUDIO_OFF             = 1;

        /// <summary>
        /// The current choice of each group, held as an index into its name table. The parser, the
        /// click handlers, SettingUIButtonSet and ExecuteButton_Click all read or write these
        /// fields, and a failed parse resets them to defaults.
        /// </summary>
        private int m_RecSize;
        private int m_Grade;
        private int m_Sensitivity = DRVREC_SET_IMPACT_L3;
        private int m_OverWrite;
        private int m_OverWriteImpact;
        private int m_Voice;

        /// <summary>
        /// Path handed to Setting_Reset; only the part up to its last backslash is used, as the
        /// folder of the settings file. It stays empty until Setting_Reset runs.
        /// </summary>
        private string MyFilePath = "";


        /// <summary>
        /// The defaults set here repeat FenlevelDrrSettingDefaultSetting. Both have to change together.
        /// </summary>
        public SettingWindow()
        {
            // -------------------------------------------------
            // Component initialization
            // -------------------------------------------------
            this.InitializeComponent();

            // -------------------
            // File save directory
            // -------------------
            this.MyFilePath = "";

            // -------------------
            // Default setting
            // -------------------
            m_RecSize          = DRVREC_SET_RESOLUTION_1080P;
            m_Grade            = DRVREC_SET_GRADE_HIGH;
            m_Sensitivity      = DRVREC_SET_IMPACT_L3;
            m_OverWrite        = DRVREC_SET_REC_ALWAYS_ON;
            m_OverWriteImpact  = DRVREC_SET_REC_IMPACT_ON;
            m_Voice            = DRVREC_SET_AUDIO_ON;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // --------
            // No work
            // --------
        }

        //
        //  Get settings file path
        //
        //  Parameter    : none
        //
        //  Return Value : File Path
        //
        //  Other        : none
        //
        private string GetFenlevelDrrSettingFilePath()
        {
            // Everything after the last backslash is cut off and the fixed file name is appended.
            // So "D:\rec\a.mp4" and "D:\rec\" both lead to the folder D:\rec, while "D:\rec"
            // without a trailing backslash leads to D:\.
            string FilePath = this.MyFilePath;
            if (FilePath != null && 0 < FilePath.Length)
            {
                // With no backslash at all, LastIndexOf returns -1, the kept prefix is empty, and
                // the result is just the file name after a leading backslash.
                FilePath = FilePath.Substring(0, (FilePath.LastIndexOf("\\") + 1));
                FilePath += "\\FENLEVEL_DVR_SETTINGS.ini";
            }
            else
            {
                // A null or empty path yields the C:\ folder itself rather than a file;
                // File.Exists is false for a folder, so the reader then reports an error and
                // Setting_Reset applies the defaults.
                FilePath = "C:\\";
            }

            return FilePath;
        }

        //
        //  Settings file read
        //
        //  Parameter    : none
        //
        //  Return Value : false - Normal
        //               : true  - Error
        //
        //  Other        : none
        //
        private bool ReadFenlevelDrrSettingFile()
        {
            // bRet doubles as the loop state: it is false only while the last line handled was a
            // recognised key with a valid value. Every key except RESOLUTION is accepted only in
            // that state, and because bRet starts as true, the first line must be a valid
            // RESOLUTION line.
            bool bRet              = true;                      // Return value
            // One bit per setting, set when its key is parsed: 0x1 resolution, 0x2 quality, 0x4
            // impact, 0x8 normal looping, 0x10 event looping, 0x20 audio. FRAME_RATE has no bit
            // because its value is only checked.
            int  flags             = 0;                         // Each flag at the time of setting file reading

            try
            {
                // File open
                String FilePath = GetFenlevelDrrSettingFilePath();

                // A missing file skips the whole block and bRet keeps its starting true, so the
                // method reports an error and the caller falls back to defaults.
                if (File.Exists(FilePath))
                {
                    Encoding utf8Encoding = Encoding.GetEncoding("UTF-8");
                    StreamReader sr = new StreamReader(FilePath, utf8Encoding);

                    // The loop runs until end of file or a break. A break comes from an unknown
                    // LOOPING_ value or from any line that is not an accepted key, including blank
                    // lines and comment lines.
                    while (!sr.EndOfStream)
                    {
                        // 行ごとの読み込み
                        string line = sr.ReadLine();
                        // Each line is turned back into bytes with the system default encoding and
                        // decoded again as UTF-8; for the plain ASCII keys and values the writer
                        // produces, the text comes out unchanged.
                        byte[] byteArrayText = Encoding.Default.GetBytes(line);
                        //文字コードを変換して格納
                        string diTextContent = Encoding.UTF8.GetString(byteArrayText);

                        // Each key branch demands a length greater than the key plus its trailing
                        // space, so a key with an empty value drops to the final else branch and
                        // stops the reading. Example: "RESOLUTION 720P" gives sData "720P", which
                        // matches DSize index 1, so m_RecSize becomes 1.
                        if (diTextContent.IndexOf("RESOLUTION ") == 0 && diTextContent.Length > 11 )
                        {
                            string sData = diTextContent.Substring(11, (diTextContent.Length - 11));

                            // A value with no match leaves bRet unchanged. On the first line bRet
                            // is still true, so the next key line is refused and reading stops.
                            for (int nSize = 0; nSize < DSize.Count(); nSize++)
                            {
                                if (DSize[nSize] == sData)
                                {
                                    flags |= 0x1;          // Resolution flag ON

                                    m_RecSize = nSize;

                                    bRet = false;
                                    break;
                                }
                            }                                
                        }
                        else if (diTextContent.IndexOf("QUALITY ") == 0 && diTextContent.Length > 8 && bRet == false)
                        {
                            /* Analyze next parameters */
                            bRet = true;

                            // bRet was reset to true just before this, so an unrecognised quality
                            // leaves it true and the next line is refused. "QUALITY MED" gives
                            // index 1, which is DRVREC_SET_GRADE_MID.
                            string sData = diTextContent.Substring(8, (diTextContent.Length - 8));

                            for (int nGrade = 0; nGrade < Grade.Count(); nGrade++)
                            {
                                if (Grade[nGrade] == sData)
                                {
                                    flags |= 0x2;          // Quality flag ON

                                    m_Grade = nGrade;

                                    bRet = false;
                                    break;
                                }
                            }
                        }
                        else if (diTextContent.IndexOf("FRAME_RATE ") == 0 && diTextContent.Length > 11 && bRet == false)
                        {
                            /* Loading and checking only */
                            bRet = true;

                            // Only "27.5fps" lets reading continue. The value is not stored
                            // anywhere, and any other rate leaves bRet true, so the next key line
                            // is refused.
                            string sData = diTextContent.Substring(11, (diTextContent.Length - 11));

                            if ("27.5fps" == sData)
                            {
                                bRet = false;
                            }
                        }
                        else if (diTextContent.IndexOf("IMPACT_LEVEL ") == 0 && diTextContent.Length > 13 && bRet == false)
                        {
                            /* Analyze next parameters */
                            bRet = true;

                            // 13 is the length of "IMPACT_LEVEL ". The Impact table runs OFF, L5
                            // to L1, so "L3" gives index 3, the same as DRVREC_SET_IMPACT_L3 and
                            // the Tag of the L3 button.
                            string sData = diTextContent.Substring(13, (diTextContent.Length - 13));

                            for (int nImpact = 0; nImpact < Impact.Count(); nImpact++)
                            {
                                if (Impact[nImpact] == sData)
                                {
                                    flags |= 0x4;          // Impact flag ON

                                    // m_Sensitivity takes the table index as it is: "OFF" gives 0
                                    // and "L1" gives 5.
                                    m_Sensitivity = nImpact;

                                    bRet = false;
                                    break;
                                }
                            }
                        }
                        else if (diTextContent.IndexOf("AUDIO ") == 0 && diTextContent.Length > 6 && bRet == false)
                        {
                            /* Analyze next parameters */
                            bRet = true;

                            // 6 is the length of "AUDIO "; "AUDIO OFF" gives index 1, which is
                            // DRVREC_SET_AUDIO_OFF.
                            string sData = diTextContent.Substring(6, (diTextContent.Length - 6));

                            for (int nVoice = 0; nVoice < Audio.Count(); nVoice++)
                            {
                                if (Audio[nVoice] == sData)
                                {
                                    flags |= 0x20;          // Audio flag ON

                                    m_Voice = nVoice;

                                    bRet = false;
                                    break;
                                }
                            }
                        }
                        else if (diTextContent.IndexOf("LOOPING_") == 0 && diTextContent.Length > 8 && bRet == false)
                        {
                            /* Analyze next parameters */
                            bRet = true;

                            // Both looping keys share the prefix "LOOPING_", so the text after it
                            // carries both the kind and the value, such as "NORMAL ON" or "EVENT
                            // OFF". It is matched against the four whole strings below, and the
                            // fields are set straight from the constants with no table lookup.
                            string sData = diTextContent.Substring(8, (diTextContent.Length - 8));

                            if (sData == "NORMAL OFF")
                            {
                                /* NORMAL LOOPING OFF */
                                flags |= 0x8;          // Looping flag

                                    m_OverWrite = DRVREC_SET_REC_ALWAYS_OFF;

                                bRet = false;
                            }
                            else if (sData == "NORMAL ON")
                            {
                                /* NORMAL LOOPING ON */
                                flags |= 0x8;          // Looping flag

                                bRet = false;

                                    m_OverWrite = DRVREC_SET_REC_ALWAYS_ON;
                            }
                            else if (sData == "EVENT OFF")
                            {
                                /* EVENT LOOPING OFF */
                                flags |= 0x10;          // Impact Looping flag

                                bRet = false;
                                    m_OverWriteImpact = DRVREC_SET_REC_IMPACT_OFF;
                            }
                            else if (sData == "EVENT ON")
                            {
                                flags |= 0x10;          // Impact Looping flag

                                bRet = false;

                                    m_OverWriteImpact = DRVREC_SET_REC_IMPACT_ON;
                            }
                            else
                            {
                                // Any other text after LOOPING_ ends the reading with bRet true;
                                // the flag check after the loop then decides the result.
                                break;
                            }
                        }
                        else
                        {
                            /* Comment or error line */
                            bRet = true;

                            if (diTextContent.IndexOf( "/*", 0 ) == 0)
                            {
                                bRet = false;
                            }
                            break;
                        }
                    }

                    // Every break in the loop leads here, so the reader is closed whether reading
                    // reached the end of the file or stopped early.
                    sr.Close();

                    /* Set Judgment */
                    if (0x3F == (flags & 0x3F))
                    {
                        // 0x3F is all six bits, so the file is valid only when each of the six
                        // keys was read with a known value, whatever bRet held when the loop
                        // ended.
                        bRet = false;
                    }
                    else
                    {
                        // Any of the six keys missing is an error, also when a comment line
                        // ended the reading as accepted.
                        bRet = true;
                    }
                }


            }
            catch (Exception)
            {
                // Any exception thrown while opening or reading the file counts as an error, and
                // the caller then applies the defaults.
                bRet = true;                // Place exceptions in error
            }

            // Example: if the AUDIO line reads "AUDIO MUTE", bits 0x1, 0x2 and 0x4 are set, and
            // the following LOOPING_NORMAL line is then refused. flags ends as 0x7, not 0x3F, so
            // the method returns true.
            return bRet;
        }

        //
        //  Default settings file setting
        //
        //  Parameter    : none
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void FenlevelDrrSettingDefaultSetting()
        {
            // -------------------
            // Default setting
            // -------------------
            m_RecSize          = DRVREC_SET_RESOLUTION_1080P;
            m_Grade            = DRVREC_SET_GRADE_HIGH;
            m_Sensitivity      = DRVREC_SET_IMPACT_L3;
            m_OverWrite        = DRVREC_SET_REC_ALWAYS_ON;
            m_OverWriteImpact  = DRVREC_SET_REC_IMPACT_ON;
            m_Voice            = DRVREC_SET_AUDIO_ON;
        }

        //
        //  Setting Item Button Display
        //
        //  Parameter    : none
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void SettingUIButtonSet()
        {
            // Each group is colored by comparing its button Tags with the stored field: the match
            // gets black text on green and the rest get white text on blue. This only recolors
            // buttons and never changes a field.
            int ButtonTag = 0;

            // ----------------------------
            // Display items setting button
            // ----------------------------

            // Maximum image size setting button
            foreach (Button item in FindVisualChildren<Button>(Grid_size))
            {
                // Convert.ToInt32 turns a null Tag into 0, the same value as the first option, and
                // throws on a Tag that is not a number.
                ButtonTag = Convert.ToInt32(item.Tag);

                if (ButtonTag == m_RecSize)
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    item.Background = new SolidColorBrush(Color.FromRgb(140, 198, 63));
                }
                else
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    item.Background = new SolidColorBrush(Color.FromRgb(39, 93, 209));
                }
            }

            // Image quality setting button
            foreach (Button item in FindVisualChildren<Button>(Grid_Grade))
            {
                ButtonTag = Convert.ToInt32(item.Tag);

                if (ButtonTag == m_Grade)
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    item.Background = new SolidColorBrush(Color.FromRgb(140, 198, 63));
                }
                else
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    item.Background = new SolidColorBrush(Color.FromRgb(39, 93, 209));
                }
            }

            // Sensitivity setting button
            foreach (Button item in FindVisualChildren<Button>(Grid_Sensitivity))
            {
                // The sensitivity group is compared with m_Sensitivity, so the default value 3
                // lights the button whose Tag is 3.
                ButtonTag = Convert.ToInt32(item.Tag);

                if (ButtonTag == m_Sensitivity)
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    item.Background = new SolidColorBrush(Color.FromRgb(140, 198, 63));
                }
                else
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    item.Background = new SolidColorBrush(Color.FromRgb(39, 93, 209));
                }
            }

            // Overwrite Always button
            foreach (Button item in FindVisualChildren<Button>(Grid_OverWrite))
            {
                ButtonTag = Convert.ToInt32(item.Tag);

                // In both looping groups, Tag 0 matches the ON value and Tag 1 the OFF value, as
                // the field values are defined.
                if (ButtonTag == m_OverWrite)
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    item.Background = new SolidColorBrush(Color.FromRgb(140, 198, 63));
                }
                else
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    item.Background = new SolidColorBrush(Color.FromRgb(39, 93, 209));
                }
            }

            // Overwrite an OverWrite Impact button
            foreach (Button item in FindVisualChildren<Button>(Grid_Impact))
            {
                ButtonTag = Convert.ToInt32(item.Tag);

                if (ButtonTag == m_OverWriteImpact)
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    item.Background = new SolidColorBrush(Color.FromRgb(140, 198, 63));
                }
                else
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    item.Background = new SolidColorBrush(Color.FromRgb(39, 93, 209));
                }
            }

            // Voice button
            foreach (Button item in FindVisualChildren<Button>(Grid_Voice))
            {
                ButtonTag = Convert.ToInt32(item.Tag);

                // The audio group follows the same rule, comparing its Tags with m_Voice.
                if (ButtonTag == m_Voice)
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    item.Background = new SolidColorBrush(Color.FromRgb(140, 198, 63));
                }
                else
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    item.Background = new SolidColorBrush(Color.FromRgb(39, 93, 209));
                }
            }
        }

        //
        //  Execute button click event processing
        //
        //  Parameter    : sender: event source
        //               : e:
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void ExecuteButton_Click(object sender, RoutedEventArgs e)
        {
            // Each string stays empty unless a button in its group carries the stored value. An
            // empty value is written as the bare key, which the reader refuses, so such a file
            // would load as defaults next time.
            string RecSize   = "";
            // Grade and Impact are local strings here that hide the name tables of the same name,
            // which is why those tables are reached through this.
            string Grade     = "";
            string Impact    = "";
            string OverWrite = "";
            string OverWriteImpact = "";
            string Voice     = "";

            // -------------------------
            // Check settings
            // -------------------------

            // Recording size
            foreach (Button item in FindVisualChildren<Button>(Grid_size))
            {
                // The Tag is only compared with m_RecSize and then used as the index, so the
                // result equals DSize[m_RecSize] whenever a matching button exists.
                int nRecSize = Convert.ToInt32(item.Tag);

                if (nRecSize == m_RecSize)
                {
                    RecSize = DSize[nRecSize];
                    break;
                }
            }

            // Recording quality
            foreach (Button item in FindVisualChildren<Button>(Grid_Grade))
            {
                int nGrade = Convert.ToInt32(item.Tag);

                if (nGrade == m_Grade)
                {
                    Grade = this.Grade[nGrade];
                    break;
                }
            }

            // Sensitivity
            foreach (Button item in FindVisualChildren<Button>(Grid_Sensitivity))
            {
                int nImpact = Convert.ToInt32(item.Tag);

                if (nImpact == m_Sensitivity)
                {
                    Impact = this.Impact[nImpact];
                    break;
                }
            }

            // OverWrite
            foreach (Button item in FindVisualChildren<Button>(Grid_OverWrite))
            {
                int nOver = Convert.ToInt32(item.Tag);

                if (nOver == m_OverWrite)
                {
                    OverWrite = this.Over[nOver];
                    break;
                }
            }

            // OverWrite Impact
            foreach (Button item in FindVisualChildren<Button>(Grid_Impact))
            {
                int nOverImpact = Convert.ToInt32(item.Tag);

                if (nOverImpact == m_OverWriteImpact)
                {
                    OverWriteImpact = this.OverImpact[nOverImpact];
                    break;
                }
            }

            // Voice
            foreach (Button item in FindVisualChildren<Button>(Grid_Voice))
            {
                int nVoice = Convert.ToInt32(item.Tag);

                if (nVoice == m_Voice)
                {
                    Voice = this.Audio[nVoice];
                    break;
                }
            }

            // --------------------
            // Create setting file
            // --------------------
            try
            {
                // File open
                String FilePath = GetFenlevelDrrSettingFilePath();

                // Lines end in CR LF written as raw bytes; ReadLine on the reading side accepts
                // this ending.
                Byte[] CRLF = new Byte[2] { 0x0D, 0x0A };

                // -------------------
                // File create
                // -------------------
                FileStream   fileStream = new FileStream(FilePath, FileMode.Create);
                // FileMode.Create replaces any existing file, so the whole file is rebuilt from
                // the fields on each save. BinaryWriter.Write of a byte array writes only those
                // bytes, with no length prefix, and Encoding.UTF8.GetBytes adds no byte order
                // mark, so the file is plain text.
                BinaryWriter binaryWriter = new BinaryWriter(fileStream);

                // The lines are written in the order ReadFenlevelDrrSettingFile requires: RESOLUTION,
                // QUALITY, FRAME_RATE, IMPACT_LEVEL, AUDIO, LOOPING_NORMAL, LOOPING_EVENT.
                // Changing the order makes the file read back as invalid. Each key and value are
                // separated by one space, which the fixed Substring offsets in the reader depend
                // on.
                Byte[] writeText = Encoding.UTF8.GetBytes("RESOLUTION ");
                binaryWriter.Write(writeText);
                writeText = Encoding.UTF8.GetBytes(RecSize);
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);

                writeText = Encoding.UTF8.GetBytes("QUALITY ");
                binaryWriter.Write(writeText);
                writeText = Encoding.UTF8.GetBytes(Grade);
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);

                writeText = Encoding.UTF8.GetBytes("FRAME_RATE ");
                binaryWriter.Write(writeText);
                // The dialog has no frame-rate setting; the only value the reader accepts is
                // written every time.
                writeText = Encoding.UTF8.GetBytes("27.5fps");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);

                writeText = Encoding.UTF8.GetBytes("IMPACT_LEVEL ");
                binaryWriter.Write(writeText);
                writeText = Encoding.UTF8.GetBytes(Impact);
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);

                writeText = Encoding.UTF8.GetBytes("AUDIO ");
                binaryWriter.Write(writeText);
                writeText = Encoding.UTF8.GetBytes(Voice);
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);

                writeText = Encoding.UTF8.GetBytes("LOOPING_NORMAL ");
                binaryWriter.Write(writeText);
                writeText = Encoding.UTF8.GetBytes(OverWrite);
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);

                writeText = Encoding.UTF8.GetBytes("LOOPING_EVENT ");
                binaryWriter.Write(writeText);
                writeText = Encoding.UTF8.GetBytes(OverWriteImpact);
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                // The second CR LF leaves a blank line, which is where the reader stops, so
                // everything written below it is a note for anyone editing the file by hand.
                binaryWriter.Write(CRLF);

                writeText = Encoding.UTF8.GetBytes("/*");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("Moto DR Player settings");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                binaryWriter.Write(CRLF);

                writeText = Encoding.UTF8.GetBytes("RESOLUTION");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("parameter patterns: 1080P, 720P, VGA");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("default parameter is 1080P");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("QUALITY</name>");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("parameter patterns: HIGH, MED, LOW");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("default parameter is HIGH");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("FRAME_RATE");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("parameter patterns: 27.5fps, 13.5fps");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("default parameter is 27.5");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("IMPACT_LEVEL");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("parameter patterns: OFF, L1, L2, L3, L4, L5");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("default parameter is L3");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("AUDIO");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("parameter patterns: OFF, ON");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("default parameter is ON");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("LOOPING_NORMAL");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("parameter patterns: OFF, ON");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("default parameter is ON");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("LOOPING_EVENT");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("parameter patterns: OFF, ON");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                writeText = Encoding.UTF8.GetBytes("default parameter is ON");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);

                writeText = Encoding.UTF8.GetBytes("*/");
                binaryWriter.Write(writeText);
                binaryWriter.Write(CRLF);
                //ファイルに対して書き出しをおこ
                binaryWriter.Flush();
                // Flushing the writer pushes its buffered bytes to the stream, and flushing the
                // stream writes them to the file before both are closed.
                fileStream.Flush();

                binaryWriter.Close();
                fileStream.Close();
            }
            catch (Exception ex)
            {
                // A failed write is reported and the window stays open, so the choices are kept.
                MessageBox.Show(this, ex.Message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // ----------------------------
            // Completion of setting process
            // ----------------------------
            this.IsCancel = false;    // Complete button pressed flag OFF
            // Hiding keeps this instance and its fields alive, so it can be shown again; IsCancel,
            // set to false just above, marks that the save succeeded.
            this.Visibility = Visibility.Hidden;
        }

        //
        //  Cancel button click event processing
        //
        //  Parameter    : sender: event source
        //               : e:
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            // -------------------------
            // Close setting box
            // -------------------------
            this.IsCancel = true;
            // Cancel neither writes the file nor resets the fields, so choices clicked in the
            // dialog stay in the fields until the next Setting_Reset reloads the file.
            this.Visibility = Visibility.Hidden;
        }

       //
        //  Setting screen setting reset
        //
        //  Parameter    : Folder Path
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        public void Setting_Reset(String dataFolderPath)
        {
            // -------------------------------------
            // Load the current setting file
            // -------------------------------------
            this.MyFilePath = dataFolderPath;

            // MyFilePath is set first because both this read and any later save find the file
            // through it. A true result means the file is missing, unreadable or incomplete, and
            // all six fields are then replaced, so values already taken from a partly read file
            // are dropped.
            if (ReadFenlevelDrrSettingFile() == true)
            {
                // Apply default settings
                FenlevelDrrSettingDefaultSetting();
            }

            // The buttons are recolored only after the fields are final, so they show either the
            // loaded values or the defaults.
            SettingUIButtonSet();
        }

        //
        //  Window close process
        //
        //  Parameter    : sender: event source
        //               : e:
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // -------------------------
            // Close setting box
            // -------------------------
            this.IsCancel = true;
            this.Visibility = Visibility.Hidden;
            // Setting e.Cancel stops the close, so the window is only hidden and the same
            // instance, with its fields, can be shown again; leaving this way counts as cancel.
            e.Cancel = true;
        }

        //
        //  Window state change process
        //
        //  Parameter    : sender: event source
        //               : e:
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void Window_StateChanged(object sender, EventArgs e)
        {
            // no processing
        }

        //
        //  Windows Cancel Displayed
        //
        // Add Cancel Return Flag (bool)
        public bool IsCancel
        {
            // IsCancel is stored as a dependency property and holds its default false until set,
            // the same value a successful save leaves.
            get { return (bool)GetValue(IsCancelProperty); }
            set { SetValue(IsCancelProperty, value); }
        }

        // Handling the change of properties
        // Define dependency properties
        // IsCancel: Name of dependency property
        // bool: Variable type
        // SettingWindow: Owner of the property
        // PropertyMetadata: Specify the default value (false) and change handler of this property
        public static readonly DependencyProperty IsCancelProperty =
            DependencyProperty.Register(nameof(IsCancel), typeof(bool), typeof(SettingWindow),
            new PropertyMetadata(false, OnIsCancelChanged));

        /// <summary>
        /// Registered as the change callback for IsCancel; it does nothing, so setting the property
        /// has no effect beyond storing the value.
        /// </summary>
        private static void OnIsCancelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // No handling
        }

        //
        //  Image size setting button event handling
        //
        //  Parameter    : sender: Event source
        //               : e:
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void SizeButton_Click(object sender, RoutedEventArgs e)
        {
            int nTagNo = 0;
            bool bFlag = false;

            // nSelectNo is the clicked button's Tag. The loop recolors Grid_size and sets bFlag
            // when any button there carries the same Tag; without such a button, the field is left
            // alone.
            int nSelectNo = Convert.ToInt32(((Button)sender).Tag);

            // Tag
            foreach (Button item in FindVisualChildren<Button>(Grid_size))
            {
                nTagNo = Convert.ToInt32(item.Tag);

                if (nSelectNo == nTagNo)
                {
                    bFlag = true;
                    item.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    item.Background = new SolidColorBrush(Color.FromRgb(140, 198, 63));
                }
                else
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(250, 250, 250));
                    item.Background = new SolidColorBrush(Color.FromRgb(39, 93, 209));
                }
            }

            if (bFlag == true)
            {
                // Tags 0 and 1 map to 1080P and 720P; any other Tag, whether negative or above 2,
                // falls to VGA.
                switch (nSelectNo)
                {
                    case 0 :
                        m_RecSize = DRVREC_SET_RESOLUTION_1080P;
                        break;
                   case 1 :
                        m_RecSize = DRVREC_SET_RESOLUTION_720P;
                        break;
                    default :
                        m_RecSize = DRVREC_SET_RESOLUTION_VGA;
                        break;
                }
            }
        }

        //
        //  Image quality button event handling
        //
        //  Parameter    : sender: Event source
        //               : e:
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void GradeButton_Click(object sender, RoutedEventArgs e)
        {
            int nTagNo = 0;
            bool bFlag = false;

            int nSelectNo = Convert.ToInt32(((Button)sender).Tag);

            // Tag
            foreach (Button item in FindVisualChildren<Button>(Grid_Grade))
            {
                nTagNo = Convert.ToInt32(item.Tag);

                if (nSelectNo == nTagNo)
                {
                    bFlag = true;
                    item.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    item.Background = new SolidColorBrush(Color.FromRgb(140, 198, 63));
                }
                else
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(250, 250, 250));
                    item.Background = new SolidColorBrush(Color.FromRgb(39, 93, 209));
                }
            }

            if (bFlag == true)
            {
                // Same mapping for quality: Tag 0 is HIGH, 1 is MED, and any other value is LOW.
                switch (nSelectNo)
                {
                    case 0 :
                        m_Grade = DRVREC_SET_GRADE_HIGH;
                        break;
                   case 1 :
                        m_Grade = DRVREC_SET_GRADE_MID;
                        break;
                    default :
                        m_Grade = DRVREC_SET_GRADE_LOW;
                        break;
                }
            }
        }

        //
        //  Sensitivity button event handling
        //
        //  Parameter    : sender: Event source
        //               : e:
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void SensitivityButton_Click(object sender, RoutedEventArgs e)
        {
            int nTagNo = 0;
            bool bFlag = false;

            int nSelectNo = Convert.ToInt32(((Button)sender).Tag);

            // Tag
            foreach (Button item in FindVisualChildren<Button>(Grid_Sensitivity))
            {
                nTagNo = Convert.ToInt32(item.Tag);

                if (nSelectNo == nTagNo)
                {
                    bFlag = true;
                    item.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    item.Background = new SolidColorBrush(Color.FromRgb(140, 198, 63));
                }
                else
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(250, 250, 250));
                    item.Background = new SolidColorBrush(Color.FromRgb(39, 93, 209));
                }
            }

            if (bFlag == true)
            {
                // Tags 0 to 4 map one to one onto OFF and L5 to L2; 5 and every other value give
                // L1, so Tag 4 is L2 and Tag 7 would be L1.
                switch (nSelectNo)
                {
                    case 0 :
                        m_Sensitivity = DRVREC_SET_IMPACT_OFF;
                        break;
                   case 1 :
                        m_Sensitivity = DRVREC_SET_IMPACT_L5;
                        break;
                    case 2 :
                        m_Sensitivity = DRVREC_SET_IMPACT_L4;
                        break;
                    case 3 :
                        m_Sensitivity = DRVREC_SET_IMPACT_L3;
                        break;
                    case 4 :
                        m_Sensitivity = DRVREC_SET_IMPACT_L2;
                        break;
                    default :
                        m_Sensitivity = DRVREC_SET_IMPACT_L1;
                        break;
                }
            }
        }

        //
        //  OverWrite Always button event handling
        //
        //  Parameter    : sender: Event source
        //               : e:
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void OverWriteAlwaysButton_Click(object sender, RoutedEventArgs e)
        {
            int nTagNo = 0;
            bool bFlag = false;

            int nSelectNo = Convert.ToInt32(((Button)sender).Tag);

            // Tag
            foreach (Button item in FindVisualChildren<Button>(Grid_OverWrite))
            {
                nTagNo = Convert.ToInt32(item.Tag);

                if (nSelectNo == nTagNo)
                {
                    bFlag = true;
                    item.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    item.Background = new SolidColorBrush(Color.FromRgb(140, 198, 63));
                }
                else
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(250, 250, 250));
                    item.Background = new SolidColorBrush(Color.FromRgb(39, 93, 209));
                }
            }

            if (bFlag == true)
            {
                // Only Tag 0 turns normal looping on; every other Tag turns it off.
                if (nSelectNo == 0)
                {
                    m_OverWrite = DRVREC_SET_REC_ALWAYS_ON;
                }
                else
                {
                    m_OverWrite = DRVREC_SET_REC_ALWAYS_OFF;
                }
            }
        }

        //
        //  OverWrite Impact Button event handling
        //
        //  Parameter    : sender: Event source
        //               : e:
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void OverWriteImpactButton_Click(object sender, RoutedEventArgs e)
        {
            int nTagNo = 0;
            bool bFlag = false;

            int nSelectNo = Convert.ToInt32(((Button)sender).Tag);

            // Tag
            foreach (Button item in FindVisualChildren<Button>(Grid_Impact))
            {
                nTagNo = Convert.ToInt32(item.Tag);

                if (nSelectNo == nTagNo)
                {
                    bFlag = true;
                    item.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    item.Background = new SolidColorBrush(Color.FromRgb(140, 198, 63));
                }
                else
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(250, 250, 250));
                    item.Background = new SolidColorBrush(Color.FromRgb(39, 93, 209));
                }
            }

            if (bFlag == true)
            {
                // Only Tag 0 turns event looping on; every other Tag turns it off.
                if (nSelectNo == 0)
                {
                    m_OverWriteImpact = DRVREC_SET_REC_IMPACT_ON;
                }
                else
                {
                    m_OverWriteImpact = DRVREC_SET_REC_IMPACT_OFF;
                }
            }
        }

        //
        // Voice button event handling
        //
        //  Parameter    : sender: Event source
        //               : e:
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void VoiceButton_Click(object sender, RoutedEventArgs e)
        {
            int nTagNo = 0;
            bool bFlag = false;

            int nSelectNo = Convert.ToInt32(((Button)sender).Tag);

            // Tag
            foreach (Button item in FindVisualChildren<Button>(Grid_Voice))
            {
                nTagNo = Convert.ToInt32(item.Tag);

                if (nSelectNo == nTagNo)
                {
                    bFlag = true;
                    item.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                    item.Background = new SolidColorBrush(Color.FromRgb(140, 198, 63));
                }
                else
                {
                    item.Foreground = new SolidColorBrush(Color.FromRgb(250, 250, 250));
                    item.Background = new SolidColorBrush(Color.FromRgb(39, 93, 209));
                }
            }

            if (bFlag == true)
            {
                // Only Tag 0 turns audio on; every other Tag turns it off.
                if (nSelectNo == 0)
                {
                    m_Voice = DRVREC_SET_AUDIO_ON;
                }
                else
                {
                    m_Voice = DRVREC_SET_AUDIO_OFF;
                }
            }
        }

        //
        // Acquire child objects of visual tree
        //
        // Parameter	: depObj  Parent object (parent control) of child object
        // Return Value	: IEnumerable<T>
        //
        // Get child object brother
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // A null parent yields nothing. The walk is depth first: each child comes before its
            // own descendants, and siblings come in index order.
            if (depObj != null)
            {

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // The recursion also continues below a matching element, so visual children
                    // inside a found element are searched and returned too.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }

        }

        //
        //  Window close command availability
        //
        //  Parameter    : sender: Event source
        //               : e:
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // ----
            // Always OK
            // ----
            e.CanExecute = true;
        }

        //
        //  Execute window close command
        //
        //  Parameter    : sender: Event source
        //               : e:
        //
        //  Return Value : none
        //
        //  Other        : none
        //
        private void CommandBinding_Executed_Close(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // -------------
            // Close window
            // ------------
            SystemCommands.CloseWindow(this);
        }
    }
}
