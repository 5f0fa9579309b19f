/*
 * Tests run the converter through its Main entry point with one file path, then check the exit
 * code and the files written beside the input. A .yml input yields a .json of the same base name,
 * and a .json yields a .yml. Exit code 0 means converted, 1 means a content error with a .log
 * named after the input, and 2 means unusable arguments. Inputs are written with Write into a
 * temporary folder.
 */
using System.IO;
using Xunit;

namespace YANLJSONConverter.Tests
{
    // The program keeps its state in static fields, so all its tests stay in this one class,
    // which xunit never runs in parallel with itself.
    public class YAMLJSONConverterTests
    {
        /// <summary>
        /// xunit builds a new class instance for each test, so each test gets its own folder and
        /// same-named inputs never collide.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        private string Write(string name, string content)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void YmlBecomesJsonWithoutVersionDigits()
        {
            // Digits after a key's colon are dropped, a colon inside quotes stays in the value,
            // escaped quotes survive, and the bare "c:" becomes an empty value.
            string path = Write("menu_l_russian.yml", "l_russian:\n  a:0 \"at 10:30\"\n  b:12 \"say \\\"hi\\\"\"\n  c:\n");

            Assert.Equal(0, YAMLJSONConverter.Main(new[] { path }));

            // The top-level key becomes LanguagePostfix, and the entries keep file order.
            Assert.Equal("{\"LanguagePostfix\":\"l_russian\",\"TranslateEntriesList\":[{\"Key\":\"a\",\"Value\":\"at 10:30\"},{\"Key\":\"b\",\"Value\":\"say \\\"hi\\\"\"},{\"Key\":\"c\",\"Value\":\"\"}]}",
                File.ReadAllText(Path.Combine(_folder, "menu_l_russian.json")));
        }

        [Fact]
        public void JsonBecomesYmlAndDuplicateKeysStop()
        {
            string path = Write("menu_l_russian.json",
                "{\"LanguagePostfix\":\"l_russian\",\"TranslateEntriesList\":[{\"Key\":\"a\",\"Value\":\"x\"},{\"Key\":\"b\",\"Value\":null}]}");

            Assert.Equal(0, YAMLJSONConverter.Main(new[] { path }));
            // A null value is written as "", and a plain value is written unquoted under a
            // two-space indent.
            Assert.Equal("l_russian:\n  a: x\n  b: \"\"\n",
                File.ReadAllText(Path.Combine(_folder, "menu_l_russian.yml")));

            string twice = Write("twice_l_russian.json",
                "{\"LanguagePostfix\":\"l_russian\",\"TranslateEntriesList\":[{\"Key\":\"a\",\"Value\":\"x\"},{\"Key\":\"a\",\"Value\":\"y\"}]}");
            // Key "a" appearing twice fails with 1 rather than keeping either value.
            Assert.Equal(1, YAMLJSONConverter.Main(new[] { twice }));
            Assert.True(File.Exists(Path.Combine(_folder, "twice_l_russian.log")));
        }

        [Fact]
        public void BadArgumentsReturnTwo()
        {
            Assert.Equal(2, YAMLJSONConverter.Main(new string[0]));
            Assert.Equal(2, YAMLJSONConverter.Main(new[] { Path.Combine(_folder, "missing_l_russian.yml") }));
            Assert.Equal(2, YAMLJSONConverter.Main(new[] { Write("menu_l_russian.txt", "l_russian:\n") }));
        }

        [Fact]
        public void UnparsableYmlIsLoggedWithItsLine()
        {
            string path = Write("menu_l_russian.yml", "l_russian:\n  a:0 \"x \"y\" z\"\n");

            Assert.Equal(1, YAMLJSONConverter.Main(new[] { path }));
            // The log is in the program's own language: "error somewhere in line 2".
            Assert.Contains("строке 2.", File.ReadAllText(Path.Combine(_folder, "menu_l_russian.log")));
        }

        [Fact]
        public void ContentErrorsReturnOne()
        {
            Assert.Equal(1, YAMLJSONConverter.Main(new[] { Write("empty_l_russian.yml", "") }));
            // Two top-level language keys fail, and no partial .json is left behind.
            Assert.Equal(1, YAMLJSONConverter.Main(new[] { Write("two_l_russian.yml", "l_russian:\n  a: x\nl_english:\n  b: y\n") }));
            Assert.False(File.Exists(Path.Combine(_folder, "two_l_russian.json")));
            // Fails because the header l_russian does not match the l_english suffix of the file
            // name.
            Assert.Equal(1, YAMLJSONConverter.Main(new[] { Write("menu_l_english.yml", "l_russian:\n  a: x\n") }));
            Assert.Equal(1, YAMLJSONConverter.Main(new[] { Write("scalar_l_russian.yml", "l_russian: text\n") }));
            Assert.Equal(1, YAMLJSONConverter.Main(new[] { Write("broken_l_russian.json", "{") }));
            Assert.Equal(1, YAMLJSONConverter.Main(new[] { Write("empty_l_russian.json", "") }));
        }
    }
}
