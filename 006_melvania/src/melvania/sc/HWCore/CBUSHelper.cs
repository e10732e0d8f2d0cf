/*
 * Sends CBUS commands through the communication module's EMB registers and builds multi-command
 * reads and writes on top of them. SendCmd is the single path to hardware: it writes the packed
 * code to CBUSXMT, polls CBUSRCV for a status, and retries. CBUSop, CBUSWrite22, CBUSRead18 and
 * RMEM compose one or more such commands and reduce the answers to bytes. Each SendCmd call holds
 * a lock on the communication module object. In emulation mode CBUSop, CBUSWrite22 and CBUSRead18
 * return fixed values without sending anything.
 */
using System;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;
using System.Threading;


namespace melvania.sc.HWCore
{
    public class CBUSHelper
    {
        /// <summary>
        /// Number of CBUSRCV polls per transmit attempt before that attempt is marked TimeOut.
        /// </summary>
        public const int WaitRetries = 4;
        public int CBUSTimeOut;
        public int CBUSWait;
        private ICommunicationModule Digital;
        protected TimeSpan waittime, waittime1, timeout;
        protected TimeStamp timer;

        #region helpers
        private bool EmulationMode { get { return Digital.EmulationMode; } }
        #endregion //helpers

        public CBUSHelper(ICommunicationModule mm)
        {
            Digital = mm;
            CBUSWait = Digital.CBUSWait;
            CBUSTimeOut = Digital.CBUSTimeOut;
            // TimeSpan counts 100 ns ticks, and this expression works out to CBUSWait times 20
            // ticks: CBUSWait 50 gives 1000 ticks, or 0.1 ms. waittime1 is half of that, and
            // timeout is CBUSTimeOut times 10 ticks.
            waittime = new TimeSpan((long)(((double)CBUSWait) * 2.0 * 10000.0 / 1000.0));
            waittime1 = new TimeSpan((long)(((double)CBUSWait) * 1.0 * 10000.0 / 1000.0));
            timeout = new TimeSpan((long)((CBUSTimeOut * 10000L) / 1000.0));
            timer = new TimeStamp(this.timeout);
        }

