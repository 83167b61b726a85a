/*
 * Drives a hardware key through the HAITAIAPI SKF calls. OpenDevice walks a chain of
 * enumerate-and-open steps from device to application to container, storing each handle and name
 * in fields. It then exports two certificates into certificateList and reads device info. The
 * subject getters index that list, 0 for the certificate exported with type true and 1 for the one
 * with type false, so they depend on OpenDevice having exported both. PIN calls and GetDevState
 * reuse the stored application handle and connect name, and CloseDevice releases the handles and
 * empties the list so a later open exports afresh.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Text;
namespace ClientTool
{

    public class HaitaiKey : KeyReaderBase
    {
        /// <summary>
        /// Filled by SKF_GetDevInfo in OpenDevice; GetDeviceID and GetDeviceName read its
        /// SerialNumber and Label.
        /// </summary>
        HAITAIAPI.DEVINFO devInfo;


        /// <summary>
        /// On a failing step this sets error to that call's code, logs it, closes whatever it
        /// opened earlier in reverse order, and returns IntPtr.Zero; once the enumerate and open
        /// calls have run it sets error to 0 and returns the container handle.
        /// </summary>
        private IntPtr OpenContainer(ref UInt32 error)
        {
            UInt32 ret;

            // Each length starts at its buffer size and is passed by ref, so the call can write
            // back a length.
            UInt32 connectNameLen = 1024;
            UInt32 containerNameLen = 1024;
            UInt32 appNameLen = 1024;
            IntPtr hDeviceHandle = new IntPtr();
            IntPtr hAppHandle = new IntPtr();
            IntPtr hContainerHandle = new IntPtr();
            StringBuilder strConnectName = new StringBuilder((int)connectNameLen);
            Byte[] appName = new Byte[appNameLen];
            Byte[] conName = new Byte[containerNameLen];
            if ((ret = HAITAIAPI.SKF_EnumDev(true, strConnectName, ref connectNameLen)) != 0)
            {
                error = ret;
                LogHelper.WriteErrorLog("SKF_EnumDev, ErrCode = " + ret);
                return IntPtr.Zero;
            }
            if ((ret = HAITAIAPI.SKF_ConnectDev(strConnectName.ToString(), ref hDeviceHandle)) != 0)
            {
                error = ret;
                LogHelper.WriteErrorLog("SKF_ConnectDev, ErrCode = " + ret);
                return IntPtr.Zero;
            }

            if ((ret = HAITAIAPI.SKF_EnumApplication(hDeviceHandle, appName, ref appNameLen)) != 0)
            {
                error = ret;
                LogHelper.WriteErrorLog("SKF_EnumApplication, ErrCode = " + ret);
                HAITAIAPI.SKF_DisConnectDev(hDeviceHandle);
                return IntPtr.Zero;
            }
            // Code page 936 (Simplified Chinese) decodes the raw name bytes; the whole 1024-byte
            // array is decoded, not only appNameLen bytes, so trailing zero bytes stay in the
            // string as characters.
            Encoding gb2312 = System.Text.Encoding.GetEncoding(936);
            string strName = gb2312.GetString(appName);

            if ((ret = (HAITAIAPI.SKF_OpenApplication(hDeviceHandle, strName, ref hAppHandle))) != 0)
            {
                error = ret;
                LogHelper.WriteErrorLog("SKF_OpenApplication, ErrCode = " + ret);
                HAITAIAPI.SKF_DisConnectDev(hDeviceHandle);
                return IntPtr.Zero;
            }


            if ((ret = HAITAIAPI.SKF_EnumContainer(hAppHandle, conName, ref containerNameLen)) != 0)
            {
                error = ret;
                LogHelper.WriteErrorLog("SKF_EnumContainer, ErrCode = " + ret);
                HAITAIAPI.SKF_CloseApplication(hAppHandle);
                HAITAIAPI.SKF_DisConnectDev(hDeviceHandle);
                return IntPtr.Zero;
            }

            StringBuilder containerNameStr = new StringBuilder(gb2312.GetString(conName));
            if ((ret = (HAITAIAPI.SKF_OpenContainer(hAppHandle, containerNameStr, ref hContainerHandle))) != 0)
            {
                LogHelper.WriteErrorLog("SKF_OpenContainer, ErrCode = " + ret);
            }
            error = 0;
            // Kept in fields so PIN calls, GetDevState, ExportCertificate and CloseDevice reuse
            // them without reopening.
            deviceHandle = hDeviceHandle;
            appHandle = hAppHandle;
            containerHandle = hContainerHandle;
            connectName = strConnectName.ToString();
            containerName = containerNameStr.ToString();
            this.appName = strName;
            return hContainerHandle;
        }

        /// <summary>
        /// If no container is open yet it opens one and stops with that error. type selects which
        /// certificate SKF_ExportCertificate returns, and every successful call appends to
        /// certificateList, so a second call with the same type adds a duplicate.
        /// </summary>
        private X509Certificate ExportCertificate(bool type, ref UInt32 error)
        {
            if (containerHandle == IntPtr.Zero)
            {
                OpenContainer(ref error);
                if (error != 0)
                {
                    return null;
                }
            }
            X509Certificate certificate = null;
            Byte[] signCert = new Byte[1024000];
            // One-element array carries the length into and out of the native call.
            int[] nLen = new int[1] { 4096 };
            error = HAITAIAPI.SKF_ExportCertificate(containerHandle, type, signCert, nLen);
            if (error != 0)
            {
                LogHelper.WriteErrorLog("SKF_ExportCertificate, ErrCode = " + error);
                return null;
            }
            certificate = new X509Certificate(signCert);
            certificateList.Add(certificate);
            return certificate;
        }

        /// <summary>
        /// Exports only while certificateList is empty, so a repeated OpenDevice adds no
        /// duplicates. Returns the first nonzero error: if the true export fails the false one is
        /// never tried and the list stays empty; if only the false one fails the list holds one
        /// certificate.
        /// </summary>
        private uint ExportCertificateEx()
        {
            uint error = 0;
            if (certificateList.Count == 0)
            {
                ExportCertificate(true, ref error);
                if (error != 0)
                {
                    return error;
                }
                ExportCertificate(false, ref error);
                if (error != 0)
                {
                    return error;
                }
                return error;
            }
            return error;
        }

        public override uint InitDevice(StringBuilder appName, StringBuilder adminPin, StringBuilder userPin)
        {
            return 0;
        }

        /// <summary>
        /// Closes in reverse of the order OpenContainer opened, then cancels a pending
        /// SKF_WaitForDevEvent and clears certificateList so the next OpenDevice exports again.
        /// </summary>
        public override void CloseDevice()
        {
            HAITAIAPI.SKF_CloseContainer(containerHandle);
            HAITAIAPI.SKF_CloseApplication(appHandle);
            HAITAIAPI.SKF_DisConnectDev(deviceHandle);
            HAITAIAPI.SKF_CancelWaitForDevEvent();
            certificateList.Clear();
        }

        /// <summary>
        /// Index 0 holds the certificate exported with type true, index 1 the one with type false;
        /// List indexing throws ArgumentOutOfRangeException when fewer were exported. Each getter
        /// below follows this pattern with its own prefix.
        /// </summary>
        public override string GetC(bool bSignFlag)
        {
            if (bSignFlag)
                return SubJectItem(certificateList[0].Subject, "C=");
            return SubJectItem(certificateList[1].Subject, "C=");
        }

        public override string GetCN(bool bSignFlag)
        {
            if (bSignFlag)
                return SubJectItem(certificateList[0].Subject, "CN=");
            return SubJectItem(certificateList[1].Subject, "CN=");
        }

        /// <summary>
        /// devInfo is only filled by OpenDevice. Before that, this returns the field's default
        /// value.
        /// </summary>
        public override string GetDeviceID()
        {
            return devInfo.SerialNumber;
        }

        public override string GetDeviceName()
        {
            return devInfo.Label;
        }

        /// <summary>
        /// Asks by connectName, which only OpenContainer sets; state starts at 0 and the method
        /// returns whatever the call leaves in it.
        /// </summary>
        public override uint GetDevState()
        {
            uint state = 0;
            HAITAIAPI.SKF_GetDevState(connectName, ref state);
            return state;
        }

        public override string GetG(bool bSignFlag)
        {
            if (bSignFlag)
                return SubJectItem(certificateList[0].Subject, "G=");
            return SubJectItem(certificateList[1].Subject, "G=");
        }

        public override string GetL(bool bSignFlag)
        {
            if (bSignFlag)
                return SubJectItem(certificateList[0].Subject, "L=");
            return SubJectItem(certificateList[1].Subject, "L=");
        }

        public override string GetO(bool bSignFlag)
        {
            if (bSignFlag)
                return SubJectItem(certificateList[0].Subject, "O=");
            return SubJectItem(certificateList[1].Subject, "O=");
        }

        public override string GetOU(bool bSignFlag)
        {
            if (bSignFlag)
                return SubJectItem(certificateList[0].Subject, "OU=");
            return SubJectItem(certificateList[1].Subject, "OU=");
        }

        public override string GetS(bool bSignFlag)
        {
            if (bSignFlag)
                return SubJectItem(certificateList[0].Subject, "S=");
            return SubJectItem(certificateList[1].Subject, "S=");
        }

        public override string GetT(bool bSignFlag)
        {
            if (bSignFlag)
                return SubJectItem(certificateList[0].Subject, "T=");
            return SubJectItem(certificateList[1].Subject, "T=");
        }

        /// <summary>
        /// Returns OpenContainer's error, and the export and info steps run only when that error is
        /// 0. SKF_GetDevInfo fills devInfo here, which is why GetDeviceID and GetDeviceName need
        /// this call first.
        /// </summary>
        public override uint OpenDevice()
        {
            UInt32 SignAdminRetryCount = 0;
            UInt32 SignUserRetryCount = 0;
            bool isHex = false;
            UInt32 error = 0;
            OpenContainer(ref error);
            if (error != 0)
            {
                return error;
            }
            ExportCertificateEx();
            HAITAIAPI.SKF_GetPINInfo(appHandle, 1, ref SignAdminRetryCount, ref SignUserRetryCount, ref isHex);
            HAITAIAPI.SKF_GetDevInfo(deviceHandle, ref devInfo);
            return error;
        }

        /// <summary>
        /// Returns 0 when SKF_WaitForDevEvent reports a nonzero code, otherwise the value the call
        /// wrote to connectHandle; the device name it writes goes into a throwaway StringBuilder.
        /// </summary>
        public override uint WaitForDevEvent()
        {
            UInt32 nameLen = 256;
            UInt32 connectHandle = 0;
            if (HAITAIAPI.SKF_WaitForDevEvent(new StringBuilder((int)nameLen), ref nameLen, ref connectHandle) != 0)
            {
                return 0;
            }
            return connectHandle;


        }

        /// <summary>
        /// Needs the application handle from OpenContainer, so OpenDevice must run first; the SKF
        /// return code is passed through and pulRetryCount holds whatever the call writes.
        /// </summary>
        public override uint VerifyPIN(uint ulPINType, StringBuilder szPIN, ref uint pulRetryCount)
        {
            return HAITAIAPI.SKF_VerifyPIN(appHandle, ulPINType, szPIN, ref pulRetryCount);
        }

        /// <summary>
        /// Same handle precondition as VerifyPIN; the admin PIN and new user PIN go straight to
        /// SKF_UnblockPIN, whose code is returned unchanged.
        /// </summary>
        public override uint UnblockPIN(StringBuilder adminPin, StringBuilder userPin, ref uint pulRetryCount)
        {
            return HAITAIAPI.SKF_UnblockPIN(appHandle, adminPin, userPin, ref pulRetryCount);
        }
    }
}
