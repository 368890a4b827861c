/*
 * Reference-model and annotation-database XML files are written into the library beside a workflow
 * script, the library is loaded, and the tests check which files the analysis data lists and which
 * parameters each listed entry takes.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Zensaro.AnalysisApplication.AnalysisSetup.Properties;
using Zensaro.AnalysisApplication.Infrastructure;

namespace AnalysisSetup.Tests
{
    /// <summary>
    /// Reference models and annotation databases are read inside the library load. Every file is
    /// written before the load: after it, the library is watched.
    /// </summary>
    public class RefModelTests
    {
        [Fact]
        public void AcceptedModelsAreListedWithTheirPreferredParameters()
        {
            var shell = new TestShell();
            shell.Script("cn.wfs", "ArrayA", "CN", "Copy Number");
            // This model has both annotation parameters and both GUIDs. The listed entry should
            // take the APT2 file (primary.db) and the paired GUID over its own, and its name gains
            // the target prep type after two tabs.
            string both = RefModel(shell, "both.REFMODEL", "Apt2RefModelFile", "na1",
                Resources.APT2AnnotationFileParam, "primary.db", Resources.APT1AnnotationFileParam, "secondary.db",
                Resources.RefModelTypeParam, "Default", Resources.PairedGuidParam, "paired", Resources.GuidParam, "own",
                Resources.TargetPrepTypeParamName, "TP1");
            // Custom has only the APT1 annotation and no paired GUID, so it falls back to
            // secondary.db and its own GUID.
            RefModel(shell, "custom.REFMODEL", "Apt2RefModelFile", "na2",
                Resources.APT1AnnotationFileParam, "secondary.db", Resources.RefModelTypeParam, "Custom", Resources.GuidParam, "own");
            // An Apt1RefModelFile type model is not listed.
            RefModel(shell, "apt1.REFMODEL", "Apt1RefModelFile", "na1", Resources.APT1AnnotationFileParam, "secondary.db");
            // A model with no annotation parameter is not listed.
            RefModel(shell, "noannotation.REFMODEL", "Apt2RefModelFile", "na1", Resources.GuidParam, "own");
            // Text that isn't XML yields a single message: BadRefModelFile, the path and
            // ContactDalrizo, joined by "\n\r".
            File.WriteAllText(shell.Lib("broken.REFMODEL"), "not a model");

            shell.Load();

            Assert.Equal(new[] { "both.REFMODEL\t\tTarget Prep Type: TP1", "custom.REFMODEL" }, shell.Data.RefModelFileCollection().Select(m => m.Name));
            // Filtering by array type and NetAffx version picks out only both.REFMODEL.
            RefModelFile model = shell.Data.RefModelFileCollection("ArrayA", "na1").Single();
            Assert.Equal(both, model.Value);
            Assert.Equal("primary.db", model.AnnotationFile);
            Assert.Equal("paired", model.AnalysisGuid);
            RefModelFile custom = shell.Data.RefModelFileCollection("ArrayA", "na2", "Custom").Single();
            Assert.Equal("secondary.db", custom.AnnotationFile);
            Assert.Equal("own", custom.AnalysisGuid);
            // The third filter is the model type, so na2 has no Default model.
            Assert.Empty(shell.Data.RefModelFileCollection("ArrayA", "na2", "Default"));
            Assert.Equal(Resources.BadRefModelFile + "\n\r" + shell.Lib("broken.REFMODEL") + "\n\r" + Resources.ContactDalrizo,
                shell.Message(Resources.BadRefModelFile));
        }

        [Fact]
        public void AnnotationDatabaseNeedsArrayTypeAndBuildTags()
        {
            var shell = new TestShell();
            shell.Script("cn.wfs", "ArrayA", "CN", "Copy Number");
            string database = Annotation(shell, "ArrayA.annot.db", "array-type", "ArrayA", "annotation-build", "36", "genome-version", "hg19");
            // Without an annotation-build row this database is not listed.
            Annotation(shell, "nobuild.annot.db", "array-type", "ArrayA", "genome-version", "hg19");

            shell.Load();

            AnnotationDatabase listed = shell.Data.AnnotationDatabaseCollection().Single();
            Assert.Equal(database, listed.Value);
            Assert.Equal("ArrayA", listed.Category);
            Assert.Equal("36", listed.NAVersion);
            // Category, NAVersion and HGVersion come from the array-type, annotation-build and
            // genome-version rows.
            Assert.Equal("hg19", listed.HGVersion);
        }

        /// <summary>
        /// Writes a RefModel element for ArrayA with the given Type and NetAffxVersion. The
        /// parameters alternate name and value, and each pair becomes a Parameter with Name and
        /// Value children. Returns the full library path.
        /// </summary>
        private static string RefModel(TestShell shell, string file, string type, string version, params string[] parameters)
        {
            new XElement("RefModel", new XAttribute("Type", type), new XAttribute("ArrayType", "ArrayA"), new XAttribute("NetAffxVersion", version),
                TestShell.Pairs(parameters, (name, value) => new XElement("Parameter", new XElement("Name", name), new XElement("Value", value)))).Save(shell.Lib(file));
            return shell.Lib(file);
        }

        /// <summary>
        /// keyValues alternate key and value, and each pair becomes a Row in the Information table
        /// that the load reads the tags from.
        /// </summary>
        private static string Annotation(TestShell shell, string file, params string[] keyValues)
        {
            new XElement("AnnotationDatabase", new XElement("Information",
                TestShell.Pairs(keyValues, (key, value) => new XElement("Row", new XAttribute("key", key), new XAttribute("value", value))))).Save(shell.Lib(file));
            return shell.Lib(file);
        }
    }
}
