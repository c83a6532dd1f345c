/*
 * Writes the run's log text to Sync64bitSupport.txt in the process's current working directory,
 * formats exception records for it, and deletes log files. Each write opens, writes and closes the
 * file, so nothing stays open between calls. The writing, closing and deleting methods catch every
 * exception and print it to the console, so logging failures do not reach the caller.
 */
using System;
using System.IO;

namespace Sync64bitSupport
{
    public static class Logger
    {
        /// <summary>
        /// Shared by LogWriter and Close; it is null until the first LogWriter call.
        /// </summary>
        static StreamWriter sw;
        public static void LogWriter(string message)
        {
            try
            {
                // Both branches write the same way; the check only chooses between appending to
                // earlier content and starting a new file.
                if(File.Exists(Environment.CurrentDirectory+ "/Sync64bitSupport.txt"))
                {
                    sw = File.AppendText(Environment.CurrentDirectory+"/Sync64bitSupport.txt");
                    sw.WriteLine(message);
                    sw.Close();
                }
                else 
                {
                     sw = File.CreateText(Environment.CurrentDirectory+ "/Sync64bitSupport.txt");
                    sw.WriteLine(message);
                    sw.Close();
                }
                
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

            }
        }

        /// <summary>
        /// Builds one record framed by two star rules: local time, then Action, Message and
        /// StackTrace on separate lines, ending in a newline so records can be concatenated.
        /// </summary>
        public static string LogMessageFormat(string message, string stackTrace, string Action)
        {
            return DateTime.Now.ToString() + Environment.NewLine + "*************************************************************************************************" + Environment.NewLine +
                         "Action : " + Action + Environment.NewLine + "Message : " + message + Environment.NewLine +
                         "StackTrace : " + stackTrace + Environment.NewLine + "*************************************************************************************************" + Environment.NewLine;
        }

        public static void Close()
        {
            try
            {
                sw.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        public static void FileDelete(string filePath)
        {

            try
            {
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// File.Delete does nothing when the file is absent, so a first run reaches no catch.
        /// </summary>
        public static void FileDelete()
        {

            try
            {
                File.Delete(Environment.CurrentDirectory + "/Sync64bitSupport.txt");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
