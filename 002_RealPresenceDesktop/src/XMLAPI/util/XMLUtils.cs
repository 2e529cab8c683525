using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// Turns the XMLAPI messages (RealPresenceDesktop.XMLAPI.request / .response) into the XML
    /// bytes exchanged with the native engines, and back.
    /// A message is the XmlSerializer form of its class: the root element is the class name
    /// (for example CreateCallReq), qualified by the XMLAPI namespace under the prefix the caller
    /// gives (the stub uses "n3" for requests, the skeleton "n4" for its acknowledgements), and
    /// every member is a child element of the same namespace. The text is UTF-8 without byte
    /// order mark and without XML declaration. Framing (message id and length) is left to
    /// Stub and Skeleton.
    /// </summary>
    public static class XMLUtils
    {
        /// <summary>
        /// Namespace of every XMLAPI element.
        /// </summary>
        public const string XmlApiNamespace = "urn:XMLAPI";

        private const string RequestTypeNamespace = "RealPresenceDesktop.XMLAPI.request";
        private const string ResponseTypeNamespace = "RealPresenceDesktop.XMLAPI.response";

        private static readonly object _lock = new object();

        /// <summary>
        /// One serializer per type and namespace: XmlSerializer(Type, string) builds a new
        /// assembly on each construction, so they are made once and kept.
        /// </summary>
        private static readonly Dictionary<string, XmlSerializer> _serializers = new Dictionary<string, XmlSerializer>();

        /// <summary>
        /// Request classes by root element name, filled on first use.
        /// </summary>
        private static Dictionary<string, Type> _requestTypes;

        /// <summary>
        /// Serializes an XMLAPI message with its root element and members in the XMLAPI namespace
        /// under the given prefix.
        /// </summary>
        public static byte[] ObjToXml(object obj, string prefix)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            XmlSerializer serializer = GetSerializer(obj.GetType(), XmlApiNamespace);
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(prefix, XmlApiNamespace);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            settings.OmitXmlDeclaration = true;

            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    serializer.Serialize(writer, obj, namespaces);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads a message of the given type. The namespace is taken from the root element, so a
        /// peer using another prefix, or none, is read as well. Returns null when the text is not
        /// a message of that type.
        /// </summary>
        public static object XmlToObj(string xml, Type type)
        {
            try
            {
                using (StringReader text = new StringReader(xml))
                using (XmlReader reader = XmlReader.Create(text))
                {
                    reader.MoveToContent();
                    return GetSerializer(type, reader.NamespaceURI).Deserialize(reader);
                }
            }
            catch (Exception e) when (e is XmlException || e is InvalidOperationException)
            {
                LogManager.Error("XMLUtils::XmlToObj cannot read {0}: {1}", type.Name, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads a message an engine sent on its own (a notification). Its class is the request
        /// class named like the root element. Returns null for an unknown root element or
        /// unreadable text.
        /// </summary>
        public static object CreateRequestObject(int msgId, int msgLen, string xml)
        {
            try
            {
                using (StringReader text = new StringReader(xml))
                using (XmlReader reader = XmlReader.Create(text))
                {
                    reader.MoveToContent();

                    Type type;
                    if (!RequestTypes.TryGetValue(reader.LocalName, out type))
                    {
                        LogManager.Error("XMLUtils::CreateRequestObject message {0} ({1} bytes): unknown message {2}", msgId, msgLen, reader.LocalName);
                        return null;
                    }

                    return GetSerializer(type, reader.NamespaceURI).Deserialize(reader);
                }
            }
            catch (Exception e) when (e is XmlException || e is InvalidOperationException)
            {
                LogManager.Error("XMLUtils::CreateRequestObject message {0} ({1} bytes) cannot be read: {2}", msgId, msgLen, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Makes the answer object of a request: XxxReq is answered by a new
        /// RealPresenceDesktop.XMLAPI.response.XxxResp, both for the acknowledgement of a received
        /// request and for the reply the service engine awaits to its own requests.
        /// </summary>
        public static object CreateResponseObjectFromRequest(object request)
        {
            Type requestType = request.GetType();
            string requestName = requestType.Name;
            string responseName = ResponseTypeNamespace + "." + requestName.Substring(0, requestName.Length - 3) + "Resp";
            Type responseType = requestType.Assembly.GetType(responseName);
            if (responseType == null)
            {
                throw new InvalidOperationException("No response class " + responseName + " for " + requestType.FullName);
            }

            return Activator.CreateInstance(responseType);
        }

        private static Dictionary<string, Type> RequestTypes
        {
            get
            {
                lock (_lock)
                {
                    if (_requestTypes == null)
                    {
                        Dictionary<string, Type> types = new Dictionary<string, Type>();
                        foreach (Type type in typeof(XMLUtils).Assembly.GetTypes())
                        {
                            if (type.Namespace == RequestTypeNamespace && type.IsClass && type.IsPublic && !type.IsAbstract
                                && type.GetConstructor(Type.EmptyTypes) != null)
                            {
                                XmlRootAttribute root = type.GetCustomAttribute<XmlRootAttribute>();
                                string name = (root != null && !string.IsNullOrEmpty(root.ElementName)) ? root.ElementName : type.Name;
                                types[name] = type;
                            }
                        }

                        _requestTypes = types;
                    }

                    return _requestTypes;
                }
            }
        }

        private static XmlSerializer GetSerializer(Type type, string xmlNamespace)
        {
            string key = type.FullName + "|" + xmlNamespace;
            lock (_lock)
            {
                XmlSerializer serializer;
                if (!_serializers.TryGetValue(key, out serializer))
                {
                    serializer = new XmlSerializer(type, xmlNamespace);
                    _serializers.Add(key, serializer);
                }

                return serializer;
            }
        }
    }
}
