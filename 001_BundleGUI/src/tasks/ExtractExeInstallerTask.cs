/*
 * Makes sure a named installer executable is present in an AttachedContainer folder under the
 * user's temp path, extracting the bundle's attached files there when it is missing. Run raises
 * the optional start delegate first, then either the complete delegate with the expected path or
 * the failed delegate with the exception message, so no exception reaches the caller.
 */
using BundleGUI.helpers;
using System;
using System.IO;

namespace BundleGUI.tasks
{
    public class ExtractExeInstallerTask
    {
        private string _exeFullName;
        public ExtractExeInstallerTask(string exeFullName)
        {
            _exeFullName = exeFullName;
        }

        public delegate void TaskStartHandler();  //任务开始
        public TaskStartHandler TaskStartEvent;
        public delegate void TaskCompleteHandler(string exePath); //任务完成
        public TaskCompleteHandler TaskCompleteEvent;
        public delegate void TaskFailedHandler(string errorMsg); //任务失败
        public TaskFailedHandler TaskFailedEvent;

        public void Run()
        {
            try
            {
                TaskStartEvent?.Invoke();

                string tempPath = Path.GetTempPath();
                string containerPath = Path.Combine(tempPath, "AttachedContainer");
                string exeInstallerPath = Path.Combine(containerPath, _exeFullName);

                // Extraction is skipped when the file is already there from an earlier run.
                if (!System.IO.File.Exists(exeInstallerPath))
                {
                    string filePath = MainBA.Model.Engine.StringVariables["WixBundleOriginalSource"];

                    // Deletes the old container folder so that extraction starts from an empty
                    // folder.
                    if (Directory.Exists(containerPath))
                    {
                        Directory.Delete(containerPath, true);
                    }

                    //从Bundle中提取出对应的安装文档
                    helpers.ExtractMsiFilesHelper.ExtractMsiFromBundle(filePath, tempPath);
                }

                // Passes on the path as computed; it is not checked again after extraction.
                TaskCompleteEvent?.Invoke(exeInstallerPath);
            }
            catch (Exception ex)
            {
                TaskFailedEvent?.Invoke(ex.Message);
            }
        }
    }
}
