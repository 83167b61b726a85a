/*
 * Tests CheckManager's environment check and repair against data that each test writes. The
 * CheckData.json beside the program is replaced with one project, an optional conflict list and
 * the "浏览器设置" group, and files and registry values are made in a fresh temp folder and a fresh
 * HKCU subkey. CheckSoftwareInfo returns one summary line per problem group, and
 * GetSoftwareInfoDetails lists the entries of one group. Registry entries found missing are queued
 * in listNeedFixRegist for AutoFix. Dispose restores the shipped JSON and removes the folder and
 * the subkey, and the "check" collection keeps these tests from running at the same time.
 */
using ClientTool;
using ClientTool.Data;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Environment check and repair: CheckManager reads the CheckData.json, files and (Mono's
    /// emulated) registry values each test makes.
    /// </summary>
    [Collection("check")]
    public class CheckTests : IDisposable
    {
        /// <summary>
        /// The shipped JSON is read in the constructor and written back in Dispose, because
        /// WriteData overwrites this same file.
        /// </summary>
        private readonly string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CheckData.json");
        private readonly string shippedData;
        /// <summary>
        /// The Guid-named folder and registry key keep each test's files and values apart from
        /// those of other tests and from real settings.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "check-" + Guid.NewGuid().ToString("N"));
        private readonly string regKey = @"Software\ClientToolTest-" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Results of the latest CheckSoftwareInfo call stay on this object, where
        /// GetSoftwareInfoDetails, listNeedFixRegist and AutoFixStep2 read them afterwards.
        /// </summary>
        private readonly CheckManager checkManager = CheckManager.GetInstance();

        public CheckTests()
        {
            shippedData = File.ReadAllText(dataFile);
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            File.WriteAllText(dataFile, shippedData);
            Directory.Delete(dir, true);
            Registry.CurrentUser.DeleteSubKeyTree(regKey, false);
        }

        private void WriteData(object project, object conflicts = null, object browser = null, string projectName = "测试项目")
        {
            // The data always holds the test's project and the "浏览器设置" group that CheckBrowserInfo
            // reads. projectName lets a test write a second project under another name.
            var projects = new Dictionary<string, object> { { projectName, project }, { "浏览器设置", browser ?? new object[0] } };
            File.WriteAllText(dataFile, JsonConvert.SerializeObject(new { projects, conflicts = conflicts ?? new object[0] }));
        }

        private string MakeFile(string name, string content)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        private static string Md5(string path)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Produces 32 lower-case hex characters with no dashes, the same form as the md5
                // values the tests write into the data.
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", "").ToLower();
            }
        }

        private static object PathEntry(string name, string path, string md5)
        {
            // checkType names the group a failed entry is reported under, for example the "驱动文件"
            // that appears in the summary lines below.
            return new { name, type = "纯路径", filePath = path, version = "无", md5, checkType = "驱动文件" };
        }

        private static object ConflictEntry(string name, string path, string md5)
        {
            // Conflict entries carry no checkType; they are reported under the "文件冲突" group.
            return new { name, type = "纯路径", filePath = path, version = "无", md5 };
        }

        private object RegEntry(string name, string value, string expected)
        {
            // regeditPath joins the hive, subkey, value name and expected value with '|', and
            // points at this test's own subkey.
            return new { name, type = "修复注册表", regeditPath = "HKEY_CURRENT_USER|" + regKey + "|" + value + "|" + expected, checkType = "注册表" };
        }

        private void SetValue(string name, int value)
        {
            // CreateSubKey also opens a key that already exists, so repeated SetValue calls in one
            // test write into the same subkey.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regKey))
            {
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
        }

        [Fact]
        public void ShippedDataNamesTheProjectsTheCodeUses()
        {
            DateManager dm = new DateManager();
            foreach (string project in new[] { "龙脉_工具发证延期版", "华申_工具发证延期版" })
            {
                Assert.NotEmpty(dm.GetSoftwareInfos(project));
                Assert.StartsWith("http://", dm.MakeDownloadJson(project));
            }
            Assert.NotEmpty(dm.GetSoftwareInfos("浏览器设置"));
        }

        [Fact]
        public void ShippedProjectWithNothingInstalledOffersTheRepair()
        {
            // The driver service (not started) has its own group, so the missing files offer the repair.
            Assert.NotEmpty(checkManager.CheckSoftwareInfo("龙脉_工具发证延期版"));
            Assert.True(checkManager.AutoFixType());
        }

        [Fact]
        public void MatchingFilesYieldNoProblem()
        {
            string path = MakeFile("a.dll", "driver");
            WriteData(new[] { PathEntry("a.dll", path, Md5(path)) });
            // A file whose MD5 matches the data gives an empty result rather than a summary line.
            Assert.Empty(checkManager.CheckSoftwareInfo("测试项目"));
        }

        [Fact]
        public void MissingAndWrongFilesAreGroupedUnderTheirCheckType()
        {
            string wrong = MakeFile("b.dll", "changed");
            // One entry names a file that does not exist and the other a file whose MD5 differs.
            // Both are in the 驱动文件 group, so the summary counts 2.
            WriteData(new[] { PathEntry("a.dll", Path.Combine(dir, "a.dll"), "00"), PathEntry("b.dll", wrong, "0123456789abcdef0123456789abcdef") });
            List<string> result = checkManager.CheckSoftwareInfo("测试项目");
            Assert.Equal(new[] { "问题项: 驱动文件原因:存在2条异常地址" }, result);
            // The tree's header (its Tag) is the key the details window passes on.
            InspectItemInit.Instance.Headers.Clear();
            Assert.False(InspectItemInit.Instance.UpdateDataSource(result));
            List<string> details = checkManager.GetSoftwareInfoDetails(InspectItemInit.Instance.Headers.Single().ToString());
            Assert.Equal(2, details.Count);
            // Details follow the data's order, with the missing file first, and each line starts
            // with the entry name followed by its reason.
            Assert.StartsWith("a.dll原因:文件不存在!", details[0]);
            Assert.StartsWith("b.dll原因:MD5值不符合!", details[1]);
        }

        [Fact]
        public void WrongRegistryValueIsAnErrorAndMissingOneIsQueued()
        {
            // The value set to 3 where 0 is expected is reported as an error. The value that does
            // not exist yet is not counted in the summary but is queued for repair instead.
            SetValue("wrong", 3);
            WriteData(new[] { RegEntry("wrong", "wrong", "0"), RegEntry("missing", "missing", "1") });
            Assert.Equal(new[] { "问题项: 注册表错误原因:存在1条异常地址" }, checkManager.CheckSoftwareInfo("测试项目"));
            Assert.StartsWith("wrong原因:注册表值为:3应为:0", checkManager.GetSoftwareInfoDetails("注册表错误").Single());
            Assert.Equal("missing", checkManager.listNeedFixRegist.Single().name);
        }

        [Fact]
        public void FixRegistWritesTheQueuedValueSoTheNextCheckPasses()
        {
            WriteData(new[] { RegEntry("missing", "missing", "1") });
            checkManager.CheckSoftwareInfo("测试项目");
            // FixRegist writes each queued entry's expected value. GetValue must return the int 1,
            // so the value is stored as a number and not as a string.
            AutoFix.GetInstance().FixRegist(checkManager.listNeedFixRegist);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regKey))
            {
                Assert.Equal(1, key.GetValue("missing"));
            }
            checkManager.CheckSoftwareInfo("测试项目");
            Assert.Empty(checkManager.listNeedFixRegist);
        }

        [Fact]
        public void PresentConflictFilesAreReported()
        {
            string ok = MakeFile("a.dll", "driver");
            string other = MakeFile("other.exe", "other");
            Func<string, string, object> conflict = (name, md5) => ConflictEntry(name, Path.Combine(dir, name), md5);
            // An unknown ("null") or equal MD5 is a conflict; another MD5 or no file is not.
            WriteData(new[] { PathEntry("a.dll", ok, Md5(ok)) }, new[] { conflict("other.exe", "null"), conflict("a.dll", Md5(ok)), conflict("other.exe", "00"), conflict("none.exe", "null") });
            // The two conflicts counted are other.exe with the unknown MD5 and a.dll with an equal
            // MD5, and the details list them in the data's order.
            Assert.Equal(new[] { "问题项: 文件冲突原因:存在2条异常地址" }, checkManager.CheckSoftwareInfo("测试项目"));
            List<string> details = checkManager.GetSoftwareInfoDetails("文件冲突");
            Assert.Equal(new[] { "other.exe", "a.dll" }, details.Select(d => d.Substring(0, d.IndexOf("原因:存在冲突"))));
        }

        [Fact]
        public void ConflictUnderProgramFilesIsFoundWhenTheDataListsProgramFilesX86()
        {
            Directory.CreateDirectory(Path.Combine(dir, "Program Files"));
            string conflict = MakeFile(Path.Combine("Program Files", "c.dll"), "conflict");
            string ok = MakeFile("a.dll", "driver");
            // The data names the conflict under Program Files (x86) while the file sits under
            // Program Files. The check still finds it, and AutoFixStep2 deletes the file where it
            // was found.
            WriteData(new[] { PathEntry("a.dll", ok, Md5(ok)) }, new[] { ConflictEntry("c.dll", Path.Combine(dir, "Program Files (x86)", "c.dll"), "null") });
            Assert.Equal(new[] { "问题项: 文件冲突原因:存在1条异常地址" }, checkManager.CheckSoftwareInfo("测试项目"));
            checkManager.AutoFixStep2();
            Assert.False(File.Exists(conflict));
        }

        [Fact]
        public void RepairLeavesAlonePathsOfAnEarlierCheck()
        {
            string conflict = MakeFile("c.dll", "conflict");
            string ok = MakeFile("a.dll", "driver");
            WriteData(new[] { PathEntry("a.dll", ok, Md5(ok)) }, new[] { ConflictEntry("c.dll", conflict, "null") });
            checkManager.CheckSoftwareInfo("测试项目");
            // Checking another project replaces the results of the first check, so AutoFixStep2
            // has no conflict to remove and c.dll remains.
            WriteData(new[] { PathEntry("a.dll", ok, Md5(ok)) }, null, null, "另一项目");
            Assert.Empty(checkManager.CheckSoftwareInfo("另一项目"));
            checkManager.AutoFixStep2();
            Assert.True(File.Exists(conflict));
        }

        [Fact]
        public void FailedBrowserEntryReachesTheResult()
        {
            // Value 1001 already holds its expected 0 and 1004 holds 3, so only the
            // unsigned-control entry fails, and the result line is built from that entry's name.
            SetValue("1001", 0);
            SetValue("1004", 3);
            WriteData(new object[0], null, new[] { RegEntry("下载已签名的ActiveX控件", "1001", "0"), RegEntry("下载未签名的ActiveX控件", "1004", "0") });
            List<string> result = checkManager.CheckBrowserInfo();
            Assert.Equal(new[] { "IE浏览器未启用:下载未签名的ActiveX控件" }, result);
            InspectItemInit.Instance.Headers.Clear();
            Assert.False(InspectItemInit.Instance.UpdateBrowserDataSource(result));
            Assert.Contains("IE浏览器未启用", InspectItemInit.Instance.Headers.Single().ToString());
        }

        [Fact]
        public void CheckStateIsSetAndReadFromTwoThreadsAtOnce()
        {
            // Both threads set and read the flag 20000 times each at the same time. The test
            // passes if nothing throws or hangs and a later set of 3 reads back as 3.
            Action setAndGet = () =>
            {
                for (int i = 0; i < 20000; i++)
                {
                    checkManager.SetCheckStateFlag(1);
                    checkManager.GetCheckStateFlag();
                }
            };
            Task other = Task.Run(setAndGet);
            setAndGet();
            other.Wait();
            checkManager.SetCheckStateFlag(3);
            Assert.Equal(3, checkManager.GetCheckStateFlag());
        }

        [Fact]
        public void UnknownProjectAsksForTheAdministrator()
        {
            // A project name missing from the data gives a single line asking the user to contact
            // the administrator, not an empty list.
            WriteData(new object[0]);
            Assert.Equal(new[] { "未能找到相关信息，请联系管理员" }, checkManager.CheckSoftwareInfo("未知项目"));
        }
    }
}
