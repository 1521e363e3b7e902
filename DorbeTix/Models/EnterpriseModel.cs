/*
 * Property bag describing an enterprise: its names, credit code, authenticator, location and a
 * link to the business licence image, with no behaviour of its own.
 */
using DorbeTix.Models;
using System.Xml.Serialization;

namespace DorbeTix.Models;
public class EnterpriseModel
{
    public string Name { get; set; }
    public string ShortName { get; set; }
    public string SocialCreditCode { get; set; }
    public string AuthenticatorName { get; set; }
    public string BusinessArea { get; set; }
    public string Province { get; set; }
    public string City { get; set; }
    public string District { get; set; }
    public string BusinessLicenseUrl { get; set; }
}
