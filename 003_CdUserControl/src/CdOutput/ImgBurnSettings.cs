/*
 * Holds the options for writing an ISO file to disc with an external burning program and turns
 * them into that program's command-line argument string. Each option is a plain read/write
 * property. Copies defaults to 1 and the boolean options default to true. Arguments is built again
 * on every read from the current values, so read it only after IsoPath and the options are set.
 */
using System.Text;

namespace CdOutput
{
    class ImgBurnSettings
    {
        private string _imgBurnFolderExe;
        public string ImgBurnFolderExe
        {
            get
            {
                return _imgBurnFolderExe;
            }
            set
            {
                _imgBurnFolderExe = value;
            }
        }

        public string IsoPath
        {
            get; set;
        }

        private int _copies = 1;
        public int Copies
        {
            get
            {
                return _copies;
            }
            set
            {
                _copies = value;
            }
        }

        private bool _delete = true;
        public bool Delete
        {
            get
            {
                return _delete;
            }
            set
            {
                _delete = value;
            }
        }

        private bool _verify = true;
        public bool Verify
        {
            get
            {
                return _verify;
            }
            set
            {
                _verify = value;
            }
        }

        private bool _eject = true;
        public bool Eject
        {
            get
            {
                return _eject;
            }
            set
            {
                _eject = value;
            }
        }

        private bool _close = true;
        public bool Close
        {
            get
            {
                return _close;
            }
            set
            {
                _close = value;
            }
        }

        /// <summary>
        /// Turns a flag into the YES or NO word that the switches in Arguments expect.
        /// </summary>
        private string Answer(bool inp)
        {
            if (inp)
                return "YES";
            return "NO";
        }
        public string Arguments
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // IsoPath is quoted so that a path with spaces stays one argument. With IsoPath
                // D:\out.iso, Copies 2, Verify true, Delete false and Eject true, the result is "
                // /MODE WRITE /SRC "D:\out.iso" /COPIES 2 /VERIFY YES /DELETEIMAGE NO /EJECT YES
                // /START /CLOSE /WAITFORMEDIA", leading space included.
                sb.AppendFormat(" /MODE WRITE /SRC \"{0}\" /COPIES {1} /VERIFY {2} /DELETEIMAGE {3} /EJECT {4} /START /CLOSE /WAITFORMEDIA", IsoPath, this.Copies, this.Answer(this.Verify), this.Answer(this.Delete), this.Answer(this.Eject));
                return sb.ToString();
            }
        }
    }
}
