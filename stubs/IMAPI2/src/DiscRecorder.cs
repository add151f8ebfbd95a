// Stand-in for the IMAPI2 COM interop (imapi2.dll): MsftDiscMaster2 and MsftDiscRecorder2 / IDiscRecorder2,
// the members that 002_BurnMediaWpf calls. A disc recorder is a device; this stand-in finds none, so the
// master lists no recorder and a recorder object can never be initialized.
using System.Collections;
using System.Runtime.InteropServices;

namespace IMAPI2.Interop
{
    /// <summary>Enumerates the unique IDs of the optical recorders on the machine: here there are none.</summary>
    public class MsftDiscMaster2 : IEnumerable
    {
        /// <summary>True when there is at least one optical device the process may use.</summary>
        public bool IsSupportedEnvironment => Count > 0;

        public int Count => 0;

        public IEnumerator GetEnumerator()
        {
            yield break;
        }
    }

    public interface IDiscRecorder2
    {
        string ProductId { get; }
        void InitializeDiscRecorder(string recorderUniqueId);
        void AcquireExclusiveAccess(bool force, string clientName);
        void ReleaseExclusiveAccess();
        void EjectMedia();
    }

    /// <summary>One recorder, bound to a device by InitializeDiscRecorder; no device ID is known here.</summary>
    public class MsftDiscRecorder2 : IDiscRecorder2
    {
        public string ProductId => throw HResults.NoRecorder();

        public void InitializeDiscRecorder(string recorderUniqueId)
        {
            throw new COMException($"No disc recorder has the ID '{recorderUniqueId}'.", HResults.E_INVALIDARG);
        }

        public void AcquireExclusiveAccess(bool force, string clientName) => throw HResults.NoRecorder();

        public void ReleaseExclusiveAccess() => throw HResults.NoRecorder();

        public void EjectMedia() => throw HResults.NoRecorder();
    }
}
