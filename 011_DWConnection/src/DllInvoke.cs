/*
 * Exposes a native connection library to .NET through private extern declarations, each bound to
 * one exported function, and static wrappers that forward to them. Some wrappers fill in arguments
 * from the shared Client and Connection settings, a folder list or order objects. Others fix a
 * work type, event type or attribute ID. Every public method reports the native outcome as a
 * General code instead of throwing, so callers must check it. Batch, image, job and event handles
 * come back through out or ref parameters and are passed into later calls. The text attribute
 * getters allocate an unmanaged buffer, let the native side fill it, decode it as ANSI and free
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;

namespace DWConnection
{
    /// <summary>
    /// The class has no fields of its own. SetClientOptions(int) writes Client.MachineNumber, and
    /// several wrappers read Client and Connection properties when they run, so changes to those
    /// settings affect later calls.
    /// </summary>
    public static class DllInvoke
    {
        /// <summary>    Values that represent general return values. </summary>
        public enum General
        {
            /// <summary>
            /// Ok has the same value 0 as ErrSuccess, so a result compared against either name
            /// gives the same answer; the wrappers below test against ErrSuccess. Every non-zero
            /// code is a failure.
            /// </summary>
            ErrSuccess = 0,
            Ok = ErrSuccess,
            ErrFailed = 1,
            ErrInternal = 2,
            ErrParseError = 3,
            ErrNotInitialized = 4,
            ErrStartLogging = 5,
            ErrBufferToSmall = 6,
            ErrInvalidPointer = 7,
            ErrWrongWorkType = 8,
            ErrInvalidFileName = 9,
            ErrInvalidDirectoryName = 10,
            ErrNoConnection = 11,
            ErrStorage = 12,
            ErrSendToPdm = 13,

            // Errors with batch handle.
            ErrInvalidBatchHandle = 100,
            ErrBatchVersion = 101,
            ErrNoLocalBatch = 102,
            ErrNoBmcBatch = 103,
            ErrWrongFilmCategory = 104,
            ErrWrongFilmSize = 105,
            ErrWrongPhotoFinishingMode = 106,

            // Errors with an event handle.
            ErrInvalidEventHandle = 200,
            ErrWrongEventType = 201,

            // Errors with a job handle.
            ErrInvalidJobHandle = 300,
            ErrTooFewArguments = 301,

            // Errors with an order handle.
            ErrInvalidOrderHandle = 400,
            ErrNoOrderDefined = 401,

            // Errors normally occurring with set/get attribute
            ErrAttyNotAllowed = 500,
            ErrAttyNotFound = 501,
            ErrInvalidAtty = 502,
            ErrInvalidAttyValue = 503,

            // Errors with an image handle
            ErrInvalidImageHandle = 600,
            ErrNoImageFiles = 601,
            ErrWrongScheme = 602,
            ErrImageNotFound = 603
        };

        /// <summary>
        /// Each extern returns the native int status cast directly to General. A value outside the
        /// enum still arrives as a General, just with no name. Strings marked LPWStr are passed as
        /// null-terminated UTF-16 pointers, and UnmanagedType.Bool sends a flag as a 4-byte
        /// integer.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Unicode,
            EntryPoint = "?SetClientOptions@@YAHHHPBGH000_N@Z")]
        extern static General SetClientOptions_(
            [In] int nMachineNumber,
            int nMachineType,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcSoftwareVersion,
            [In] int nOperatorNumber,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcOperatorName,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcDealerNumber,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcDealerName,
            [In, MarshalAs(UnmanagedType.Bool)] bool bTrashMode
            );

        
        /// <summary>
        /// Takes eight UTF-16 path strings. SetPathOptions(string) fills them in the order of the
        /// folder list.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Unicode,
            EntryPoint = "?SetPathOptions@@YAHPBG0000000@Z")]
        extern static General SetPathOptions_(
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcDataPath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcDeletePath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcPicturePath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcProtPath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcRecvPath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcSendPath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcSerializePath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcVersionPath);

       /// <summary>
       /// Takes a host and a service string plus two pool sizes. The public overloads supply them
       /// either from Connection or from explicit arguments.
       /// </summary>
       [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Unicode,
           EntryPoint = "?SetConnectionOptions@@YAHPBG0HH@Z")]
        extern static General SetConnectionOptions_(
            [MarshalAs(UnmanagedType.LPWStr)] string ptcHost,
            [MarshalAs(UnmanagedType.LPWStr)] string ptcService,
            int nBatchNumberPoolSize,
            int nImageNumberPoolsize);

        /// <summary>
        /// Both strings carry an explicit LPWStr, so they go as UTF-16 even without a CharSet here.
        /// The timeout is passed by value.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?CheckConnection@@YAHPBG0H@Z")]
        extern static General CheckConnection_(
            [MarshalAs(UnmanagedType.LPWStr)] string Host,
            [MarshalAs(UnmanagedType.LPWStr)] string Service,
            int nTimeout);


        /// <summary>
        /// StartCK_ and StopCK_ take no arguments and are declared with the StdCall convention,
        /// unlike the Cdecl imports around them.
        /// </summary>
        [DllImport("ConnectionKit.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "?StartCK@@YAHXZ")] 
        extern static General StartCK_();

        [DllImport("ConnectionKit.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "?StopCK@@YAHXZ")]
        extern static General StopCK_();
        
        /// <summary>
        /// The batch handle is written by the native side into a 32-bit unsigned out value.
        /// RequestBatchDN_ below has the same shape.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
           EntryPoint = "?RequestBatchBN@@YAHHPAPAUHBATCH__@@@Z")]
        extern static General RequestBatchBN_(int batchnumber, [MarshalAs(UnmanagedType.U4)] out uint phBatch);

        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?RequestBatchDN@@YAHHPAPAUHBATCH__@@@Z")]
        extern static General RequestBatchDN_(int batchnumber, [MarshalAs(UnmanagedType.U4)] out uint phBatch);
        
        /// <summary>
        /// Returns the new batch handle as an IntPtr. That is the type AddImage, AddOrderJob,
        /// SendBatch and the batch attribute calls take.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?CreateBatch@@YAHHHHPAPAUHBATCH__@@@Z")]
        extern static General CreateBatch_(
            [In] int nFilmSize,
            [In] int nFileCategory,
            [In] int nPhotoFinishingMode,
                out IntPtr phBatch);

        /// <summary>
        /// The caller owns the nBatchNumbers array, and cntBatchNumbers tells the native side its
        /// capacity. The count comes back through pnBatchCount.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?RequestBatchNumbers@@YAHHQAHIPAI@Z")]
        extern static General RequestBatchNumbers_(int nWorkType, int[] nBatchNumbers, int cntBatchNumbers, out int pnBatchCount);

        /// <summary>
        /// [In, Out] copies native writes back into the managed array. The count arrives as an
        /// IntPtr rather than an int.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?GetLocalBatchNumbers@@YAHQAHIPAI@Z")]
        extern static General GetLocalBatchNumbers_(
            [In, Out] int[] nBatchNumbers,
            int cntBatchNumbers,
            out IntPtr pnBatchCount);

        /// <summary>
        /// Passing the handle by ref lets the caller send an initial value and receive whatever the
        /// native side stores there.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?LoadLocalBatch@@YAHHPAPAUHBATCH__@@@Z")]
        extern static General LoadLocalBatch_(int batchNumber, ref IntPtr phBatch);
 

        /// <summary>
        /// Declared public, so it can be called directly with any work type, not only the fixed one
        /// the AddImageJob wrapper uses.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?AddImageJob@@YAHQAUHIMAGE__@@HHHHPAPAUHJOB__@@@Z")]
        public extern static General AddImageJob_(
            IntPtr hImage,
            int nWorkType,
            int nPaperSurface,
            int nPrintWidth,
            int nQuantityRequested,
            out IntPtr phJob);

        /// <summary>
        /// Also public. The AddOrderJob wrapper maps a JobOrder onto these arguments.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?AddOrderJob@@YAHQAUHBATCH__@@HHHHPAPAUHJOB__@@@Z")]
        public extern static General AddOrderJob_(
            [In] IntPtr hBatch, 
            [In] int nWorkType,
            [In] int nPaperSurface,
            [In] int nPrintWidth,
            [In] int nQuantityRequested,
            out IntPtr phJob);

        /// <summary>
        /// Job handles are written into a caller-sized uint array. cntJobs is the array's capacity
        /// and pnJobs receives the count. The batch handle is passed as a uint here.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?GetJobList@@YAHQAUHBATCH__@@HQAPAUHJOB__@@IPAI@Z")]
        extern static General GetJobList_(
            [MarshalAs(UnmanagedType.U4)] uint hBatch,
            int nWorkType,
            uint[] phJobs,
            int cntJobs,
            out int pnJobs);

        /// <summary>
        /// Four UTF-16 strings describe the image files, share and scheme. bDeleteSource goes as a
        /// 4-byte BOOL, and the new image handle returns as an IntPtr.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet=CharSet.Unicode,
            EntryPoint = "?AddImage@@YAHQAUHBATCH__@@PBG111H_NPAPAUHIMAGE__@@@Z")]
        extern static General AddImage_(
            [In] IntPtr hBatch,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcImageFile,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcThumbnailFile,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcShareName,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcScheme,
            [In] int nInputMedia,
            [In, MarshalAs(UnmanagedType.Bool)] bool bDeleteSource,
            out IntPtr phImage);

        /// <summary>
        /// The image handle is passed by ref. The RemoveImage wrapper always sends false for
        /// bForceDelete.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?RemoveImage@@YAHQAUHBATCH__@@_NPAPAUHIMAGE__@@@Z")]
        extern static General RemoveImage_(
            IntPtr hBatch,
            [MarshalAs(UnmanagedType.Bool)] bool bForceDelete,
            ref IntPtr phImage);

        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?RemoveJob@@YAHPAPAUHJOB__@@@Z")]
        extern static General RemoveJob_(ref IntPtr phJob);

        /// <summary>
        /// AddBatchEvent_ and AddOrderEvent_ share the same parameter list. Both take the batch
        /// handle as a uint and return the event handle as a uint.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Unicode,
            EntryPoint = "?AddBatchEvent@@YAHQAUHBATCH__@@HPBG1PAPAUHEVENT__@@@Z")]
        extern static General AddBatchEvent_(
            [MarshalAs(UnmanagedType.U4)] uint hBatch,
            int nEventType,
            [MarshalAs(UnmanagedType.LPWStr)] string ptcMessageCode,
            [MarshalAs(UnmanagedType.LPWStr)] string ptcMessageText,
            [MarshalAs(UnmanagedType.U4)] out uint phEvent);


        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Unicode,
            EntryPoint = "?AddOrderEvent@@YAHQAUHBATCH__@@HPBG1PAPAUHEVENT__@@@Z")]
        extern static General AddOrderEvent_(
            [MarshalAs(UnmanagedType.U4)] uint hBatch,
            int nEventType,
            [MarshalAs(UnmanagedType.LPWStr)] string ptcMessageCode,
            [MarshalAs(UnmanagedType.LPWStr)] string ptcMessageText,
            [MarshalAs(UnmanagedType.U4)] out uint phEvent);

        /// <summary>
        /// Takes the batch handle as a uint, like the event and job-list calls, whereas the send,
        /// destroy and attribute calls take an IntPtr.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?SaveBatch@@YAHQAUHBATCH__@@@Z")]
        extern static General SaveBatch_(
            [MarshalAs(UnmanagedType.U4)] uint hBatch);

        /// <summary>
        /// Takes the image handle by value. The SendImage wrapper may call this several times for
        /// one image.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?SendImage@@YAHQAUHIMAGE__@@@Z")]
        extern static General SendImage_([In] IntPtr hImage);

        /// <summary>
        /// SendBatch_, DestroyBatch_ and UnrequestBatch_ all take the handle by reference, so the
        /// native side may overwrite the caller's variable.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?SendBatch@@YAHPAPAUHBATCH__@@@Z")]
        extern static General SendBatch_(
            [In, Out] ref IntPtr hBatch);

        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?DestroyBatch@@YAHPAPAUHBATCH__@@@Z")]
        extern static General DestroyBatch_(ref IntPtr hBatch);
        
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?UnrequestBatch@@YAHPAPAUHBATCH__@@@Z")]
        extern static General UnrequestBatch_(ref IntPtr hBatch);

        /// <summary>
        /// Uses the same caller-sized array pattern as GetJobList_: image handles go into phImages,
        /// with cntImages as capacity and the count returned in pnImages.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?GetJobImageList@@YAHQAUHJOB__@@QAPAUHIMAGE__@@IPAI@Z")]
        extern static General GetJobImageList_(
            [MarshalAs(UnmanagedType.U4)] uint hJob, 
            uint[] phImages, 
            int cntImages, 
            out int pnImages);

        /// <summary>
        /// Two SetBatchAtty_ overloads bind to different native entry points. C# picks the string
        /// one or the uint one from the argument type. The string form is sent as a null-terminated
        /// ANSI pointer.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet=CharSet.Ansi,
            EntryPoint = "?SetBatchAtty@@YAHQAUHBATCH__@@HPBD@Z")]
        extern static General SetBatchAtty_(
            [In] IntPtr hBatch,
            [In] int nAttyID,
            [In, MarshalAs(UnmanagedType.LPStr)] string AttyValue);


        /// <summary>
        /// The numeric overload, chosen when the value is a uint.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?SetBatchAtty@@YAHQAUHBATCH__@@HI@Z")]
        extern static General SetBatchAtty_(
            IntPtr hBatch,
            int nAttyID,
            uint AttyValue
            );



        /// <summary>
        /// The native side writes into a raw buffer of count bytes. GetBatchAtty allocates, decodes
        /// and frees that buffer, so this declaration's CharSet does not shape the text.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Unicode,
            EntryPoint = "?GetBatchAtty@@YAHQAUHBATCH__@@HPADI@Z")]
        extern static General GetBatchAtty_(
            IntPtr hBatch,
            int nAttyID,
            IntPtr ptr,
            uint count);


        /// <summary>
        /// First of three SetOrderAtty_ overloads. It sends the value as an ANSI string, while the
        /// int and uint overloads below share one numeric entry point.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi,
            EntryPoint = "?SetOrderAtty@@YAHQAUHBATCH__@@HPBD@Z")]
        extern static General SetOrderAtty_(
            [In] IntPtr hJob,
            int nAttyID,
            [In, MarshalAs(UnmanagedType.LPStr)] string AttyValue);


        /// <summary>
        /// The int overload, chosen for int values. It is bound to the same entry point as the uint
        /// overload further down.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention=CallingConvention.Cdecl,
            EntryPoint="?SetOrderAtty@@YAHQAUHBATCH__@@HH@Z")]
        extern static General SetOrderAtty_(
            IntPtr hJob,
            int nAttyID,
            int AttyValue);


        /// <summary>
        /// GetOrderAtty_ comes in two forms: this one returns a numeric value through out int, and
        /// the later one fills a caller buffer with text.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?GetOrderAtty@@YAHQAUHBATCH__@@HPAH@Z")]
        extern static General GetOrderAtty_(
            IntPtr hImage,
            int nAttyID,
            out int AttyValue);

        /// <summary>
        /// The uint overload, chosen only when the argument is typed uint.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?SetOrderAtty@@YAHQAUHBATCH__@@HH@Z")]
        extern static General SetOrderAtty_(
            IntPtr hBatch,
            int nAttyID,
            uint AttyValue);


        /// <summary>
        /// The text form. The caller passes a buffer and its size in bytes, and GetOrderAtty
        /// decodes the result.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Unicode,
            EntryPoint = "?GetOrderAtty@@YAHQAUHBATCH__@@HPADI@Z")]
        extern static General GetOrderAtty_(
            IntPtr hBatch,
            int nAttyID,
            IntPtr ptr,
            uint count);


        /// <summary>
        /// The text form of GetImageAtty_. GetImageAtty owns the buffer.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?GetImageAtty@@YAHQAUHIMAGE__@@HPADI@Z")]
        extern static General GetImageAtty_(
            IntPtr hImage, 
            int nAttyID,
            IntPtr ptr, 
            uint count);

        /// <summary>
        /// The numeric form of GetImageAtty_. The value comes back through out int.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?GetImageAtty@@YAHQAUHIMAGE__@@HPAH@Z")]
        extern static General GetImageAtty_(
            IntPtr hImage,
            int nAttyID,
            out int AttyValue);

        /// <summary>
        /// SetImageAtty_ has an ANSI string form here and an int form below. Overload resolution on
        /// the value type picks the entry point.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi,
            EntryPoint = "?SetImageAtty@@YAHQAUHIMAGE__@@HPBD@Z")]
        extern static General SetImageAtty_(
            IntPtr hImage,
            int nAttyID,
            [MarshalAs(UnmanagedType.LPStr)] string AttyValue);

        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?SetImageAtty@@YAHQAUHIMAGE__@@HH@Z")]
        extern static General SetImageAtty_(
            IntPtr hImage,
            int nAttyID,
            int AttyValue);

        /// <summary>
        /// The numeric job attribute setter. The private SetJobAtty(int) wrapper forwards to it.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention=CallingConvention.Cdecl,
            EntryPoint="?SetJobAtty@@YAHQAUHJOB__@@HH@Z")]
        extern static General SetJobAtty_(
            [In] IntPtr hJob,
            [In] int nAttyID,
            [In] int AttyValue);

        /// <summary>
        /// The numeric job attribute getter. It is used by the print length, print width, quantity,
        /// border and backprint readers.
        /// </summary>
        [DllImport("ConnectionKit.dll",
           CallingConvention = CallingConvention.Cdecl,
           EntryPoint = "?GetJobAtty@@YAHQAUHJOB__@@HPAH@Z")]
        extern static General GetJobAtty_(
            IntPtr hImage,
            int nAttyID,
            out int AttyValue);

        /// <summary>
        /// The string job attribute setter marshals the value as AnsiBStr, a length-prefixed ANSI
        /// string, rather than the LPStr used by the batch, order and image string setters.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet=CharSet.Ansi,
            EntryPoint = "?SetJobAtty@@YAHQAUHJOB__@@HPBD@Z")]
        extern static General SetJobAtty_(
            [In] IntPtr hJob,
            [In] int nAttyID,
            [In, MarshalAs(UnmanagedType.AnsiBStr)] string AttyValue);


        /// <summary>
        /// The text job attribute getter. The caller passes a buffer and its byte count.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            CharSet=CharSet.Unicode,
            EntryPoint = "?GetJobAtty@@YAHQAUHJOB__@@HPADI@Z")]
        extern static General GetJobAtty_(
            IntPtr hBatch,
            int nAttyID,
            IntPtr ptr,
            uint count);


        /// <summary>
        /// FinishJob_ takes the job handle by reference.
        /// </summary>
        [DllImport("ConnectionKit.dll",
            CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "?FinishJob@@YAHPAPAUHJOB__@@@Z")]
        extern static General FinishJob_(ref IntPtr phJob);
     
        /// <summary>
        /// Forwards all eight arguments unchanged, without touching Client.
        /// </summary>
        public static General SetClientOptions(
            int machId, 
            int machType,
            string swareVersion,
            int opNumber,
            string opName,
            string dlrNumber,
            string dlrName,
            bool trashMode)
        {
            return SetClientOptions_(machId, machType, swareVersion, opNumber, opName, dlrNumber, dlrName, trashMode);
        }
        /// <summary>
        /// Stores machineNumber in Client first and then sends every Client property, so the number
        /// kept in Client matches the one sent. The other Client values are whatever was set
        /// before.
        /// </summary>
        public static General SetClientOptions(int machineNumber)
        {
           
            Client.MachineNumber = machineNumber;
                return SetClientOptions_(
                    Client.MachineNumber,
                    Client.MachineType,
                    Client.SwVersion,
                    Client.OpNumber,
                    Client.OpName,
                    Client.DlrNumber,
                    Client.DlrName,
                    Client.TrashMode);
        }

        /// <summary>
        /// The Folders helper builds the list, and items 0 to 7 map in order to the data, delete,
        /// picture, prot, recv, send, serialize and version paths. A list shorter than eight items
        /// throws ArgumentOutOfRangeException before any native call; items past index 7 are
        /// ignored.
        /// </summary>
        public static General SetPathOptions(string path)
        {
            List<string> datapath = AgfaFolders.Folders(path);
            return SetPathOptions(datapath[0], datapath[1], datapath[2], datapath[3], datapath[4], datapath[5], datapath[6], datapath[7]);
        }

        /// <summary>
        /// A private forwarder that passes the eight paths straight to the native call.
        /// </summary>
        static General SetPathOptions(
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcDataPath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcDeletePath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcPicturePath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcProtPath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcRecvPath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcSendPath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcSerializePath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string ptcVersionPath)
        {
            return SetPathOptions_(ptcDataPath, ptcDeletePath, ptcPicturePath, ptcProtPath, ptcRecvPath, ptcSendPath, ptcSerializePath, ptcVersionPath);
        }

        /// <summary>
        /// Reads Connection.IpAddress, PortNumber, BatchNumber and ImageNumber at call time. It
        /// passes them as host, service and the two pool sizes.
        /// </summary>
        public static General SetConnectionOptions()
        {
            return SetConnectionOptions_(
                Connection.IpAddress, 
                Connection.PortNumber,
                Connection.BatchNumber,
                Connection.ImageNumber);
        }

        /// <summary>
        /// The explicit form, which bypasses Connection entirely.
        /// </summary>
        public static General SetConnectionOptions(string Host, string Service, int batchNumber, int imageNumber)
        {
            return SetConnectionOptions_(Host, Service, batchNumber, imageNumber);
        }

        /// <summary>    Check connection. </summary>
        ///<returns>         A General. </returns>
        public static General CheckConnection()
        {
            // Uses a timeout of 10, together with the host and port from Connection.
            return CheckConnection(10);
        }

        /// <summary>
        /// Reads Connection.IpAddress and PortNumber each time it is called.
        /// </summary>
        public static General CheckConnection(int nTimeout)
        {
            return CheckConnection_(Connection.IpAddress, Connection.PortNumber, nTimeout);
        }

        /// <summary>
        /// nTimeout is declared ref but is only read, so the caller's variable is never changed.
        /// </summary>
        public static General CheckConnection(string Host, string Service, ref int nTimeout)
        {
            return CheckConnection_(Host, Service, nTimeout);
        }

        public static General StartCK()
        {
            return StartCK_();
        }

        public static General StopCK()
        {
            return StopCK_();
        }

        /// <summary>
        /// Passes through directly. The uint handle is written into the caller's out variable.
        /// </summary>
        public static General RequestBatchBN(int batchnumber, out uint handle)
        {
            return RequestBatchBN_(batchnumber, out handle);
        }
        public static General RequestBatchDN(int batchnumber, out uint handle)
        {
            return RequestBatchDN_(batchnumber, out handle);
        }


        /// <summary>
        /// Takes film size, film category and finishing mode from the batch. A null batch throws
        /// NullReferenceException before the native call.
        /// </summary>
        public static General CreateBatch(
            AgfaOrder.Batch batch,
            out IntPtr handle)
            {
            return CreateBatch_(batch.FilmSize, batch.FilmCategory, batch.PhotoFinishingMode, out handle);
        }

        /// <summary>
        /// The ref on nBatchNumbers is never reassigned here. The native side works on the caller's
        /// array, with cntBatchNumbers as its stated capacity.
        /// </summary>
        public static General RequestBatchNumbers(
            int nWorkType,
            ref int[] nBatchNumbers,
            int cntBatchNumbers,
            out int pnBatchCount)
        {
            return RequestBatchNumbers_(
                nWorkType,
                nBatchNumbers,
                cntBatchNumbers,
                out pnBatchCount);
        }
        /// <summary>
        /// The capacity comes from batchnumbers.Length, so the caller sizes the array. A null array
        /// throws NullReferenceException.
        /// </summary>
        public static General GetLocalBatchNumbers([In, Out] int[] batchnumbers, out IntPtr batchcount)
        {
            return GetLocalBatchNumbers_(batchnumbers, batchnumbers.Length, out batchcount);
        }


        public static General LoadLocalBatch(int batchNumber, ref IntPtr handle)
        {
            return LoadLocalBatch_(batchNumber, ref handle);
        }

        /// <summary>
        /// Fixes the work type at 1. Surface, width and quantity pass through unchanged.
        /// </summary>
        public static General AddImageJob(IntPtr imageHandle, int surface, int width, int quantity, out IntPtr ImageJobHandle)
        {
            return AddImageJob_(imageHandle, 1, surface, width, quantity, out ImageJobHandle);
        }

        /// <summary>
        /// PaperSurface is cast to int. The other JobOrder values are passed as they are.
        /// </summary>
        public static General AddOrderJob(IntPtr batchHandle, AgfaOrder.JobOrder jobOrder, out IntPtr jobHandle)
        {
            return AddOrderJob_(batchHandle, jobOrder.WorkType, (int)jobOrder.PaperSurface, jobOrder.PrintWidth, jobOrder.Quantity, out jobHandle);
        }


        /// <summary>
        /// The capacity comes from jobs.Count(), which for an array equals its length, and the work
        /// type is fixed at 1. A null array throws ArgumentNullException from Count.
        /// </summary>
        public static General GetJobList(uint batchHandle, ref uint[] jobs, out int jobcount)
        {
                int cntJobs = jobs.Count();

                return GetJobList_(
                    batchHandle,
                    1,
                    jobs,
                    cntJobs,
                    out jobcount);
        }

        /// <summary>
        /// Passes FileName, ThumbnailName, PtcSharename, PtcScheme, InputMedia and DeleteSource in
        /// the order the native call expects.
        /// </summary>
        public static General AddImage(
            IntPtr batchHandle,
            AgfaOrder.Image image,
            out IntPtr imageHandle)
        {
            return AddImage_(
                batchHandle,
                image.FileName,
                image.ThumbnailName,
                image.PtcSharename,
                image.PtcScheme,
                image.InputMedia,
                image.DeleteSource,
                out imageHandle);
        }


        /// <summary>
        /// Always sends false for force delete, so callers cannot request it through this wrapper.
        /// </summary>
        public static General RemoveImage(IntPtr batchHandle, ref IntPtr imageHandle)
        {
            return RemoveImage_(batchHandle, false, ref imageHandle);
        }


        public static General RemoveJob(ref IntPtr jobHandle)
        {
            return RemoveJob_(ref jobHandle);
        }

        /// <summary>
        /// Fixes the event type at 3. Only the message code and text vary.
        /// </summary>
        public static General AddBatchEvent(uint batchHandle, string messagecode, string messsagetext, out uint hEvent)
        {
            return AddBatchEvent_(
                batchHandle,
                3,
                messagecode,
                messsagetext,
                out hEvent);
        }

        /// <summary>
        /// Same as AddBatchEvent, also with event type 3, but routed to the order event entry
        /// point.
        /// </summary>
        public static General AddOrderEvent(uint batchHandle, string messagecode, string messsagetext, out uint hEvent)
        {
            return AddOrderEvent_(
                batchHandle,
                3,
                messagecode,
                messsagetext,
                out hEvent);
        }
        /// <summary>
        /// Takes the batch handle as a uint, matching SaveBatch_.
        /// </summary>
        public static General SaveBatch(uint batchHandle)
        {

            return SaveBatch_(batchHandle);
        }

        /// <summary>
        /// Retries failed sends. ErrSuccess or ErrImageNotFound returns at once. Any other code
        /// sleeps 500 ms and calls itself with counter lowered by one, until counter is 0. With the
        /// default of 5, that is up to six native calls and five waits, about 2.5 seconds of
        /// blocking on the calling thread, and the last code is returned.
        /// </summary>
        public static General SendImage(IntPtr hImage, int counter = 5)
        {
            General k = SendImage_(hImage);
            if (k == General.ErrSuccess)
                return k;
            if (k == General.ErrImageNotFound)
                return k;
            else
            {
                if (counter > 0)
                {
                    Thread.Sleep(500);
                    return SendImage(hImage, counter = counter - 1);
                }
                else
                    return k;
            }
        }
        /// <summary>
        /// Passes the handle by ref, so the caller's variable reflects whatever the native call
        /// leaves in it. DestroyBatch and UnrequestBatch behave the same way.
        /// </summary>
        public static General SendBatch(ref IntPtr batchHandle)
        {
            return SendBatch_(ref batchHandle);
        }

        public static General DestroyBatch(ref IntPtr batchHandle)
        {
            return DestroyBatch_(ref batchHandle);
        }

        public static General UnrequestBatch(ref IntPtr batchHandle)
        {
            return UnrequestBatch_(ref batchHandle);
        }


        /// <summary>
        /// The capacity comes from images.Count(), the array length. A null array throws
        /// ArgumentNullException.
        /// </summary>
        public static General GetJobImageList(uint jobHandle, ref uint[] images, out int imagecount)
        {
            int cntImages = images.Count();
            return GetJobImageList_(jobHandle, images, cntImages, out imagecount);
        }

        /// <summary>
        /// Cuts the name to 50 characters and then writes it as attribute 259 through SetOrderAtty.
        /// For example, a 60-character name sends only its first 50. A null name throws
        /// NullReferenceException.
        /// </summary>
        public static General SetOrderCustomerLastName(IntPtr hJob, string custLastName)
        {
            if (custLastName.Length > 50)
                custLastName = custLastName.Substring(0, 50);

            return SetOrderAtty(hJob, 259, custLastName);
        }

        /// <summary>
        /// Presets an empty string so the out value is defined even when the read fails. It then
        /// reads attribute 259 through GetJobAtty into a 50-byte buffer.
        /// </summary>
        public static General GetCustomerLastName(IntPtr hJob, out string custLastName)
        {
            custLastName = "";
            return GetJobAtty(hJob, 259, ref custLastName, 50);
        }

        /// <summary>
        /// Writes the string as attribute 341. SetOrderReference writes the same ID.
        /// </summary>
        public static General SetOrderNumber(IntPtr batch, string ordernumber)
        {
            return SetOrderAtty(
                    batch,
                    341,
                    ordernumber);
        }

        /// <summary>
        /// Presets an empty string, then reads attribute 341 into a 20-byte buffer. On failure the
        /// result stays empty.
        /// </summary>
        public static General GetOrderNumber(IntPtr batch, out string ordernumber)
        {
            ordernumber = "";
            return GetOrderAtty(
                    batch,
                    341,
                    ref ordernumber,
                    20);
        }

        /// <summary>
        /// Writes the string as batch attribute 5. GetBatchDealerName reads the same ID.
        /// </summary>
        public static General SetBatchDealerName(IntPtr batch, string ordernumber)
        {
            return SetBatchAtty(
                    batch,
                    5,
                    ordernumber);
        }

        /// <summary>
        /// Presets an empty string and reads batch attribute 5 into a 20-byte buffer.
        /// </summary>
        public static General GetBatchDealerName(IntPtr batch, out string ordernumber)
        {
            ordernumber = "";
            return GetBatchAtty(
                    batch,
                    5,
                    ref ordernumber,
                    20
                    );
        }

        /// <summary>
        /// Writes job attribute 40. GetJobPrintLength reads it back.
        /// </summary>
        public static General SetJobPrintLength(IntPtr hJob, int length)
        {
            return SetJobAtty(hJob, 40, length);
        }

        public static General GetJobPrintLength(IntPtr hJob, out int length)
        {
            return GetJobAtty(hJob, 40, out length);
        }
        
        /// <summary>
        /// Writes job attribute 41 as an int.
        /// </summary>
        public static General SetJobPrintWidth(IntPtr hJob, int length)
        {
            return SetJobAtty(hJob, 41, length);
        }
        /// <summary>
        /// Reads job attribute 41 into length through GetJobAtty. It differs from the overload
        /// above only by the out modifier.
        /// </summary>
        public static General SetJobPrintWidth(IntPtr hJob, out int length)
        {
            return GetJobAtty(hJob, 41, out length);
        }

        /// <summary>
        /// Writes attribute 11007 on a job. SetImageFitFill writes the same ID on an image.
        /// </summary>
        public static General SetJobFitFill(IntPtr hJob, int fitfill)
        {
            return SetJobAtty(hJob, 11007, fitfill);
        }

        public static General SetImageFitFill(IntPtr hImageJob, int fitfill)
        {
            return SetImageAtty(hImageJob, 11007, fitfill);
        }

        /// <summary>
        /// Writes job attribute 247. GetJobQuantity reads it.
        /// </summary>
        public static General SetJobQuantity(IntPtr hJob, int qty)
        {
            return SetJobAtty(hJob, 247, qty);
        }
        public static General GetJobQuantity(IntPtr hJob, out int qty)
        {
            return GetJobAtty(hJob, 247, out qty);
        }

        /// <summary>
        /// Uses the job attribute calls with ID 11032, so the handle passed in must be one the job
        /// functions accept.
        /// </summary>
        public static General SetImageJobBorder(IntPtr hImageJob, int border)
        {
            return SetJobAtty(hImageJob, 11032, border);
        }

        public static General GetImageJobBorder(IntPtr hImageJob, out int border)
        {
            return GetJobAtty(hImageJob, 11032, out border);
        }

        /// <summary>
        /// Writes job attribute 43 as an int.
        /// </summary>
        public static General SetImageJobPrintsRequested(IntPtr hImageJob, int quantity)
        {
            return SetJobAtty(hImageJob, 43, quantity);
        }

        /// <summary>
        /// Writes attribute 91 as image text. ImageBackprint does the same thing.
        /// </summary>
        public static General SetImageBackprint(IntPtr hImageJob, string backprint)
        {
            return SetImageAtty(hImageJob, 91, backprint);
        }

        /// <summary>
        /// Writes attribute 91 as job text. SetJobBackprint is identical.
        /// </summary>
        public static General SetImageJobBackprint(IntPtr hImageJob, string backprint)
        {
            return SetJobAtty(hImageJob, 91, backprint);
        }

        /// <summary>
        /// Reads attribute 91 through the numeric job getter, so the value comes back as an int.
        /// </summary>
        public static General GetImageJobBackprint(IntPtr hImageJob, out int backprint)
        {
            return GetJobAtty(hImageJob, 91, out backprint);
        }

        /// <summary>
        /// Writes order attribute 18 as a string.
        /// </summary>
        public static General SetOrderEnvelopeNumber(IntPtr hJob, string setting)
        {
            return SetOrderAtty(hJob, 18, setting);
        }

        public static General SetOrderReference(IntPtr hJob, string setting)
        {
            return SetOrderAtty(hJob, 341, setting);
        }

        /// <summary>
        /// Writes order attribute 11015 through the int overload.
        /// </summary>
        public static General SetOrderdTfs(IntPtr hJob, int setting)
        {
            return SetOrderAtty(hJob, 11015, setting);
        }

        public static General SetJobBackprint(IntPtr hImage, string backprint)
        {
            return SetJobAtty(hImage, 91, backprint);
        }

        /// <summary>
        /// Reads attribute 91 as text into a 40-byte buffer. Because the parameter is ref and is
        /// not reset here, a failed read leaves the caller's string unchanged.
        /// </summary>
        public static General GetJobBackprint(IntPtr hImage, ref string backprint)
        {
            return GetJobAtty(hImage, 91, ref backprint, 40);
        }

        public static General SetBatchAtty(IntPtr hBatch, int nAttyID, string AttyValue)
        {
            return SetBatchAtty_(hBatch, nAttyID, AttyValue);
        }

        public static General SetBatchAtty(IntPtr hBatch, int nAttyID, uint AttyValue)
        {
            return SetBatchAtty_(hBatch, nAttyID, AttyValue);
        }

        /// <summary>
        /// Allocates length bytes of unmanaged memory and passes length as the capacity. Only on
        /// ErrSuccess does it decode ANSI text up to the first null byte; otherwise AttyValue keeps
        /// its incoming value. The finally block frees the buffer on every path, including
        /// exceptions.
        /// </summary>
        public static General GetBatchAtty(IntPtr hBatch, int nAttyID, ref string AttyValue, int length)
        {
            IntPtr ptr = Marshal.AllocHGlobal(length);
            
            try
            {
                General d = GetBatchAtty_(hBatch, nAttyID, ptr,(uint)length);
                if (General.ErrSuccess == d)
                    AttyValue = Marshal.PtrToStringAnsi(ptr);
                return d;
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// The string overload forwards to the ANSI native setter.
        /// </summary>
        public static General SetOrderAtty(IntPtr hJob, int nAttyID, string AttyValue)
        {
            return SetOrderAtty_(hJob, nAttyID, AttyValue);
        }

        public static General SetOrderAtty(IntPtr hJob, int nAttyID, int AttyValue)
        {
            return SetOrderAtty_(hJob, nAttyID, AttyValue);
        }

        public static General GetOrderAtty(IntPtr hImage, int nAttyID, out int AttyValue)
        {
            return GetOrderAtty_(hImage, nAttyID, out AttyValue);
        }

        /// <summary>
        /// Chosen only for uint arguments. It reaches the same native entry point as the int
        /// overload.
        /// </summary>
        public static General SetOrderAtty(IntPtr hBatch, int nAttyID, uint AttyValue)
        {
            return SetOrderAtty_(hBatch, nAttyID, AttyValue);
        }

        /// <summary>
        /// Follows the same allocate, decode-on-success and free pattern as GetBatchAtty, using the
        /// order attribute entry point.
        /// </summary>
        public static General GetOrderAtty(IntPtr hBatch, int nAttyID, ref string AttyValue, int length)
        {
            IntPtr ptr = Marshal.AllocHGlobal(length);

            try
            {
                General d = GetOrderAtty_(hBatch, nAttyID, ptr, (uint)length);
                if (General.ErrSuccess == d)
                    AttyValue = Marshal.PtrToStringAnsi(ptr);
                return d;
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Writes attribute 91 as image text, exactly as SetImageBackprint does. The handle passed
        /// as batch is given to the image setter.
        /// </summary>
        public static General ImageBackprint(IntPtr batch, string backprint)
        {
            return SetImageAtty(
                    batch,
                    91,
                    backprint);
        }

        /// <summary>
        /// Follows the same buffer pattern as GetBatchAtty, using the image attribute entry point.
        /// </summary>
        public static General GetImageAtty(IntPtr hImage, int nAttyID, ref string AttyValue, int length)
        {
            IntPtr ptr = Marshal.AllocHGlobal(length);

            try
            {
                General d = GetImageAtty_(hImage, nAttyID, ptr, (uint)length);
                if (General.ErrSuccess == d)
                    AttyValue = Marshal.PtrToStringAnsi(ptr);
                return d;
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static General GetImageAtty(IntPtr hImage, int nAttyID, out int AttyValue)
        {
            return GetImageAtty_(hImage, nAttyID, out AttyValue);
        }

        /// <summary>
        /// A private string setter, used by SetImageBackprint and ImageBackprint.
        /// </summary>
        static General SetImageAtty(IntPtr hImage, int nAttyID, string AttyValue)
        {
                return SetImageAtty_(
                    hImage,
                    nAttyID,
                    AttyValue);
        }

        public static General SetImageAtty(IntPtr hImage, int nAttyID, int AttyValue)
        {
            return SetImageAtty_(
                hImage, 
                nAttyID, 
                AttyValue);
        }
        /// <summary>
        /// A private numeric setter behind the job print, fit, quantity, border and count wrappers.
        /// </summary>
        static General SetJobAtty(IntPtr hJob, int nAttyID, int AttyValue)
        {

            return SetJobAtty_(hJob, nAttyID, AttyValue);
        }

        public static General GetJobAtty(IntPtr hImage, int nAttyID, out int AttyValue)
        {
            return GetJobAtty_(hImage, nAttyID, out AttyValue);
        }

        /// <summary>
        /// A private string setter behind SetImageJobBackprint and SetJobBackprint.
        /// </summary>
        static General SetJobAtty(IntPtr hJob, int nAttyID, string AttyValue)
        {
            return SetJobAtty_(hJob, nAttyID, AttyValue);
        }
        /// <summary>
        /// A private text reader using the same buffer pattern as GetBatchAtty. GetCustomerLastName
        /// and GetJobBackprint call it.
        /// </summary>
        static General GetJobAtty(IntPtr hJob, int nAttyID, ref string AttyValue, int length)
        {
            IntPtr ptr = Marshal.AllocHGlobal(length);

            try
            {
                General d = GetJobAtty_(hJob, nAttyID, ptr, (uint) length);
                if (General.ErrSuccess == d)
                    AttyValue = Marshal.PtrToStringAnsi(ptr);
                return d;
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Passes the job handle by ref, so the caller sees whatever value the native call leaves
        /// in it.
        /// </summary>
        public static General FinishJob(ref IntPtr phJob)
         {
             return FinishJob_(ref phJob);
         }
    }

}
