/*
 * Holds one CBUS command: its address, opcode and two arguments, the 32-bit code built from them,
 * and the raw answer, status and retry counts that CBUSHelper.SendCmd fills in.
 */
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public class CBUSCmd
    {
        public string name = "NONAME";
        public ushort adr = 0;
        public ushort op;
        public ushort arg0;
        public ushort arg1;
        public uint code;
        public uint ans;
        public int maxretries = 8;

        /// <summary>
        /// Both statuses start as Error, so a command that is never sent reads as failed.
        /// </summary>
        public CBUSStatus status = CBUSStatus.Error;
        public CBUSStatus resultstatus = CBUSStatus.Error;
        public int commandRetries = 0;
        public int waitRetries = 0;

        public CBUSCmd(string _name, ushort _op, int _arg0, int _arg1)
        {
            name = _name;
            adr = 0;
            op = _op;
            arg1 = (ushort)_arg1;
            arg0 = (ushort)_arg0;
            commandRetries = maxretries;
        }

        private static uint b(int x) { return (uint)(x & 0xff); }

        public void ComputeCode()
        {
            if (adr == 0) HWDebugging.DiagnosticMessage("Null CBUS Address in CBUScmd" + ToString());
            // Packs one byte per field with the address lowest: adr 0x12, op 0x34, arg0 0x56 and
            // arg1 0x78 give 0x78563412. Bits above the low byte of each field are dropped.
            code = b(adr) | (b(op) << 8) | (b(arg0) << 16) | (b(arg1) << 24);
        }

        public override string ToString()
        {
            return string.Format("Name ={0} CBUS[{1}={2},{3}={4}]({5},{6} = {7}) Status:{8} 0x{9:X8}=>0x{10:X4} retries(w/r) {11}:{12} ",
                                    name, adr, ((CBUS_A)adr), ((CBUS_CMD)op), op,
                                    arg0, arg1, (b(arg0)) | (b(arg1) << 8),
                                    resultstatus, code, ans & 0xFFFF, waitRetries, commandRetries);
        }
    }
}
