/*
 * Copies registry values from one HKEY_LOCAL_MACHINE key path to another, creating the destination
 * key when it is absent. SampleFolder moves only the unnamed default value of a version subkey,
 * while keyvalue moves every value of a key. Both print what they copied and append a Name/Value
 * record to Program.loggingmsg, which Program writes to the log file at the end of a run.
 */
using System;
using System.Security.Principal;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Permissions;

namespace Sync64bitSupport
{
    class KeyValue
    {

        public void SampleFolder(string VersionNo, string SampleFolder32, string SampleFolder64)
        {
            string stringValue = "";
            SampleFolder32 = (SampleFolder32 + @"\" + VersionNo);
            SampleFolder64 = (SampleFolder64 + @"\" + VersionNo);
            RegistryKey subKey32 = Registry.LocalMachine.OpenSubKey(SampleFolder32);
            stringValue = (string)subKey32.GetValue("");
            Console.WriteLine("Name: defalut \nValue :" + stringValue);
            RegistryKey subKey64 = Registry.LocalMachine.CreateSubKey(SampleFolder64);
            subKey64.SetValue("", stringValue);
            subKey32.Close();
            subKey64.Close();
            string msg = Environment.NewLine + "Name: default"
                  + Environment.NewLine + "Value: " + stringValue;
            Program.loggingmsg = Program.loggingmsg + msg + Environment.NewLine;


        }
        /// <summary>
        /// Copies every value of the source key with the kind it was read with; the text printed
        /// and logged for each value is that value as a string.
        /// </summary>
        public void keyvalue(string studioVersion32, string studioVersion64)
        {
            RegistryKey rootkey32 = Registry.LocalMachine.OpenSubKey(studioVersion32);
            string[] valueNames;
            valueNames = rootkey32.GetValueNames();
            foreach (string valueName in valueNames)
            {
                RegistryValueKind regKind = rootkey32.GetValueKind(valueName);
                RegistryKey key64 = Registry.LocalMachine.CreateSubKey(studioVersion64);
                object data = rootkey32.GetValue(valueName);
                key64.SetValue(valueName, data, regKind);
                key64.Close();
                string value = data?.ToString();
                // Console output hides the data of values whose text is zero or one character
                // long, so a DWORD of 1 prints only its name, while the log below still records
                // value: 1.
                if (valueName == "")
                    Console.WriteLine("Key Name: default" + "\nValues: " + value);
                else if (value.Length != 1 && value.Length != 0)
                    Console.WriteLine("Key Name: " + valueName + "\nValues: " + value);
                else
                    Console.WriteLine("\nKey Name: " + valueName);
                string sValue = "Name :" + valueName;
                if (valueName == "")
                    sValue = "Name: default";
                // An empty-string value is logged as the word null instead of an empty line.
                if (value == "")
                    sValue = sValue + Environment.NewLine + "Value: null";
                else
                    sValue = sValue + Environment.NewLine + "value: " + value;
                Program.loggingmsg = Program.loggingmsg + sValue + Environment.NewLine;
            }
            rootkey32.Close();



        }
    }
}
