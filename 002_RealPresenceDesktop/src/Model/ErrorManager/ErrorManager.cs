/*
 * Loads error message definitions from an XML resource embedded in the assembly and serves lookups
 * by category and name. Loading first creates one inner dictionary for every ErrorCatetory value,
 * then fills them from the name, catetory, code, brief and detail attributes of each ErrorMessage
 * element. CreateErrorMessage looks a name up in the given category and returns null when the name
 * is null or not found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RealPresenceDesktop.Utilities;

namespace RealPresenceDesktop.Model.ErrorManager
{
    class ErrorManager : IErrorManager
    {
        /// <summary>
        /// Maps each category to its messages keyed by name; filled once in the constructor.
        /// </summary>
        private Dictionary<ErrorCatetory, Dictionary<string, ErrorMessage>> _errDict;

        public ErrorManager()
        {
            // The field is always null in a new instance, so loading runs once per instance.
            if (_errDict == null)
            {
                LoadDictionary();
            }
        }
        
        #region private methods
        
        private void LoadDictionary()
        {
            _errDict = new Dictionary<ErrorCatetory, Dictionary<string,ErrorMessage>>();
            // Creating an entry for every category means a lookup by any defined category never
            // misses the outer key.
            foreach (object item in Enum.GetValues(typeof(ErrorCatetory)))
            {
                _errDict[(ErrorCatetory)item] = new Dictionary<string, ErrorMessage>();
            }

            Stream file = typeof(ErrorManager).Assembly.GetManifestResourceStream("RealPresenceDesktop.Model.ErrorManager.ErrorTable.xml");
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file); 
                XmlNodeList nodeList = doc.GetElementsByTagName("ErrorMessage");
                
                int count = 1;
                foreach (XmlNode node in nodeList)
                {
                    count++;
                    Console.WriteLine("parse item {0}", count);
                    ErrorMessage err = new ErrorMessage();
                    err.Name = node.Attributes["name"].Value;
                    // Enum.Parse throws for a category name that is not an enum value, and such an
                    // exception ends loading and the constructor.
                    err.Catetory = (ErrorCatetory)Enum.Parse(typeof(ErrorCatetory), node.Attributes["catetory"].Value);
                    err.ErrorCode = int.Parse(node.Attributes["code"].Value);
                    err.BreifMessage = node.Attributes["brief"].Value;
                    err.DetailMessage = node.Attributes["detail"].Value;
                    // Dictionary.Add throws if the same name appears twice in one category.
                    _errDict[err.Catetory].Add(err.Name, err);
                }
            }
            finally
            {
                // The finally block disposes the resource stream even when parsing throws.
                if (file != null)
                {
                    file.Dispose();
                }
            }
        }
        #endregion
        
        #region IErrorManager Members

        /// <summary>
        /// Creat a error message for certain error source
        /// </summary>
        /// <param name="catetory">the source issue </param>
        /// <param name="errorName">a specific name under the catetory </param>
        public ErrorMessage CreateErrorMessage(ErrorCatetory catetory,string errorName)
        {
            ErrorMessage msg = null;
            if (errorName != null)
            {
                ErrorMessage e = null;
                // For a defined category the inner dictionary always exists, so only the name can
                // miss.
                if (_errDict[catetory].TryGetValue(errorName, out e))
                {
                    msg = new ErrorMessage();
                    // The object returned is the one stored in the dictionary, so every caller
                    // asking for this name gets the same instance.
                    msg = e;
                }
            }
           
            return msg;
        }
        #endregion
    }
}
