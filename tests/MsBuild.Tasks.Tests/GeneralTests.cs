/*
 * Tests the BatchCopy and XmlFindReplace tasks on files in new temporary folders, running each
 * task through a BuildEngine that collects logged errors. Each test writes its input, calls
 * Execute, and then checks the return value and the resulting files. The failure tests also check
 * that exactly one error was logged. The shared Config document mixes elements that should match
 * with elements that should not, so each XmlFindReplace test shows which parts are left alone.
 */
using System.IO;
using System.Xml.Linq;
using MsBuild.General;
using Xunit;

namespace MsBuild.Tasks.Tests
{
    public class GeneralTests
    {
        /// <summary>
        /// Only the two urn:app setting elements are meant to match: other is a different element,
        /// and the last setting is in the urn:else namespace. The second setting holds Debug with a
        /// capital letter.
        /// </summary>
        private const string Config =
            "<configuration xmlns=\"urn:app\"><setting name=\"mode\">debug</setting><setting name=\"level\">Debug</setting>" +
            "<other>debug</other><setting xmlns=\"urn:else\">debug</setting></configuration>";

        /// <summary>
        /// Both sides are parsed and written out again before the comparison, so differences in
        /// whitespace or indentation in the written file do not count.
        /// </summary>
        private static void AssertXml(string expected, string file)
        {
            Assert.Equal(XDocument.Parse(expected).ToString(), XDocument.Load(file).ToString());
        }

        private static BatchCopy NewBatchCopy(BuildEngine engine, string source, string destination)
        {
            BatchCopy task = new BatchCopy();
            task.BuildEngine = engine;
            task.Source = source;
            task.DestinationFolder = destination;
            return task;
        }

        /// <summary>
        /// Every task built here searches the urn:app namespace and replaces with release; each
        /// test sets the element and text, and optionally Attribute or DestinationFile.
        /// </summary>
        private static XmlFindReplace NewXmlFindReplace(BuildEngine engine, string filePath, string element, string text)
        {
            XmlFindReplace task = new XmlFindReplace();
            task.BuildEngine = engine;
            task.FilePath = filePath;
            task.Ns = "urn:app";
            task.Element = element;
            task.Text = text;
            task.ReplaceText = "release";
            return task;
        }

        [Fact]
        public void BatchCopyCopiesFolderAndFirstLevelFoldersLeavingOutExclusions()
        {
            string source = BuildEngine.NewFolder();
            Directory.CreateDirectory(Path.Combine(source, "sub", "deep"));
            Directory.CreateDirectory(Path.Combine(source, "obj"));
            Directory.CreateDirectory(Path.Combine(source, "bin"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "a.pdb"), "p");
            File.WriteAllText(Path.Combine(source, "sub", "s.txt"), "s");
            File.WriteAllText(Path.Combine(source, "sub", "deep", "d.txt"), "d");
            File.WriteAllText(Path.Combine(source, "obj", "o.txt"), "o");
            // The out folder does not exist yet, so for this test to pass the task must create the
            // destination.
            string destination = Path.Combine(BuildEngine.NewFolder(), "out");
            BatchCopy task = NewBatchCopy(new BuildEngine(), source, destination);
            task.ExtensionToExclude = ".pdb;.dll";
            // One exclusion is a full path and the other is only a folder name in different letter
            // case; both obj and bin are expected to be left out.
            task.DirectoriesToExclude = Path.Combine(source, "obj") + ";BIN";

            Assert.True(task.Execute());
            Assert.Equal("a", File.ReadAllText(Path.Combine(destination, "a.txt")));
            Assert.Equal("s", File.ReadAllText(Path.Combine(destination, "sub", "s.txt")));
            Assert.False(File.Exists(Path.Combine(destination, "a.pdb")));
            Assert.False(Directory.Exists(Path.Combine(destination, "obj")));
            Assert.False(Directory.Exists(Path.Combine(destination, "bin")));
            // sub is copied but sub/deep is not, so only the source folder and its first level of
            // subfolders are taken.
            Assert.False(Directory.Exists(Path.Combine(destination, "sub", "deep")));
        }

        [Fact]
        public void BatchCopyKeepsExistingFileUnlessOverride()
        {
            string source = BuildEngine.NewFolder();
            string destination = BuildEngine.NewFolder();
            File.WriteAllText(Path.Combine(source, "a.txt"), "new");
            File.WriteAllText(Path.Combine(destination, "a.txt"), "old");

            // Without Override the old destination file keeps its content, yet Execute still
            // returns true.
            Assert.True(NewBatchCopy(new BuildEngine(), source, destination).Execute());
            Assert.Equal("old", File.ReadAllText(Path.Combine(destination, "a.txt")));

            BatchCopy task = NewBatchCopy(new BuildEngine(), source, destination);
            task.Override = true;
            Assert.True(task.Execute());
            Assert.Equal("new", File.ReadAllText(Path.Combine(destination, "a.txt")));
        }

        [Fact]
        public void BatchCopyFailsWithErrorForMissingSource()
        {
            BuildEngine engine = new BuildEngine();
            string folder = BuildEngine.NewFolder();

            // The source folder is never created, so Execute must return false with one logged
            // error rather than throw.
            Assert.False(NewBatchCopy(engine, Path.Combine(folder, "missing"), Path.Combine(folder, "out")).Execute());
            Assert.Single(engine.Errors);
        }

        [Fact]
        public void XmlFindReplaceReplacesElementTextInPlace()
        {
            string file = Path.Combine(BuildEngine.NewFolder(), "app.xml");
            File.WriteAllText(file, Config);

            Assert.True(NewXmlFindReplace(new BuildEngine(), file, "setting", "debug").Execute());
            // Both urn:app settings become release, including the one holding Debug, so the text
            // match ignores case; other and the urn:else setting keep debug.
            AssertXml(Config.Replace(">debug</setting><setting name=\"level\">Debug<", ">release</setting><setting name=\"level\">release<"), file);
        }

        [Fact]
        public void XmlFindReplaceReplacesAttributeIntoDestinationFile()
        {
            string folder = BuildEngine.NewFolder();
            string file = Path.Combine(folder, "app.xml");
            // The added setting holds mode as its text but has no name attribute, and the expected
            // output keeps that text, so with Attribute set only attribute values are matched.
            string config = Config.Replace("<other>", "<setting>mode</setting><other>");
            File.WriteAllText(file, config);
            XmlFindReplace task = NewXmlFindReplace(new BuildEngine(), file, "setting", "mode");
            task.Attribute = "name";
            task.DestinationFile = Path.Combine(folder, "out.xml");

            Assert.True(task.Execute());
            // The quoted "mode" appears only in the name attribute, so the output differs from the
            // input there alone; the next check requires that the source file stays exactly as
            // written.
            AssertXml(config.Replace("\"mode\"", "\"release\""), task.DestinationFile);
            Assert.Equal(config, File.ReadAllText(file));
        }

        [Fact]
        public void XmlFindReplaceFailsWithErrorForMissingFile()
        {
            BuildEngine engine = new BuildEngine();

            // The path points into a new empty folder, so the file never exists.
            Assert.False(NewXmlFindReplace(engine, Path.Combine(BuildEngine.NewFolder(), "app.xml"), "setting", "debug").Execute());
            Assert.Single(engine.Errors);
        }
    }
}
