/*
 * Runs three benchmark checks in order: network speed through a speedtest-cli executable, then
 * sysbench CPU and memory runs, each launched through bash with standard output redirected. Each
 * method reads all output, waits for exit, cuts numbers out of the text by splitting on fixed
 * labels and taking fixed-width substrings, and prints pass or fail against hard-coded thresholds.
 * The methods share no state.
 */
using System;
using System.Diagnostics;

namespace Pi_Test
{
    class Program
    {
        static void Main(string[] args)
        {
            //Speed Test
            SpeedTest();
            
            //CPU
            CPUTest();
            
            //GPU
            GPUTest();
        }

        public static void GPUTest()
        {
            ProcessStartInfo GPU_psi = new ProcessStartInfo
            {
                FileName = "/bin/bash",
                // grep all related shit and use tr to clean it up
                Arguments = "-c \"sysbench --num-threads=4 --validate=on --test=memory --memory-block-size=1K --memory-total-size=3G --memory-access-mode=seq run | grep 'operations\\|transferred\\|total time:\\|min:\\|avg:\\|max:' | tr -s [:space:]\"",
                // Set UseShellExecute to false for redirection
                UseShellExecute = false,
                RedirectStandardOutput = true
            };

            Process GPU_Process = new Process
            {
                StartInfo = GPU_psi
            };
            
            GPU_Process.Start();
            // Output is read to the end before waiting, so the child cannot stall on a full output
            // pipe while this process waits for it to exit.
            string GPU_output = GPU_Process.StandardOutput.ReadToEnd();
            GPU_Process.WaitForExit();
            
            // The first two parenthesised values in the filtered output are read as the operations
            // rate and the transfer rate; Split(".") keeps only the integer part, so "1953212.34"
            // becomes "1953212".
            string[] Operations_array = GPU_output.Split("(");
            string GPU_Operations_string = Operations_array[1].Split(".")[0];
            string GPU_Transferred_string = Operations_array[2].Split(".")[0];
            // Takes the first three characters after the label, so "1.2345s" gives "1.2"; shorter
            // text makes Substring throw.
            string GPU_Time_string = GPU_output.Split("total time: ")[1].Substring(0, 3);

            // Fewer than 1,800,000 operations per second counts as a failure.
            if (int.Parse(GPU_Operations_string) < 1800000)
            {
                Console.WriteLine("GPU operations failed at: " + GPU_Operations_string + " operations per second.");
            }
            else
            {
                Console.WriteLine("GPU operations succeeded at: " + GPU_Operations_string + " operations per second.");
            }
            // short.Parse accepts at most 32767, so a transfer figure above that throws instead of
            // being compared with 1800.
            if (short.Parse(GPU_Transferred_string) < 1800)
            {
                Console.WriteLine("GPU transfer failed at: " + GPU_Transferred_string + " MBps.");
            }
            else
            {
                Console.WriteLine("GPU transfer succeeded at: " + GPU_Transferred_string + " MBps.");
            }
            // A run longer than 1.5 seconds fails.
            if (Double.Parse(GPU_Time_string) > 1.5)
            {
                Console.WriteLine("GPU time failed at: " + GPU_Time_string + "s.");
            }
            else
            {
                Console.WriteLine("GPU succeeded at: " + GPU_Time_string + "s.");
            }
        }
        public static void CPUTest()
        {
             ProcessStartInfo CPU_psi = new ProcessStartInfo
            {
                FileName = "/bin/bash",
                Arguments = "-c \"sysbench --num-threads=4 --validate=on --test=cpu --cpu-max-prime=5000 run | grep 'total time:\\|min:\\|avg:\\|max:' | tr -s [:space:]\"",
                // Set UseShellExecute to false for redirection
                UseShellExecute = false,
                RedirectStandardOutput = true
            };

            Process CPU_Process = new Process
            {
                StartInfo = CPU_psi
            };
            
            CPU_Process.Start();
            string CPU_output = CPU_Process.StandardOutput.ReadToEnd();
            CPU_Process.WaitForExit();
            string[] timeArray = CPU_output.Split("total time: ");
            string[] maxArray = CPU_output.Split("max: ");
            // Six characters after the label keep one more digit for two-digit times, for example
            // "10.1234s" gives "10.123", compared with a 15-second limit.
            string CPU_Time = timeArray[1].Substring(0, 6);
            // Five characters after "max: " give the slowest single event, printed as milliseconds
            // and also failing above 15.
            string CPU_MaxTime = maxArray[1].Substring(0, 5);

            if (Double.Parse(CPU_Time) > 15)
            {
                Console.WriteLine("CPU failed at: " + CPU_Time + "s.");
            }
            else
            {
                Console.WriteLine("CPU passed at: " + CPU_Time + "s.");
            }

            if (Double.Parse(CPU_MaxTime) > 15)
            {
                Console.WriteLine("CPU max time failed at: " + CPU_MaxTime + "ms.");      
            }
            else
            {
                Console.WriteLine("CPU max time passed at: " + CPU_MaxTime + "ms.");
            }
        }

        static void SpeedTest() 
        {
           
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = "/bin/bash",
                Arguments = "-c \"sudo ./speedtest-cli\"",
                // Set UseShellExecute to false for redirection
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            
            Process process = new Process
            {
                StartInfo = psi
            };
            
            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            
            // Five characters after "Download: " cover a rate such as "93.41"; a value under 50
            // fails.
            string splitString = output.Split("Download: ")[1].Substring(0, 5);
            
            if (Double.Parse(splitString) < 50)
            {
                Console.WriteLine("Download failed at: " + splitString + " mbps.");
            }
            else
            {
                Console.WriteLine("Download succeeded at: " + splitString + " mbps.");
            }
            
            // The upload figure is cut the same way and uses the same limit of 50.
            string uploadSplitString = output.Split("Upload: ")[1].Substring(0, 5);
            
            if (Double.Parse(uploadSplitString) < 50)
            {
                Console.WriteLine("Upload failed at: " + uploadSplitString + " mbps.");
            }
            else
            {
                Console.WriteLine("Upload succeeded at: " + uploadSplitString + " mbps.");
            }
        }
    }
}
