/*
 * Exercises CoreAffinityUtility against a simulated processor described by STUB_CPUS, and against
 * this machine when that variable is unset. Construction fills static properties shared by all
 * instances and caches the processor list as JSON under a registry key named after the CPU. Each
 * test removes that key first, so construction reads the processor afresh, and removes it again on
 * teardown along with restoring STUB_CPUS.
 */
using GameBoosterLib.CoreAffinity;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace GameBoosterLib.Tests
{
    /// <summary>
    /// Runs CoreAffinityUtility on the kernel32 stand-in, whose simulated processor STUB_CPUS
    /// chooses. Each test starts without the registry cache, so construction queries the stand-in.
    /// </summary>
    public class CoreAffinityUtilityTests : IDisposable
    {
        private const string Hybrid = "0:1 0:1 2:1 2:1 4:0 5:0";
        private readonly string _stubCpus = Environment.GetEnvironmentVariable("STUB_CPUS");
        private readonly string _cacheKey = @"Software\" + CoreAffinityUtility.GetCPUName();

        /// <summary>
        /// Used to read the target of each descriptor link under /proc/self/fd, so these tests need
        /// Linux.
        /// </summary>
        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        public CoreAffinityUtilityTests()
        {
            Registry.LocalMachine.DeleteSubKeyTree(_cacheKey, false);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STUB_CPUS", _stubCpus);
            Registry.LocalMachine.DeleteSubKeyTree(_cacheKey, false);
        }

        [Fact]
        public void ConstructionReadsThisProcessorAndThenTrustsTheCache()
        {
            Environment.SetEnvironmentVariable("STUB_CPUS", null);
            int count = Environment.ProcessorCount;
            new CoreAffinityUtility();
            Assert.Equal(count, CoreAffinityUtility.TheCpuInfo.LogicalCoreCount);
            Assert.Equal(count, CoreAffinityUtility.TheCoreInfo.CoreCount);
            Assert.Equal(count, CoreAffinityUtility.TheCpuDict.Count);
            using (var key = Registry.LocalMachine.OpenSubKey(_cacheKey))
            {
                // The cached value holds one entry per logical processor, the same count the
                // static properties report.
                Assert.Equal(count, JsonConvert.DeserializeObject<List<SYSTEM_CPU_SET_INFORMATION>>((string)key.GetValue("CpuInfo")).Count);
            }

            // The cache key now exists, so the next construction reads it and ignores this hybrid
            // layout, keeping the count and non-hybrid flag read above.
            Environment.SetEnvironmentVariable("STUB_CPUS", Hybrid);
            new CoreAffinityUtility();
            Assert.Equal(count, CoreAffinityUtility.TheCpuInfo.LogicalCoreCount);
            Assert.False(CoreAffinityUtility.TheCpuInfo.IsHybrid);
        }

        [Fact]
        public void GetActiveNumSumSetsTheLowBitsOrFallsBackToTheDefaultMask()
        {
            var utility = new CoreAffinityUtility();
            // A count of 3 sets the low three bits: 0b111 = 7.
            Assert.Equal(7, utility.GetActiveNumSum(3));
            Assert.Equal(utility._defaultActiveCoreMask, utility.GetActiveNumSum(0));
        }

        [Fact]
        public void OrdinaryProcessorDownsItsFirstThirdOfCoresAndBoostLosesThemAbove40Percent()
        {
            // Twelve logical processors in six pairs; the first third, two pairs, is processors 0
            // to 3, hence the down mask 0xF.
            Environment.SetEnvironmentVariable("STUB_CPUS", "0:0 0:0 2:0 2:0 4:0 4:0 6:0 6:0 8:0 8:0 10:0 10:0");
            var utility = new CoreAffinityUtility();
            Assert.Equal(new List<long> { utility._defaultActiveCoreMask, 0xF }, utility.GetCoreMask(10));
            // Above 40 percent the boost mask drops those four bits: the default mask XOR 0xF.
            Assert.Equal(new List<long> { utility._defaultActiveCoreMask ^ 0xF, 0xF }, utility.GetCoreMask(50));
        }

        [Fact]
        public void HybridProcessorDownsItsECoresAndTheLastPCoreAbove40Percent()
        {
            Environment.SetEnvironmentVariable("STUB_CPUS", Hybrid);
            var utility = new CoreAffinityUtility();
            Assert.True(CoreAffinityUtility.TheCpuInfo.IsHybrid);
            // The down mask 0x30 is processors 4 and 5, the two entries ending in :0.
            Assert.Equal(new List<long> { utility._defaultActiveCoreMask ^ 0x30, 0x30 }, utility.GetCoreMask(10));
            // At 50 percent processors 2 and 3 join the down mask: 0x30 | 0xC = 0x3C.
            Assert.Equal(new List<long> { utility._defaultActiveCoreMask ^ 0x3C, 0x3C }, utility.GetCoreMask(50));
        }

        [Fact]
        public void SetCoreAffinityPinsAProcessAndRefusesAMaskAboveTheDefaultOrNoProcess()
        {
            var utility = new CoreAffinityUtility();
            using (var sleep = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false }))
            {
                try
                {
                    Assert.True(utility.SetCoreAffinity_ByProcessObj(sleep, 1));
                    // Mask 1 allows only processor 0, which the kernel reports in the status file.
                    Assert.Contains("Cpus_allowed_list:\t0\n", File.ReadAllText($"/proc/{sleep.Id}/status"));
                    // The stand-in's process handle is a descriptor on /proc/<pid>; it must be closed.
                    Assert.DoesNotContain("/proc/" + sleep.Id, Directory.GetFileSystemEntries("/proc/self/fd").Select(fd =>
                    {
                        var target = new byte[256];
                        // readlink writes no terminator and returns -1 on failure, so the length
                        // is clamped and used to cut the string.
                        return Encoding.UTF8.GetString(target, 0, Math.Max(0, readlink(fd, target, target.Length)));
                    }));
                    // Holds processor 1, which the process would get if the mask were not refused.
                    Assert.False(utility.SetCoreAffinity_ByProcessObj(sleep, (utility._defaultActiveCoreMask + 1) | 2));
                    // The refused call leaves the earlier pin to processor 0 unchanged.
                    Assert.Contains("Cpus_allowed_list:\t0\n", File.ReadAllText($"/proc/{sleep.Id}/status"));
                }
                finally
                {
                    sleep.Kill();
                }
            }
            // With no process the call returns false instead of throwing.
            Assert.False(utility.SetCoreAffinity_ByProcessObj(null, 1));
        }
    }
}
