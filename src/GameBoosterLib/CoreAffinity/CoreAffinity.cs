/*
 * Builds a picture of the machine's CPU topology from the Windows CPU set and logical processor
 * APIs. It pairs each physical core with its CPU set entries, turns that pairing into affinity
 * masks chosen by CPU load, and applies a mask to a process. The constructor fills the three
 * static fields in order: CPU sets (read from a registry cache or the API), then core entries,
 * then the core-to-set dictionary built from both. GetCoreMask reads those statics, so it needs a
 * constructed instance first, and every new instance overwrites them for all others. The structs
 * and enums at the end mirror native layouts read through Marshal.PtrToStructure.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Management;
using HP.Omen.Core.Common.Utilities;

namespace GameBoosterLib.CoreAffinity
{
    /// <summary>
    /// A utility that provides some methods to 1.Modify process affinity mask  2.Get CPU/Core info
    /// </summary>
    public class CoreAffinityUtility
    {
        /// <summary>
        /// Static and shared by all instances. The constructor passes this field as
        /// GetSystemCPUInfo's out argument, so both names refer to the same storage.
        /// </summary>
        public static CpuInfo TheCpuInfo;
        /// <summary>
        /// Holds only processor-core records. It is filled by GetLogicalProcessorInfo, which
        /// assigns it directly.
        /// </summary>
        public static CoreInfo TheCoreInfo;
        /// <summary>
        /// Keys are core records and values are the CPU sets grouped under them; it is null after
        /// CollectCPUInfo fails. GetCoreMask picks entries by enumeration order, so the order in
        /// which CollectCPUInfo adds them matters.
        /// </summary>
        public static Dictionary<SYSTEM_LOGICAL_PROCESSOR_INFORMATION, List<SYSTEM_CPU_SET_INFORMATION>> TheCpuDict;

        //// Constants
        public const uint ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// Declared without SetLastError, so Marshal.GetLastWin32Error carries nothing from this
        /// call.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr OpenProcess(
            int dwDesiredAccess,
            bool bInheritHandle,
            int dwProcessId);


        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetProcessAffinityMask(
            IntPtr hProcess,
            ref long processAffinityMask,
            ref long systemAffinityMask);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetProcessAffinityMask(
            IntPtr hProcess,
            long dwProcessAffinityMask);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetPriorityClass(
            IntPtr hProcess,
            long dwPriorityClass);

        /// <summary>
        /// GetSystemCPUInfo calls this twice: first with a zero buffer to learn the size, then with
        /// a buffer of that size.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetSystemCpuSetInformation(
        IntPtr InfoBuffer,
        ulong BufferLength,
        [Out] out ulong ReturnedLength,
        IntPtr Process,
        ulong Flags);


        /// <summary>
        /// GetLogicalProcessorInfo uses the same two-call pattern; the records come back back to
        /// back at a fixed size.
        /// </summary>
        [DllImport(@"kernel32.dll", SetLastError = true)]
        static extern bool GetLogicalProcessorInformation(
        IntPtr InfoBuffer,
        [Out]out UInt64 ReturnedLength);

        /// <summary>
        /// Desired-access value that SetCoreAffinity_ByProcessObj passes to OpenProcess.
        /// </summary>
        readonly int PROCESS_ALL_ACCESS = (0x000F0000 | 0x00100000 | 0xFFF);

        /// <summary>
        /// Equals 2^ProcessorCount - 1 once the constructor sets it, e.g. 255 for 8 logical
        /// processors. It serves as the upper bound in SetCoreAffinity_ByProcessObj and as the XOR
        /// base in GetCoreMask.
        /// </summary>
        public long _defaultActiveCoreMask;
        /// <summary>
        /// Written by each GetCoreMask call and returned in its list, so this field and the next
        /// hold only the last call's result.
        /// </summary>
        public long _boostActiveCoreMask;
        public long _downActiveCoreMask;
        public int _coreCount;

        public CoreAffinityUtility()
        {
            // Must be set before the next line, which derives the default mask from it.
            // GetActiveNumSum's zero fallback reads _defaultActiveCoreMask, which is still 0 at
            // this point.
            _coreCount = Environment.ProcessorCount;
            _defaultActiveCoreMask = GetActiveNumSum(_coreCount); 
            GetSystemCPUInfo(Process.GetCurrentProcess().Handle, out TheCpuInfo);
            GetLogicalProcessorInfo(out TheCoreInfo);
            TheCpuDict = new Dictionary<SYSTEM_LOGICAL_PROCESSOR_INFORMATION, List<SYSTEM_CPU_SET_INFORMATION>>();
            // Runs last because it indexes TheCoreInfo and groups TheCpuInfo entries; both
            // arguments are the statics just filled.
            CollectCPUInfo(TheCpuInfo, TheCoreInfo, ref TheCpuDict);
        }
   
        /// <summary>
        /// get CPU name : Intel /AMD
        /// </summary>
        public static string GetCPUName()
        {
            string cpu = string.Empty;
            // WMI query on Win32_Processor. The loop keeps the Name of the last instance found, so
            // only one name is returned, and an empty string if there is no instance.
            using (ManagementClass mc = new ManagementClass("win32_processor"))
            {
                ManagementObjectCollection moc = mc.GetInstances();
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_Processor");
                foreach (var share in searcher.Get())
                {
                    cpu = share["Name"].ToString();
                }
            }
            return cpu;
        }

        /// <summary>
        /// A utility method that gets the desired affinity for processes, by counting the number of activeCores 
        /// EXAMPLE: if you want a process that should use 3cores at most, the method would return a "MASK" with 3 of those bits set(e.g 1+2+4=7)
        /// </summary>
        /// <param name="activeCores">The number of cores</param>
        /// <returns>Affinity for that number of cores,e.g 7</returns>
        public long GetActiveNumSum(int activeCores)
        {
            long num = 0;
            // Each step adds 2^i, so the result is 2^activeCores - 1. For example, 3 gives
            // 1+2+4=7. A count of 64 sets every bit, which as a long is -1.
            for (int i = 0; i < activeCores; i++)
            {
                num += 1L << i;
            }
            // Reached only when activeCores is 0 or negative, because any positive count sets bit
            // 0.
            if (num == 0) //safety fallback.should never happen
                num = this._defaultActiveCoreMask;

            return num;
        }
        
        /// <summary>
        /// Get the exact core affinity mask under specific CPU load.
        /// e.g :When cpu load10% & boostMask is 1100_0000_0011_1111_1100_0000_0011_1111$
        ///  when cpu load80+% & boostMask is 1111_1111_1111_1111_1111_1111_1111_1111$
        /// </summary>
        /// <param name="currentCPU">CPU load%</param>
        public List<long> GetCoreMask(float currentCPU)
        {
            StringBuilder sBuilder = new StringBuilder();
            sBuilder.Append("Core affinity API GetCoreMask, ");
            int logicalNum = TheCpuInfo.LogicalCoreCount;
            int coreNumber = TheCoreInfo.CoreCount;
            int SMTCoreCount_PerCore = 3;
            // Reset so the mask is rebuilt on each call rather than accumulating bits from earlier
            // calls.
            _downActiveCoreMask = 0;
            if (TheCpuInfo.IsHybrid)
            {
                sBuilder.Append($"Hybrid CPU {currentCPU}% ");
                // Every core entry whose CPU sets include an E core goes into the down mask,
                // whatever the load.
                foreach (var core in TheCpuDict.Where(core => core.Value.Any(logicalCore => logicalCore.IsECore)))
                {
                    _downActiveCoreMask |= (long)core.Key.ProcessorMask;
                }

                // Above 40 percent load, one P core also joins the down mask. Last() takes the
                // final P-core entry in dictionary order, which CollectCPUInfo fills with the P
                // cores first, and it throws if there is no P-core entry.
                if (currentCPU > 40)
                {
                    //active 1 P core
                    var upCore = TheCpuDict
                    .Where(core => core.Value.Any(logicalCore => logicalCore.IsPCore))
                    .Last();
                    _downActiveCoreMask |= (long)upCore.Key.ProcessorMask;
                }
                // XOR clears every down bit that lies inside the default mask. Example: default
                // 0xFFFF, E cores 0xFF00, load 50 with the last P core at 0x00C0 gives down 0xFFC0
                // and boost 0x003F.
                _boostActiveCoreMask = _defaultActiveCoreMask ^ _downActiveCoreMask;
            }
            else
            {
                sBuilder.Append($"NonHybrid CPU {currentCPU}% ");
                // Takes the first coreNumber / 3 entries in dictionary order, using integer
                // division. For example, 8 cores give 2 entries, while fewer than 3 cores give
                // none and leave the down mask at 0.
                for (var i = 0; i < coreNumber/ SMTCoreCount_PerCore; i++)
                {
                    _downActiveCoreMask |= (long)TheCpuDict.ElementAt(i).Key.ProcessorMask;
                }
                // At 40 percent or below, the boost mask is the full default mask, but the down
                // mask is still computed and returned.
                _boostActiveCoreMask = currentCPU > 40
                    ? _defaultActiveCoreMask ^ _downActiveCoreMask
                    : _defaultActiveCoreMask;
            }
            // The binary text is padded to 32 digits. Wider masks print in full, and a negative
            // value prints all 64 bits.
            var boostMask = Convert.ToString(_boostActiveCoreMask, 2).PadLeft(32, '0');
            var downMask = Convert.ToString(_downActiveCoreMask, 2).PadLeft(32, '0');
            sBuilder.Append("  boostMask:" + boostMask + "   downMask:" + downMask);
            OMENEventSource.Log.Info(sBuilder.ToString());
            // The order is fixed: index 0 is the boost mask and index 1 is the down mask.
            return new List<long> { _boostActiveCoreMask, _downActiveCoreMask };
        }

        /// <summary>
        /// Set CPU affinity with a given core count for a Process Instance.
        /// </summary>
        /// <param name="process">The Process Instance</param>
        /// <param name="activeCores">The affinity mask of the cores for the process to use</param>
        /// <returns>true if success, false otherwise</returns>
        public bool SetCoreAffinity_ByProcessObj(Process process, long activeCores)
        {
            // Rejects a mask that, read as unsigned, is greater than the default mask. A smaller
            // value can still contain bits outside the default mask.
            if ((ulong)activeCores > (ulong)_defaultActiveCoreMask)
            {
                return false;
            }

            if (process == null)
            {
                return false;
            }

            string processname = "";
            bool result = true;
            try
            {
                processname = process.ProcessName;
                // If OpenProcess fails, SetProcessAffinityMask receives a zero handle and returns
                // false.
                IntPtr processHandle = OpenProcess(this.PROCESS_ALL_ACCESS, false, process.Id);
                result = SetProcessAffinityMask(processHandle, activeCores);
                // Closed right after the single call that needs it.
                CloseHandle(processHandle);
                if (!result)
                {
                    OMENEventSource.Log.Info(string.Format("GetCoreAffinity_ByProcessObj : 1.1 false with process name {0} {1}", processname, process.Id));
                }
            }
            catch (Exception ex)
            {
                // Reading ProcessName or Id throws once the process has exited. Such errors end up
                // here, and the method returns false instead of propagating them.
                OMENEventSource.Log.Error(string.Format("SetCoreAffinity_ByProcessObj : name = {0} {1} with {2}", processname, process.Id, ex.ToString()));
                result = false;
            }

            return result;
        }

        #region  CPU info

        /// <summary>
        /// Get the CPU info.
        /// </summary>
        /// <param name="procHandle">The handle to "calling" process</param>
        /// <param name="cpuInfo">The Collection of SYSTEM_CPU_SET_INFORMATION</param>
        public static void GetSystemCPUInfo(IntPtr procHandle, out CpuInfo cpuInfo)
        {
            // The result is published through TheCpuInfo at the end. A caller that passes another
            // variable gets null on every path, while the constructor, which passes TheCpuInfo,
            // sees the new object.
            cpuInfo = null;
            UInt64 returnLength;
            var cpuInfoList = new List<SYSTEM_CPU_SET_INFORMATION>();

            //Get CPU Name
            string cpuName = GetCPUName();
            if (!string.IsNullOrEmpty(cpuName))
            {
                // The cache key is named after the WMI processor name, so each distinct name gets
                // its own key under HKLM\Software.
                var regPath = @"Software\" + cpuName;
            
                // Opened writable, which needs write access to HKLM.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(regPath, true);
                if (rk != null)
                {
                    // A cached entry wins: the stored JSON list is used without calling the API.
                    cpuInfoList = JsonConvert.DeserializeObject<List<SYSTEM_CPU_SET_INFORMATION>>(rk.GetValue("CpuInfo").ToString());
                } else
                {
                    // With a zero buffer, the call is expected to fail with
                    // ERROR_INSUFFICIENT_BUFFER and put the needed size in returnLength. Any other
                    // error ends the method without building a CpuInfo.
                    if (!GetSystemCpuSetInformation(IntPtr.Zero, 0, out returnLength, procHandle, 0) && Marshal.GetLastWin32Error() != ERROR_INSUFFICIENT_BUFFER)
                    {
                        OMENEventSource.Log.Error("\t\tError : Fail to call Win32 API GetSystemCpuSetInformation for required buffer size");
                        cpuInfo = null;
                        return;
                    }
                    // Unmanaged memory, freed on the failure path below or in the finally block.
                    IntPtr pSystemCpuInfoList = Marshal.AllocHGlobal((int)returnLength);
                    UInt64 actualLength;
                    if (!GetSystemCpuSetInformation(pSystemCpuInfoList, returnLength, out actualLength, procHandle, 0))
                    {
                        Marshal.FreeHGlobal(pSystemCpuInfoList);
                        OMENEventSource.Log.Error("\t\tError : Fail to call Win32 API GetSystemCpuSetInformation to get CPU Set Info");
                        cpuInfo = null;
                        return;
                    }
                    try
                    {
                        int cb = Marshal.SizeOf(typeof(SYSTEM_CPU_SET_INFORMATION));
                        // The record count is the byte length divided by the managed struct size;
                        // if that size is 32, 768 bytes give 24 records. The loop advances the
                        // pointer by the same size at each step.
                        var dataSize = (int)returnLength / cb;
                        for (var data = pSystemCpuInfoList; dataSize-- > 0; data += cb)
                        {
                            SYSTEM_CPU_SET_INFORMATION cpuInformationEx = (SYSTEM_CPU_SET_INFORMATION)Marshal.PtrToStructure(data, typeof(SYSTEM_CPU_SET_INFORMATION));
                            cpuInfoList.Add(cpuInformationEx);
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(pSystemCpuInfoList);
                    }
                
                    // Stored as JSON so later runs take the cache branch above.
                    string serializeString =JsonConvert.SerializeObject(cpuInfoList); 
                    rk = Registry.LocalMachine.CreateSubKey(regPath);
                    rk.SetValue("CpuInfo", serializeString);
                }
                rk.Close();
          
            } else
            {
                OMENEventSource.Log.Error("\t\tError : GetSystemCPUInfo cpu name is NULL or Empty.");
            }
            // When the name lookup fails, this is built from an empty list, giving
            // LogicalCoreCount 0, which CollectCPUInfo rejects.
            TheCpuInfo = new CpuInfo(cpuInfoList);
        }

        #endregion

        #region  Core info

        /// <summary>
        /// Get the CPU core info.
        /// </summary>
        public static void GetLogicalProcessorInfo(out CoreInfo coreInfo)
        {
            // The result is published through TheCoreInfo at the end, as in GetSystemCPUInfo.
            coreInfo = null;
            UInt64 returnLength;
            var list = new List<SYSTEM_LOGICAL_PROCESSOR_INFORMATION>();

            // If this zero-buffer call succeeds, no records are read and TheCoreInfo is built from
            // an empty list.
            if (!GetLogicalProcessorInformation(IntPtr.Zero, out returnLength))
            {
                if (Marshal.GetLastWin32Error() != ERROR_INSUFFICIENT_BUFFER)
                {
                    OMENEventSource.Log.Error("\t\tError : Fail to call Win32 API GetLogicalProcessorInformation for required buffer size");
                    coreInfo = null;
                    return;
                }

                // Freed on the failure path below or in the finally block.
                IntPtr pLogicalInfoTemp = Marshal.AllocHGlobal((int)returnLength);
                if (!GetLogicalProcessorInformation(pLogicalInfoTemp, out returnLength))
                {
                    Marshal.FreeHGlobal(pLogicalInfoTemp);
                    OMENEventSource.Log.Error("\t\tError : Fail to call Win32 API GetLogicalProcessorInformation to get Logical ProcessorInfo");
                    coreInfo = null;
                    return;
                }

                try
                {
                    int cb = Marshal.SizeOf(typeof(SYSTEM_LOGICAL_PROCESSOR_INFORMATION));
                    var dataSize = (int)returnLength / cb;
                    for (var data = pLogicalInfoTemp; dataSize-- > 0; data += cb)
                    {
                        var currentCoreInfo = (SYSTEM_LOGICAL_PROCESSOR_INFORMATION)Marshal.PtrToStructure(data, typeof(SYSTEM_LOGICAL_PROCESSOR_INFORMATION));
                        // Only processor-core records are kept and cache, NUMA and package records
                        // are dropped, so CoreCount is the number of physical cores.
                        if (currentCoreInfo.Relationship == LOGICAL_PROCESSOR_RELATIONSHIP.RelationProcessorCore)
                        {
                            list.Add(currentCoreInfo);
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pLogicalInfoTemp);
                }
            }
            TheCoreInfo = new CoreInfo(list);
        }
        #endregion

        #region  Summmary CPU
        /// <summary>
        /// Summerize coreinfo and cpuinfo by relationship 
        /// </summary>
        public static void CollectCPUInfo(CpuInfo cpuInfo, CoreInfo coreInfo, ref Dictionary<SYSTEM_LOGICAL_PROCESSOR_INFORMATION, List<SYSTEM_CPU_SET_INFORMATION>> cpuDict)
        {
            // A zero count means an earlier step found nothing. Setting cpuDict to null clears the
            // static field, because the constructor passes TheCpuDict by ref.
            if (cpuInfo.LogicalCoreCount == 0 || coreInfo.CoreCount == 0)
            {
                OMENEventSource.Log.Error("\t\tError : Unable to summarize CPU Info");
                cpuDict = null;
                return;
            }

            try
            {
                if (!cpuInfo.IsHybrid)
                {
                    for (int i = 0; i < coreInfo.CoreCount; i++)
                    {
                        List<SYSTEM_CPU_SET_INFORMATION> setInfo = new List<SYSTEM_CPU_SET_INFORMATION>();
                        foreach (SYSTEM_CPU_SET_INFORMATION cpu_set in cpuInfo)
                        {
                            // CPU sets are grouped by CoreIndex / 2: indexes 0 and 1 go to core 0,
                            // and 4 and 5 go to core 2. Each core gets its own list, even if that
                            // list ends up empty.
                            if (cpu_set.Set.CoreIndex / 2 == i) // Working for non-hybrid cpu only, 
                            {
                                setInfo.Add(cpu_set);
                            }
                        }
                        // Adds to TheCpuDict directly. Dictionary.Add throws on a repeated key,
                        // and the catch below turns that into a null dictionary.
                        TheCpuDict.Add(TheCoreInfo[i], setInfo);
                    }
                }
                else
                {
                    // place P core info first
                    var pCore = TheCpuInfo._list.Where(logicalCore => logicalCore.IsPCore);
                    // One core key per two P-core CPU sets, e.g. 12 P sets give keys
                    // TheCoreInfo[0] to [5], grouped by CoreIndex / 2 as above.
                    for (int i = 0; i < pCore.Count() / 2; i++)
                    {
                        List<SYSTEM_CPU_SET_INFORMATION> setInfo = new List<SYSTEM_CPU_SET_INFORMATION>();
                        foreach (SYSTEM_CPU_SET_INFORMATION cpu_set in pCore)
                        {
                            if (cpu_set.Set.CoreIndex / 2 == i) 
                            {
                                setInfo.Add(cpu_set);
                            }
                        }
                        TheCpuDict.Add(TheCoreInfo[i], setInfo);
                    }

                    // place E core info next
                    var eCore = TheCpuInfo._list
                                    .Where(logicalCore => logicalCore.IsECore);
                    // E cores take the last core records, one CPU set per key. With 14 cores and 8
                    // E sets they use indexes 6 to 13; an index past the end throws and lands in
                    // the catch.
                    int eCoreIndex = TheCoreInfo.CoreCount - eCore.Count();
                    foreach (SYSTEM_CPU_SET_INFORMATION cpu_set in eCore)
                    {
                        List<SYSTEM_CPU_SET_INFORMATION> setInfo = new List<SYSTEM_CPU_SET_INFORMATION>();
                        setInfo.Add(cpu_set);
                        TheCpuDict.Add(TheCoreInfo[eCoreIndex], setInfo);
                        eCoreIndex++;
                    }
                }
            }
            catch (Exception e)
            {
                OMENEventSource.Log.Error(e.ToString());
                // Any failure while building leaves no partial dictionary behind.
                TheCpuDict = null;
            }
        }

        #endregion

    }

    #region post filter core info

    /// <summary>
    /// This class contains a List of <SYSTEM_LOGICAL_PROCESSOR_INFORMATION> of PROCESSORCORE type.
    /// </summary>
    public class CoreInfo : IEnumerable<SYSTEM_LOGICAL_PROCESSOR_INFORMATION>
    {
        private readonly List<SYSTEM_LOGICAL_PROCESSOR_INFORMATION> _list;
        private readonly int _CoreCount;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="list">A List of <SYSTEM_LOGICAL_PROCESSOR_INFORMATION> of PROCESSORCORE type.</param>
        internal CoreInfo(List<SYSTEM_LOGICAL_PROCESSOR_INFORMATION> list)
        {
            _list = list;
            // Counted once here; the list is the caller's own instance and is not copied.
            _CoreCount = _list.Count();
        }

        // Property 

        public int CoreCount => _CoreCount;

        // Index
        public SYSTEM_LOGICAL_PROCESSOR_INFORMATION this[int index] => _list[index];

        // IEnumerable<SYSTEM_LOGICAL_PROCESSOR_INFORMATION>
        public IEnumerator<SYSTEM_LOGICAL_PROCESSOR_INFORMATION> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        // IEnumerable
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    #endregion

    #region post filter cpu info

    /// <summary>
    /// Fields follow the native order sequentially; GetSystemCPUInfo steps through the buffer by
    /// this struct's marshaled size.
    /// </summary>
    public struct SYSTEM_CPU_SET_INFORMATION
    {
        public uint Size;
        public CPU_SET_INFORMATION_TYPE Type;
        public CPU_SET Set;

        public override string ToString()
        {
            return $"{Set.LogicalProcessorIndex}: {Set.EfficiencyClass}";
        }

        public  int Index => Set.LogicalProcessorIndex;
        /// <summary>
        /// Because EfficiencyClass is a byte, every entry is exactly one of IsPCore or IsECore.
        /// </summary>
        public bool IsPCore => Set.EfficiencyClass >= 1; // Big core or SMT

        public bool IsECore => Set.EfficiencyClass == 0; // Small core
    }

    /// <summary>
    /// This class contains a list of CPU_INFO
    /// </summary>
    public class CpuInfo : IEnumerable<SYSTEM_CPU_SET_INFORMATION>
    {
        /// <summary>
        /// Public so CollectCPUInfo can filter it directly.
        /// </summary>
        public readonly List<SYSTEM_CPU_SET_INFORMATION> _list;
        private readonly bool _isHybrid;
        private readonly int _pCoreCount;
        private readonly int _ecoreCount;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="list"> list of CPU_INFO</param>
        internal CpuInfo(List<SYSTEM_CPU_SET_INFORMATION> list)
        {
            _list = list;
            _pCoreCount = _list.Count(e => e.IsPCore);
            _ecoreCount = _list.Count(e => e.IsECore);
            // Hybrid means at least one entry of each class. Otherwise both counts report 0: for
            // example, 16 entries all of class 0 give eCoreCount 0, not 16.
            _isHybrid = (_pCoreCount > 0 && _ecoreCount > 0);
            if (!_isHybrid)
            {
                _pCoreCount = 0;
                _ecoreCount = 0;
            }
        }

        // Property
        public int LogicalCoreCount => _list.Count;

        // Index
        public SYSTEM_CPU_SET_INFORMATION this[int index] => _list[index];

        // IEnumerable<SYSTEM_CPU_SET_INFORMATION>
        public IEnumerator<SYSTEM_CPU_SET_INFORMATION> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        // IEnumerable
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public bool IsHybrid => _isHybrid;

        public int pCoreCount => _pCoreCount;

        public int eCoreCount => _ecoreCount;
    }

    #endregion

    #region basic structure of Core Affinity api
    public enum CPU_SET_INFORMATION_TYPE
    {
        CpuSetInformation
    }
    public enum PROCESSOR_CACHE_TYPE
    {
        CacheUnified,
        CacheInstruction,
        CacheData,
        CacheTrace
    }
    public struct CACHE_DESCRIPTOR
    {
        public byte Level;
        public byte Associativity;
        public ushort LineSize;
        public uint Size;
        public PROCESSOR_CACHE_TYPE Type;
    }
    public struct CPU_CLASS
    {
        public UInt32 Reserved;
        public byte SchedulingClass;
    }
    /// <summary>
    /// Each flag property tests one bit of Status; for example, Status 0x3 makes Parked and
    /// Allocated true.
    /// </summary>
    public struct CPU_INNER_STATUS
    {
        public byte Status;

        public bool Parked => (Status & (byte)CpuStatusBit.Parked) == (byte)CpuStatusBit.Parked;
        public bool Allocated => (Status & (byte)CpuStatusBit.Allocated) == (byte)CpuStatusBit.Allocated;
        public bool AllocatedToTargetProcess => (Status & (byte)CpuStatusBit.AllocatedToTargetProcess) == (byte)CpuStatusBit.AllocatedToTargetProcess;
        public bool RealTime => (Status & (byte)CpuStatusBit.RealTime) == (byte)CpuStatusBit.RealTime;

        [Flags]
        private enum CpuStatusBit
        {
            Parked = 0x1,
            Allocated = 0x2,
            AllocatedToTargetProcess = 0x4,
            RealTime = 0x8
        }
    }
    /// <summary>
    /// Offsets are fixed to match the native CPU set layout. FlagsAndStatus and Scheduling both
    /// start at offset 11, so they are two views of the same bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct CPU_SET
    {
        [FieldOffset(0)]
        public uint Id;
        [FieldOffset(4)]
        public short Group;
        [FieldOffset(6)]
        public byte LogicalProcessorIndex;
        [FieldOffset(7)]
        public byte CoreIndex;
        [FieldOffset(8)]
        public byte LastLevelCacheIndex;
        [FieldOffset(9)]
        public byte NumaNodeIndex;
        [FieldOffset(10)]
        public byte EfficiencyClass;
        [FieldOffset(11)]
        public CPU_STATUS FlagsAndStatus;
        [FieldOffset(11)]
        public CPU_CLASS Scheduling;
        [FieldOffset(16)]
        public UInt64 AllocationTag;
    }
    public struct CPU_STATUS
    {
        public byte AllFlags;
        public CPU_INNER_STATUS CpuStatus;
    }
    /// <summary>
    /// RelationProcessorCore is 0, which is the value GetLogicalProcessorInfo keeps.
    /// </summary>
    public enum LOGICAL_PROCESSOR_RELATIONSHIP
    {
        RelationProcessorCore,
        RelationCache,
        RelationNumaNode,
        RelationProcessorPackage,
        RelationGroup,
        RelationProcessorDie,
        RelationNumaNodeEx,
        RelationProcessorModule,
        RelationAll = 0xffff
    }
    public struct NUMANODE
    {
        public UInt32 NodeNumber;
    }
    public struct PROCESSORCORE
    {
        public byte Flags;
    }
    /// <summary>
    /// Every member starts at offset 0, and the two Reserved fields fix the size at 16 bytes,
    /// matching the native union's width.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct SYSTEM_LOGICAL_PROCESSOR_INFORMATION_UNION
    {
        [FieldOffset(0)]
        public PROCESSORCORE ProcessorCore;
        [FieldOffset(0)]
        public NUMANODE NumaNode;
        [FieldOffset(0)]
        public CACHE_DESCRIPTOR Cache;
        [FieldOffset(0)]
        private UInt64 Reserved1;
        [FieldOffset(8)]
        private UInt64 Reserved2;
    }
    public struct SYSTEM_LOGICAL_PROCESSOR_INFORMATION
    {
        /// <summary>
        /// Pointer-sized bit mask of the logical processors on this core. GetCoreMask casts it to
        /// long and ORs it into its masks.
        /// </summary>
        public UIntPtr ProcessorMask;
        public LOGICAL_PROCESSOR_RELATIONSHIP Relationship;
        public SYSTEM_LOGICAL_PROCESSOR_INFORMATION_UNION ProcessorInformation;
    }
    #endregion
}
