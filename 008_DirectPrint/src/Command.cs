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

    /// <summary>
    /// The instructions the order side writes into command.xml, as the numbers Command.Instruction
    /// carries: cancelling the order stops the printer, a status check asks for printer_list, and
    /// after an error with Recovery "1" the printer is restarted once the user has seen it.
    /// </summary>
    public static class XmlFileResult
    {
        public const int PrintCancel = (int)CommandInstruction.Stop;
        public const int CheckStatus = (int)CommandInstruction.GetStatus;
        public const int RecoverNearEnd = (int)CommandInstruction.Restart;
    }

    [Serializable]
    public class Command
    {
        public Int32 Instruction { get; set; }
    }
}
