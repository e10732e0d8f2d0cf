namespace melvania.processing.pslib
{
    //  section (without cr out: 2m12s, 15gb
    //****************************************************
    //  SECTION HEADER (with sync) definition:
    //  SectType (1 byte)      1 - video format
    //  SectSubTyp (1 byte) 
    //			video: (10-90)  1 go pass, 2 - return pass,  N*10 sweeping bunch
    //			atm disp: (101-109),talking bunch, 
    //			other  disp: (110-119), load pattern, whole fr.val, 
    //			            (120-129) shape target; (130-139)  shape of data
    //                      (140-?) ?measurement from DS
    //			            (160-169)  calibration 8 dots and other
    //			atm comm:  (170-199), 
    //			local comm:(200-...) 
    //				200: power of laser, hot points and other as long string
    //  Time (2 dwords)	local time (microsecond), overflows 2035 year, but <0 till 1902
    //  LenSect (1 word)  section lengrh (header+content) in bytes 
    //  CheckSum (1 word)  
    //  If changes due to errors (in buffers) then:
    //	       SectionType->0x1000 ored and CheckSum is actual checksum
    // Repetitive sects marked by 2D01 are ignored

    // **************************
    // video:
    //		RepFreq (1 byte) 
    //		 Restart (1 byte) 
    //		 Cursor   (1 byte)		SImple nums, but -1 at start/end
    //		 TimeShiftRestart (2 dwords)	local time (microsecond)
    //		   Cursor1, CursorN (nums for beginning, ending))
    //      
    //		// Some circasstances we must write the nearest points for go/return
    //       sectType == 1 and nSubsec != 0 - grab video from corresp base
    //      if nSubsec == 0 and RepFreq != 0 - send video nearest to Restart
    //	     if nSubsec != 0 and Cursor1 != Cursor0, by CursorN those video:
    //			are all, if video full sphere
    //			from one mirror for lens measurement
    //******************************
    //		timestamping measurements:
    //    NE+2 vectors of long ints: 
    //		    cur time, 
    //          ray1+go/ret ... rayN+go/ret (+4 canc bits) */
    //******************************
    //	in metadisplay - the 2-word (pulse) or single word (riTimer) */
    //****************************

    // "a" free bytes to the end of frame memory block, length is multiple of 8 */
    //****************

    class SectionTypes
    {
        // Usual section format when capturing video
        public const int R_Comment = 0;
        /// <summary>
        /// Section type codes from the header's SectType byte.
        /// </summary>
        public const int R_Video = 1;
        public const int R_Calib = 3;
        public const int R_Work = 4;
        public const int R_CalibEx = 5;

        public const int R_DispFreq = 10;

        /// <summary>
        /// Format codes; PSUnpackSection takes the format as tag/100 and supports 8, 11 and 12.
        /// </summary>
        public const int R_DispFormat = 100;
        public const int SECT_FORMAT_RAW = 0;        // never used in ats tracking (v7.62)
        public const int SECT_FORMAT_COMPRESSED = 8; // used when track == -1
        public const int SECT_FORMAT_AGGREGATE = 10; // never used in ats tracking
        public const int SECT_FORMAT_MFCPR = 11;      // 16 angles per section (deprecated)
        /// <summary>
        /// The "i" and "l" in the angle count are as given in the format name.
        /// </summary>
        public const int SECT_FORMAT_C5 = 12;        // 15+1i+1l angles per section (current ats tracker)
    }

}