        /// <summary>
        /// Returns the low byte of the answer when the final status is Success and -1 otherwise;
        /// the command object also receives ans, status, resultstatus and the retry counts. In
        /// emulation mode, or when the EMB queue is not ready, nothing is sent and the command's
        /// earlier status decides the result, so a new command returns -1.
        /// </summary>
        public int SendCmd(CBUSCmd cmd)
        {
            bool enter_sucess = false;
            ICommunicationModule lock_obj = Digital;

            try
            {
                // Uses the ref-flag overload so that the finally block releases the lock only if
                // it was actually taken.
                System.Threading.Monitor.Enter(lock_obj, ref enter_sucess);
                bool tracePushed = false;
                // Unless CBUS tracing is on, the trace settings are saved, SPI and EMB tracing are
                // muted, and transmit readback checking is switched on; the saved settings are
                // restored after the transfer.
                if (!HWDebugging.Trace.CBUSTrace)
                {
                    HWDebugging.PushTrace();
                    tracePushed = true;
                    HWDebugging.Trace.SPItrace = false;
                    HWDebugging.Trace.EMBtrace = false;
                    HWDebugging.Trace.CheckCBUSXMT = true;
                }
                cmd.ComputeCode();

                if (!EmulationMode)
                {
                    // read status of the EMB command queue 
                    if (Digital.Emb.Ready)
                    {
                        // Write CBUS command

                        timer.Start();
                        int indxCmdRetry;
                        for (indxCmdRetry = 0; indxCmdRetry < cmd.maxretries; indxCmdRetry++)
                        {
                            // Every attempt rewrites the same code. The readback below only
                            // reports a mismatch and does not stop the attempt.
                            Digital.Emb[EMB.CBUSXMT] = cmd.code;

                            if (HWDebugging.Trace.CheckCBUSXMT)
                            {
                                uint verify = Digital.Emb[EMB.CBUSXMT];
                                if (verify != cmd.code)
                                {
                                    melvania.lib.HWEnv.HWEnv.WriteLine(" Error in SendCmd for {0} on retry {1}", cmd.ToString(), indxCmdRetry);
                                    HWDebugging.DiagnosticMessage(string.Format("CBUS error : EMB.CBUSXMT write failed; expected 0x{0:X}, received 0x{1:X}",
                                                                                    cmd.code,
                                                                                    verify));
                                }
                            }

                            int indxWaitRetry;
                            for (indxWaitRetry = 0; indxWaitRetry < CBUSHelper.WaitRetries; indxWaitRetry++)
                            {
                                cmd.ans = Digital.Emb[EMB.CBUSRCV];
                                // The status is bits 8 to 15 of the answer; for example, ans
                                // 0x0245 gives status 0x02 and data byte 0x45.
                                cmd.status = (CBUSStatus)((cmd.ans >> 8) & 0xff);

                                // It's possible status can both be error and have the information correct.
                                if (cmd.status == CBUSStatus.Error)
                                {
                                    // Error leaves the poll loop at once and moves on to the next
                                    // transmit attempt; only Success also stops the outer loop.
                                    break;
                                }

                                // Busy waits waittime1 before polling again; any other status is
                                // polled again with no wait.
                                if (cmd.status == CBUSStatus.Busy)
                                {
                                    Thread.Sleep(waittime1);
                                }
                                else if (cmd.status == CBUSStatus.Success)
                                {
                                    cmd.resultstatus = CBUSStatus.Success;
                                    break;
                                }
                            }
                            cmd.waitRetries = indxWaitRetry;

                            // Reached when all four polls were used without an Error or a Success.
                            if (indxWaitRetry == CBUSHelper.WaitRetries)
                            {
                                cmd.resultstatus = CBUSStatus.TimeOut;
                            }

                            if (cmd.status == CBUSStatus.Success)
                            {
                                break;
                            }
                        }                    // for (int i = 0; i < cmd.maxretries; i++) {

                        timer.Stop();
                        // A final Error overrides a TimeOut recorded by an earlier attempt.
                        if (cmd.status == CBUSStatus.Error) cmd.resultstatus = CBUSStatus.Error;
                        // Equals maxretries when no attempt succeeded; otherwise it is the
                        // zero-based index of the successful attempt.
                        cmd.commandRetries = indxCmdRetry;
                        if (cmd.status != CBUSStatus.Success && !HWDebugging.Trace.IgnoreCBUSErrors)
                        {
                            HWDebugging.DiagnosticMessage("CBUS SendCmd failed " + cmd.ToString());
                        }
                    }// if (Digital.Emb.Ready)
                }// if (!EmulationMode) {

                if (tracePushed)
                {
                    HWDebugging.PopTrace();
                }

                if (HWDebugging.Trace.CBUSTrace)
                {
                    melvania.lib.HWEnv.HWEnv.WriteLine("{0} elapsed {1}ms", cmd.ToString(), timer.ToStringmSec());
                }
            }
            finally
            {
                if (enter_sucess)
                    System.Threading.Monitor.Exit(lock_obj);
            }

            // Only the low byte of ans reaches the caller; the status byte stays in cmd.ans.
            if (cmd.status != CBUSStatus.Success) return -1;
            return swp1394((int)cmd.ans);
        }

        private int swpUSB(int kk)
        {
            int h = (kk >> 24) & 0xff;
            int l = (kk >> 8) & 0xff00;
            return h | l;
        }

        private int swp1394(int kk)
        {
            return 0xff & kk;
        }

        /// <summary>
        /// Splits a 16-bit argument into bytes, so 0x1234 becomes arg0 0x34 and arg1 0x12, and
        /// sends it with four transmit attempts.
        /// </summary>
        public int CBUSop(int adr, int cmd, int arg)
        {
            return (CBUSop(adr, cmd, arg & 0xff, (arg >> 8) & 0xff, 4));
        }

        public int CBUSop(int adr, int cmd, int arg0, int arg1)
        {
            return (CBUSop(adr, cmd, arg0, arg1, 4));
        }

        /// <summary>
        /// Masks every input to 8 bits, sends one command and returns the answer's low byte, or -1
        /// on failure. In emulation mode it returns 0 without sending.
        /// </summary>
        public int CBUSop(int adr, int cmd, int arg0, int arg1, int maxRetry)
        {
            if (EmulationMode)
            {
                return 0;
            }

            int a1 = adr & 0xff;
            int c1 = cmd & 0xff;
            int d1 = arg0 & 0xff;
            int e1 = arg1 & 0xff;
            CBUSCmd bc = new CBUSCmd("CBUS", (ushort)c1, d1, e1);
            bc.adr = (ushort)a1;

            bc.maxretries = maxRetry;
            SendCmd(bc);

            if (bc.status != CBUSStatus.Success)
                return -1;

            int res = (int)bc.ans & 0xff;

            return res;
        }

