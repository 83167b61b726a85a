/*
 * Maps the public GarverexAlg values to the core's numeric algorithm ids, picks the fields that
 * installing needs out of the server's encrypted-key JSON, and wraps base64 conversion.
 * Certificate decodes its stored base64 through b64Dec before handing the bytes to
 * X509Certificate.
 */
using System;
using System.Collections.Generic;
using garverex.esa.pub;
using Newtonsoft.Json.Linq;

namespace garverex.esa.pri
{
    static class InnerUtil
    {
        /// <summary>
        /// Has an entry for every GarverexAlg member, so GarverexAlg2CoreAlg finds any declared
        /// value; an int cast to the enum outside those eight throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<GarverexAlg, int> coreAlgs = new Dictionary<GarverexAlg, int>
        {
            { GarverexAlg.AES, CoreBrg.ALG_AES }, { GarverexAlg.DES3, CoreBrg.ALG_DES3 },
            { GarverexAlg.SM4, CoreBrg.ALG_SM4 }, { GarverexAlg.RSA, CoreBrg.ALG_RSA },
            { GarverexAlg.SM2, CoreBrg.ALG_SM2 }, { GarverexAlg.SHA1, CoreBrg.ALG_SHA1 },
            { GarverexAlg.SHA256, CoreBrg.ALG_SHA256 }, { GarverexAlg.SM3, CoreBrg.ALG_SM3 }
        };

        /// <summary>
        /// Names to look for in the server's encrypted-key text.
        /// </summary>
        private static readonly String[] encPriKeyFields = { "userSeal", "encPrivateKeyUser", "userIV", "userCipher" };

        public static int GarverexAlg2CoreAlg(GarverexAlg alg)
        {
            return coreAlgs[alg];
        }

        /// <summary>
        /// The fields of the server's encrypted-key text (a JSON object) that installing needs; a
        /// field the text lacks is absent.
        /// </summary>
        public static Dictionary<String, String> parseEncPirKeyParam(String encPriKey)
        {
            // JObject.Parse throws on malformed text and on JSON that is not an object, such as an
            // array, so bad input raises an exception rather than giving an empty map.
            JObject json = JObject.Parse(encPriKey);
            var ht = new Dictionary<String, String>();
            foreach (String name in encPriKeyFields)
            {
                // A field that is missing is skipped. A field that is present but holds JSON null
                // is not a C# null here, so it is still kept.
                if (json[name] != null)
                {
                    // A string value comes back without its quotes, and a number keeps its text,
                    // so 12 gives "12".
                    ht[name] = json[name].ToString();
                }
            }
            return ht;
        }

        public static String b64Enc(byte[] bin)
        {
            return Convert.ToBase64String(bin);
        }

        public static byte[] b64Dec(String b64)
        {
            return Convert.FromBase64String(b64);
        }
    }
}
