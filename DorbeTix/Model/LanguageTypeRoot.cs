/*
 * XML shape of the list of available languages: property entries that add file and help attributes
 * to name and text, plus one default element naming a language.
 */
using System.Xml.Serialization;

namespace DorbeTix.Model;

[XmlType(TypeName = "language")]
public class LanguageTypeRoot
{
    [XmlElement("property")]
    public List<LanguageType> Propertys { get; set; }

    [XmlElement("default")]
    public LanguageTypeDefault Default { get; set; }
}

public class LanguageType : Language
{
    [XmlAttribute("file")]
    public string File { get; set; }

    [XmlAttribute("help")]
    public string Help { get; set; }
}

public class LanguageTypeDefault
{
    [XmlAttribute("name")]
    public string Name { get; set; }
}
