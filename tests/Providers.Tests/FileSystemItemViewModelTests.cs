/*
 * Checks the properties FileSystemItemViewModel derives from a path: size, title, popup, border
 * and composite flags, availability, and for .lnk files the shortcut's target. xUnit creates a new
 * instance for each test, so each test gets its own folder, set as the shared local search
 * provider in the constructor. Shortcut writes a minimal .lnk file by hand so target resolution
 * can be checked against paths in that folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using static Providers.Tests.TestContent;

namespace Providers.Tests
{
    public class FileSystemItemViewModelTests
    {
        private readonly string m_folder = NewFolder();

        public FileSystemItemViewModelTests()
        {
            SearchProviders.Instance.LocalSearchProvider = new FileSystemProvider(m_folder);
        }

        /// <summary>
        /// Only existence and length matter; the content is all zero bytes, 10 of them by default.
        /// </summary>
        private string File(string name, int size = 10)
        {
            string path = Path.Combine(m_folder, name);
            System.IO.File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        /// <summary>
        /// A shortcut whose LinkInfo names the target's local path.
        /// </summary>
        private string Shortcut(string name, string target)
        {
            // Bytes written in order: a 0x4C-byte header with byte 0 set to 0x4C and byte 20 set
            // to 0x2, then a 0x1C-byte block whose 4-byte value at offset 16 is 0x1C, its own
            // length, then the target path in the default encoding with a terminating zero, which
            // starts right after that block.
            byte[] header = new byte[0x4C];
            header[0] = 0x4C;
            header[20] = 0x2;
            byte[] linkInfo = new byte[0x1C];
            BitConverter.GetBytes(0x1C).CopyTo(linkInfo, 16);
            byte[] path = Encoding.Default.GetBytes(target + "\0");
            string link = Path.Combine(m_folder, name);
            System.IO.File.WriteAllBytes(link, header.Concat(linkInfo).Concat(path).ToArray());
            return link;
        }

        [Fact]
        public void SizeTitleAndPopup()
        {
            // A 1500-byte file reads as "1", so the size is not shown in bytes; the third argument
            // overrides the title until it is set.
            FileSystemItemViewModel item = new FileSystemItemViewModel(File("Card.cdt", 1500), null, "Karte");
            Assert.Equal("1", item.FileSize);
            Assert.Equal("Karte", item.Title);
            item.Title = "Card";
            Assert.Equal("Card", item.Title);
            Assert.True(item.SupportsActionPopup);

            // A path with no file: no size, the title falls back to the file name, and no action
            // popup.
            FileSystemItemViewModel missing = new FileSystemItemViewModel(Path.Combine(m_folder, "gone.txt"));
            Assert.Null(missing.FileSize);
            Assert.Equal("gone.txt", missing.Title);
            Assert.False(missing.SupportsActionPopup);
        }

        [Fact]
        public void BorderAndCompositeFollowAssetTypeAndExtension()
        {
            FileSystemItemViewModel template = new FileSystemItemViewModel(File("Card.cdt"));
            FileSystemItemViewModel font = new FileSystemItemViewModel(File("Font.ttf"));
            FileSystemItemViewModel text = new FileSystemItemViewModel(File("Notes.txt"));
            FileSystemItemViewModel missing = new FileSystemItemViewModel(Path.Combine(m_folder, "gone.cdt"));

            // A .cdt template gets both flags; a .ttf font is composite but has no border, and a
            // .txt file gets neither.
            Assert.True(template.IsCompositeAvailable && template.IsBorderVisible);
            Assert.True(font.IsCompositeAvailable);
            Assert.False(font.IsBorderVisible);
            Assert.False(text.IsCompositeAvailable || text.IsBorderVisible);
            Assert.False(missing.IsCompositeAvailable);

            ((FileSystemItem)font.Model).ShowingNoImageThumb = true;
            Assert.True(font.IsBorderVisible);
        }

        [Fact]
        public void PresentAndMissingFilesAndFolders()
        {
            FileSystemItemViewModel present = new FileSystemItemViewModel(File("Card.cdt"));
            FileSystemItemViewModel folder = new FileSystemItemViewModel(m_folder);
            FileSystemItemViewModel missing = new FileSystemItemViewModel(Path.Combine(m_folder, "gone.cdt"));

            Assert.True(present.IsPathAvailable && present.CanNavigateTo && present.IsDraggable);
            Assert.IsType<FileSystemFolder>(folder.Model);
            Assert.True(folder.IsPathAvailable && folder.CanNavigateTo && folder.IsDraggable);
            Assert.False(folder.IsBorderVisible);
            Assert.False(missing.IsPathAvailable || missing.CanNavigateTo || missing.IsDraggable);
            // A volume root counts as available, like any existing folder.
            Assert.True(new FileSystemItemViewModel(Path.GetPathRoot(m_folder)).IsPathAvailable);
        }

        [Fact]
        public void ShortcutIsJudgedByItsTarget()
        {
            string target = File("Card.cdt");
            FileSystemItemViewModel link = new FileSystemItemViewModel(Shortcut("Card.lnk", target));
            // The upper-case ".LNK" is still read as a shortcut: this link file exists, yet at 348
            // it is unavailable, so it is judged by its missing target.
            FileSystemItemViewModel broken = new FileSystemItemViewModel(Shortcut("Gone.LNK", Path.Combine(m_folder, "gone.cdt")));

            Assert.Equal(target, link.ShortCutTargetPath);
            Assert.True(link.IsPathAvailable && link.CanNavigateTo && link.IsDraggable);
            Assert.False(broken.IsPathAvailable || broken.CanNavigateTo || broken.IsDraggable);
            // A plain file has no shortcut target.
            Assert.Null(new FileSystemItemViewModel(target).ShortCutTargetPath);
        }
    }
}
