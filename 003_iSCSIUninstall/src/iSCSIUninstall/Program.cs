using System;
using System.Collections.Generic;
using System.Threading;
using iSCSIUninstaller;

namespace iSCSIUninstall
{
    static class Program
    {

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // When the product key is missing, Core does nothing and the program exits quietly.
            Core(args);
        }

        /// <summary>
        /// Flags are matched with List.Contains, so only exact, case-sensitive arguments count.
        /// </summary>
        static string FORCE = "/force";
        static string SKIP = "/skip";
        static string FIX_155 = "/fix155";

        static string ISSUE_VERSION = "1.0.2.155";
        static string iSCSIServiceRegistryKey = @"SYSTEM\CurrentControlSet\Services\PriteFen\ISCSI";
        static string iSCSIServiceRegistryKeyTmp = @"SYSTEM\CurrentControlSet\Services\PriteFen_tmp\ISCSI";
        static string iSCSIServiceRegistryKeyTmpRoot = @"SYSTEM\CurrentControlSet\Services\PriteFen_tmp";

        /// <summary>
        /// /s copies all subkeys and /f overwrites without prompting; the copy sits under its own
        /// root so deleteTmp can remove it whole.
        /// </summary>
        static string copyOldRegToTmp = string.Format("reg copy HKLM\\{0} HKLM\\{1} /s /f", iSCSIServiceRegistryKey, iSCSIServiceRegistryKeyTmp);
        static string copyTmpToNew = string.Format("reg copy HKLM\\{0} HKLM\\{1} /s /f", iSCSIServiceRegistryKeyTmp, iSCSIServiceRegistryKey);
        static string deleteTmp = string.Format("reg delete HKLM\\{0} /f", iSCSIServiceRegistryKeyTmpRoot); 

        static private void Core(string[] args)
        {

            var reg = Microsoft.Win32.Registry.LocalMachine;
            // Opened writable because UsedApplication is changed on this key.
            var sub = reg.OpenSubKey(Constant.ISCSI_REGISTRY, true);
            List<string> argmnt = new List<string>();
            if (sub != null)
            {
                var unCmd = sub.GetValue(Constant.UNINSTALL_KEY).ToString();
                for (int i = 0; i < args.Length; i++)
                {
                    argmnt.Add(args[i]);
                    // Every argument, including this program's own flags, is passed on to the
                    // uninstaller.
                    unCmd = unCmd + " " + args[i];
                }
                // もしskipがあったら実行しない
                if (argmnt.Contains(SKIP)) return;

                if (argmnt.Contains(FIX_155))
                {

                    var version = sub.GetValue(Constant.DISPLAY_VERSION).ToString();
                    // もし1.0.2.155以前かつ/fix155、であれば強引にやる
                    // サービスレジストリを~_tmp~に退避してからアンインストールし、
                    // インストールディレクトリが消えた後に元の場所へ戻す
                    var app = sub.GetValue(Constant.USED_APPLICATION).ToString(); // app保持
                    var intall = sub.GetValue(Constant.INSTALL_LOCATION).ToString(); // installl保持

                    if (0 >= new Version(version).CompareTo(new Version(ISSUE_VERSION)))
                    {
                        // The original value, kept in app, is written back after the restore.
                        sub.SetValue(Constant.USED_APPLICATION, "0");

                        RunCmd(copyOldRegToTmp);
                        RunCmd(unCmd);
                        // Polls every 3 seconds for at most 10 minutes, so an uninstaller that is
                        // cancelled, fails or leaves files behind does not keep the key aside.
                        var waitUntil = DateTime.UtcNow.AddMinutes(10);
                        while (System.IO.Directory.Exists(intall) && DateTime.UtcNow < waitUntil)
                        {
                            System.Threading.Thread.Sleep(3000);
                        }
                        // The backup is copied back once the folder is gone, when the uninstaller
                        // can no longer delete the restored service key, or once the wait has ended.
                        RunCmd(copyTmpToNew);
                        RunCmd(deleteTmp);
                        // CreateSubKey reopens the key, or recreates it if the uninstaller removed
                        // it, so the saved value can be written.
                        var subset = reg.CreateSubKey(Constant.ISCSI_REGISTRY);
                        subset.SetValue(Constant.USED_APPLICATION, app);
                        return;
                    }
                }
                
                // This is reached without /fix155, or with a version newer than 1.0.2.155.
                if (argmnt.Contains(FORCE))
                {
                    sub.SetValue(Constant.USED_APPLICATION, "0"); // check 用
                }
                RunCmd(unCmd);
            }

        }
        static private void RunCmd(string cmdStr)
        {
            // Every command is preceded by a one-second pause.
            System.Threading.Thread.Sleep(1000);
            using (System.Diagnostics.Process P = new System.Diagnostics.Process())
            {
                // "&exit" closes cmd after the command, which lets WaitForExit return.
                string cmd = string.Format("{0} {1}", cmdStr, "&exit");
                P.StartInfo.FileName = "cmd.exe";
                P.StartInfo.UseShellExecute = false;
                P.StartInfo.RedirectStandardInput = true;
                P.StartInfo.RedirectStandardOutput = true;
                P.StartInfo.RedirectStandardError = true;
                P.StartInfo.CreateNoWindow = true;
                P.Start();
                P.StandardInput.WriteLine(cmd);
                P.StandardInput.AutoFlush = true;
                // Output and errors are read asynchronously with no handler attached, so they are
                // discarded.
                P.BeginOutputReadLine();
                P.BeginErrorReadLine();
                P.WaitForExit();
            }
        }
    }

}
