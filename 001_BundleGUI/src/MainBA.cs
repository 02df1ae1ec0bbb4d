/*
 * Serves as the WiX bootstrapper application. Run builds the shared model, captures the UI
 * dispatcher, creates the view model, requests detection, and picks the update or main window from
 * the command line. It then blocks in the dispatcher loop and finally quits the engine with
 * Model.Result. The static properties expose this state to views and helpers; they stay null until
 * Run sets them, so the static helpers are only usable after that. Planning goes through Plan,
 * which records the action on the model before calling the engine, and PlanLayout settles a layout
 * directory first. When Display is None, a console is attached and OutputMessage writes to it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using BundleGUI.Enums;
using BundleGUI.Models;
using BundleGUI.ViewModels;
using BundleGUI.Views;
using BundleGUI.helpers;

[assembly: BootstrapperApplication(typeof(BundleGUI.MainBA))]

namespace BundleGUI
{
    public class MainBA : BootstrapperApplication
    {
        /// <summary>
        /// Assigned once in Run; every static helper below reads the engine, command and result
        /// through it.
        /// </summary>
        public static MainModel Model { get; private set; }

        public static Window View { get; private set; }

        public static MainViewModel ViewModel { get; private set; }

        public static Dispatcher Dispatcher { get; private set; }

        public static string OutputFile { get; set; }

        public static string MsiOutputPath { get; set; }


        /// <summary>
        /// A null or empty URI is silently ignored; anything else is handed to Process.Start.
        /// </summary>
        public static void LaunchUrl(string uri)
        {
            if (String.IsNullOrEmpty(uri))
                return;
            Process.Start(uri);
        }

        public static void LaunchApp(string appPath)
        {
            Process process = new Process();
            process.StartInfo.FileName = appPath;
            process.Start();
        }

        public static void RunCmd(string cmdStr)
        {
            CmdHelper.RunCmdGetExitCode(cmdStr);
        }

        public static void Plan(LaunchAction action)
        {
            // The action is saved on the model first, so the model records which action was last
            // requested when the engine plans it.
            Model.PlannedAction = action;
            Model.Engine.Plan(Model.PlannedAction);
        }

        public static void PlanLayout()
        {
            // Without a layout directory from the command line, the current directory is the
            // default. Only a Full display offers the folder dialog; in Passive or None display
            // this branch sets the directory but never calls Plan.
            if (String.IsNullOrEmpty(Model.Command.LayoutDirectory))
            {
                // layout directory was either not passed or does not exist, ask the user for the directory to place the layout
                Model.LayoutDirectory = Directory.GetCurrentDirectory();

                if (Model.Command.Display == Display.Full)
                {
                    // preserve bug of allowing the user to set the layout directory (which creates a directory on unelevated cancel)
                    Dispatcher.Invoke(new Action(() =>
                    {
                        var folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
                        folderBrowser.RootFolder = System.Environment.SpecialFolder.MyComputer;
                        folderBrowser.SelectedPath = Model.LayoutDirectory;
                        System.Windows.Forms.DialogResult result = folderBrowser.ShowDialog();

                        // end the application if the user cancels out of the dialog
                        if (System.Windows.Forms.DialogResult.OK == result)
                        {
                            Model.LayoutDirectory = folderBrowser.SelectedPath;
                            Plan(Model.Command.Action);
                        }
                        else
                        {
                            // Cancelling plans nothing and closes the window instead.
                            View.Close();
                        }
                    }));
                }
            }
            else
            {
                Model.LayoutDirectory = Model.Command.LayoutDirectory;
                Plan(Model.Command.Action);
            }
        }

        public static string CommandLineString()
        {
            // The arguments are joined with single spaces and not quoted. Callers such as Run only
            // do substring checks on the result.
            string[] cmdArgs = Model.Command.GetCommandLineArgs();
            return String.Join(" ", cmdArgs);

        }

        public static void OutputMessage(string message)
        {
            // Messages are only emitted when Display is None; in other modes they are dropped.
            if (Model.Command.Display == Display.None)
            {
                ConsoleHelper.WriteLine(message);
                // Text is appended only to an output file that already exists; this code never
                // creates the file.
                if (File.Exists(OutputFile))
                {
                    using (StreamWriter outputWriter = new StreamWriter(
                                OutputFile,  true, System.Text.Encoding.UTF8))
                    {
                        outputWriter.WriteLine(message);
                    }
                }
            }
        }

        protected override void Run()
        {
            Engine.Log(LogLevel.Standard, String.Format("Running the {0} Installer.", Constants.PrineFen.Product));
            Model = new MainModel(this);
            // Captures the dispatcher of the thread running Run, so other threads can marshal UI
            // work through MainBA.Dispatcher.
            Dispatcher = Dispatcher.CurrentDispatcher;
            ViewModel = new MainViewModel();

            Engine.Detect();

            // A substring test on the joined command line, so the argument matches anywhere in it.
            if (CommandLineString().Contains(CommandArg.AutoUpdate))
            {
                View = new UpdateView(ViewModel);
            }
            else
            {
                View = new MainView(ViewModel);
            }

            if (Model.Command.Display == Display.Passive || Model.Command.Display == Display.Full)
            {
                View.Show();
            }
            else if (Model.Command.Display == Display.None)
            {
                // The window is still shown but hidden and kept off the taskbar, so the same
                // view-model flow runs with no visible UI.
                ConsoleHelper.Attach();
                View.ShowInTaskbar = false;
                View.Visibility = Visibility.Hidden;
                View.Show();
            }

            // Blocks until the dispatcher shuts down; the console release and Engine.Quit below
            // run only after that.
            Dispatcher.Run();

            if (Model.Command.Display == Display.None)
            {
                ConsoleHelper.Free();
            }

            // Model.Result, as set during the session, becomes the code passed to the engine on
            // exit.
            Engine.Quit(Model.Result);
        }

        public static void CloseInstaller()
        {
            // Quits the engine with 0 before closing the view, no matter what Model.Result holds.
            Model.Engine.Quit(0);
            View.Close();
        }

        public static bool IsSilentMode()
        {
            // Only Full display counts as interactive, so Passive and None both report silent
            // mode.
            if (Model.Command.Display == Display.Full)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Builds a body of "key=value+" pairs ending in "Result=0x…" and POSTs it. For example, a
        /// Result of 1602 gives "0x642", which appears both in the body and in the URL.
        /// </summary>
        private void PostTelemetry()
        {
            string resultInHex = "0x" + Model.Result.ToString("x");

            StringBuilder telemetryBuilder = new StringBuilder();
            foreach (KeyValuePair<string, string> item in Model.Telemetry)
            {
                telemetryBuilder.AppendFormat("{0}={1}+", item.Key, item.Value);
            }

            telemetryBuilder.AppendFormat("Result={0}", resultInHex);

            // ContentLength is the UTF-8 byte count, not the character count, because non-ASCII
            // values take several bytes.
            byte[] telemetry = Encoding.UTF8.GetBytes(telemetryBuilder.ToString());

            try
            {
                var request = Model.CreateWebRequest(String.Format(Constants.PrineFen.TelemetryUrlFormat, Model.Version.ToString(), resultInHex));
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = telemetry.Length;

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(telemetry, 0, telemetry.Length);
                }

                // The response is opened and disposed at once; its body is ignored. An HTTP error
                // status surfaces as a WebException, which is caught below.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {

                }
            }
            catch (ArgumentException )
            {
                // eat all http exceptions...telemetry shouldn't hurt anything
            }
            catch (FormatException )
            {
                // eat all http exceptions...telemetry shouldn't hurt anything
            }
            catch (OverflowException )
            {
                // eat all http exceptions...telemetry shouldn't hurt anything
            }
            catch (ProtocolViolationException )
            {
                // eat all http exceptions...telemetry shouldn't hurt anything
            }
            catch (WebException )
            {
                // eat all http exceptions...telemetry shouldn't hurt anything
            }


        }
    }
}
