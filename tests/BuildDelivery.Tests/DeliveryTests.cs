/*
 * Runs the built BuildDelivery program as a separate process and checks the deliveries it writes.
 * Each test gets a fresh temporary root holding an MSAccess folder of small placeholder files plus
 * an installer settings file, and an empty BuildDelivery folder used as the working directory;
 * Dispose deletes the whole root. Run captures the exit code and standard output, which include
 * the lines Access prints while saving forms and running procedures. Entries lists the names
 * inside a zip under Root/Deliveries, sorted for stable comparison.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace BuildDelivery.Tests
{
    /// <summary>
    /// Startet BuildDelivery wie ein Benutzer: aus T/BuildDelivery, neben T/MSAccess.
    /// </summary>
    public class DeliveryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test works in its own temporary
        /// tree.
        /// </summary>
        private readonly string Root = Directory.CreateTempSubdirectory().FullName;

        public DeliveryTests()
        {
            string MSAccessDir = Path.Combine(Root, "MSAccess");
            Directory.CreateDirectory(MSAccessDir);
            Directory.CreateDirectory(Path.Combine(Root, "BuildDelivery"));
            foreach (string Name in new[] { "elkato.ini", "GNU GENERAL PUBLIC LICENSE.pdf", "elkatoAbrechnung.mdb", "elkatoDaten.mdb", "logo.jpg" })
            {
                File.WriteAllText(Path.Combine(MSAccessDir, Name), Name);
            }
            // DestinationFolder starts empty; the installer test expects the zipped copy to hold
            // DeliveryDir plus "_Installer" there.
            File.WriteAllText(Path.Combine(MSAccessDir, "elkatoAbrechnung.adepsws"), "<Settings><OutputOptions><DestinationFolder /></OutputOptions></Settings>");
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        private (int ExitCode, string Output) Run(params string[] Args)
        {
            var Start = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.Combine(Root, "BuildDelivery"), RedirectStandardOutput = true };
            // The program's DLL is taken from the test's own output directory and started through
            // dotnet.
            Start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "BuildDelivery.dll"));
            foreach (string Arg in Args) Start.ArgumentList.Add(Arg);
            using Process process = Process.Start(Start);
            // Reading all output before WaitForExit keeps the child from blocking on a full stdout
            // pipe.
            string Output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, Output);
        }

        private string[] Entries(string ZipName)
        {
            using ZipArchive zip = ZipFile.OpenRead(Path.Combine(Root, "Deliveries", ZipName));
            // Ordinal order puts "GNU…" before lowercase names ('G' is 71, 'e' is 101), matching
            // the expected arrays below.
            return zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void MissingOrDotlessVersion_GetsAMessage_AndNoDelivery()
        {
            // With no argument the message is followed by an "Example:" line.
            Assert.Contains("Please give a version number in the format '5.0.7'.\nExample:", Run().Output);
            string Output = Run("508").Output;
            Assert.Contains("Please give a version number in the format '5.0.7'.", Output);
            // A dotless argument such as "508" gets the message without the example, and nothing
            // is built.
            Assert.DoesNotContain("Example:", Output);
            Assert.False(Directory.Exists(Path.Combine(Root, "Deliveries")));
        }

        [Fact]
        public void Version_BuildsDeliveryDeveloperCopyAndInstaller()
        {
            var (ExitCode, Output) = Run("5.0.8");

            Assert.Equal(0, ExitCode);
            Assert.Contains("Finished!", Output);
            string DeliveryDir = Path.Combine(Root, "Deliveries", "5.0.8");
            // The form caption and the procedure runs target the copies in Deliveries/5.0.8, not
            // the files in MSAccess.
            Assert.Contains("saved form Main with caption \"elkato Abrechnung 5.0.8\" in " + Path.Combine(DeliveryDir, "elkatoAbrechnung.mdb"), Output);
            Assert.Contains("ran AusliefernAuto in " + Path.Combine(DeliveryDir, "elkatoDaten.mdb"), Output);
            Assert.Contains("ran AusliefernAuto in " + Path.Combine(DeliveryDir, "elkatoAbrechnung.mdb"), Output);
            // The user delivery carries .mde files where the developer zip keeps the .mdb files.
            Assert.Equal(new[] { "GNU GENERAL PUBLIC LICENSE.pdf", "elkato.ini", "elkatoAbrechnung.mde", "elkatoDaten.mde", "logo.jpg" }, Entries("elkatoAbrechnung5.0.8.zip"));
            Assert.Equal(new[] { "GNU GENERAL PUBLIC LICENSE.pdf", "elkato.ini", "elkatoAbrechnung.mdb", "elkatoDaten.mdb", "logo.jpg" }, Entries("elkatoAbrechnung5.0.8_Entwickler.zip"));
            using (ZipArchive Installer = ZipFile.OpenRead(Path.Combine(Root, "Deliveries", "elkatoAbrechnung5.0.8_Installer.zip")))
            using (StreamReader Settings = new StreamReader(Installer.Entries.Single().Open()))
            {
                // The installer zip holds only the settings file, rewritten with the installer
                // destination.
                Assert.Contains("<DestinationFolder>" + DeliveryDir + "_Installer</DestinationFolder>", Settings.ReadToEnd());
            }
            // The temporary settings copy must be gone after the run.
            Assert.False(File.Exists(Path.Combine(Root, "MSAccess", "elkatoAbrechnung.adepsws.tmp")));

            // Zweiter Lauf derselben Version überschreibt die Entwicklerkopie
            File.WriteAllText(Path.Combine(Root, "MSAccess", "logo.jpg"), "new logo");
            Assert.Contains("Finished!", Run("5.0.8").Output);
            // The second run replaces the existing _Entwickler folder contents rather than keeping
            // the old logo.
            Assert.Equal("new logo", File.ReadAllText(Path.Combine(DeliveryDir + "_Entwickler", "logo.jpg")));
        }
    }
}
