using System.IO;
using System.Threading;

namespace ColorConvert
{
    public static class GetStream
    {
        public enum FrameResult { Ok = 0, NotFound, Memory, Decode, Other };

        /// <summary>
        /// count is the total number of attempts. Because the loop decrements before it tests,
        /// count 0 wraps round to 255 and gives 255 attempts. Returns null if every attempt fails,
        /// and each failure waits 200 ms, so 5 attempts wait up to about one second.
        /// </summary>
        internal static FileStream GetReadStream(string filename, byte count)
        {
            // A missing file throws right away instead of being retried.
            if (!File.Exists(filename))
            {

                throw new System.IO.IOException(filename + "File does not exist");
              
            }
            FileStream fs;

            do
            {
                fs = GetReadStream(filename);
                count--;
            }
            while (count > 0 && fs == null);

            return fs;

        }









        private static FileStream GetReadStream(string filename)
        {
            FileStream fs;
            try
            {
                // FileShare.Read lets other readers open the file while still refusing writers.
                fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (System.Exception)
            {
                Thread.Sleep(200); // It's assumed that the file is locked by another process. Wait 0.2 second and try again. This usually happens when saving to same filename as source file.
                return null;
            }
            return fs;
        }
       
    }
}
