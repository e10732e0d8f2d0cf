/*
 * Named codes. The R_ kind values match the last tag digit MFC3DFile tests, including 4 and 5.
 * R_DispFreq and R_DispFormat equal its divisors 10 and 100, and the SECT_ constants are format
 * codes.
 */
namespace melvania.processing.mflib.readc3d {
    public class SectionTypes {
        public const int R_Comment = 0;
        public const int R_Video = 1;
        public const int R_Calib = 3;
        public const int R_Work = 4;
        public const int R_CalibEx = 5;

        public const int R_DispFreq = 10;
        public const int R_DispFormat = 100;

        public const int SECT_FORMAT_RAW = 0;
        public const int SECT_FORMAT_COMPRESSED = 8;
        public const int SECT_FORMAT_AGGREGATE = 10;
        public const int SECT_FORMAT_MFCPR = 11;
        public const int SECT_FORMAT_C5 = 12;
    }


}
