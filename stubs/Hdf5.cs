// Stand-in for the maker's HDF5 library (Zensaro.Data.Hdf5): reads a reference-model file that
// stands in for the HDF5 one. The file is XML: <RefModel Type ArrayType NetAffxVersion> with
// <Parameter Group><Name/><Value/></Parameter> entries (names may hold line breaks,
// so they are elements, not attributes).
using System;
using System.Linq;
using System.Xml.Linq;

namespace Zensaro.Data.Hdf5
{
    public enum Hdf5FileType
    {
        Unknown,
        Apt1RefModelFile,
        Apt1_5RefModelFile,
        Apt2RefModelFile,
    }

    public class Hdf5RefModelReader
    {
        private XElement _root;

        public string ArrayType
        {
            get { return (string)_root.Attribute("ArrayType"); }
        }

        public string NetAffxVersion
        {
            get { return (string)_root.Attribute("NetAffxVersion"); }
        }

        /// <summary>
        /// False for a file that is not a reference model. Content that can't be parsed throws,
        /// as a damaged HDF5 file does.
        /// </summary>
        public bool Open(string path, ref Hdf5FileType fileType)
        {
            XElement root = XDocument.Load(path).Root;
            Hdf5FileType type;
            if (root.Name != "RefModel" || !Enum.TryParse((string)root.Attribute("Type"), out type))
            {
                return false;
            }
            _root = root;
            fileType = type;
            return true;
        }

        public bool ContainParameter(string name, string group)
        {
            return Find(name, group) != null;
        }

        /// <summary>
        /// Empty when the model has no such parameter.
        /// </summary>
        public string GetParameterValue(string name, string group)
        {
            XElement parameter = Find(name, group);
            return parameter == null ? string.Empty : (string)parameter.Element("Value");
        }

        public void Close()
        {
            _root = null;
        }

        private XElement Find(string name, string group)
        {
            return _root.Elements("Parameter").FirstOrDefault(p =>
                (string)p.Element("Name") == name && ((string)p.Attribute("Group") ?? string.Empty) == group);
        }
    }
}
