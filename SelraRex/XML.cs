/*
 * Turns Module1 record values into XML text with XmlSerializer and parses XML text back into a
 * given type. Before serializing, structToXML picks a case by matching text in the type's full
 * name. For the known record arrays it replaces the five XML-special characters in public string
 * fields with marker tokens, using reflection. It then serializes the object. XMLToStruct parses
 * with DTDs prohibited and does not turn the tokens back into characters.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.VisualBasic.CompilerServices;

namespace SelraRex
{
    [StandardModule]
    sealed class XML
    {
        static void XML_Encode_String(ref string S)
        {
            // The tokens contain none of the five characters, so a later replacement never alters
            // an earlier token. For example, "a<b&c" becomes "axFABC2bxFABC1c".
            S = S.Replace("&", "xFABC1");
            S = S.Replace("<", "xFABC2");
            S = S.Replace(">", "xFABC3");
            S = S.Replace("'", "xFABC4");
            S = S.Replace("\"", "xFABC5");
        }

        /// <summary>
        /// A null obj throws NullReferenceException at GetType. An array type's name ends in "[]",
        /// so "Module1+SW_Rec_Type[]" matches "SW_Rec". The first matching test wins, and a name
        /// that matches but is not the cast type throws InvalidCastException.
        /// </summary>
        public static string structToXML(ref object obj)
        {
            StringWriter xString = new StringWriter();
            if (obj.GetType().ToString().Contains("SW_Rec"))
            {
                // The array is encoded in place, so the caller's records keep the tokens after
                // this call returns.
                XML_Encode_SW((Module1.SW_Rec_Type[])obj);
                XmlSerializer xser = new XmlSerializer(obj.GetType());
                xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
            }
            else
            {
                if (obj.GetType().ToString().Contains("System_Rec"))
                {
                    XML_Encode_HW((Module1.System_Rec_Type)RuntimeHelpers.GetObjectValue(obj));
                    XmlSerializer xser = new XmlSerializer(obj.GetType());
                    xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                }
                else
                {
                    if (obj.GetType().ToString().Contains("Feature_Rec"))
                    {
                        XML_Encode_Feature((Module1.Feature_Rec_Type[])obj);
                        XmlSerializer xser = new XmlSerializer(obj.GetType());
                        xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                    }
                    else
                    {
                        if (obj.GetType().ToString().Contains("User_Rec"))
                        {
                            XML_Encode_User((Module1.User_Rec_Type[])obj);
                            XmlSerializer xser = new XmlSerializer(obj.GetType());
                            xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                        }
                        else
                        {
                            if (obj.GetType().ToString().Contains("TasksAction_Structure_Type"))
                            {
                                XML_Encode_TaskAction((Module1.TasksAction_Structure_Type[])obj);
                                XmlSerializer xser = new XmlSerializer(obj.GetType());
                                xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                            }
                            else
                            {
                                if (obj.GetType().ToString().Contains("WU_Structure_Type"))
                                {
                                    XML_Encode_WU((Module1.WU_Structure_Type[])obj);
                                    XmlSerializer xser = new XmlSerializer(obj.GetType());
                                    xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                                }
                                else
                                {
                                    // A type that matches none of the record names is serialized
                                    // without any encoding, in both of the last branches.
                                    if (obj.GetType().ToString().Contains("Array"))
                                    {
                                        XmlSerializer xser = new XmlSerializer(obj.GetType());
                                        xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                                    }
                                    else
                                    {
                                        XmlSerializer xser = new XmlSerializer(obj.GetType());
                                        xser.Serialize(xString, RuntimeHelpers.GetObjectValue(obj));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // XmlSerializer writes an XML declaration naming UTF-16, because that is the encoding
            // a StringWriter reports.
            return xString.ToString();
        }

        public static object XMLToStruct(string xString, Type type)
        {
            XmlSerializer xser = new XmlSerializer(type);
            // Prohibiting DTDs and using no resolver makes a DOCTYPE raise XmlException, and no
            // external entity is fetched. The caller must cast the returned object to the
            // requested type.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            XmlReader xreader = XmlReader.Create(new StringReader(xString), settings);
            return xser.Deserialize(xreader);
        }

        /// <summary>
        /// These six wrappers hand arrays to XML_Encode_Array, except the hardware record, which is
        /// one record and goes straight to XML_Encode_Fields.
        /// </summary>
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
                // For value-type elements, GetValue returns a boxed copy. The fields are edited in
                // that box, so SetValue is needed to store the edited copy back into the array.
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
            // Only public instance fields are visited, not properties. A field holding another
            // record, where the field is not an array, is left unencoded.
            foreach (FieldInfo field in Record.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = field.GetValue(Record);
                // A null string field fails this type test and is left null.
                if (value is string text)
                {
                    XML_Encode_String(ref text);
                    // FieldInfo.SetValue on a boxed struct changes the box itself, which the
                    // caller then writes back.
                    field.SetValue(Record, text);
                }
                else if (value is Array records)
                {
                    // Array fields are encoded by recursing through XML_Encode_Array, so records
                    // nested in arrays at any depth get their strings encoded.
                    XML_Encode_Array(records);
                }
            }
        }
    }
}
