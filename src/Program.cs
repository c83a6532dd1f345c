using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Sync64bitSupport
{
    class Program
    {
        /// <summary>
        /// Shared log buffer: KeyValue and most steps here append to it, and Main hands it to
        /// Logger.LogWriter once at the end of a run.
        /// </summary>
        public static string loggingmsg ="";
        static void Main(string[] args)
        {

            string installedVersion32 = @"SOFTWARE\Syncfusion\Essential Suite\";
            string installedVersion64 = @"SOFTWARE\Wow6432Node\Syncfusion\Essential Suite\";
            string NDPpath = @"SOFTWARE\Wow6432Node\Microsoft\NET Framework Setup\NDP\";
            Console.WriteLine("64bitSupport for Syncfusion Utility");
			Console.WriteLine("\n");
            loggingmsg = loggingmsg + DateTime.Now.ToString() + Environment.NewLine + "*************************************************************************************************" + Environment.NewLine ;
            // Removing the previous log first leaves the file holding only this run;
            // SampleFolderkey's error handler may write to it before Main's final write appends
            // the buffer.
            Logger.FileDelete();
            try
            {

                // With no argument nothing is copied, but the header and closing rule of the
                // buffer are still written to the log.
                if (args.Length > 0)
                {
                    Regex regex = new Regex(@"[\d]{1,2}\.[\d]{1}\.[\d]{1,2}\.[\d]{1,3}");
                    if (regex.Match(args[0]).Success)
                    {
                        // Both copies run for every installed version that passes the filter, not
                        // only the one given; the argument selects only the version whose assembly
                        // folder is registered afterwards.
                        InstalledVersionkey(installedVersion32, installedVersion64);
                        SampleFolderkey(installedVersion32, installedVersion64);


                        string esVersion = args[0];
                        versionCheck(args[0]);
                        string Path = "InstalledVersions";
                        RegistryKey key = Registry.LocalMachine.OpenSubKey(installedVersion32 + Path);
                        string[] ChildeKey = key.GetSubKeyNames();
                        key.Close();
                        bool installed = false;
                        // The argument must equal an InstalledVersions subkey name exactly; a
                        // match triggers the framework registration and a success line in the log.
                        foreach (string gName in ChildeKey)
                        {
                            if (gName == args[0])
                            {
                                if (esVersion != "")
                                {
                                    installed = true;
                                    // The path passed is the InstalledVersions key, so
                                    // GetStudioPath reads the version's subkey below it.
                                    GetHighestFrameworkVersion(NDPpath, esVersion, installedVersion32 + Path);

                                }
                                loggingmsg = loggingmsg + Environment.NewLine + "Successfully copied all the key values from 32-bit registry to 64-bit registry";


                            }


                        }
                        if (!installed)
                        {
                            Console.Write("{0} version is not installed in your system", args[0]);
                            // ReadKey holds the console open so the message can be read before the
                            // program exits.
                            Console.ReadKey();
                        }

                    }
                    else
                    {
                        Console.WriteLine("You are entered wrong Syncfusion Essential Studio version. Please Enter a correct Syncfusion version");
                        Console.WriteLine("Eg. : 7.1.0.20");
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions that escape the steps above are recorded in the buffer, so they still
                // reach the log written just below.
                DisplayException(ex);
                loggingmsg+=Logger.LogMessageFormat("Synfusion Essentialstudio product Key from Registry", ex.StackTrace, "Not Copied ");
            }
            loggingmsg = loggingmsg + Environment.NewLine + "*************************************************************************************************";
            Logger.LogWriter(loggingmsg);
        }
        /// <summary>
        /// Copies the default value of each qualifying version subkey under SamplesFolder to the
        /// same version under the Wow6432Node SamplesFolder. A missing source key makes
        /// GetSubKeyNames throw before the try, so that case reaches Main's catch, not this one.
        /// </summary>
        public static void SampleFolderkey(string installedVersion32, string installedVersion64)
        {
            string Path = "SamplesFolder";
            loggingmsg = loggingmsg + Environment.NewLine + "Sample Fodlers" + Environment.NewLine + Environment.NewLine;
            string sampleFolder64;
            KeyValue keyValue = new KeyValue();
            RegistryKey key = Registry.LocalMachine.OpenSubKey(installedVersion32 + Path);
            string[] ChildeKey = key.GetSubKeyNames();
            key.Close();
            // CreateSubKey opens or creates the Wow6432Node product key; here it serves only as
            // the non-null check and is closed at the end.
            key = Registry.LocalMachine.CreateSubKey(installedVersion64);
            try
            {
                if (key != null)
                {
                    foreach (string gName in ChildeKey)
                    {
                        bool ischeck = versionCheck(gName);
                        char verValue = gName[0];
                        sampleFolder64 = installedVersion64 + Path + "\\";
                        string logMsg = "";
                        if (ischeck)
                        {
                            if (verValue == '7')
                            {
                                char chr = gName[2];
                                if (chr < '4')
                                {
                                    logMsg = "Synfusion Essentialstudio v" + gName + " key values from " + installedVersion32 + "/" + Path;
                                    loggingmsg += logMsg;
                                    Console.WriteLine(installedVersion64);
                                    keyValue.SampleFolder(gName, installedVersion32 + Path, sampleFolder64);
                                    Console.WriteLine("Copied SampleFolder of Essential Studio v{0}", gName);

                                }
                            }
                            else
                            {
                                logMsg = "Synfusion Essentialstudio v" + gName + " key values from " + installedVersion32 + "/" + Path;
                                loggingmsg += logMsg;
                                Console.WriteLine(installedVersion64);
                                keyValue.SampleFolder(gName, installedVersion32 + Path, sampleFolder64);

                            }
                        }
                    }
                }
                loggingmsg = loggingmsg + Environment.NewLine + "Copied all sampleFolders of Syncfusion installed version from 32-bit to 64-bit machine path" + Environment.NewLine;
                key.Close();
            }
            catch (Exception ex)
            {
                DisplayException(ex);
                key?.Close();
                // Unlike the other handlers, this one writes its record straight to the log file
                // instead of the buffer, so it appears ahead of the buffered text Main writes at
                // the end.
                string copyPath = installedVersion32 + Path;
                Logger.LogWriter(Logger.LogMessageFormat(copyPath, ex.StackTrace, "Not Found"));
            }
}
        /// <summary>
        /// Copies every value of each qualifying version subkey under InstalledVersions to the same
        /// path under Wow6432Node through KeyValue.keyvalue, logging a header line per version.
        /// </summary>
        public static void InstalledVersionkey(string installedVersion32, string installedVersion64)
        {
            loggingmsg = loggingmsg + "Installed Versions" + Environment.NewLine;
            string Path = "InstalledVersions";
            KeyValue keyValue = new KeyValue();
            RegistryKey key = Registry.LocalMachine.OpenSubKey(installedVersion32 + @"\" + Path);
            string installedValue32;
            string installedValue64;
            string[] ChildeKey;
            string logMsg;
            try 
            {

                if (key != null)
                {
                    ChildeKey = key.GetSubKeyNames();
                    foreach (string gName in ChildeKey)
                    {
                        logMsg = "";
                        bool ischeck = versionCheck(gName);
                        char verValue = gName[0];
                        installedValue32 = installedVersion32 + Path + "\\" + gName;
                        installedValue64 = installedVersion64 + Path + "\\" + gName;
                        if (ischeck)
                        {
                            // Same filter as SampleFolderkey: major 7 needs a minor digit below 4.
                            if (verValue == '7')
                            {
                                char chr = gName[2];
                                if (chr < '4')
                                {

                                    logMsg = Environment.NewLine + "Synfusion Essentialstudio " + gName + " key values from " + installedValue32;
                                    loggingmsg = loggingmsg + logMsg + Environment.NewLine;
                                    Console.WriteLine(installedValue64);
                                    keyValue.keyvalue(installedValue32, installedValue64);
                                    Console.WriteLine("Copied Installed of Essential Studio v{0}", gName);
                                }
                            }
                            else
                            {
                                logMsg = Environment.NewLine + "Synfusion Essentialstudio " + gName + " key values from " + installedValue32;
                                loggingmsg = loggingmsg + logMsg + Environment.NewLine;
                                Console.WriteLine(installedValue64);
                                keyValue.keyvalue(installedValue32, installedValue64);

                            }
                        }
                    }
                }
                Console.WriteLine("Copied 32 bit Syncfusion installed version registry key values to 64-bit machine path \n"); 
                loggingmsg = loggingmsg + Environment.NewLine + "Copied all " + Path + " of Syncfusion installed version from 32-bit to 64-bit machine path" + Environment.NewLine;
                key.Close();
            }
            catch (Exception ex)
            {
                // An exception from any version ends the loop, so later versions are not copied;
                // the record goes into the buffer with the source path and the action Not Found.
                DisplayException(ex);
                string copyPath = installedVersion32 + @"\"+Path;
                loggingmsg+= Logger.LogMessageFormat(copyPath,ex.StackTrace,"Not Found");
            }
        }
        
        public static bool versionCheck(string versionNo)
        {
            bool check = false;
            char startValue = versionNo[0];
            if (startValue != '9' && startValue != '8')
            {
                if (versionNo[1] >= '0' && versionNo[1] <= '9')
                {
                    Console.WriteLine("This version is higher than 7.4.0.20");
                   return false;
                }
                else
                    check = true;
            }

            return check;
        }
        
        /// <summary>
        /// Reads the default value of installedVersion32\esVersion as a string;
        /// DisplayHighFrameworkEntry treats it as the version's install folder.
        /// </summary>
        public static string GetStudioPath(string esVersion, string installedVersion32)
        {
            RegistryKey InstalledVersion, key;
            string installed = string.Empty;
            InstalledVersion = Registry.LocalMachine.OpenSubKey(installedVersion32);
            if (InstalledVersion != null)
            {
                key = Registry.LocalMachine.OpenSubKey(installedVersion32 + @"\" + esVersion);
                if (key != null)
                {
                    installed = key.GetValue("") as string;


                }
                key.Close();
            }
            InstalledVersion.Close();
            return installed;
        }
        /// <summary>
        /// Picks 3.5 when NDP lists v3.5, else 2.0 when it lists a v2.0.x subkey, whatever the
        /// order the subkeys come back in.
        /// </summary>
        public static void GetHighestFrameworkVersion(string NDPpath, string esVersion, string installed32)
        {

            bool framework35 = false, framework20 = false;
            
            string dotnetframeworkVersion = string.Empty;

            Console.WriteLine("Find the higher .NET framework either Framework 2.0 or 3.5 installed in your system");
            // The framework setup keys are read from the Wow6432Node view; when neither v3.5 nor a
            // v2.0 subkey is listed, nothing is registered.
            RegistryKey subkey = Registry.LocalMachine.OpenSubKey(NDPpath);
            string[] keyName = subkey.GetSubKeyNames();
            foreach (string gName in keyName)
            {
                // Matches names beginning with v2.0, such as v2.0.50727.
                if (((gName[0] == 'v' && gName[1] == '2') && (gName[2] == '.' && gName[3] == '0')))
                {
                    framework20 = true;
                    dotnetframeworkVersion = gName;
                }
                if (gName == "v3.5")
                {
                    framework35 = true;
                    framework20 = false;
                    dotnetframeworkVersion = gName;
                }

            }

            if (framework35)
            {
                Console.WriteLine("The higher .NET Framework 3.5 is installed");
                // The framework string chooses both the assemblies subfolder and the name of the
                // registry entry written later.
                DisplayHighFrameworkEntry(dotnetframeworkVersion, esVersion, installed32, "3.5");
            }
            else if (framework20)
            {
                Console.WriteLine("The higher .NET Framework 2.0 is installed");
                DisplayHighFrameworkEntry(dotnetframeworkVersion, esVersion, installed32, "2.0");
            }
            subkey.Close();

        }
        /// <summary>
        /// Registers the install folder's assemblies subfolder, for example the install folder plus
        /// \assemblies\3.5, under every v2.0.x subkey of the Wow6432Node .NETFramework key as an
        /// AssemblyFoldersEx subkey named after the product and framework, with the folder as its
        /// default value. Nothing is written when the install folder is empty or the subfolder does
        /// not exist on disk.
        /// </summary>
        public static void DisplayHighFrameworkEntry(string dotnetframeworkVersion, string esVersion, string installed32, string framework)
        {
            string studioPath = GetStudioPath(esVersion, installed32);
            KeyValue keyValue = new KeyValue();

            string frameworkValue = "";

            
            if (studioPath != string.Empty)
            {
                string studioFrameworkPath = studioPath + @"\assemblies\" + framework;
                Console.WriteLine("\nThe installed path of given Essential Studio: \n" + studioFrameworkPath + "\n");
                RegistryKey subkey = null;
                try
                {
                    if (System.IO.Directory.Exists(studioFrameworkPath))
                    {
                         string netFameworkPath = @"SOFTWARE\Wow6432Node\Microsoft\.NETFramework\";
                        subkey = Registry.LocalMachine.OpenSubKey(netFameworkPath);
                        
                        string[] keyName = subkey.GetSubKeyNames();
                        foreach (string gName in keyName)
                        {
                            // Only names starting with v2.0. qualify, so v2.0.50727 does and
                            // v4.0.30319 does not; a 3.5 folder is also recorded under these v2.0
                            // keys.
                            if (((gName[0] == 'v' && gName[1] == '2') && (gName[2] == '.' && gName[3] == '0')) && (gName[4] == '.'))
                            {
                                frameworkValue = netFameworkPath + gName + @"\AssemblyFoldersEx\Syncfusion Essential Studio " + framework;
                                RegistryKey assemblyFolderKey = Registry.LocalMachine.CreateSubKey(frameworkValue);
                                assemblyFolderKey.SetValue("", studioFrameworkPath);
                                assemblyFolderKey.Close();
                            }
                        }
                        // frameworkValue holds the last path written, or stays empty when no
                        // subkey matched, so the console and log lines name only that one.
                        Console.WriteLine("Copied the given Essentail studio installed path of {0} to 64-bit {1}", studioFrameworkPath, frameworkValue);
                        loggingmsg = loggingmsg + Environment.NewLine + "The Studio version "
                                    + studioFrameworkPath + " is writtn to " + frameworkValue + Environment.NewLine;
                        subkey.Close();
                    }
                }
                catch(Exception ex)
                {
                    // A failure, such as a missing .NETFramework key or a refused CreateSubKey, is
                    // logged with the assemblies path and the action Not Found.
                    DisplayException(ex);
                    subkey?.Close();
                    loggingmsg+= Logger.LogMessageFormat(studioFrameworkPath, ex.StackTrace, "Not Found");
                }

            }
            
        }
         /// <summary>
         /// Only ApplicationException and its subclasses show their message; any other exception,
         /// such as the NullReferenceException a missing registry key causes, prints a fixed
         /// generic line, and the stack trace reaches only the log through the callers.
         /// </summary>
         internal static void DisplayException(Exception ex)
        {
            string msg = string.Empty;

            if (ex is ApplicationException)
                msg = string.Format("Error: {0}", ex.Message);
            else
                msg = "An unknown error occured when performing the requested operation";
            
            Console.WriteLine(msg);
        }
    }
}
