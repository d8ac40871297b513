/*
 * Picks a vendor- or CPU-specific subfolder under the current directory and starts a file from it.
 * Main reads a mode letter and a file name and passes the name to one of two checks. The CPU check
 * reads the processor caption through WMI and builds a folder name from its family, model and
 * stepping. The LAN check lists the wired network adapters and chooses a folder by vendor name.
 * Both hand the final path to Run_bat.
 */
using System;
using System.Linq;

using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;


namespace WBIOSMEUpdate
{
    class Program
    {
        /// <summary>
        /// Set once in Main before either check runs; every launch path is built from it.
        /// </summary>
        static string path = "";
        static void Main(string[] args)
        {
            try
            {
                path = Environment.CurrentDirectory;
                // At least two arguments are needed: the first picks the mode, case-insensitive,
                // and the second is the file name. Any other mode, or fewer arguments, does
                // nothing.
                if (args.Length > 1)
                {
                    switch (args[0].ToLower())
                    {
                        case "l":
                            check_LAN_Device(args[1]);
                            break;
                        case "c":
                            check_cpu_info(args[1]);
                            break;
                    }
                }                
            }
            catch
            {
                Console.WriteLine("ERROR");
            }
        }
        private static void Run_bat(string path)
        {
            try
            {
                Console.WriteLine("Run path: " + path);
                Process process = new Process();
                process.StartInfo.FileName = path;
                process.StartInfo.CreateNoWindow = false;//cmd
                process.StartInfo.UseShellExecute = false;
                process.Start();
                // Close releases the handle without waiting, so the started program keeps running
                // after this returns.
                process.Close();
            }
            catch
            {
                Console.WriteLine("Run ERROR");
            }
        }

        private static void check_cpu_info(string FileName)
        {
            try
            {
                string CpuType = "";
                int Family = 0;
                int Model = 0;
                int Stepping = 0;
                var mc = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");

                // If several processors are reported, the caption of the last one is used.
                foreach (ManagementObject mo in mc.Get())
                {
                    CpuType = (mo["Caption"]).ToString();
                }


                // The token after each keyword is parsed as decimal. For example, "Family 6 Model
                // 154 Stepping 3" gives 6, 154 and 3. A missing keyword leaves 0, and a keyword as
                // the last token throws, which stops the run.
                string[] CpuRawInfos = CpuType.Split(' ');

                for (int i = 0; i < CpuRawInfos.Count(); i++)
                {
                    if (CpuRawInfos[i] == "Family")
                        Family = Convert.ToInt32(CpuRawInfos[i + 1]);
                    if (CpuRawInfos[i] == "Model")
                        Model = Convert.ToInt32(CpuRawInfos[i + 1]);
                    if (CpuRawInfos[i] == "Stepping")
                        Stepping = Convert.ToInt32(CpuRawInfos[i + 1]);
                }

                Console.WriteLine("*****WBIOSMEUpdet V2*****\n" +
                                  "CPU Family=" + Family.ToString("X") + " Model=" + Model.ToString("X") + " Stepping=" + Stepping.ToString("X"));

                // The hex digits are joined without padding. For 6, 154 and 3 this gives "6" +
                // "9A" + "3" = "69A3".
                string FolderName = Family.ToString("X") + Model.ToString("X") + Stepping.ToString("X");
                // The folder name "69A4" reuses the files in the 69A3 folder.
                if (FolderName == "69A4")
                    Run_bat(path + "\\69A3\\" + FileName);
                else
                    Run_bat(path + "\\" + FolderName + "\\" + FileName);
            }
            catch
            {

            }
        }
        private static void check_LAN_Device(string FileName)
        {

            try
            {
                NetworkInterface[] Devices = NetworkInterface.GetAllNetworkInterfaces();
                // If no adapter matches a vendor, this stays the bare directory and that is what
                // gets started.
                string RunPath = path;

                foreach (NetworkInterface ni in Devices)
                {
                    if (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        string LAN_Device_Name = ni.Description.ToLower();

                        // Ethernet-type adapters whose description mentions wireless or bluetooth
                        // are skipped.
                        if (!(LAN_Device_Name.Contains("wireless")) && !(LAN_Device_Name.Contains("bluetooth")))
                        {
                            Console.WriteLine(ni.Description + ":" + ni.GetPhysicalAddress().ToString());
                            if (LAN_Device_Name.Contains("realtek"))
                            {
                                // If several adapters match, the last one listed decides the folder.
                                RunPath = path + "\\Realtek\\" + FileName;
                            }
                            // This is checked after the first vendor, so a description containing
                            // both names takes this folder.
                            if (LAN_Device_Name.Contains("intel"))
                            {
                                RunPath = path + "\\Intel\\" + FileName;
                            }
                        }
                    }

                }
                Run_bat(RunPath);
            }
            catch
            {

            }
        }
    }
}
