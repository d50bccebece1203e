/*
 * Builds a delivery for the version given on the command line. Files are copied from the database
 * folder into a versioned delivery folder, and both databases there are compacted. The Main form
 * caption gets the version, AusliefernAuto runs in each database, and both are compiled to mde
 * through AccessDB. The folder is then split into a compiled delivery and a developer copy, both
 * are zipped, and an installer package is built and zipped. Every helper builds its paths from the
 * three static fields, so Main must set them before calling anything.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using Microsoft.Office.Interop.Access;
using System.Xml.Linq;

namespace BuildDelivery
{
    internal class Program
    {
        #region Membervariablen

        /// <summary>
        /// These defaults are replaced in Main by absolute paths under the parent of the current
        /// working directory.
        /// </summary>
        private static string DeliveryDir = @"..\Deliveries";
        private static string DatabaseDir = @"..\MSAccess";
        /// <summary>
        /// Used both as a folder name and inside zip file names, so it must be a valid path
        /// fragment.
        /// </summary>
        private static string DeliveryVersion = "";

        #endregion Membervariablen


        #region Methoden


        private static void Main(string[] args)
        {
            // Exactly one argument is required; otherwise only the usage text is printed and
            // nothing is built.
            if (args.Length != 1)
            {
                Console.WriteLine("Please give a version number in the format '5.0.7'.\nExample: 'BuildDelivery.exe 5.0.8' or 'BuildDelivery.exe 5.0.8'");
            }
            else
            {
                DatabaseDir  = new System.IO.FileInfo(@"../").Directory.FullName + @"/MSAccess/";
                DeliveryDir = new System.IO.FileInfo(@"../").Directory.FullName + @"/Deliveries";
                DeliveryVersion = args[0];
                // A dot is the only format check: "5.0.8" passes, "508" is rejected.
                if (!DeliveryVersion.Contains('.'))
                {
                    Console.WriteLine("Please give a version number in the format '5.0.7'.");
                }
                else
                {
                    Console.WriteLine("Copy files...");
                    // These paths point at the copies in the delivery folder, so the files in
                    // DatabaseDir are never changed.
                    string BEPath = DeliveryDir + @"/" + DeliveryVersion + @"/elkatoDaten.mdb";
                    string FEPath = DeliveryDir + @"/" + DeliveryVersion + @"/elkatoAbrechnung.mdb";
                    // Each CopyFile creates DeliveryDir/version/ if needed, overwrites the target
                    // and clears its ReadOnly flag.
                    CopyFile(@"elkato.ini");
                    CopyFile(@"GNU GENERAL PUBLIC LICENSE.pdf");
                    CopyFile(@"elkatoAbrechnung.mdb");
                    CopyFile(@"elkatoDaten.mdb");
                    CopyFile(@"logo.jpg");
                    Console.WriteLine("Set version number...");

                    // Ends every running MSACCESS process before AccessDB.OpenAccessApplication
                    // stores a new instance in AccessDB.app.
                    AccessDB.CloseAllAccessProcesses();
                    Application app = AccessDB.OpenAccessApplication();
                    // Datenbanken reparieren/komprimieren
                    app.CompactRepair(BEPath, BEPath + ".tmp", false);
                    app.CompactRepair(FEPath, FEPath + ".tmp", false);
                    // File.Move throws if the target exists, so each original is deleted before
                    // its compacted .tmp copy takes its place.
                    File.Delete(BEPath);
                    File.Delete(FEPath);
                    File.Move(BEPath + ".tmp", BEPath);
                    File.Move(FEPath + ".tmp", FEPath);
                    // Version setzen
                    app.OpenCurrentDatabase(FEPath, false, null);
                    // Main is opened in design view so the caption change can be stored in the
                    // form itself.
                    app.DoCmd.OpenForm("Main", AcFormView.acDesign, Missing.Value, Missing.Value, AcFormOpenDataMode.acFormPropertySettings, AcWindowMode.acWindowNormal);
                    app.Forms["Main"].Caption = "elkato Abrechnung " + DeliveryVersion;
                    // Quitting with save-all writes the caption, for example "elkato Abrechnung
                    // 5.0.8", and then kills all Access processes.
                    AccessDB.CloseAccessApplicationSaveAll();

                    Console.WriteLine("Run AusliefernAuto...");
                    // Each call uses its own new Access instance that opens the file, runs the VBA
                    // procedure and quits with save-all.
                    RunAccessFunction(BEPath, "AusliefernAuto");
                    RunAccessFunction(FEPath, "AusliefernAuto");

                    Console.WriteLine("Compile to mde...");
                    // The mde path is the mdb path with its last character replaced by "e", e.g.
                    // elkatoDaten.mdb becomes elkatoDaten.mde. Whether that file exists is the
                    // only success test.
                    FileInfo NewBEFile = AccessDB.FullCompileToMDE(new FileInfo(BEPath));
                    if (!NewBEFile.Exists)
                    {
                        Console.WriteLine("Error occured! The file " + BEPath + " could not be compiled.");
                        // On failure the frontend is not compiled and no further steps run.
                        AccessDB.CloseAccessApplicationSaveAll();
                    }
                    else
                    {
                        FileInfo NewFEFile = AccessDB.FullCompileToMDE(new FileInfo(FEPath));
                        if (!NewFEFile.Exists)
                        {
                            Console.WriteLine("Error occured! The file " + FEPath + " could not be compiled.");
                            AccessDB.CloseAccessApplicationSaveAll();
                        }
                        else
                        {
                            // FullCompileToMDE has already quit Access and set AccessDB.app to
                            // null, so this call only kills leftover Access processes.
                            AccessDB.CloseAccessApplicationSaveAll();

                            // Entwicklungsversion erstellen
                            // Kopiere mdb-Dateien und File Dependencies in die Entwicklungsversion
                            Console.WriteLine("Create second copy...");
                            // The copy is taken while the folder holds both mdb and mde files. The
                            // deletes below leave only mde files in the delivery and only mdb
                            // files in the developer copy.
                            Utility.DirectoryCopy(DeliveryDir + @"/" + DeliveryVersion, DeliveryDir + @"/" + DeliveryVersion + @"_Entwickler", true);
                            // Lösche temporäre mdbs
                            File.Delete(BEPath);
                            File.Delete(FEPath);
                            // Lösche mde's
                            File.Delete(DeliveryDir + @"/" + DeliveryVersion + @"_Entwickler/elkatoDaten.mde");
                            File.Delete(DeliveryDir + @"/" + DeliveryVersion + @"_Entwickler/elkatoAbrechnung.mde");

                            Console.WriteLine("Zip files...");
                            ZIP();

                            Console.WriteLine("Create installation package...");
                            string DirPack = DeliveryDir + @"/" + DeliveryVersion + @"_Installer";
                            string AdeProject;

                            // DatabaseDir ends with "/", so the project file name can be appended
                            // directly.
                            AdeProject = DatabaseDir + "elkatoAbrechnung.adepsws";
                            CreatePackage(DirPack, AdeProject);

                            Console.WriteLine("Zip installation package...");
                            ZipDir(DirPack, DeliveryDir + @"/elkatoAbrechnung" + DeliveryVersion + @"_Installer.zip");
                            Console.WriteLine("Finished!");
                            Thread.Sleep(1000);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works on a temporary copy of the settings file so the original keeps its destination
        /// folder. Element throws a NullReferenceException if OutputOptions or DestinationFolder is
        /// missing.
        /// </summary>
        private static void CreatePackage(string TargetDir, string strSettingsPath_)
        {
            string strSettingsPathTMP_ = strSettingsPath_ + ".tmp";
            CopyFile_(strSettingsPath_, strSettingsPathTMP_);
            XElement xml;
            // DTDs are ignored and no resolver is set, so no external resources are loaded while
            // parsing.
            using (XmlReader reader = XmlReader.Create(strSettingsPathTMP_, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                xml = XElement.Load(reader);
            }
            XElement destination = xml.Element("OutputOptions").Element("DestinationFolder");
            destination.SetValue(TargetDir);
            xml.Save(strSettingsPathTMP_);

            AccessDB.CloseAllAccessProcesses();
            Application app = AccessDB.OpenAccessApplication();

            AccessDE.AccessDeveloperExtensions ade;
            // Needs the COM add-in registered as "AccessAddIn.ADE" in the new Access instance; its
            // Object is used as the ADE automation interface.
            ade = app.COMAddIns.Item("AccessAddIn.ADE").Object;
            ade.CreateInstallPackage(strSettingsPathTMP_);

            // Access is ended by killing its processes rather than by Quit.
            AccessDB.CloseAllAccessProcesses();

            File.Delete(strSettingsPathTMP_);
        }

        private static void ZipDir(string Dir, string TargetFilePath)
        {
            FileInfo zipFile = new FileInfo(TargetFilePath);
            // ZipFile.CreateFromDirectory throws if the archive already exists, so any old one is
            // removed first.
            if (zipFile.Exists) zipFile.Delete();
            ZipFile.CreateFromDirectory(Dir, zipFile.FullName);
        }

        private static void ZIP()
        {
            // Erstelle .zip:

            string FolderPath = DeliveryDir + @"/" + DeliveryVersion;
            // For version 5.0.8 this gives DeliveryDir/elkatoAbrechnung5.0.8.zip, and the
            // developer archive gets an _Entwickler suffix.
            FileInfo zipFile = new FileInfo(DeliveryDir + @"/elkatoAbrechnung" + DeliveryVersion + @".zip");
            if (zipFile.Exists) zipFile.Delete();
            ZipFile.CreateFromDirectory(FolderPath, zipFile.FullName);

            // Erstelle Entwickler .zip:

            FolderPath = DeliveryDir + @"/" + DeliveryVersion + @"_Entwickler";
            zipFile = new FileInfo(DeliveryDir + @"/elkatoAbrechnung" + DeliveryVersion + @"_Entwickler.zip");
            if (zipFile.Exists) zipFile.Delete();
            ZipFile.CreateFromDirectory(FolderPath, zipFile.FullName);
        }

        private static void CopyFile(string NameFrom)
        {
            CopyFile(DatabaseDir, NameFrom);
        }

        /// <summary>
        /// Path is concatenated directly with the name, so it must end with a separator.
        /// </summary>
        private static void CopyFile(string Path, string NameFrom)
        {
            string strTargetDir_ = DeliveryDir + @"/" + DeliveryVersion + @"/";
            // sicherstellen, dass Ordner vorhanden ist
            if (!Directory.Exists(strTargetDir_)) Directory.CreateDirectory(strTargetDir_);

            // Kopiere Datei zum Ordner
            File.Copy(Path + NameFrom, strTargetDir_ + NameFrom, true);

            // Setze Read/Write Flag
            FileAttributes fattr = File.GetAttributes(strTargetDir_ + NameFrom);
            // Clearing ReadOnly lets the later compact, File.Delete and File.Move calls change the
            // copy.
            fattr = RemoveAttribute(fattr, FileAttributes.ReadOnly);
            File.SetAttributes(strTargetDir_ + NameFrom, fattr);
        }

        /// <summary>
        /// Overwrites To and clears its ReadOnly flag so the temporary settings file can be saved
        /// and deleted afterwards.
        /// </summary>
        private static void CopyFile_(string From, string To)
        {
            File.Copy(From, To, true);

            // Setze Read/Write Flag
            FileAttributes fattr = File.GetAttributes(To);
            fattr = RemoveAttribute(fattr, FileAttributes.ReadOnly);
            File.SetAttributes(To, fattr);
        }

        private static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            // For example, ReadOnly|Archive with ReadOnly removed leaves Archive; flags that are
            // not set are unaffected.
            return attributes & ~attributesToRemove;
        }

        private static void RunAccessFunction(string DBPath, string FunctionName)
        {
            // Öffne Frontend-Datei intern
            Application app = new Application();
            // The database is opened non-exclusively; this instance is separate from AccessDB.app.
            app.OpenCurrentDatabase(DBPath, false, null);
            // Starte Funktion
            app.Run(FunctionName);
            // Schließe offene DB und Access
            app.CloseCurrentDatabase();
            app.Quit(AcQuitOption.acQuitSaveAll);
        }

        #endregion Methoden
    }
}
