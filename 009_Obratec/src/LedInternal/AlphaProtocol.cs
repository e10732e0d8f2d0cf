/*
 * Encodes the Alpha sign protocol: a table maps command and option names to single bytes, a header
 * template carries the sign address, and a small pool hands out file labels. Senders call Header
 * for a copy of the template, append Code results for each name and close with End, so the
 * template stays unchanged between packets. Setting Address rewrites the two address bytes in the
 * template, so packets built afterwards target that sign. GetFreeLabel and FreeLabel share a
 * search pointer and one free flag per label, handing labels out round-robin until none is left.
 */
namespace LedInternal
{
    using System;
    using System.Collections;
    using System.Text;

    public class AlphaProtocol : ILedProtocol
    {
        private String myName;
        /// <summary>
        /// Name-to-value table filled once in the constructor; Code converts the boxed int it finds
        /// to a byte.
        /// </summary>
        private Hashtable myProtocolTable;
        private int mySignAddress;
        /// <summary>
        /// Index where GetFreeLabel starts its next search; it only moves forward and wraps to 0.
        /// </summary>
        private int myFreePointer;
        private ArrayList myHeader;
        /// <summary>
        /// myFileLabels and myFreeLabels are parallel by index: a true flag marks the label at the
        /// same index as free to hand out.
        /// </summary>
        private byte[] myFileLabels;
        private Boolean[] myFreeLabels;

