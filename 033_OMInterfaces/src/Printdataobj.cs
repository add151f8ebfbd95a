/*
 * Provides one static lock object for callers that synchronise on it. It also holds a record of a
 * minilab's output type, folder and color-profile options.
 */
using System;

namespace OMInterfaces {
    public static class DbLocker {
        public static Object Locker = new Object();
    }
    
    public class MinilabPrintData {
        public Guid MinilabId;
        public string MinilabName;
        public string type;
        public string folder;
        public byte? useIccProfile;
        public bool? addProfile;
        public string iccProfile;
        public int? IndexEnum;
    }
}
