// Stand-in for the IMAPI2 COM interop (imapi2.dll): MsftDiscFormat2Data (IDiscFormat2Data, IBurnVerification,
// the DDiscFormat2DataEvents source interface and its event arguments), the members 002_BurnMediaWpf and
// 003_CdUserControl call. Writing needs a disc recorder, a device this stand-in does not find: every call that
// needs the recorder or its media fails with E_IMAPI_RECORDER_REQUIRED, as IMAPI2 does without a recorder.
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace IMAPI2.Interop
{
    /// <summary>Update(sender, progress): sender is the raising object, progress its event arguments.</summary>
    public delegate void DiscFormat2Data_EventsHandler(object sender, object progress);

    /// <summary>The Update event of the data writer (DDiscFormat2DataEvents).</summary>
    public interface DiscFormat2Data_Events
    {
        event DiscFormat2Data_EventsHandler Update;
    }

    /// <summary>The progress argument of DiscFormat2Data Update events.</summary>
    public interface IDiscFormat2DataEventArgs
    {
        IMAPI_FORMAT2_DATA_WRITE_ACTION CurrentAction { get; }
        int ElapsedTime { get; }
        int RemainingTime { get; }
        int StartLba { get; }
        int SectorCount { get; }
        int LastWrittenLba { get; }
    }

    public interface IBurnVerification
    {
        IMAPI_BURN_VERIFICATION_LEVEL BurnVerificationLevel { get; set; }
    }

    /// <summary>Writes a data stream to the media of its recorder.</summary>
    public class MsftDiscFormat2Data : DiscFormat2Data_Events, IBurnVerification
    {
#pragma warning disable 67 // raised only while writing, which needs a recorder
        public event DiscFormat2Data_EventsHandler Update;
#pragma warning restore 67

        public IDiscRecorder2 Recorder { get; set; }

        public string ClientName { get; set; }

        public bool ForceMediaToBeClosed { get; set; }

        public IMAPI_BURN_VERIFICATION_LEVEL BurnVerificationLevel { get; set; } =
            IMAPI_BURN_VERIFICATION_LEVEL.IMAPI_BURN_VERIFICATION_QUICK;

        /// <summary>No recorder is found here, so no recorder has media this format can write.</summary>
        public bool IsCurrentMediaSupported(IDiscRecorder2 recorder) => false;

        public IMAPI_MEDIA_PHYSICAL_TYPE CurrentPhysicalMediaType => throw HResults.NoRecorder();

        public bool MediaHeuristicallyBlank => throw HResults.NoRecorder();

        public object[] MultisessionInterfaces => throw HResults.NoRecorder();

        public void Write(IStream data) => throw HResults.NoRecorder();

        /// <summary>No write can be in progress (S_IMAPI_WRITE_NOT_IN_PROGRESS): nothing to cancel.</summary>
        public void CancelWrite()
        {
        }
    }
}
