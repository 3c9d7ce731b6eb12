using System;
using System.Security.Cryptography.X509Certificates;

namespace SelraRex
{
    public static partial class Module1
    {
        public static void ShowBaseboardInfo() => throw new NotImplementedException("issue 6");
        public static void ShowDiskDriveInfo() => throw new NotImplementedException("issue 6");
        public static void ShowPhysicalMemoryInfo() => throw new NotImplementedException("issue 6");
        public static void ShowPhysicalMemoryConfigurations() => throw new NotImplementedException("issue 6");
        public static void ShowDesktopMonitorInfo() => throw new NotImplementedException("issue 6");
        public static void ShowKeyboardInfo() => throw new NotImplementedException("issue 6");
        public static void ShowMemoryDevicesInfo() => throw new NotImplementedException("issue 6");
        public static void ShowOnboardDevicesInfo() => throw new NotImplementedException("issue 6");
        public static void ShowParallelPortInfo() => throw new NotImplementedException("issue 6");
        public static void ShowPointingDevicesInfo() => throw new NotImplementedException("issue 6");
        public static void ShowPortConnectorInfo() => throw new NotImplementedException("issue 6");
        public static void ShowSystemEnclosure() => throw new NotImplementedException("issue 6");
        public static void ShowVideoResolutionsInfo() => throw new NotImplementedException("issue 6");
        public static void ShowProcessorInfo() => throw new NotImplementedException("issue 6");
        public static void ShowSerialPortConfigurations() => throw new NotImplementedException("issue 6");
        public static void ShowSerialPortInfo() => throw new NotImplementedException("issue 6");
        public static void ShowSoundCardInfo() => throw new NotImplementedException("issue 6");
        public static void ShowVideoAdaptersInfo() => throw new NotImplementedException("issue 6");
        public static void ShowBatteryInfo() => throw new NotImplementedException("issue 6");
        public static void ShowBIOSInfo() => throw new NotImplementedException("issue 6");
        public static void ShowCacheMemoryInfo() => throw new NotImplementedException("issue 6");
        public static void ShowNetworkAdapterConfiguration() => throw new NotImplementedException("issue 6");
        public static void ShowModemInfo() => throw new NotImplementedException("issue 6");
        public static void ShowSystemInformation() => throw new NotImplementedException("issue 6");
        public static string Get_System_AD_Description() => throw new NotImplementedException("issue 6");
        public static bool DP_WU(string The_Url, X509Certificate2 The_Cert, WU_Structure_Type[] WU) => throw new NotImplementedException("issue 8");
        public static bool DP_TASKS(string The_Url, X509Certificate2 The_Cert, TasksAction_Structure_Type[] Tasks) => throw new NotImplementedException("issue 9");
        public static bool Get_Users_Logon() => throw new NotImplementedException("issue 9");
        public static bool Get_Schedule_Network() => throw new NotImplementedException("issue 9");
        public static bool Get_Schedule_ComputerSystem() => throw new NotImplementedException("issue 9");
        public static bool Get_Schedule_ComputerSystemProduct() => throw new NotImplementedException("issue 9");
        public static bool Get_Schedule_OS() => throw new NotImplementedException("issue 9");
        public static bool Get_Schedule_OU() => throw new NotImplementedException("issue 9");
        public static void Write_Schedule(string Name, string Value) => throw new NotImplementedException("issue 9");
    }
}