        public AlphaProtocol(Int32 Ledaddress)
        {  
            myName = "Alpha";
            
            // Room for 250 entries, enough for the names added below without growing.
            myProtocolTable = new Hashtable(250);

            myHeader = new ArrayList();

            myFileLabels = new Byte[] {
              (byte)' ',(byte)'!',(byte)'"',(byte)'#',(byte)'$',(byte)'%',(byte)'&',(byte)'\'',(byte)'(',(byte)')',(byte)'*',(byte)'+',(byte)',',(byte)'-',(byte)'.',(byte)'/',
              (byte)'6',(byte)'7',(byte)'8',(byte)'9',(byte)':',(byte)';',(byte)'<',(byte)'=',(byte)'>',(byte)'?',(byte)'@',(byte)'B',(byte)'C',(byte)'D',(byte)'E',(byte)'F',
              (byte)'G',(byte)'H',(byte)'I',(byte)'J',(byte)'K',(byte)'L',(byte)'M',(byte)'N',(byte)'O',(byte)'P',(byte)'Q',(byte)'R',(byte)'S',(byte)'T',(byte)'U',(byte)'V',
              (byte)'W',(byte)'X',(byte)'Y',(byte)'Z',(byte)'[',(byte)'\\',(byte)']',(byte)'^',(byte)'_',
              (byte)'`',(byte)'a',(byte)'b',(byte)'c',(byte)'d',(byte)'e',(byte)'f',(byte)'g',(byte)'h',(byte)'i',(byte)'j',(byte)'k',(byte)'l',(byte)'m',
              (byte)'n',(byte)'o',(byte)'p',(byte)'q',(byte)'r',(byte)'s',(byte)'t',(byte)'u',(byte)'v',(byte)'w',(byte)'x',(byte)'y',(byte)'z',(byte)'{',
              (byte)'|',(byte)'}',(byte)'~',(byte)0x7f};
            
            myFreeLabels = new Boolean[] { 
              true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, 
              true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, 
              true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, 
              true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, 
              true};

            myFreePointer = 0;

            // Hashtable.Add throws on a repeated key, so each name may appear only once; values
            // may repeat, since several names share a byte.
            myProtocolTable.Add("ALLSIGNS",90);
            myProtocolTable.Add("VERIFYALL",33);
            myProtocolTable.Add("RESPONSE",(int)'0');
            myProtocolTable.Add("CLOCK",34);
            myProtocolTable.Add("ALPHASIGN",35);
            myProtocolTable.Add("ALPHAFULLMATRIX",36);
            myProtocolTable.Add("ALPHACHARMATRIX",37);
            myProtocolTable.Add("ALPHALINEMATRIX",38);
            myProtocolTable.Add("ONELINESIGN",(int)'1');
            myProtocolTable.Add("TWOLINESIGN",(int)'2');
            myProtocolTable.Add("S430i",(int)'C');
            myProtocolTable.Add("S440i",(int)'D');
            myProtocolTable.Add("S450i",(int)'E');
            myProtocolTable.Add("S790i",(int)'U');
            myProtocolTable.Add("SBetaBridge",(int)'^');
            myProtocolTable.Add("S4120C",(int)'a');
            myProtocolTable.Add("S4160C",(int)'b');
            myProtocolTable.Add("S4200C",(int)'c');
            myProtocolTable.Add("S4240C",(int)'d');
            myProtocolTable.Add("S215",(int)'e');
            myProtocolTable.Add("S215C",(int)'f');
            myProtocolTable.Add("S4120R",(int)'g');
            myProtocolTable.Add("S4160R",(int)'h');
            myProtocolTable.Add("S4200R",(int)'i');
            myProtocolTable.Add("S4240R",(int)'j');
            myProtocolTable.Add("S300",(int)'k');
            myProtocolTable.Add("S7000",(int)'l');
            myProtocolTable.Add("MEMORYCONF",(int)'z');
            myProtocolTable.Add("WriteText",(int)'A');
            myProtocolTable.Add("ReadText",(int)'B');
            myProtocolTable.Add("WriteSpecial",(int)'E');
            myProtocolTable.Add("ReadSpecial",(int)'F');
            myProtocolTable.Add("WriteString",(int)'G');
            myProtocolTable.Add("ReadString",(int)'H');
            myProtocolTable.Add("WritePict",(int)'I');
            myProtocolTable.Add("ReadPict",(int)'J');
            myProtocolTable.Add("WriteAPict",(int)'M');
            myProtocolTable.Add("ReadAPict",(int)'N');
            myProtocolTable.Add("WriteABulleting",(int)'O');
            myProtocolTable.Add("SetMode",0x1B);
            myProtocolTable.Add("SetTimeOfDate",(int)' ');
            myProtocolTable.Add("SetMemoryConfig",(int)'$');
            myProtocolTable.Add("SetWeekDay",(int)'&');
            myProtocolTable.Add("SetTimeFormat",(int)'\'');
            myProtocolTable.Add("SetRunTimeTable",(int)')');
            myProtocolTable.Add("SetRunSequence",(int)'.');
            myProtocolTable.Add("SetDimingTimes",(int)'/');
            myProtocolTable.Add("SetRunDayTable",(int)'2');
            myProtocolTable.Add("SetDate",(int)';');
            myProtocolTable.Add("SetCounter",(int)'5');
            myProtocolTable.Add("SetSerialAddress",(int)'7');
            myProtocolTable.Add("SetDotPictureConfig",(int)'8');
            myProtocolTable.Add("SetTempOffset",(int)'T');
            myProtocolTable.Add("SetColor",0x1c);
            myProtocolTable.Add("SetCharacterHeight",0x1a);
            myProtocolTable.Add("ShowTimeOfDate",0x13);
            myProtocolTable.Add("ShowDate",0x0b);
            myProtocolTable.Add("ReadTimeOfDay",(int)' ');
            myProtocolTable.Add("ReadSpeakerStatus",(int)'!');
            myProtocolTable.Add("ReadMemorySize",(int)'#');
            myProtocolTable.Add("ReadMemoryConfig",(int)'$');
            myProtocolTable.Add("ReadDayOfWeek",(int)'&');
            myProtocolTable.Add("ReadTimeFormat",(int)'\'');
            myProtocolTable.Add("ReadDate",(int)';');
            myProtocolTable.Add("NetworkQuery",(int)'-');
            myProtocolTable.Add("Speaker",(int)'!');
            myProtocolTable.Add("SpeakerTone",(int)'(');
            myProtocolTable.Add("SoftReset",(int)',');
            myProtocolTable.Add("ClearErrorStatus",(int)'4');
            myProtocolTable.Add("AppendDotsPictFileConf",(int)'9');
            myProtocolTable.Add("CallString",0x10);
            myProtocolTable.Add("CallDate",0x0b);
            myProtocolTable.Add("CallTime",0x13);
            myProtocolTable.Add("CallPicture",0x14);
            myProtocolTable.Add("WELCOME",(int)'8');
            myProtocolTable.Add("SLOTMACHINE",(int)'9');
            myProtocolTable.Add("THANKYOU",(int)'S');
            myProtocolTable.Add("NOSMOKING",(int)'U');
            myProtocolTable.Add("NODRINK",(int)'V');
            myProtocolTable.Add("ANIMAL",(int)'W');
            myProtocolTable.Add("FIREWORKS",(int)'X');
            myProtocolTable.Add("TURBOCAR",(int)'Y');
            myProtocolTable.Add("BOMB",(int)'Z');
            myProtocolTable.Add("Sunday",(int)'1');
            myProtocolTable.Add("Monday",(int)'2');
            myProtocolTable.Add("Tuesday",(int)'3');
            myProtocolTable.Add("Wednesday",(int)'4');
            myProtocolTable.Add("Thursday",(int)'5');
            myProtocolTable.Add("Friday",(int)'6');
            myProtocolTable.Add("Saturday",(int)'7');
            myProtocolTable.Add("DayOfWeek",(int)'9');
            myProtocolTable.Add("MM/DD/YY",(int)'0');
            myProtocolTable.Add("DD/MM/YY",(int)'1');
            myProtocolTable.Add("MM-DD-YY",(int)'2');
            myProtocolTable.Add("DD-MM-YY",(int)'3');
            myProtocolTable.Add("MM.DD.YY",(int)'4');
            myProtocolTable.Add("DD.MM.YY",(int)'5');
            myProtocolTable.Add("MM DD YY",(int)'6');
            myProtocolTable.Add("DD MM YY",(int)'7');
            myProtocolTable.Add("MM DD YYYY",(int)'8');
            myProtocolTable.Add("Rotate",(int)'a');
            myProtocolTable.Add("Hold",(int)'b');
            myProtocolTable.Add("Flash",(int)'c');
            myProtocolTable.Add("RollUp",(int)'e');
            myProtocolTable.Add("RollDown",(int)'f');
            myProtocolTable.Add("RollLeft",(int)'g');
            myProtocolTable.Add("RollRight",(int)'h');
            myProtocolTable.Add("WipeUp",(int)'i');
            myProtocolTable.Add("WipeDown",(int)'j');
            myProtocolTable.Add("WipeLeft",(int)'k');
            myProtocolTable.Add("WipeRight",(int)'l');
            myProtocolTable.Add("Scroll",(int)'m');
            myProtocolTable.Add("AutoMode",(int)'o');
            myProtocolTable.Add("RollIn",(int)'p');
            myProtocolTable.Add("RollOut",(int)'q');
            myProtocolTable.Add("WipeIn",(int)'r');
            myProtocolTable.Add("WipeOut",(int)'s');
            myProtocolTable.Add("Compressed",(int)'t');
            myProtocolTable.Add("Special",(int)'n');
            myProtocolTable.Add("Twinkle",(int)'0');
            myProtocolTable.Add("Sparkle",(int)'1');
            myProtocolTable.Add("Snow",(int)'2');
            myProtocolTable.Add("Interlock",(int)'3');
            myProtocolTable.Add("Switch",(int)'4');
            myProtocolTable.Add("Slide",(int)'5');
            myProtocolTable.Add("Spray",(int)'6');
            myProtocolTable.Add("StartBurst",(int)'7');
            myProtocolTable.Add("PriorityText",(int)'0');
            myProtocolTable.Add("DefaultText",(int)'A');
            myProtocolTable.Add("TargetFile1",(int)'1');
            myProtocolTable.Add("TargetFile2",(int)'2');
            myProtocolTable.Add("TargetFile3",(int)'3');
            myProtocolTable.Add("TargetFile4",(int)'4');
            myProtocolTable.Add("TargetFile5",(int)'5');
            myProtocolTable.Add("TextFile",(int)'A');
            myProtocolTable.Add("StringFile",(int)'B');
            myProtocolTable.Add("DotPicture",(int)'C');
            myProtocolTable.Add("NULL",0);
            myProtocolTable.Add("SOH",0x01);
            myProtocolTable.Add("STX",0x02);
            myProtocolTable.Add("EOT",0x04);
            myProtocolTable.Add("ETX",0x03);
            myProtocolTable.Add("EXCEPTION",93);
            myProtocolTable.Add("ESC",0x1B);
            myProtocolTable.Add("FiveHigh",(int)'1');
            myProtocolTable.Add("SevenHigh",(int)'3');
            myProtocolTable.Add("TenHigh",(int)'6');
            myProtocolTable.Add("FullHeight",(int)'9');
            myProtocolTable.Add("Unlocked",(int)'U');
            myProtocolTable.Add("Locked",(int)'L');
            myProtocolTable.Add("Red",(int)'1');
            myProtocolTable.Add("Green",(int)'2');
            myProtocolTable.Add("Amber",(int)'3');
            myProtocolTable.Add("DimRed",(int)'4');
            myProtocolTable.Add("DimGreen",(int)'5');
            myProtocolTable.Add("Brown",(int)'6');
            myProtocolTable.Add("Orange",(int)'7');
            myProtocolTable.Add("Yellow",(int)'8');
            myProtocolTable.Add("Rainbow1",(int)'9');
            myProtocolTable.Add("Rainbow2",(int)'A');
            myProtocolTable.Add("Mix",(int)'B');
            myProtocolTable.Add("Auto",(int)'C');
            myProtocolTable.Add("Middle",(int)' ');
            myProtocolTable.Add("Top",(int)'"');
            myProtocolTable.Add("Bottom",(int)'&');
            myProtocolTable.Add("Fill",(int)'0');
            myProtocolTable.Add("AllDay",0xfd);
            myProtocolTable.Add("Never",0xfe);
            myProtocolTable.Add("Always",0xff);
            myProtocolTable.Add("C1",(int)'I');
            myProtocolTable.Add("C2",(int)'P');
            myProtocolTable.Add("C3",(int)'Q');
            myProtocolTable.Add("C4",(int)'R');
            myProtocolTable.Add("C5",(int)'S');
            myProtocolTable.Add("Standard",(int)'S');
            myProtocolTable.Add("Military",(int)'M');
            myProtocolTable.Add("EnableSpeaker",96);
            myProtocolTable.Add("DisableSpeaker",140);

            // The header is 20 zero bytes followed by four more at indices 20 to 23; the last two
            // are overwritten by the Address setter.
            for (int i = 0; i < 20; i++) 
                myHeader.Add((byte)0);

            myHeader.Add((byte)0x01);
            myHeader.Add((byte)'Z');
            myHeader.Add((byte)0x00);
            myHeader.Add((byte)0x00);
            // Must come after the header is built, since the setter writes into indices 22 and 23.
            this.Address = Ledaddress;
        }

