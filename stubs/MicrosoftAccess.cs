// Stand-in für Microsoft Access (Microsoft.Office.Interop.Access), das hier nicht laufen kann.
// Stands in for Microsoft Access, reached through COM on Windows, which cannot run on this machine.
// Nur die Member, die BuildDelivery aufruft; es wird kein VBA ausgeführt und nichts komprimiert.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Access
{
    public enum AcQuitOption
    {
        acQuitSaveAll,
        acQuitSaveNone
    }

    public enum AcFormView
    {
        acDesign
    }

    public enum AcFormOpenDataMode
    {
        acFormPropertySettings
    }

    public enum AcWindowMode
    {
        acWindowNormal
    }

    public enum AcSysCmdAction
    {
    }

    public enum AcCommand
    {
        acCmdCompileAndSaveAllModules
    }

    public class Application
    {
        private string CurrentDatabase = null;

        public bool Visible { get; set; }

        public bool IsCompiled { get; private set; }

        /// <summary>
        /// Die geöffneten Formulare der aktuellen Datenbank, nach Namen.
        /// </summary>
        public Dictionary<string, Form> Forms { get; } = new Dictionary<string, Form>();

        public DoCmd DoCmd { get; }

        public COMAddIns COMAddIns { get; } = new COMAddIns();

        public Application()
        {
            DoCmd = new DoCmd(this);
        }

        /// <summary>
        /// Ignores exclusive and password, which Access applies.
        /// </summary>
        public void OpenCurrentDatabase(string filepath, bool exclusive, string password)
        {
            // Access scheitert an einer fehlenden Datei
            if (!File.Exists(filepath))
            {
                throw new FileNotFoundException("Could not find file " + filepath, filepath);
            }
            CurrentDatabase = filepath;
        }

        public void CloseCurrentDatabase()
        {
            Forms.Clear();
            CurrentDatabase = null;
        }

        /// <summary>
        /// Kopiert die Quelldatei in die Zieldatei (es wird nichts komprimiert).
        /// </summary>
        public bool CompactRepair(string sourceFile, string destinationFile, bool logFile)
        {
            // Overwrites an existing destination; Access's CompactRepair fails if it already
            // exists.
            File.Copy(sourceFile, destinationFile, true);
            return true;
        }

        public void Quit(AcQuitOption option)
        {
            // Geöffnete Formulare speichern
            if (option == AcQuitOption.acQuitSaveAll)
            {
                foreach (var form in Forms)
                {
                    Console.WriteLine("Access: saved form " + form.Key + " with caption \"" + form.Value.Caption + "\" in " + CurrentDatabase);
                }
            }
            CloseCurrentDatabase();
        }

        public void Run(string procedure)
        {
            Console.WriteLine("Access: ran " + procedure + " in " + CurrentDatabase);
        }

        public void RunCommand(AcCommand command)
        {
            // acCmdCompileAndSaveAllModules
            Console.WriteLine("Access: compiled and saved all modules of " + CurrentDatabase);
            IsCompiled = true;
        }

        public void SysCmd(AcSysCmdAction action, object argument2, object argument3)
        {
            // 603: .mde aus der .mdb erzeugen (hier eine Kopie)
            if ((int)action == 603)
            {
                File.Copy((string)argument2, (string)argument3, true);
            }
        }
    }

    public class DoCmd
    {
        private readonly Application app;

        public DoCmd(Application app)
        {
            this.app = app;
        }

        public void OpenForm(string formName, AcFormView view, object filterName, object whereCondition, AcFormOpenDataMode dataMode, AcWindowMode windowMode)
        {
            // Any name gets a new form here; Access raises an error for an unknown form.
            app.Forms[formName] = new Form();
        }
    }

    public class Form
    {
        public string Caption { get; set; }
    }

    public class COMAddIns
    {
        public COMAddIn Item(string index)
        {
            if (index != "AccessAddIn.ADE")
            {
                throw new ArgumentException("COM add-in not found: " + index);
            }
            return new COMAddIn { Object = new AccessDE.AccessDeveloperExtensions() };
        }
    }

    public class COMAddIn
    {
        // dynamic wie bei eingebetteten Interop-Typen
        public dynamic Object { get; set; }
    }
}