        /// <summary>
        /// Sends a 22-bit value to one device as three WD8 byte writes followed by a WSTB strobe.
        /// The whole sequence is repeated up to 16 times when any step fails. The method throws if
        /// the last attempt still fails and otherwise returns true.
        /// </summary>
        public bool CBUSWrite22(string name, ushort dev, int C)
        {
            if (EmulationMode)
            {
                return true;
            }

            // The value is bit-reversed over 22 bits before it is split, so C = 1 becomes 0x200000
            // and is sent as the bytes 0x00, 0x00, 0x20.
            int cod = CBUSHelper.ReverseBits(C, 22);
            ushort rbyte0 = (ushort)(cod & 0xff);
            ushort rbyte1 = (ushort)((cod >> 8) & 0xff);
            ushort rbyte2 = (ushort)((cod >> 16) & 0xff);
            bool result = true;
            CBUSCmd bc = null;

            int i;
            for (i = 0; i < 16; i++)
            {
                // Each step uses a single transmit attempt, and the outer loop supplies the
                // retries. The same command object is reused, and only its fields change between
                // steps.
                bc = new CBUSCmd(name, (int)CBUS_CMD.WD8, 0, 8);
                bc.adr = dev;
                bc.maxretries = 1;
                bc.arg0 = rbyte0;
                SendCmd(bc);
                if (bc.status != CBUSStatus.Success)
                {
                    melvania.lib.HWEnv.HWEnv.WriteLine("Vector Operation attempt {0} failed at {1}",
                                                 i, "w0");
                    continue;
                }

                bc.arg0 = rbyte1;
                SendCmd(bc);
                if (bc.status != CBUSStatus.Success)
                {
                    melvania.lib.HWEnv.HWEnv.WriteLine("Vector Operation attempt {0} failed at {1}",
                                                 i, "w1");
                    continue;
                }

                bc.arg0 = rbyte2;
                bc.arg1 = 6; // count is irrelevant
                SendCmd(bc);
                if (bc.status != CBUSStatus.Success)
                {
                    melvania.lib.HWEnv.HWEnv.WriteLine("Vector Operation attempt {0} failed at {1}",
                                                 i, "w2");
                    continue;
                }

                // strobe
                bc.arg0 = 0;
                bc.arg1 = 0;
                bc.op = (int)CBUS_CMD.WSTB;
                SendCmd(bc);
                if (bc.status == CBUSStatus.Success)
                {
                    break;
                }
                else
                {
                    melvania.lib.HWEnv.HWEnv.WriteLine("Vector Operation attempt {0} failed at {1}",
                                                i, "STB");
                    continue;
                }

            }//for
            // bc holds the status of the last step sent, so this catches the case where all 16
            // attempts failed.
            if (bc.status != CBUSStatus.Success && !EmulationMode)
            {
                melvania.lib.HWEnv.HWEnv.WriteLine("Vector Operation failed at ");
                throw new System.ApplicationException((" CBUSWrite22 operation failed"));
            }
            // i is the index of the successful attempt, so nothing is logged for success on the
            // first or second attempt.
            if (i > 1)
            {
                melvania.lib.HWEnv.HWEnv.WriteLine(string.Format("Vector Operation succeded after {0} retries ", i - 1));
            }

            return result;
        }

        // read the 8-bit out of 22 bit reply from a bus device to the CBUS master
        // the previous (18-bit) sequence was:
        // rd(reg0), rd(0), rd(0), thus we access subsequently same reg with cbus rd8 command
        // of the advantage was that wait is the only delay, no voltage is being changed

        private int CBUSrd8(int k, string name, ushort dev)
        {
            if (EmulationMode)
            {
                return 0;
            }

            // Sends RD8 with k in arg1 and a single attempt, then RSTB with up to eight attempts.
            // The byte returned is the low byte of the RSTB answer, or -1 if either command
            // failed.
            CBUSCmd bc = new CBUSCmd(name, (int)CBUS_CMD.RD8, 0, k);
            CBUSCmd melvania = new CBUSCmd(name, (int)CBUS_CMD.RSTB, 0, 0);
            bc.adr = dev;
            bc.maxretries = 1;
            melvania.adr = dev;
            melvania.maxretries = 8;

            SendCmd(bc);
            SendCmd(melvania);

            if (bc.status == CBUSStatus.Success && melvania.status == CBUSStatus.Success)
                return (int)melvania.ans & 0xff;

            return -1;
        }

        public int CBUSRead18(string name, ushort dev)
        {
            if (EmulationMode)
            {
                return 0;
            }

            // Three reads with counts 2, 8 and 8 give 18 bits, with the first byte highest: 0x03,
            // 0xAB and 0xCD give 0x3ABCD.
            int b0 = CBUSrd8(2, name, dev);
            int b1 = CBUSrd8(8, name, dev);
            int b2 = CBUSrd8(8, name, dev);

            if (b0 < 0 || b1 < 0 || b2 < 0)
            {
                return -1;
            }

            return ((b0 << 16) | (b1 << 8) | b2);
        }//CBUSRead18

