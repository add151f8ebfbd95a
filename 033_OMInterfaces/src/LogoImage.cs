/*
 * Adds the raw bytes of a logo image to the LogoSetting it inherits.
 */
using System;

namespace OMInterfaces {
    public class LogoImage : LogoSetting {
        public Byte[] Image { get; set; }
    }
}
