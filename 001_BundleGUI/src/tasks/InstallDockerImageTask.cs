/*
 * Deploys a Docker image to a remote host over SSH and reports progress through three delegate
 * fields. Run raises the start callback, tests the SSH login, stages the image and its install
 * script locally, uploads both to /tmp on the host, then makes the script executable and runs it
 * with the image path and the model's version. Each step stops at the first non-empty error string
 * and raises the failure callback once. The completion callback fires only after every step
 * succeeds, and exceptions also go to the failure callback.
 */
using System;
using System.IO;

using BundleGUI.helpers;
using BundleGUI.Constants;

namespace BundleGUI.Tasks
{
    public class InstallDockerImageTask
    {
        private String sshHost;
        private int sshPort;
        private String sshUser;
        private String sshPwd;

        public delegate void TaskCompleteHandler();
        /// <summary>
        /// These are public delegate fields, not events, so assigning one replaces any earlier
        /// handler; each is null-checked before it is raised.
        /// </summary>
        public TaskCompleteHandler TaskCompleteEvent;

        public delegate void TaskFailedHandler(string errorMsg);
        public TaskFailedHandler TaskFailedEvent;

        public delegate void TaskStartHandler();
        public TaskStartHandler TaskStartEvent;

        public InstallDockerImageTask(String sshHost, int sshPort, String sshUser, String sshPwd)
        {
            this.sshHost = sshHost;
            this.sshPort = sshPort;
            this.sshUser = sshUser;
            this.sshPwd = sshPwd;
        }

        public void Run()
        {
            try
            {
                //通知事件 安装Docker
                TaskStartEvent?.Invoke();

                // 测试连接
                SSHHelper sshHelper = new SSHHelper(sshHost, sshPort, sshUser, sshPwd);
                string ret = sshHelper.TestConnection();
                if (ret != "")
                {
                    // The localized template receives the connection error message as its format
                    // argument.
                    TaskFailedEvent?.Invoke(String.Format(MainBA.GetLocalizationValue("SSHNotConnected"), ret));
                    return;
                }

                // 本地准备部署文件
                PrepareDockerImage();

                // 上传
                string local_file = Path.Combine(TmpFilesHelper.GetTmpFilesPath(), TmpFileName.DockerImage);
                string remote_file = "/tmp/" + TmpFileName.DockerImage;
                ret = sshHelper.Upload(local_file, remote_file);
                if (ret != string.Empty)
                {
                    TaskFailedEvent?.Invoke(ret);
                    return;
                }

                // 上传脚本
                local_file = Path.Combine(TmpFilesHelper.GetTmpFilesPath(), TmpFileName.DockerShell);
                string remote_shell = "/tmp/" + TmpFileName.DockerShell;
                ret = sshHelper.Upload(local_file, remote_shell);
                if (ret != string.Empty)
                {
                    TaskFailedEvent?.Invoke(ret);
                    return;
                }

                // 执行脚本
                string command = string.Format("chmod 700 {0} && {0} {1} {2}", remote_shell, remote_file, MainBA.Model.Version.ToString());
                ret = sshHelper.RunCommand(command);
                if (ret != string.Empty)
                {
                    TaskFailedEvent?.Invoke(ret);
                    return;
                }

                TaskCompleteEvent?.Invoke();
            }
            catch (Exception ex)
            {
                TaskFailedEvent?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Stages the image first and the script second; Run calls this between the connection test
        /// and the uploads.
        /// </summary>
        void PrepareDockerImage()
        {
            // copy docker镜像到临时文件
            TmpFilesHelper.CopyDepFilesIntoTmpDir(TmpFileName.DockerImage);

            // copy docker安装脚本到临时文件
            TmpFilesHelper.CopyDepFilesIntoTmpDir(TmpFileName.DockerShell);
        }
    }
}
