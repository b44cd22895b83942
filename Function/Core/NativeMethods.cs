namespace FunctionCore
{
    /// <summary>
    /// Definitions shared with the erase engine.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// The erase methods. The settings page and the method chooser name the same six methods
        /// differently, so each pair of names is one value.
        /// </summary>
        public enum ESafeEraseMethode
        {
            /// <summary>One pass of zeros.</summary>
            SingleZeroPass,
            /// <summary>Same as <see cref="SingleZeroPass"/>.</summary>
            BIT1 = SingleZeroPass,
            /// <summary>One pass of random data.</summary>
            SingleRandomPass,
            /// <summary>Same as <see cref="SingleRandomPass"/>.</summary>
            BIT32 = SingleRandomPass,
            /// <summary>Solid state mode: random data, then zeros.</summary>
            SolidMode,
            /// <summary>Same as <see cref="SolidMode"/>.</summary>
            DISTURB = SolidMode,
            /// <summary>Seven passes: zeros, ones, random, 0x96, zeros, ones, random.</summary>
            SevenWipePass,
            /// <summary>Same as <see cref="SevenWipePass"/>.</summary>
            DELEVEN = SevenWipePass,
            /// <summary>Seven passes of alternating zeros and ones, the last 0xAA.</summary>
            BSIPass,
            /// <summary>Same as <see cref="BSIPass"/>.</summary>
            BSI = BSIPass,
            /// <summary>The seven BSI passes followed by a pass of random data.</summary>
            BSIEnhanced,
            /// <summary>Same as <see cref="BSIEnhanced"/>.</summary>
            NJSZ = BSIEnhanced
        }
    }
}
