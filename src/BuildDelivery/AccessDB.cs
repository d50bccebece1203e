using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Access;

namespace BuildDelivery 
{
    /// <summary>
    /// All methods share the static app field: OpenAccessApplication must run before any method
    /// that uses app, and only one Access instance is tracked at a time.
    /// </summary>
    public static class AccessDB
    {
        public static Application app = null;

        /// <summary>
        /// The steps run in a fixed order: compile, then compact, then build the MDE, then quit. An
        /// exception in any step leaves Access running.
        /// </summary>
        public static FileInfo FullCompileToMDE(FileInfo mdbFile)
        {
            // Datenbank-Referenz setzen
            OpenAccessApplication();
            // VBA kompilieren
            CompileVBA(mdbFile);
            // Datenbankfehler beheben
            CompactAndRepair(mdbFile);
            // Datenbank als .mde speichern
            FileInfo newMDEFile = MakeMDE(mdbFile);
            // Access-App. schließen
            CloseAccessApplication();

            return newMDEFile;
        }

        /// <summary>
        /// Schließt die MSAccess Anwendung und gibt den Speicher frei.
        /// (Speichert kein einziges Access-Objekt.)
        /// </summary>
        public static void CloseAccessApplication()
        {
            // Throws if app is null, for example when called twice or before
            // OpenAccessApplication.
            app.Quit(AcQuitOption.acQuitSaveNone);
            app = null;
        }

        /// <summary>
        /// Schließt die MSAccess Anwendung und gibt den Speicher frei.
        /// (Speichert alle geöffneten Access-Objekte incl. die Access-DB ab.) 
        /// </summary>
        public static void CloseAccessApplicationSaveAll()
        {
            if (app != null)
            {
                app.Quit(AcQuitOption.acQuitSaveAll);
                if (Marshal.IsComObject(app)) Marshal.ReleaseComObject(app);
            } 
            else app = null;
            
            // This kills every MSACCESS process on the machine, including ones this class did not
            // start.
            CloseAllAccessProcesses();
        }

        /// <summary>
        /// Schließt alle laufenden MSAccess-Prozesse.
        /// </summary>
        public static void CloseAllAccessProcesses()
        {
            foreach (var process in System.Diagnostics.Process.GetProcessesByName("MSACCESS")) 
            { process.Kill(); }
        }

        /// <summary>
        /// Kompiliert die mdb-Datei und gibt den Speicherpfad zu erzeugten MDE-Datei an.
        /// </summary>
        public static FileInfo MakeMDE(FileInfo mdbFile)
        {
            string newMDEFile = mdbFile.FullName;
            // Only the last character is replaced, so "x.mdb" becomes "x.mde" and "x.accdb" would
            // become "x.accde".
            newMDEFile = newMDEFile.Remove(newMDEFile.Length - 1) + "e";
            // Comand für die Erstellung von .mde intern aufrufen
            app.SysCmd((AcSysCmdAction)603, mdbFile.FullName, newMDEFile);

            // The returned file may not exist if the SysCmd call did not create it. Callers check
            // Exists.
            return new FileInfo(newMDEFile);
        }

        /// <summary>
        /// Komprimiert die Datenbankdatei und repariert sie bei Bedarf.
        /// Die ursprüngliche Datenbankdatei wird überschrieben.
        /// </summary>
        /// <param name="accessFile">Die zu bearbeitende Access Datei</param>
        public static void CompactAndRepair(FileInfo accessFile)
        {
            // The temp file uses the same directory and extension, so the compacted copy sits next
            // to the source in the same format.
            string RandomTempDBPath = Path.Combine(accessFile.Directory.FullName, Path.GetRandomFileName() + accessFile.Extension);

            // Datenbank komprimieren
            app.CompactRepair(accessFile.FullName, RandomTempDBPath, false);

            app.Visible = false;

            FileInfo RandomTempDBFile = new FileInfo(RandomTempDBPath); 

            // The compacted copy overwrites the original and is then removed. If the copy fails,
            // the temp file stays behind.
            RandomTempDBFile.CopyTo(accessFile.FullName, true);
            RandomTempDBFile.Delete();
        }

        /// <summary>
        /// Öffnet die Microsoft Access Anwendung intern.
        /// </summary>
        public static Application OpenAccessApplication()
        {
            app = new Application();
            app.Visible = false;
            return app;
        }

        /// <summary>
        /// Compiles the mdb file and saves all modules
        /// </summary>
        public static void CompileVBA(FileInfo mdbFile)
        {
            // The database is opened exclusively (true) with an empty password.
            app.OpenCurrentDatabase(mdbFile.FullName, true, "");

            // Wenn nicht vorhanden, erzeuge neuen Code
            if (!app.IsCompiled)
            {
                app.RunCommand(AcCommand.acCmdCompileAndSaveAllModules);
            }

            // The database has to be closed here, because CompactAndRepair and MakeMDE then work
            // on the same file.
            app.CloseCurrentDatabase();
            app.Visible = false;

        }

    }
}
