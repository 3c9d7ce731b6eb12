// The My namespace that a VB project has generated for it: My.Application.
namespace ValteNor.My {
    internal class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase {
    }

    internal static class MyProject {
        private static readonly MyApplication _application = new MyApplication();

        internal static MyApplication Application => _application;
    }
}
