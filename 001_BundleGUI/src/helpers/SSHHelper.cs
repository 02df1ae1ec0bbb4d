/*
 * Wraps SSH.NET so callers can test an SSH login, copy a local file by SCP, or run one remote
 * command, each returning error text instead of throwing. Every call opens its own connection from
 * the stored host, port, user and password, then disconnects and disposes it in finally. An empty
 * string means success; otherwise the string is an exception message or the command's standard
 * error.
 */
using System;
using System.IO;
using Renci.SshNet;

namespace BundleGUI.helpers
{
    public class SSHHelper
    {
        private string _sshHost;
        private int _sshPort;
        private string _sshUser;
        private string _sshPwd;

        public SSHHelper(String sshHost, int sshPort, String sshUser, String sshPwd)
        {
            _sshHost = sshHost;
            _sshPort = sshPort;
            _sshUser = sshUser;
            _sshPwd = sshPwd;
        }

        public string TestConnection()
        {
            SshClient sshClient = new SshClient(_sshHost, _sshPort, _sshUser, _sshPwd);
            string ret = string.Empty;
            try
            {
                sshClient.Connect();
            }
            catch (Exception ex)
            {
                // Connection failures become the returned message; callers treat any non-empty
                // result as failure.
                ret = ex.Message;
            }
            finally
            {
                sshClient.Disconnect();
                sshClient.Dispose();
            }

            return ret;
        }

        public string Upload(string localFile, string remotePath)
        {
            ScpClient scpClient = new ScpClient(_sshHost, _sshPort, _sshUser, _sshPwd);
            string ret = string.Empty;
            try
            {
                scpClient.Connect();
                scpClient.Upload(new FileInfo(localFile), remotePath);
            }
            catch (Exception ex)
            {
                ret = ex.Message;
            }
            finally
            {
                scpClient.Disconnect();
                scpClient.Dispose();
            }

            return ret;
        }

        public string RunCommand(string strCommand)
        {
            SshClient sshClient = new SshClient(_sshHost, _sshPort, _sshUser, _sshPwd);
            string ret = string.Empty;
            try
            {
                sshClient.Connect();
                var cmd = sshClient.RunCommand(strCommand);
                // The exit status is not checked: output on standard error counts as failure even
                // with a zero exit status, and a failing command that writes nothing to standard
                // error returns empty.
                if (cmd.Error != string.Empty)
                {
                    ret = cmd.Error;
                }
            }
            catch (Exception ex)
            {
                ret = ex.Message;
            }
            finally
            {
                sshClient.Disconnect();
                sshClient.Dispose();
            }

            return ret;
        }
    }
}
