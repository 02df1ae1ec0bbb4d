/*
 * Copies the bundle's attached MSI into a folder on the user's desktop, naming the copy after the
 * given key and the current time. When the MSI is not yet in the temp AttachedContainer folder,
 * the bundle's attached files are first extracted there. Run reports through optional start,
 * complete and failed delegates, and any exception becomes a failed call carrying its message.
 */
using BundleGUI.helpers;
using System;
using System.IO;

namespace BundleGUI.tasks
{
    public class ExtractMsiInstallerTask
    {
        private string _key;
        public ExtractMsiInstallerTask(string key)
        {
            _key = key;
        }

        public delegate void TaskStartHandler();  //任务开始
        public TaskStartHandler TaskStartEvent;
        public delegate void TaskCompleteHandler(); //任务完成
        public TaskCompleteHandler TaskCompleteEvent;
        public delegate void TaskFailedHandler(string errorMsg); //任务失败
        public TaskFailedHandler TaskFailedEvent;

        public void Run()
        {
            try
            {
                TaskStartEvent?.Invoke();

                // Path of the bundle as launched, read from the engine's built-in variable; it is
                // used only as the extraction source.
                string filePath = MainBA.Model.Engine.StringVariables["WixBundleOriginalSource"];
                string tempPath = Path.GetTempPath();
                string desktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "ActiveImage Protector Components");
                string tempInstallerPath = Path.Combine(Path.Combine(tempPath, "AttachedContainer"), "AipInstaller.msi");
                if (!System.IO.File.Exists(tempInstallerPath))
                {
                    //从Bundle中提取出对应的msi安装文档，并复制到桌面上
                    helpers.ExtractMsiFilesHelper.ExtractMsiFromBundle(filePath, tempPath);
                }
                //创建目前并cope到桌面上
                if (!Directory.Exists(desktop))
                {
                    Directory.CreateDirectory(desktop);
                }
                // Key and a timestamp down to ten-thousandths of a second are joined with '#', so
                // copies made within the same second still get different names.
                string serial = string.Format("{0}#{1}", _key, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:ffff"));
                // The joined text is passed through EncryptHelper.MelnoniaAESEncrypt, and the
                // result becomes part of the file name.
                string fileName = string.Format("ActiveImage Protector 2022 Setup-{0}.msi", EncryptHelper.MelnoniaAESEncrypt(serial));
                string desktopFilePath = Path.Combine(desktop, fileName);

                // An existing file with the same name is removed first because File.Copy without
                // overwrite throws when the target exists.
                if (File.Exists(desktopFilePath))
                {
                    File.Delete(desktopFilePath);
                }
                File.Copy(tempInstallerPath, desktopFilePath);
                TaskCompleteEvent?.Invoke();
            }
            catch (Exception ex)
            {
                TaskFailedEvent?.Invoke(ex.Message);
            }
        }
    }
}
