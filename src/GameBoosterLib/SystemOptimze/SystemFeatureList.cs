using GameBoosterLib.ProcessOptimize;
using GameBoosterLib.WindowsService;

namespace GameBoosterLib.SystemOptimze
{
    /// <summary>
    /// Features the system tuning can switch.
    /// </summary>
    public enum SystemFeatureList
    {
        /// <summary>
        /// 搶佔系統CPU資源
        /// </summary>
        Processor,
        /// <summary>
        /// 搶佔記憶體
        /// </summary>
        Memory,
        /// <summary>
        /// 檔案和印表機共用
        /// </summary>
        FilePrintSharing,
        /// <summary>
        /// 自動更新
        /// </summary>
        AutomaticUpdate,
        /// <summary>
        /// 剪貼簿
        /// </summary>
        Clipboard,
        /// <summary>
        /// Windows 遊戲功能支援
        /// </summary>
        WindowsHotkey,
        /// <summary>
        /// CoreAffinity 設定
        /// </summary>
        CoreAffinity,
        GPUPriorityMaxine
    }
}
