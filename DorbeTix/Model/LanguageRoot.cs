/*
 * XML shape of a language file: a language root holding property elements, each with a name
 * attribute and text content.
 */
using System.Xml.Serialization;

namespace DorbeTix.Model;

[XmlType(TypeName = "language")]
public class LanguageRoot
{
    [XmlElement("property")]
    public List<Language> Propertys { get; set; }
}

public class Language
{
    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlText]
    public string Text { get; set; }
}
