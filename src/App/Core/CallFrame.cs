namespace App.Core
{
    public class CallFrame
    {
        public Z80 Cpu;
        public int ReturnAddress;
        public int StackPointer;

        public CallFrame(Z80 cpu, int returnAddress, int stackPointer)
        {
            Cpu = cpu;
            ReturnAddress = returnAddress;
            StackPointer = stackPointer;
        }

        // Step out: back to the caller, with the return address popped
        public void Restore()
        {
            Cpu.PC = ReturnAddress;
            Cpu.SP = (StackPointer + 2) & 0xFFFF;
        }
    }
}
