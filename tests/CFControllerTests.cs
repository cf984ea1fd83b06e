/*
 * Tests the memory card commands (format, erase and import) and the command that starts the camera
 * tool, each by running the program through run with a list of dialog buttons to press. A drive
 * such as "E:/" is a folder under the test's root, so its contents can be set up and checked with
 * plain file calls. The text of each dialog answered is collected in dialogs, so a test can check
 * which messages came up and in what order. toolArguments finds the started camera tool by
 * scanning /proc, kills it, and returns the arguments it was given.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SilentImage.Tests
{
    public class CFControllerTests : JobTest
    {
        [Fact]
        public void FormatEmptiesTheCardOnYesOnly()
        {
            string card = folder("E:/DCIM/100CARD", "deer.jpg");

            // Answering "No" to the warning must leave the card's files in place.
            run(new[] { "No" }, "format", "E:/");
            Assert.True(File.Exists(Path.Combine(card, "deer.jpg")));

            run(new[] { "Yes" }, "format", "E:/");
            // After "Yes" the card folder itself remains but holds nothing.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(root, "E:")));
            Assert.All(dialogs, text => Assert.StartsWith("WARNING: Formatting your memory card", text));
        }

        [Fact]
        public void EraseEmptiesTheCardAndNoOtherFolder()
        {
            folder("E:/DCIM/100CARD", "deer.jpg");

            run(new[] { "Yes" }, "erase", "E:/");
            // F: has no folder under root. The first run's warning is dialogs[0], this run's
            // warning is dialogs[1] and its OK message is dialogs[2].
            run(new[] { "Yes", "OK" }, "erase", "F:/");

            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(root, "E:")));
            Assert.StartsWith("WARNING: Erasing your memory card", dialogs[0]);
            Assert.Equal("F:/ is not removable media", dialogs[2]);
        }

        [Fact]
        public void ImportCopiesTheCardsImagesIntoTheSiteLocation()
        {
            folder("E:/DCIM/100CARD", "deer.jpg", "bear.jpg");
            // folder returns the new directory, so the video goes into 101CARD. notes.txt must not
            // be imported, as the file list below shows.
            File.WriteAllText(Path.Combine(folder("E:/DCIM/101CARD"), "clip.MP4"), "video");
            File.WriteAllText(Path.Combine(root, "E:/DCIM/101CARD/notes.txt"), "not an image");
            string gate = folder("images/North/Gate");
            // This file already exists at the destination; the card's deer.jpg must not overwrite
            // it.
            File.WriteAllText(Path.Combine(gate, "deer.jpg"), "kept");

            string printed = run(new[] { "Load" }, "import", "E:/", "North", "Gate");

            // The command prints the folder it copied into.
            Assert.Equal(gate, printed.Trim());
            Assert.Equal(new[] { "bear.jpg", "clip.MP4", "deer.jpg" }, Directory.GetFiles(gate).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(gate, "deer.jpg")));
            Assert.Equal(new[] { "Load New Images Wizard" }, dialogs);
        }

        [Fact]
        public void ImportAsksAgainForAMissingLocationAndCancelCopiesNothing()
        {
            folder("E:/DCIM/100CARD", "deer.jpg");

            // Only the site is given, so after Load the program asks for the location, then
            // reopens the wizard, which is cancelled.
            string printed = run(new[] { "Load", "OK", "Cancel" }, "import", "E:/", "North");

            Assert.Equal(String.Empty, printed.Trim());
            Assert.Equal(new[] { "Load New Images Wizard", "Please enter the site and the location of the new images.", "Load New Images Wizard" }, dialogs);
            // The storage folder starts empty, so no site or location folder may have been made.
            Assert.Empty(Directory.GetFileSystemEntries(storage));
        }

        [Fact]
        public void ImportSaysWhenThereIsNoCardOrNothingOnIt()
        {
            // With no E: folder the card is missing; an empty DCIM folder counts as a card holding
            // nothing.
            run(new[] { "OK" }, "import", "E:/");
            Directory.CreateDirectory(Path.Combine(root, "E:/DCIM"));
            run(new[] { "OK" }, "import", "E:/");

            Assert.Equal(new[] { "No Card Found", "Card Contains No Images or Videos" }, dialogs);
        }

        [Fact]
        public void ProgramStartsTheCameraToolOrSaysItIsMissing()
        {
            // The "readonly" argument adds "/rdonly" after "/pro".
            Assert.Equal("/pro /rdonly", toolArguments("program", "readonly"));
            Assert.Equal("/pro", toolArguments("program"));

            string tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SImage.exe");
            // The tool is moved aside so the program cannot find it; finally puts it back even if
            // run throws, so later tests still have it.
            File.Move(tool, tool + ".away");
            try
            {
                run(new[] { "OK" }, "program");
            }
            finally
            {
                File.Move(tool + ".away", tool);
            }
            Assert.StartsWith("No Program Camera Application Found in", dialogs.Single());
        }

        /// <summary>
        /// Runs the command and returns the arguments that the camera tool was started with, then ends the tool.
        /// </summary>
        private string toolArguments(params string[] args)
        {
            // The tool runs as its own process, so it is polled for: 200 tries 50 ms apart, about
            // ten seconds, before giving up with null.
            run(noDialogs, args);
            for (int wait = 0; wait < 200; wait++)
            {
                foreach (string process in Directory.GetDirectories("/proc"))
                {
                    string[] commandLine;
                    try
                    {
                        // cmdline holds the arguments separated by NUL bytes, with a NUL at the
                        // end. A process that has ended since the listing gives an IOException and
                        // is skipped.
                        commandLine = File.ReadAllText(Path.Combine(process, "cmdline")).Split('\0');
                    }
                    catch (IOException)
                    {
                        continue;
                    }
                    int tool = Array.FindIndex(commandLine, arg => arg.EndsWith("SImage.exe", StringComparison.Ordinal));
                    if (tool >= 0)
                    {
                        using (Process started = Process.GetProcessById(int.Parse(Path.GetFileName(process))))
                        {
                            started.Kill();
                            started.WaitForExit();
                        }
                        // Takes the arguments after the tool's path and drops the empty entry
                        // after the trailing NUL. For example, with ["mono", "/x/SImage.exe",
                        // "/pro", "/rdonly", ""], tool is 1 and the count is 5 - 1 - 2 = 2, giving
                        // "/pro /rdonly".
                        return String.Join(" ", commandLine, tool + 1, commandLine.Length - tool - 2);
                    }
                }
                Thread.Sleep(50);
            }
            return null;
        }
    }
}
