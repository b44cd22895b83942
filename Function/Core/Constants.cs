using System.Reflection;
using QUALERIO;

namespace FunctionCore
{
    /// <summary>
    /// Values shared by the engine and the pages.
    /// </summary>
    public static class Constants
    {
        #region Properties

        /// <summary>
        /// The licence state as the last check found it; not registered until a check says otherwise.
        /// </summary>
        public static RegistrationData RegistrationData { get; set; } = new RegistrationData();

        /// <summary>
        /// What the program was started with.
        /// </summary>
        public static CommandLineArguments CommandLineArgs { get; set; } = new CommandLineArguments();

        /// <summary>
        /// File version of the engine, such as "1.0.0.0".
        /// </summary>
        public static string AssemblyFileVersion
        {
            get
            {
                var attribute = typeof(Constants).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
                return attribute?.Version ?? typeof(Constants).Assembly.GetName().Version.ToString();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Extension of delete list files.
        /// </summary>
        public static string DeleteListExtention()
        {
            return ".qdl";
        }

        #endregion

        #region TMethod

        /// <summary>
        /// An erase method as the combo boxes show it.
        /// </summary>
        public class TMethod
        {
            /// <summary>
            /// Describes <paramref name="method"/> with its name and pass count.
            /// </summary>
            public TMethod(NativeMethods.ESafeEraseMethode method)
            {
                this.Method = method;
                switch (method)
                {
                    case NativeMethods.ESafeEraseMethode.SingleZeroPass:
                        this.Name = Strings.Method_SingleZeroPass;
                        break;
                    case NativeMethods.ESafeEraseMethode.SingleRandomPass:
                        this.Name = Strings.Method_SingleRandomPass;
                        break;
                    case NativeMethods.ESafeEraseMethode.SolidMode:
                        this.Name = Strings.Method_SolidMode;
                        break;
                    case NativeMethods.ESafeEraseMethode.SevenWipePass:
                        this.Name = Strings.Method_SevenWipePass;
                        break;
                    case NativeMethods.ESafeEraseMethode.BSIPass:
                        this.Name = Strings.Method_BSIPass;
                        break;
                    default:
                        this.Name = Strings.Method_BSIEnhanced;
                        break;
                }
            }

            /// <summary>The method.</summary>
            public NativeMethods.ESafeEraseMethode Method { get; }

            /// <summary>Name shown for the method.</summary>
            public string Name { get; set; }

            /// <summary>Text holding the pass count, such as "7 passes".</summary>
            public string Cycles
            {
                get
                {
                    int count = Overwriter.Passes(this.Method).Count;
                    return count == 1 ? Strings.OnePass : string.Format(Strings.PassCount, count);
                }
            }

            /// <inheritdoc />
            public override string ToString()
            {
                return this.Name;
            }
        }

        #endregion
    }

    /// <summary>
    /// The licence state of the program.
    /// </summary>
    public class RegistrationData
    {
        /// <summary>True while a trial runs.</summary>
        public bool pbIsTrial { get; set; }

        /// <summary>True when the licence lets the program go on.</summary>
        public bool pbCanContinue { get; set; }

        /// <summary>Days left in the trial.</summary>
        public int lbTrialDaysLeft { get; set; }
    }

    /// <summary>
    /// The arguments the program was started with.
    /// </summary>
    public class CommandLineArguments
    {
        /// <summary>True when the file shredder handed over paths.</summary>
        public bool StartedFromFileShredder { get; set; }

        /// <summary>True when the program runs the queue without asking.</summary>
        public bool StartInSilentMode { get; set; }
    }
}