        /// <summary>
        /// Reads l bytes from the consecutive addresses a0, a0+1 and so on, and assembles them
        /// little-endian: for l = 2, the bytes 0x34 then 0x12 give 0x1234. A negative a0 or a1,
        /// such as the -1 from EEPRMa, yields -1, and so does any failed byte read.
        /// </summary>
        public int RMEM(int adr, CBUS_CMD cmd, int a0, int a1, int l)
        {
            if (a0 < 0 || a1 < 0)
            {
                return -1;
            }

            bool ok = true;
            int res = 0;
            // The loop stops at the first failed read.
            for (int i = 0; ok && i < l; i++)
            {
                int r = CBUSop(adr, (int)cmd, a0 + i, a1);
                if (r < 0) ok = false;
                res |= (r & 0xff) << (8 * i);
            }

            if (ok)
                return res;
            return -1;
        }

        public int RPRM(int adr, int n)
        {
            // Maps parameter number n to its EEPROM address through EEPRMa and reads two bytes; an
            // n outside 0 to 15 gives -1.
            return RMEM(adr, CBUS_CMD.RPRM, EEPRMa(n), 0, 2);
        }

        public int RDAT(int adr, int n)
        {
            // Reads two bytes starting at data address n.
            return RMEM(adr, CBUS_CMD.RDAT, n, 0, 2);
        }

        private int EEPRMa(int n)
        {
            CBUS_EE[] eeprms = 						//makes it easier to add more Params later
                { CBUS_EE.PRM0, 						//TestName                string
                    CBUS_EE.PRM1, 						//TestUnit                string
                    CBUS_EE.PRM2, 						//SubsystemID				int
                    CBUS_EE.PRM3, 						//TestModeID				int
                    CBUS_EE.PRM4, 						//RTVmode				bool
                    CBUS_EE.PRM5, 						//TOGmode				bool
                    CBUS_EE.PRM6, 						//SMZmode				bool
                    CBUS_EE.PRM7, 						//SMUmode				bool
                    CBUS_EE.PRM8,							//BelowDRange			int
                    CBUS_EE.PRM9,							//AboveDRange			int
                    CBUS_EE.PRM10,						//Zero					int
                    CBUS_EE.PRM11,						//FirstParam			int
                    CBUS_EE.PRM12,						//DestinationBus		int
                    CBUS_EE.PRM13,
                    CBUS_EE.PRM14,
                    CBUS_EE.PRM15
                };

            // The table has sixteen entries, so n must be 0 to 15; anything else returns -1, which
            // RMEM then rejects.
            if (n >= eeprms.Length || n < 0)
            {
                return -1;
            }

            return (int)eeprms[n];
        }//EEPRMa

        /// <summary>
        /// Mirrors the low k bits of d and drops the rest: d = 0b011 with k = 4 gives 0b1100.
        /// </summary>
        protected static int ReverseBits(int d, int k)
        {
            int r = 0;

            for (int i = 0; i < k; i++)
            {
                int bit = (d >> i) & 1;
                r |= bit << (k - 1 - i);
            }
            return r;
        }

        /// <summary>
        /// Indexes 0 to 31 map in order to WPRM0 through WPRM31.
        /// </summary>
        public static CBUS_CMD[] wprms =                 //WPRM command codes
            { CBUS_CMD.WPRM0, CBUS_CMD.WPRM1, CBUS_CMD.WPRM2, CBUS_CMD.WPRM3, CBUS_CMD.WPRM4, CBUS_CMD.WPRM5, CBUS_CMD.WPRM6, CBUS_CMD.WPRM7,
                    CBUS_CMD.WPRM8, CBUS_CMD.WPRM9, CBUS_CMD.WPRM10, CBUS_CMD.WPRM11, CBUS_CMD.WPRM12, CBUS_CMD.WPRM13, CBUS_CMD.WPRM14, CBUS_CMD.WPRM15, 
                    CBUS_CMD.WPRM16, CBUS_CMD.WPRM17, CBUS_CMD.WPRM18, CBUS_CMD.WPRM19, CBUS_CMD.WPRM20, CBUS_CMD.WPRM21, CBUS_CMD.WPRM22, CBUS_CMD.WPRM23, 
                    CBUS_CMD.WPRM24, CBUS_CMD.WPRM25, CBUS_CMD.WPRM26, CBUS_CMD.WPRM27, CBUS_CMD.WPRM28, CBUS_CMD.WPRM29, CBUS_CMD.WPRM30, CBUS_CMD.WPRM31 };
    }//CBUSHelper 
}//melvania.sc.HWCore
