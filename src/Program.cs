/*
 * Chooses how the program runs from its command-line arguments. With no arguments, or a first
 * argument containing a backslash, it hides the console and opens the AZBACKUPRESTORE window,
 * passing that argument in the second case. Otherwise it shows the console, prints help for "/?",
 * and hands the arguments to backupCmd or RestoreCmd.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;


namespace JalbeRa
{
    static class Program
    {
        /// <summary>
        /// These are ShowWindow show-command values: 0 hides the window and 5 shows it.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;
        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int cmdShow);


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            IntPtr console =GetConsoleWindow();
            
            if (args.Count()==0)
            {
                ShowWindow(console, SW_HIDE);
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new AZBACKUPRESTORE());
                return;
            }
            else
            {
                // A backslash marks the argument as a path, so it opens the window instead of
                // being read as a command.
                if (args[0].Contains("\\"))
                {
                    ShowWindow(console, SW_HIDE);
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new AZBACKUPRESTORE(args[0]));
                    return;
                }
                else
                {
                    ShowWindow(console, SW_SHOW);
                }
            }


            // The help text does not return, but a first argument of "/?" alone matches neither
            // command check below, so the program then ends.
            if ( args[0].Contains("/?"))
            {
                    Console.WriteLine("This tool allows to backup or the restore ABE Workspaces. ");
                    Console.WriteLine("Usage:");
                    Console.WriteLine("\t >JalbeRa.exe backup  \"WS Name\" \"Folder Path\"");
                    Console.WriteLine("\t >JalbeRa.exe restore \"abebkp File Path\" \"Folder to restore\"");
                    Console.WriteLine("If you don't use any parameter, it will open the Windows AEbackup tool.");
                    Console.WriteLine("\nFor more details on each command use the following:");
                    Console.WriteLine("\t >JalbeRa.exe backup /?");
                    Console.WriteLine("\t >JalbeRa.exe restore /?");


                }


                // Matching ignores case and looks for a substring. Backup is checked first, so a
                // first argument containing both words runs backup only.
                if (args[0].ToUpper().Contains("BACKUP"))
            {
                // Only the constructor is invoked here, and the object is not kept.
                new backupCmd(args);
                return;
            }
            if(args[0].ToUpper().Contains("RESTORE"))
            {
                // Unlike backup, restore needs an explicit makeRestore call after construction.
                RestoreCmd AZRCMD = new RestoreCmd(args);
                AZRCMD.makeRestore();
            }

          
        }
    }

}
