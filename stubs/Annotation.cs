// Stand-in for the maker's annotation library (Zensaro.CytoIVD.Annotation): reads the key/value
// table of an annotation database file ("*annot.db"), here XML: <AnnotationDatabase> holding
// <Information> with one <Row key value/> a row.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zensaro.CytoIVD.Annotation
{
    /// <summary>
    /// A row of the database's information table.
    /// </summary>
    public class Information
    {
        public string key;

        public string value;
    }

    public class AnnotationProcessor : IDisposable
    {
        private XDocument _database;

        public AnnotationProcessor(string path)
        {
            _database = XDocument.Load(path);
        }

        public IEnumerable<T> ReadTable<T>() where T : Information, new()
        {
            return _database.Root.Elements(typeof(T).Name).Elements("Row")
                .Select(row => new T { key = (string)row.Attribute("key"), value = (string)row.Attribute("value") }).ToList();
        }

        public void Dispose()
        {
            _database = null;
        }
    }
}
