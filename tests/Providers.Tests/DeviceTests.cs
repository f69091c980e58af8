/*
 * Checks two device lookups against fake system data. DiscFinder reads its drive list from the
 * file named by the process-wide WMI_LOGICAL_DISKS variable. MediaKeys.KeyMap is built from
 * subkeys of SOFTWARE\Cyrofen\Media in a Mono registry placed in a fresh folder. The disc test
 * rewrites the drive file to simulate ejecting and inserting a disc and records PropertyChanged
 * and DiscChanged events in the order they are raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using static Providers.Tests.TestContent;

namespace Providers.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void DiscFinderFollowsInsertAndEject()
        {
            string folder = NewFolder();
            string disks = Path.Combine(folder, "disks");
            string cdrom = Path.Combine(folder, "cdrom0");
            // One drive a line: "/" with type 3 and the same label, cdrom with type 5 and the
            // given label, and cdrom1 with type 5 and label Other; the expected path is cdrom, so
            // the type-3 drive with a matching label is passed over.
            Func<string, string> drives = label => "/|3|Cyrofen Content\n" + cdrom + "|5|" + label + "\n" + folder + "/cdrom1|5|Other\n";
            File.WriteAllText(disks, drives("Cyrofen Content"));
            Environment.SetEnvironmentVariable("WMI_LOGICAL_DISKS", disks);

            DiscFinder finder = new DiscFinder();
            List<string> events = new List<string>();
            finder.PropertyChanged += (sender, e) => events.Add(e.PropertyName);
            finder.DiscChanged += (sender, e) => events.Add("DiscChanged");
            // Setting the label looks the disc up at once: exactly one DiscPath change is raised
            // synchronously, before any file change.
            finder.DiscLabel = "Cyrofen Content";
            Assert.Equal(cdrom, finder.DiscPath);
            Assert.Equal(new[] { "DiscPath" }, events);

            // An empty label stands for an ejected disc; the finder notices the rewrite
            // asynchronously, raising DiscPath and then DiscChanged after the first DiscPath.
            File.WriteAllText(disks, drives(""));
            WaitFor(() => events.Contains("DiscChanged"));
            Assert.Null(finder.DiscPath);
            Assert.Equal(new[] { "DiscPath", "DiscPath", "DiscChanged" }, events);

            File.WriteAllText(disks, drives("Cyrofen Content"));
            WaitFor(() => finder.DiscPath != null);
            Assert.Equal(cdrom, finder.DiscPath);

            // A label no drive carries clears DiscPath immediately, with no wait.
            finder.DiscLabel = "Missing";
            Assert.Null(finder.DiscPath);

            // A finder that listens to nothing and is collected leaves the others their events.
            finder.DiscLabel = "Cyrofen Content";
            // A finder built on a thread that has finished is unreferenced; collecting it and
            // running finalizers before the next change checks that the surviving finder still
            // sees that change.
            Thread unused = new Thread(() => new DiscFinder());
            unused.Start();
            unused.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            File.WriteAllText(disks, drives(""));
            WaitFor(() => finder.DiscPath == null);
            Assert.Null(finder.DiscPath);
        }

        [Fact]
        public void MediaKeysMapLabelsToPathsFromTheRegistry()
        {
            // Points Mono's file-backed registry at a fresh folder, so the Media key starts with
            // no subkeys.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
            RegistryKey media = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Cyrofen\Media");
            Action<string, string, string> disc = (name, label, path) =>
            {
                RegistryKey key = media.CreateSubKey(name);
                if (label != null)
                    key.SetValue("VolumeLabel", label);
                if (path != null)
                    key.SetValue("Path", path);
                key.Close();
            };
            // Trailing backslashes are expected to be trimmed: "/media/fonts\" becomes
            // "/media/fonts" and the verbatim "/media/content\\" (two backslashes) becomes
            // "/media/content".
            disc("Fonts", "FONTS", @"/media/fonts\");
            disc("Fonts copy", "FONTS", "/media/copy");
            // A subkey with a label but no Path adds no entry.
            disc("No path", "NOPATH", null);
            // A subkey without VolumeLabel is expected under its subkey name, "Cyrofen Content".
            disc("Cyrofen Content", null, @"/media/content\\");
            // Subkeys are read in the registry's order; the first with a label keeps it.
            string firstFonts = media.GetSubKeyNames().First(name => name.StartsWith("Fonts", StringComparison.OrdinalIgnoreCase));
            media.Close();

            Assert.Equal(string.Compare(firstFonts, "Fonts", true) == 0 ? "/media/fonts" : "/media/copy", MediaKeys.KeyMap["FONTS"]);
            Assert.Equal("/media/content", MediaKeys.KeyMap["Cyrofen Content"]);
            Assert.False(MediaKeys.KeyMap.ContainsKey("NOPATH"));
            // Two entries: FONTS and Cyrofen Content; the second FONTS subkey and NOPATH add
            // nothing.
            Assert.Equal(2, MediaKeys.KeyMap.Count);
        }
    }
}
