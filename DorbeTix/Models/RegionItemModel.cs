using System.Xml.Serialization;

namespace DorbeTix.Models;

/// <summary>
/// One region node read from XML attributes, its children from nested children elements. When an
/// attribute is missing, Level and ParentId read as 0.
/// </summary>
public class RegionItemModel
{
    [XmlAttribute("id")]
    public long id { get; set; }

    [XmlAttribute("parent_id")]
    public int ParentId { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("zip")]
    public string Zip { get; set; }

    [XmlAttribute("level")]
    public int Level { get; set; }

    [XmlElement("children")]
    public List<RegionItemModel> Children { get; set; }
}
