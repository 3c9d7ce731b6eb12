using System;
using System.Security.Cryptography.X509Certificates;

namespace SelraRex
{
    public static partial class Module1
    {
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
