/*
 * Reads and writes single values in an XML file located by an XPath expression, and maps short
 * language codes to culture names. Every XML failure is caught and logged through the LogHelper
 * passed in, so callers get an empty string or an unchanged file instead of an exception.
 */
using DorbeTix.Logs;
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace DorbeTix.Helpers
{
    public class SignInLanguageAdmin
    {
        private readonly LogHelper _logHelper;
        public static string _DefaultLanguage;

        public SignInLanguageAdmin(LogHelper logHelper)
        {
            _logHelper = logHelper;
            // With an empty first part, Path.Combine returns the relative path
            // "Logs/SignInLanguageAdmin" unchanged.
            _logHelper.Init(Path.Combine("", "Logs/SignInLanguageAdmin"), "SignInLanguageAdmin", ".log");
        }

        public string Read(string path, string node, string attribute)
        {
            string result = "";
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                XmlNode xn = doc.SelectSingleNode(node);
                // An empty attribute name returns the node's text instead of an attribute value. A
                // missing node, a missing attribute or a null attribute name throws
                // NullReferenceException, which is caught below and turned into "".
                result = attribute.Equals("") ? xn.InnerText : xn.Attributes[attribute].Value;
            }
            catch (Exception ex)
            {
                _logHelper.WriteDebug("SignInLanguageAdmin", "Read:" + ex.ToString());
                result = "";
            }
            return result;
        }

        public void updateinfo(string path, string node, string attribute, string value)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                // The file is loaded and saved again on every call, and the node's whole text is
                // replaced by value.
                doc.SelectSingleNode(node).InnerText = value;
                doc.Save(path);
            }
            catch (Exception ex)
            {
                _logHelper.WriteDebug("SignInLanguageAdmin", "updateinfo:" + ex.ToString());
            }
        }

        /// <summary>
        /// Mapping and translating the language entered in terms of the international language specification.
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public static String LanguageMappingTable(String language)
        {
            String result = "";

            // The match is exact and case-sensitive: "en" gives "en-US", but "EN", null or any
            // unknown code falls to the default "zh-CN".
            switch (language)
            {
                case "zh":
                    result = "zh-CN";
                    break;
                case "en":
                    result = "en-US";
                    break;
                default:
                    result = "zh-CN";
                    break;
            }

            return result;
        }
    }
}
