using System;
using System.Reflection;

namespace SelraRex
{
    sealed partial class XML
    {
        static void XML_Encode_SW(Module1.SW_Rec_Type[] SW) => XML_Encode_Array(SW);
        static void XML_Encode_HW(Module1.System_Rec_Type HW) => XML_Encode_Fields(HW);
        static void XML_Encode_Feature(Module1.Feature_Rec_Type[] Features) => XML_Encode_Array(Features);
        static void XML_Encode_User(Module1.User_Rec_Type[] Users) => XML_Encode_Array(Users);
        static void XML_Encode_TaskAction(Module1.TasksAction_Structure_Type[] Tasks) => XML_Encode_Array(Tasks);
        static void XML_Encode_WU(Module1.WU_Structure_Type[] WU) => XML_Encode_Array(WU);

        /// <summary>
        /// Encodes the string fields of each record in place; null arrays and strings are skipped.
        /// </summary>
        static void XML_Encode_Array(Array Records)
        {
            if (Records == null)
                return;
            for (int i = 0; i < Records.Length; i++)
            {
                object record = Records.GetValue(i);
                XML_Encode_Fields(record);
                Records.SetValue(record, i);
            }
        }

        /// <summary>
        /// Encodes the string fields of one boxed record, and the records of its array fields.
        /// </summary>
        static void XML_Encode_Fields(object Record)
        {
            foreach (FieldInfo field in Record.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = field.GetValue(Record);
                if (value is string text)
                {
                    XML_Encode_String(ref text);
                    field.SetValue(Record, text);
                }
                else if (value is Array records)
                {
                    XML_Encode_Array(records);
                }
            }
        }
    }
}
