/*
 * Moves objects to and from XML with XmlSerializer: Save writes to a file path, XmlDeserialize
 * reads an open reader, Deserialize reads a packaged avares asset through Avalonia's AssetLoader,
 * and DeepCopyByXml clones through memory.
 */
using Avalonia.Platform;
using DorbeTix.Model;
using System;
using System.IO;
using System.Xml.Serialization;

namespace DorbeTix.Helpers
{
    public class XmlDataService
    {
        private GlobalVariable GlobalVariable;

        public XmlDataService(GlobalVariable globalVariable)
        {
            this.GlobalVariable = globalVariable;
        }

        public void XmlToMainCfg(Uri uri)
        {
        }

        /// <summary>
        /// FileMode.Create replaces any existing file at path.
        /// </summary>
        public void Save<T>(T t, string path)
        {
            //定义序列化对象
            XmlSerializer xs = new XmlSerializer(typeof(T));
            //打开一个文件流，准备写文件
            using (FileStream writer = new FileStream(path, FileMode.Create))
            {
                xs.Serialize(writer, t);
            }
        }

        public T XmlDeserialize<T>(StreamReader reader)
        {
            XmlSerializer xs = new XmlSerializer(typeof(T));
            object o = xs.Deserialize(reader);
            return (T)o;
        }

        public T Deserialize<T>(Uri uri)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            using var stream = AssetLoader.Open(uri);
            object o = xmlSerializer.Deserialize(stream);
            return (T)o;
        }

        /// <summary>
        /// Only members XmlSerializer handles survive the copy, and T needs a public parameterless
        /// constructor.
        /// </summary>
        public static T DeepCopyByXml<T>(T obj)
        {
            object retval;
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer xml = new XmlSerializer(typeof(T));
                xml.Serialize(ms, obj);
                // Serialize leaves the position at the end, so without this rewind Deserialize
                // would find no data.
                ms.Seek(0, SeekOrigin.Begin);
                retval = xml.Deserialize(ms);
                ms.Close();
            }
            return (T)retval;
        }
    }
}
