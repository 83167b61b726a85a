using System;
using System.Collections.Generic;
using System.Linq;
using garverex.esa.pub;

namespace garverex.esa.pri
{
    /// <summary>
    /// The library's settings: the program works with USB keys (SKF) and their stores.
    /// </summary>
    static class CfgHolder
    {
        /// <summary>
        /// Native provider names by alias. The stand-in core names its providers by their aliases,
        /// so the table is empty and names pass unchanged.
        /// </summary>
        private static readonly Dictionary<String, String> provAliases = new Dictionary<String, String>();

        public static bool isSKFMode()
        {
            return true;
        }

        public static String[] getDefWinCertStoreNames()
        {
            return new String[] { "MY" };
        }

        public static String[] getDefSkfCertStoreNames()
        {
            return new String[] { "Longmai", "HSIC" };
        }

        public static String prov_alias_to_native(String alias)
        {
            String nativeName;
            return provAliases.TryGetValue(alias, out nativeName) ? nativeName : alias;
        }

        public static String[] prov_native_to_alias(String[] nativeNames)
        {
            return nativeNames.Select(n => provAliases.FirstOrDefault(a => a.Value == n).Key ?? n).ToArray();
        }

        public static GarverexAlg getDefaultHashAlgForSign(GarverexAlg pubKeyAlg)
        {
            return pubKeyAlg == GarverexAlg.SM2 ? GarverexAlg.SM3 : GarverexAlg.SHA256;
        }
    }
}
