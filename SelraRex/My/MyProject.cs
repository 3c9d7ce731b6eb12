// The My namespace that a VB project has generated for it: My.Application, My.Computer, My.Settings.
namespace SelraRex.My {
    public partial class Application : global::Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase {
    }

    internal partial class MyComputer : global::Microsoft.VisualBasic.Devices.Computer {
    }

    /// <summary>
    /// The one Application and one MyComputer are made on first use of the class, and the
    /// properties always return those same instances.
    /// </summary>
    internal static class MyProject {
        private static readonly Application _application = new Application();
        private static readonly MyComputer _computer = new MyComputer();

        internal static Application Application => _application;

        internal static MyComputer Computer => _computer;
    }

    internal sealed partial class MySettings {
        /// <summary>
        /// Default always returns this single instance, made once through Synchronized.
        /// </summary>
        private static readonly MySettings defaultInstance = (MySettings)Synchronized(new MySettings());

        public static MySettings Default => defaultInstance;
    }
}
