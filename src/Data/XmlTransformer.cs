using System;

namespace PelviMex.Data
{
    /// <summary>
    /// Simple container representing how to retrieve XML and how to transform it into the given type
    /// </summary>   
    /// <typeparam name="T">The type of the output of the XML transformation</typeparam>                      
    public class XmlTransformer<T>
    {
        private readonly Func<String> _xmlProvider;
        private readonly Func<String, T> _xmlReader;

        /// <summary>
        /// Creates an XmlTransformer out of a provider and a reader
        /// </summary>
        /// <param name="xmlProvider">Provides the XML from a given source</param>
        /// <param name="xmlReader">Converts and packages the XML into the given type</param>
        public XmlTransformer(Func<String> xmlProvider, Func<String, T> xmlReader)
        {
            if (xmlProvider == null)
            {
                throw new ArgumentNullException("xmlProvider");
            }                                                       
            if (xmlReader == null)
            {
                throw new ArgumentNullException("xmlReader");
            }
            _xmlProvider = xmlProvider;
            _xmlReader = xmlReader;
        }

        /// <summary>
        /// Retrieves XML from xmlProvider and then uses the xmlReader to transform it into the given type
        /// </summary>
        /// <returns>The transformed XML (if xmlProvider returns null, default(T) is returned</returns>
        public T RetrieveAndTransform()
        {
            // The provider runs on every call. Nothing is cached.
            var xml = _xmlProvider();
            // Null XML skips the reader and returns default(T), which is null for reference types.
            // An empty string is still passed to the reader.
            return (xml != null) ? _xmlReader(xml) : default(T);
        }
    }
}
