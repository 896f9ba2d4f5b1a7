/*
 * Deep-copies an object through XAML text: XamlWriter writes it to indented markup, and XamlReader
 * then builds a new object graph from that markup, which Clone casts back to the caller's type.
 */
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Xml;

namespace Moto_DR_Player
{
    /// <summary>
    /// Usage: "var copy = ObjectCopier.Clone(myObject);"
    /// </summary>
    public static class ObjectCopier
    {
        static string Serialize(object toSerialize)
        {
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.NewLineOnAttributes = true;
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            var output = new System.Text.StringBuilder();
            var manager = new XamlDesignerSerializationManager(XmlWriter.Create(output, settings));
            // Expression mode writes data bindings and other markup expressions as expressions
            // rather than as their current values.
            manager.XamlWriterMode = XamlWriterMode.Expression;
            XamlWriter.Save(toSerialize, manager);
            return output.ToString();
        }


        static object Deserialize(string xamlText)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xamlText);
            return XamlReader.Load(new XmlNodeReader(doc));
        }

        public static T Clone<T>(T source)
        {
            return (T)Deserialize(Serialize(source));
        }
    }
}
