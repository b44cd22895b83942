using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace FunctionCore
{
    /// <summary>
    /// Writes the overwrite passes of an erase method over a stream, a file or a region of a disk.
    /// </summary>
    public static class Overwriter
    {
        #region Fields

        /// <summary>Marks a pass of random data in a pass list.</summary>
        public const int RandomPass = -1;

        private const int BufferSize = 1024 * 1024;

        private static readonly Dictionary<NativeMethods.ESafeEraseMethode, int[]> PassTable = new Dictionary<NativeMethods.ESafeEraseMethode, int[]>
        {
            { NativeMethods.ESafeEraseMethode.SingleZeroPass, new[] { 0x00 } },
            { NativeMethods.ESafeEraseMethode.SingleRandomPass, new[] { RandomPass } },
            { NativeMethods.ESafeEraseMethode.SolidMode, new[] { RandomPass, 0x00 } },
            { NativeMethods.ESafeEraseMethode.SevenWipePass, new[] { 0x00, 0xFF, RandomPass, 0x96, 0x00, 0xFF, RandomPass } },
            { NativeMethods.ESafeEraseMethode.BSIPass, new[] { 0x00, 0xFF, 0x00, 0xFF, 0x00, 0xFF, 0xAA } },
            { NativeMethods.ESafeEraseMethode.BSIEnhanced, new[] { 0x00, 0xFF, 0x00, 0xFF, 0x00, 0xFF, 0xAA, RandomPass } }
        };

        #endregion

        #region Methods

        /// <summary>
        /// The passes of a method in order: a byte value written everywhere, or <see cref="RandomPass"/>.
        /// </summary>
        public static IReadOnlyList<int> Passes(NativeMethods.ESafeEraseMethode method)
        {
            return PassTable[method];
        }

        /// <summary>
        /// Overwrites <paramref name="length"/> bytes from <paramref name="offset"/> with every pass
        /// of the method, flushing after each pass. <paramref name="written"/> receives the bytes
        /// written so far. Returns the number of passes made.
        /// </summary>
        public static int Overwrite(Stream stream, long offset, long length, NativeMethods.ESafeEraseMethode method, CancellationToken token, Action<long> written = null)
        {
            var buffer = new byte[(int)Math.Min(BufferSize, Math.Max(length, 1))];
            long total = 0;
            int passes = 0;
            using (var random = RandomNumberGenerator.Create())
            {
                foreach (int pass in Passes(method))
                {
                    if (pass != RandomPass)
                    {
                        for (int i = 0; i < buffer.Length; i++)
                        {
                            buffer[i] = (byte)pass;
                        }
                    }
                    stream.Seek(offset, SeekOrigin.Begin);
                    long left = length;
                    while (left > 0)
                    {
                        token.ThrowIfCancellationRequested();
                        int count = (int)Math.Min(buffer.Length, left);
                        if (pass == RandomPass)
                        {
                            random.GetBytes(buffer);
                        }
                        stream.Write(buffer, 0, count);
                        left -= count;
                        total += count;
                        written?.Invoke(total);
                    }
                    if (stream is FileStream file)
                    {
                        file.Flush(true);
                    }
                    else
                    {
                        stream.Flush();
                    }
                    passes++;
                }
            }
            return passes;
        }

        #endregion
    }
}
