/*
 * Wraps the Windows SelectCMM call to choose the active color management module, identified by a
 * four-character code packed into a UInt32. String codes are reversed, ASCII-encoded and read with
 * BitConverter, so that on a little-endian machine their first character lands in the high byte.
 * The fixed codes are stored already reversed. SetupAdobe picks between two fixed codes, and
 * ResetCmm passes zero.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace ColorConvert
{
    public static class CmmSelect
    {
        /// <summary>
        /// Kernelインターフェース取得
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 GetLastError();
        [DllImport("mscms.dll", SetLastError = true)]
        static extern bool SelectCMM(UInt32 cmmID);
        [DllImport("Icm32.dll")]
        static extern UInt32 CMGetInfo(String dwinfo);

        /// <summary>
        /// カラーマネージメントシステムの切り替え
        /// </summary>
        /// <param name="cmmName">切り替え名称</param>
        /// <returns>成否</returns>
        public static bool SelectCmm(string cmmName)
        {
            // 付与する名称の逆配列処理
            string cmm = ReverseString(cmmName);
            // A name shorter than four characters makes ToUInt32 throw. A longer name contributes
            // only its last four characters after reversal, and characters outside ASCII encode as
            // '?'.
            return SelectCMM(BitConverter.ToUInt32(System.Text.Encoding.ASCII.GetBytes(cmm), 0));
        }

        /// <summary>
        /// カラーマネージメントシステムの切り替え(Adobe Color Management)
        /// </summary>
        /// <returns>成否</returns>
        public static bool SelectAdobe(bool isAdbe)
        {
            if (isAdbe)
            {
                // The literal is already in reversed order, so it skips ReverseString.
                if (SelectCMM(BitConverter.ToUInt32(System.Text.Encoding.ASCII.GetBytes("EBDA"), 0)))
                {
                    return true;
                } else {
                    return false;
                }
            }
            else {
                // This is the other fixed code, used when the Adobe choice is declined, and its
                // result is returned unchanged.
                bool isFlag = SelectCMM(BitConverter.ToUInt32(System.Text.Encoding.ASCII.GetBytes(" SCW"), 0));
                Marshal.GetLastWin32Error();
                return isFlag;
            }
        }

        /// <summary>
        /// カラーマネージメントシステムの切り替え(Adobe Color Management)
        /// </summary>
        /// <returns>成否</returns>
        public static bool SelectAdobe()
        {
            if (SelectCMM(BitConverter.ToUInt32(System.Text.Encoding.ASCII.GetBytes("EBDA"), 0)))
            {
                return true;
            }
            else {
                return false;
            }
        }

        public static bool SelectCmm(UInt32 cmm)
        {
            return SelectCMM(cmm);
        }

        public static bool ResetCmm()
        {
            // Zero is passed straight through as the module identifier.
            return SelectCMM(0x0000);
        }

        /// <summary>
        /// CMGetInfo
        /// </summary>
        /// <param name="dwinfo">Feature name to retrieve information about.</param>
        /// <returns>If the function succeeds, the return value is ERROR_SUCCESS.</returns>
        public static UInt32 CmGetInfo(String dwinfo)
        {
            return CMGetInfo(dwinfo);
        }

        /// <summary>
        /// 文字列の反転・検索処理用の逆配列
        /// </summary>
        private static string ReverseString(string s)
        {
            char[] arr = s.ToCharArray();
            Array.Reverse(arr);
            return new string(arr);
        }

        /// <summary>
        /// アドビカラー設定切替
        /// </summary>
        /// <param name="adodeSetting">切替設定</param>
        public static bool SetupAdobe(bool adodeSetting)
        {
            bool isFlag = false;
            // Both branches only pass on the boolean result of the matching SelectAdobe call.
            if(adodeSetting)
            {
                if (SelectAdobe())
                {
                    isFlag = true;
                }
            }
            else
            {
                if(SelectAdobe(false))
                {
                    isFlag = true;
                }
                else
                {
                    isFlag = false;
                }
            }
            return isFlag;
        }
    }
}
