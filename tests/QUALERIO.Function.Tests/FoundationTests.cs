/*
 * Tests of low-level pieces: the passes Overwriter writes for each erase method,
 * ServiceInterface's write speed probe, and its engine log switch. PassRecorder stores a snapshot
 * of the stream at every Flush, and the pass test reads those snapshots as one entry per pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FunctionCore;
using Xunit;

namespace QUALERIO.Function.Tests
{
    public class FoundationTests
    {
        /// <summary>Remembers what the stream held each time a pass was flushed.</summary>
        private sealed class PassRecorder : MemoryStream
        {
            public List<byte[]> Passes { get; } = new List<byte[]>();

            /// <summary>
            /// Each flush stores a copy of the whole buffer, so the pass count equals the number of
            /// flushes.
            /// </summary>
            public override void Flush()
            {
                this.Passes.Add(this.ToArray());
            }
        }

        [Fact]
        public void EachMethodMakesItsPassesAndLeavesTheLastPassInTheStream()
        {
            // Distinct drops enum names that share a value, so each method is run once.
            foreach (NativeMethods.ESafeEraseMethode method in Enum.GetValues(typeof(NativeMethods.ESafeEraseMethode)).Cast<NativeMethods.ESafeEraseMethode>().Distinct())
            {
                var original = Enumerable.Repeat((byte)0x5A, 300_000).ToArray();
                var stream = new PassRecorder();
                stream.Write(original, 0, original.Length);

                int made = Overwriter.Overwrite(stream, 0, stream.Length, method, CancellationToken.None);

                // The expected number of passes is made from the digits in TMethod.Cycles; a
                // Cycles text containing 7 gives 7.
                int cycles = int.Parse(new string(new Constants.TMethod(method).Cycles.Where(char.IsDigit).ToArray()));
                Assert.Equal(cycles, made);
                Assert.Equal(cycles, stream.Passes.Count);
                IReadOnlyList<int> passes = Overwriter.Passes(method);
                for (int i = 0; i < cycles; i++)
                {
                    byte[] content = stream.Passes[i];
                    Assert.Equal(original.Length, content.Length);
                    if (passes[i] == Overwriter.RandomPass)
                    {
                        // A random pass counts as random when more than 200 of the 256 byte values
                        // appear in it.
                        Assert.True(content.Distinct().Count() > 200, method + " pass " + i + " is not random");
                    }
                    else
                    {
                        // Any other pass has to fill all 300,000 bytes with its pattern value.
                        Assert.All(content, b => Assert.Equal((byte)passes[i], b));
                    }
                }
                // The stream has to end holding exactly the content of the last pass.
                Assert.Equal(stream.Passes[cycles - 1], stream.ToArray());
            }
        }

        [Fact]
        public void SpeedIsMeasuredWhereWritableAndMinusOneElsewhere()
        {
            using var home = new TempHome();
            string sample = Path.Combine(home.Root, "temp.dat");

            // A writable path gives a positive time, and the probe removes its sample file
            // afterwards.
            Assert.True(ServiceInterface.GetMillisecondsForGigabyteDeletion(sample) > 0);
            Assert.False(File.Exists(sample));

            string blocker = home.Write("plain-file", "not a folder");
            // A path below a plain file cannot be created, and the probe returns -1.
            Assert.Equal(-1, ServiceInterface.GetMillisecondsForGigabyteDeletion(Path.Combine(blocker, "temp.dat")));
        }

        [Fact]
        public void LogLinesReachTheLogFolderOnlyWhileLoggingIsOn()
        {
            using var home = new TempHome();
            string on = Path.Combine(home.Root, "logs-on");
            string off = Path.Combine(home.Root, "logs-off");
            try
            {
                ServiceInterface.SetLogging(true, on, "QUALERIO");
                ServiceInterface.InitQUALERIOEngineLog();
                ServiceInterface.WriteToLog("first line of the test");
                string log = Assert.Single(Directory.GetFiles(on));
                Assert.Contains("first line of the test", File.ReadAllText(log));

                ServiceInterface.SetLogging(false, off, "QUALERIO");
                ServiceInterface.InitQUALERIOEngineLog();
                ServiceInterface.WriteToLog("second line of the test");
                // With logging off, no log folder is created and the earlier log file gets no new
                // line.
                Assert.False(Directory.Exists(off));
                Assert.DoesNotContain("second line of the test", File.ReadAllText(log));
            }
            finally
            {
                // Logging is switched off afterwards so that later tests do not write to this
                // temporary folder.
                ServiceInterface.SetLogging(false, null, null);
            }
        }
    }
}
