/*
 * Passes an output name to any subscriber through a static event. OnNameSetting keeps the latest
 * arguments and raises nameSetting with a null sender.
 */
using System;

namespace OMInterfaces
{
    public delegate void OutputNameDelegate(object sender, OutputEventArgs val);

    public class OutputEventArgs : EventArgs
    {
        public string MinilabType;

        public string Name;

        public Guid MinilabId;
    }

    public static class OutputNameShare
    {
        private static OutputEventArgs _outputName;

        public static event OutputNameDelegate nameSetting;

        public static void OnNameSetting(OutputEventArgs val)
        {
            _outputName = val;
            nameSetting?.Invoke(null, val);
        }
    }
}