        public int Address
        {
            get { return mySignAddress; }
            set
            {
                mySignAddress = value;
                // The address is written as uppercase hex padded to two ASCII digits, one byte per
                // digit: 10 becomes "0A" and 255 becomes "FF".
                String HexAddress = String.Format("{0:X}", mySignAddress);
                HexAddress = HexAddress.PadLeft(2,'0');
                System.Text.ASCIIEncoding encoder = new System.Text.ASCIIEncoding();
                byte[] hexcode = encoder.GetBytes(HexAddress);
                myHeader[22] = hexcode[0];
                myHeader[23] = hexcode[1];
            }
        }

        public string Name
        {
            get { return myName; }
        }

        public byte Code(System.Enum enumoption)
        {
            // The enum value is looked up by its name, so member names must match table keys
            // exactly, case included; an unknown name leaves null, whose unboxing to int throws.
            string command = enumoption.ToString();
            try
            {
                return Convert.ToByte((int)myProtocolTable[command]);
            }
            // Only the failed lookup is turned into ArgumentException, not the abort that stops the
            // command thread on Dispose.
            catch (Exception e) when (e is NullReferenceException || e is OverflowException)
            {
                string message = String.Format("value {0} is not legal in the alpha protocol", command);
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Same lookup keyed by a plain string, as used by the frames with names such as STX and
        /// Fill.
        /// </summary>
        public byte Code(string codename)
        {
            try
            {
                return Convert.ToByte((int)myProtocolTable[codename]);
            }
            // Only the failed lookup is turned into ArgumentException, not the abort that stops the
            // command thread on Dispose.
            catch (Exception e) when (e is NullReferenceException || e is OverflowException)
            {
                string message = String.Format("value {0} is not legal in the alpha protocol", codename);
                throw new ArgumentException(message);
            }
        }

        public System.Collections.ArrayList Header
        {
            get
            {
                // Returns a new list holding the template's bytes, so callers can append a packet
                // without changing the template for the next one.
                ArrayList newHeader = new ArrayList(myHeader);
                return newHeader;
            }
        }

        public byte End()
        {
            // The packet terminator, the same byte as the table's EOT entry.
            return 0x04;
        }

        public byte GetFreeLabel()
        {
            byte label;
            // Searches from the slot after the pointer, wrapping around, for a free flag; the
            // label found is marked taken and the pointer moves past it. On a fresh pool the first
            // call returns index 1 and leaves the pointer at 2.
            int startFreePointer=myFreePointer;
            myFreePointer = (myFreePointer + 1) % myFreeLabels.Length;
            while (!myFreeLabels[myFreePointer] && myFreePointer!=startFreePointer)
            {
                myFreePointer += 1;
                if (myFreePointer == myFileLabels.Length)
                    myFreePointer = 0;
            }

            // The start slot is checked last: if it is free it is handed out, otherwise the pool
            // is exhausted and 0 is returned as the "no label" value.
            if (myFreePointer == startFreePointer && !myFreeLabels[myFreePointer])
                label = (byte)0;
            else
            {
                label = myFileLabels[myFreePointer];
                myFreeLabels[myFreePointer] = false;
                myFreePointer += 1;
                if (myFreePointer == myFreeLabels.Length)
                    myFreePointer = 0;
            }
            return label;
        }

        public void FreeLabel(byte flabel)
        {
            // Finds the label by linear search and marks its slot free again; a byte not in the
            // table is ignored. The pointer is not moved, so the freed slot is reached again only
            // when the round-robin search comes back to it.
            int i = 0;
            while (i < myFileLabels.Length && myFileLabels[i] != flabel) 
                i++;

            if (i < myFileLabels.Length)
                myFreeLabels[i] = true;
        }
    }
}
