/*
 * Scans every .cs file under src for literal GetResourceString("key") calls and checks that each
 * key is an x:Key entry in LanguageResources.xaml. Two entries are also passed through
 * string.Format to confirm their placeholders.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace ToPC.Tests
{
    public class ProgramFilesTests
    {
        /// <summary>
        /// Climbs five folders from the test binaries to reach src, so a change in the output
        /// folder depth breaks every path here.
        /// </summary>
        static readonly string sSrc = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "src"));

        // Cada chave pedida a GetResourceString existe em LanguageResources.xaml, com os {n} que o String.Format preenche.
        [Fact]
        public void LanguageResources_HoldEveryKeyTheProgramAsksFor()
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            var aResources = XDocument.Load(Path.Combine(sSrc, "ToPC", "LanguageResources.xaml")).Root.Elements()
                .ToDictionary(e => (string)e.Attribute(x + "Key"), e => e.Value);
            // Only literal keys made of word characters are found, so keys built at run time are
            // not checked.
            var aKeys = Directory.GetFiles(sSrc, "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"GetResourceString\(""(\w+)""\)").Select(m => m.Groups[1].Value)).Distinct().ToList();

            // Guards against a vacuous pass when the folder is wrong or the pattern stops
            // matching.
            Assert.True(aKeys.Count > 50);
            Assert.Equal(new string[0], aKeys.Where(k => !aResources.ContainsKey(k)).ToArray());
            Assert.Equal("Erro a ler o ficheiro de transferência: x", string.Format(aResources["ErrMsg_ReadTRF"], "x"));
            Assert.Equal("Documento 2026 FT A/1", string.Format(aResources["InfMsg_ProcessDocRecInfo"], "2026", "FT", "A", "1"));
        }
    }
}
