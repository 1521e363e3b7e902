/*
 * Property bag describing an individual: ID card number, links to both card images, business area
 * and location, with no behaviour of its own.
 */
using DorbeTix.Models;
using System.Xml.Serialization;

namespace DorbeTix.Models;
public class IndividualModel
{
    public string AuthenticatorName { get; set; }
    public string BusinessArea { get; set; }
    public string IDCard { get; set; }
    public string Province { get; set; }
    public string City { get; set; }
    public string District { get; set; }
    public string IdCardEmblemUrl { get; set; }
    public string IdCardPortraitUrl { get; set; }
}
