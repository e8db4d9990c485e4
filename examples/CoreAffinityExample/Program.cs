using GameBoosterLib.CoreAffinity;
using System;
using System.Diagnostics;

namespace CoreAffinityExample
{
    /// <summary>
    /// Usage: CoreAffinityExample &lt;cpu load %&gt; [process id]
    /// Prints the processor's topology and the core masks for the load, and pins the process, when
    /// one is given, to the boost mask.
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            var utility = new CoreAffinityUtility();
            Console.WriteLine("CPU: " + CoreAffinityUtility.GetCPUName());
            Console.WriteLine("Logical processors: {0}, physical cores: {1}, hybrid: {2}",
                CoreAffinityUtility.TheCpuInfo.LogicalCoreCount, CoreAffinityUtility.TheCoreInfo.CoreCount,
                CoreAffinityUtility.TheCpuInfo.IsHybrid);

            var masks = utility.GetCoreMask(float.Parse(args[0]));
            Console.WriteLine("Boost mask: " + Convert.ToString(masks[0], 2));
            Console.WriteLine("Down mask: " + Convert.ToString(masks[1], 2));

            if (args.Length > 1)
            {
                var process = Process.GetProcessById(int.Parse(args[1]));
                Console.WriteLine("Pinned process {0} to the boost mask: {1}",
                    process.Id, utility.SetCoreAffinity_ByProcessObj(process, masks[0]));
            }
        }
    }
}
