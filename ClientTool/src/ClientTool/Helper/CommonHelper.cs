/*
 * Helpers for loading WPF and GDI+ images from pack URIs, paths, base64 text and byte arrays, plus
 * process, module and registry chores. SaveCertPostSite and RestoreCertPostSite form a pair: the
 * first snapshots every subkey under both cryptography Provider keys into two dictionaries and
 * then prunes providers, and the second writes those dictionaries back. Both sides share one
 * pairing: the WOW6432Node key goes with mapProvider64 and the native key with mapProvider32. Most
 * helpers catch their own failures and return null or false instead of throwing.
 */
using ClientTool.Views;
using ClientTool.VO;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ClientTool.Helper
{
  public class CommonHelper
  {
    /// <summary>
    /// Maps each ImageType to a pack URI under Images/Inspect and decodes it; any exception is
    /// logged and null is returned.
    /// </summary>
    public static BitmapImage GetImgSource(ImageType imageType)
    {
      try
      {
        Uri uriSource = null;
        switch (imageType)
        {
          case ImageType.Ok:
            uriSource = new Uri("pack://application:,,,/Images/Inspect/Ok.png");
            break;
          case ImageType.Refresh:
            uriSource = new Uri("pack://application:,,,/Images/Inspect/Refresh.png");
            break;
          case ImageType.Warn:
            uriSource = new Uri("pack://application:,,,/Images/Inspect/Warn.png");
            break;
          case ImageType.ItemImg:
            uriSource = new Uri("pack://application:,,,/Images/Inspect/ItemImg.png");
            break;
          // Unlisted enum values fall back to the Refresh image rather than failing.
          default:
            uriSource = new Uri("pack://application:,,,/Images/Inspect/Refresh.png");
            break;
        }
        BitmapImage bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.UriSource = uriSource;
        bitmapImage.EndInit();
        return bitmapImage;
      }
      catch (Exception ex)
      {
        LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
        return null;
      }
    }

    /// <summary>
    /// Returns null if the path is not a valid absolute URI; a null path throws inside the try and
    /// also gives null.
    /// </summary>
    public static BitmapImage UrlToImage(string path)
    {
      BitmapImage bitmapImage = new BitmapImage();
      try
      {
        bitmapImage.BeginInit();
        bitmapImage.UriSource = new Uri(path);
        bitmapImage.EndInit();
      }
      catch (Exception)
      {
        return null;
      }
      return bitmapImage;
    }

    /// <summary>
    /// Used only by UnloadImportedDll to release one load reference of a module already mapped into
    /// this process.
    /// </summary>
    [DllImport("kernel32", SetLastError = true)]
    private static extern bool FreeLibrary(IntPtr hModule);

    /// <summary>
    /// Returns null for null or empty input, but malformed base64 or undecodable image data throws
    /// to the caller.
    /// </summary>
    public static ImageSource ConvertToImageSource(string base64String)
    {
      if (string.IsNullOrEmpty(base64String))
        return null;
      MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(base64String));
      ImageSourceConverter imageSourceConverter = new ImageSourceConverter();
      return (ImageSource) imageSourceConverter.ConvertFrom(memoryStream);
    }

    /// <summary>
    /// The URL is passed as the process file name, so whatever the system has registered for it
    /// gets opened; every failure is swallowed with no log.
    /// </summary>
    public static void OpenBrowser(string url)
    {
      try
      {
        new Process()
        {
          StartInfo = {
            FileName = url
          }
        }.Start();
      }
      catch
      {
      }
    }

    public static System.Drawing.Image ByteArrayToImage(byte[] Bytes)
    {
      // The image reads its stream for as long as it lives, so the stream is left open.
      return System.Drawing.Image.FromStream(new MemoryStream(Bytes));
    }

    /// <summary>
    /// Any failure, including a null array or bytes that are not an image, yields null instead of
    /// an exception.
    /// </summary>
    public static BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
    {
      BitmapImage bitmapImage = null;
      try
      {
        MemoryStream memoryStream = new MemoryStream(byteArray);
        bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.StreamSource = memoryStream;
        bitmapImage.EndInit();
      }
      catch
      {
        bitmapImage = null;
      }
      return bitmapImage;
    }

    /// <summary>
    /// Shows one fixed modal notice through MessageBoxView; no caller input is used.
    /// </summary>
    public static void ShowNonFunction()
    {
      MessageBoxView.Show("提示", "此功能尚在开发。", null, false, "取消", "确定");
    }

    /// <summary>
    /// The path must equal a module's FileName exactly, since the comparison is case-sensitive;
    /// only the first match is freed, and the FreeLibrary result is ignored.
    /// </summary>
    public static void UnloadImportedDll(string DllPath)
    {
      foreach (ProcessModule module in Process.GetCurrentProcess().Modules)
      {
        if (module.FileName == DllPath)
        {
          // This drops a single reference, so a DLL loaded several times stays mapped.
          CommonHelper.FreeLibrary(module.BaseAddress);
          break;
        }
      }
    }

    /// <summary>
    /// On true both maps hold the snapshot; on an unknown keyType the maps are still filled but
    /// nothing is deleted; on an exception both maps come back empty, which RestoreCertPostSite
    /// then rejects.
    /// </summary>
    public static bool SaveCertPostSite(
      KeyEmum keyType,
      out Dictionary<string, List<RegDataInfo>> mapProvider32,
      out Dictionary<string, List<RegDataInfo>> mapProvider64)
    {
      try
      {
        string str1 = "HKEY_LOCAL_MACHINE";
        string name1 = "SOFTWARE\\WOW6432Node\\Microsoft\\Cryptography\\Defaults\\Provider";
        string name2 = "SOFTWARE\\Microsoft\\Cryptography\\Defaults\\Provider";
        // Each Provider key is first exported by regedit to a .reg file in the working directory,
        // waiting for each export to finish before the registry is read or changed.
        Process.Start("regedit", string.Format(" /E {0} {1} ", "./Provider64.reg", Path.Combine(str1, name1))).WaitForExit();
        Process.Start("regedit", string.Format(" /E {0} {1} ", "./Provider32.reg", Path.Combine(str1, name2))).WaitForExit();
        // If either key is missing, OpenSubKey returns null and the loop below throws, so the
        // catch logs it and returns false.
        RegistryKey subKey1 = Registry.LocalMachine.OpenSubKey(name1, true);
        RegistryKey subKey2 = Registry.LocalMachine.OpenSubKey(name2, true);
        mapProvider32 = new Dictionary<string, List<RegDataInfo>>();
        mapProvider64 = new Dictionary<string, List<RegDataInfo>>();
        // Each value keeps its .NET runtime type name, for example a DWORD read as Int32, so the
        // restore can choose the matching registry kind.
        foreach (string subKeyName in subKey2.GetSubKeyNames())
        {
          List<RegDataInfo> regDataInfoList = new List<RegDataInfo>();
          RegistryKey providerKey = subKey2.OpenSubKey(subKeyName, true);
          foreach (string valueName in providerKey.GetValueNames())
            regDataInfoList.Add(new RegDataInfo()
            {
              name = valueName,
              type = providerKey.GetValue(valueName).GetType().Name,
              data = providerKey.GetValue(valueName)
            });
          mapProvider32[subKeyName] = regDataInfoList;
          providerKey.Close();
        }
        // Same capture for the WOW6432Node key, stored in mapProvider64.
        foreach (string subKeyName in subKey1.GetSubKeyNames())
        {
          List<RegDataInfo> regDataInfoList = new List<RegDataInfo>();
          RegistryKey providerKey = subKey1.OpenSubKey(subKeyName, true);
          foreach (string valueName in providerKey.GetValueNames())
            regDataInfoList.Add(new RegDataInfo()
            {
              name = valueName,
              type = providerKey.GetValue(valueName).GetType().Name,
              data = providerKey.GetValue(valueName)
            });
          mapProvider64[subKeyName] = regDataInfoList;
          providerKey.Close();
        }
        // Deletion runs only after both snapshots are complete, so every removed provider is
        // already recorded.
        switch (keyType)
        {
          case KeyEmum.Huashen:
            CommonHelper.DeleteClashRegSubKeyTree(ref subKey1, "HSIC");
            CommonHelper.DeleteClashRegSubKeyTree(ref subKey2, "HSIC");
            break;
          case KeyEmum.Longmai:
            CommonHelper.DeleteClashRegSubKeyTree(ref subKey1, "Longmai");
            CommonHelper.DeleteClashRegSubKeyTree(ref subKey2, "Longmai");
            break;
          // An unrecognised key type logs itself, closes both keys and fails without deleting
          // anything.
          default:
            LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name + " ,keyType = " + keyType.ToString());
            subKey1.Close();
            subKey2.Close();
            return false;
        }
        subKey1.Flush();
        subKey1.Close();
        subKey1.Dispose();
        subKey2.Flush();
        subKey2.Close();
        subKey2.Dispose();
        return true;
      }
      catch (Exception ex)
      {
        // Empty maps keep the out parameters assigned on the failure path.
        mapProvider32 = new Dictionary<string, List<RegDataInfo>>();
        mapProvider64 = new Dictionary<string, List<RegDataInfo>>();
        LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
        return false;
      }
    }

    /// <summary>
    /// Requires both keys to exist and both maps to be non-empty, else logs and returns false;
    /// exceptions during the writes are logged and give false, possibly after some keys were
    /// already restored.
    /// </summary>
    public static bool RestoreCertPostSite(
      Dictionary<string, List<RegDataInfo>> mapProvider32,
      Dictionary<string, List<RegDataInfo>> mapProvider64)
    {
      try
      {
        RegistryKey subKey1 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Microsoft\\Cryptography\\Defaults\\Provider", true);
        RegistryKey subKey2 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography\\Defaults\\Provider", true);
        if (subKey1 == null || subKey2 == null)
        {
          LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name + " ,子项不存在！");
          subKey1?.Close();
          subKey2?.Close();
          return false;
        }
        if (mapProvider32.Count <= 0 || mapProvider64.Count <= 0)
        {
          LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name + " ,还原数据不存在！");
          subKey1.Close();
          subKey2.Close();
          return false;
        }
        foreach (KeyValuePair<string, List<RegDataInfo>> keyValuePair in mapProvider32)
        {
          string key = keyValuePair.Key;
          List<RegDataInfo> regDataInfoList = keyValuePair.Value;
          // Entries with Microsoft in the name are skipped because DeleteClashRegSubKeyTree never
          // removes them.
          if (!key.Contains("Microsoft"))
          {
            // CreateSubKey opens the key if it survived the deletion or creates it otherwise, so
            // existing values are overwritten by name.
            RegistryKey registryKey = subKey2.CreateSubKey(key);
            foreach (RegDataInfo regDataInfo in regDataInfoList)
            {
              // Only four recorded type names are written; any other, such as String[] from a
              // multi-string value, is dropped silently.
              if (regDataInfo.type == "Int32")
                registryKey.SetValue(regDataInfo.name, regDataInfo.data, RegistryValueKind.DWord);
              else if (regDataInfo.type == "Int64")
                registryKey.SetValue(regDataInfo.name, regDataInfo.data, RegistryValueKind.QWord);
              else if (regDataInfo.type == "String")
                registryKey.SetValue(regDataInfo.name, regDataInfo.data, RegistryValueKind.String);
              else if (regDataInfo.type == "Byte[]")
                registryKey.SetValue(regDataInfo.name, regDataInfo.data, RegistryValueKind.Binary);
            }
            registryKey.Flush();
            registryKey.Close();
            registryKey.Dispose();
          }
        }
        // Mirrors the loop above, writing mapProvider64 back under the WOW6432Node key.
        foreach (KeyValuePair<string, List<RegDataInfo>> keyValuePair in mapProvider64)
        {
          string key = keyValuePair.Key;
          List<RegDataInfo> regDataInfoList = keyValuePair.Value;
          if (!key.Contains("Microsoft"))
          {
            RegistryKey registryKey = subKey1.CreateSubKey(key);
            foreach (RegDataInfo regDataInfo in regDataInfoList)
            {
              if (regDataInfo.type == "Int32")
                registryKey.SetValue(regDataInfo.name, regDataInfo.data, RegistryValueKind.DWord);
              else if (regDataInfo.type == "Int64")
                registryKey.SetValue(regDataInfo.name, regDataInfo.data, RegistryValueKind.QWord);
              else if (regDataInfo.type == "String")
                registryKey.SetValue(regDataInfo.name, regDataInfo.data, RegistryValueKind.String);
              else if (regDataInfo.type == "Byte[]")
                registryKey.SetValue(regDataInfo.name, regDataInfo.data, RegistryValueKind.Binary);
            }
            registryKey.Flush();
            registryKey.Close();
            registryKey.Dispose();
          }
        }
        subKey1.Flush();
        subKey1.Close();
        subKey1.Dispose();
        subKey2.Flush();
        subKey2.Close();
        subKey2.Dispose();
        return true;
      }
      catch (Exception ex)
      {
        LogHelper.WriteLog(MethodBase.GetCurrentMethod().Name, ex);
        return false;
      }
    }

    /// <summary>
    /// Deletes every subkey whose name contains none of skipProvider, Microsoft or the third fixed
    /// name; the ref argument is never reassigned.
    /// </summary>
    public static void DeleteClashRegSubKeyTree(ref RegistryKey registry, string skipProvider)
    {
      foreach (string subKeyName in registry.GetSubKeyNames())
      {
        // Contains is case-sensitive: with skipProvider "Abc", a subkey "Abc CSP" is kept while
        // "ABC CSP" and "Other CSP" are removed together with their whole trees.
        if (!subKeyName.Contains(skipProvider) && !subKeyName.Contains("Microsoft") && !subKeyName.Contains("Watchdata"))
          registry.DeleteSubKeyTree(subKeyName);
      }
    }
  }
}
