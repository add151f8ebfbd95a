using System;
using DirectPrint;
using System.Xml.Serialization;

namespace DirectPrint
{
    public enum CommandInstruction
    {
        Stop = 3,
        WakeUp = 15,
        GetStatus = 101,
        Restart = 102
    }

    [Serializable]
    public class Command
    {
        public Int32 Instruction { get; set; }
    }
}
