using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace OpenSearch
{
    #region OpenSearch Template Classes
/*
    5.2.1 The Url Element

    A Url element MUST specify an URL template in the template attribute and the MIME type of the response as the type attribute.
    If the template provider supports Atom entry documents, they MUST use the Atom 1.0 MIME type of "application/atom+xml".
    Search client CAN use this information to determine which format to query for. To support multiple response formats, a
    description document MAY contain more than one Url element, but MUST NOT contain more than one Url element of the same type.

    Required attributes:
        template: The URL template for the parameterized search
        type: The MIME type of the URL

    Optional attributes:
        indexOffset:  The default value of the "start-index" parameter in the template. The default value for all templates types is "1".
        pageOffset:   The default value of the "start-page" parameter in the template. The default value for all templates types is 1.
        method:       Indicates the suggested HTTP method
        rel:          Indicates the relationship of the result to the search results

    Optional child elements: 
        Param


*/
    public enum OsdxFormat
    {
        /// <summary>
        /// The XmlEnum names make the type attribute hold the MIME type instead of the enum member
        /// name.
        /// </summary>
        [XmlEnum(Name="application/rss+xml")]
        RSS,
        [XmlEnum(Name = "application/atom+xml")]
        ATOM,
        [XmlEnum(Name = "text/html")]
        HTML
    }

    public class OsdxTemplate
    {
        OsdxFormat _format;
        /// <summary>
        /// Maps to the required type attribute of a Url element. Because it is a non-nullable enum,
        /// it is always written and defaults to RSS.
        /// </summary>
        [XmlAttribute(AttributeName="type")]
        public OsdxFormat Format
        {
            get { return _format; }
            set { _format = value; }
        }

        string _url;
        /// <summary>
        /// Maps to the required template attribute. A null value is left out of the output.
        /// </summary>
        [XmlAttribute(AttributeName= "template")]
        public string TemplateUrl 
        {
            get { return _url; }
            set { _url = value; }
        }
    }
    #endregion


    #region OpenSearch Description Document Class
/*
The OpenSearch Description Document format is a XML-based format for describing an OpenSearch search engine. 
If your search engine has an autodiscoverable OpenSearch Description Document, 
users can add the search engine using your website to their browser/operating system (or other software)'s search box. 

Provisions for Parameters

The parameters defined by this specification are query, count, startIndex, startPage, and language.

For example:
    the "count" parameter indicates the number of results to return.
    the "count" parameter could be described in the OpenSearch Description Document as:

        <Parameter name="count" value="{count?}"/>

    This description indicates that "your engine supports the count parameter, and I am providing the current value."  
    Any assignments to the value attribute of a parameter-- and there are very few reasons to do so-- will be overridden by the client. 
    For example, the starting index parameter is expressed as follows:

    <Parameter name="startIndex" value="{startIndex?}"/>



    # 5.2.1 The Url Element
    A Url element MUST specify an URL template in the template attribute and the MIME type of the response as the type attribute. 
    If the template provider supports Atom entry documents, they MUST use the Atom 1.0 MIME type of "application/atom+xml". 
    Search client CAN use this information to determine which format to query for. To support multiple response formats, a description document 
    MAY contain more than one Url element, but MUST NOT contain more than one Url element of the same type.

    The Url element supports the following required attributes:
        template: The URL template for the parameterized search
        type: The MIME type of the URL


    The Url element supports the following optional attributes:
        indexOffset:  The default value of the "start-index" parameter in the template.  The default value for all templates types is "1".
        pageOffset:  The default value of the "start-page" parameter in the template.  The default value for all templates types is 1.
        method: Indicates the suggested HTTP method
        rel: Indicates the relationship of the result to the search results

*/
    [XmlRoot(Namespace = "http://a9.com/-/spec/opensearch/1.1/")]
    public class OpenSearchDescription
    {
        private static string bingUrl = "http://www.bing.com/search?q=site%3A{0}+{{searchTerms}}&format=rss";
        private string _shortName;
        private string _description;
        private List<OsdxTemplate> _templates;
        private int _maximumSearchResult;
        private string _contact;
        private string _tags;

        /// <summary>
        /// Route to an OpenSearch Description Document in the path as per http://www.opensearch.org/Specifications/OpenSearch/Extensions/FederationSupport/1.0/Draft_1#OpenSearch_description_documents
        /// </summary>
        public static OpenSearchDescription FromGenericSiteUrl(string url)
        {
            // Only URLs with an http or https scheme are accepted, compared case-insensitively.
            // Anything else throws ArgumentException. A null url throws from ToLower before this
            // check can run.
            if (url.ToLower().StartsWith("http://") || url.ToLower().StartsWith("https://"))
            {
                // A string with a valid prefix but a malformed remainder makes the Uri constructor
                // throw UriFormatException.
                var uri = new Uri(url);

                var desc = new OpenSearchDescription();
                // Only the host, without scheme, port or path, names the provider. The template
                // below still embeds the whole URL, path included, escaped as one query value.
                desc.ShortName = uri.Host;
                desc.Description = string.Format("Federated search provider for {0} provided by Bing.com", uri.Host);
                desc.Templates.Add(new OsdxTemplate
                {
                    Format = OsdxFormat.RSS, 
                    TemplateUrl = string.Format(bingUrl, Uri.EscapeDataString(url))
                });

                return desc;
            }
            else
                throw new ArgumentException("URL must include http/https protocol identifier");
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. Templates starts as an empty
        /// list so the Add in FromGenericSiteUrl and any deserialized Url elements have a list to
        /// go into.
        /// </summary>
        public OpenSearchDescription() //default constructor for serialzing
        {
            Templates = new List<OsdxTemplate>();
        }

        public string ShortName
        {
           get { return _shortName;}
           set { _shortName = value;}
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// Each template is written as its own Url element directly under the root, with no
        /// wrapping list element.
        /// </summary>
        [XmlElement(ElementName="Url")]
        public List<OsdxTemplate> Templates {
            get { return _templates; }
            set { _templates = value; }
        }

        /* XML Schema for OpenSearch namespace is not available, so properties below are
         * defined correctly to be correctly serialized/marshalled for distribution, but 
         * but will not validated against an OpenSearch schema.
         */
        [XmlElement(Namespace="http://schemas.microsoft.com/opensearchext/2009/")]
        public int MaximumSearchResult
        {
            // Being an int, this is always serialized, with 0 when never set. It goes in the
            // extension namespace, not the root namespace.
            get { return _maximumSearchResult; }
            set { _maximumSearchResult = value; }
        }
        /// <summary>
        /// Contact and Tags are written in the root namespace only when not null.
        /// </summary>
        public string Contact
        {
            get { return _contact; }
            set { _contact = value; }
        }
        public string Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }



        public string SerializeToXml()
        {
            using (var stream = new MemoryStream())
            using (var writer = new System.Xml.XmlTextWriter(stream, Encoding.UTF8))
            {
                var settings = new System.Xml.XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                
                // The settings, including indentation, apply to this wrapper. The wrapper writes
                // through the outer XmlTextWriter into the same MemoryStream.
                var xmlWriter = System.Xml.XmlWriter.Create(writer, settings);
                var xs = new XmlSerializer(this.GetType());
                xs.Serialize(xmlWriter, this);

                // ToArray copies every byte written, whatever the stream's position.
                return UTF8ByteArrayToString(stream.ToArray());
            }
        }

        String UTF8ByteArrayToString(Byte[] characters)
        {

            // The whole byte buffer is decoded as UTF-8 into the returned string.
            return new UTF8Encoding().GetString(characters);
        }

    }
        #endregion
}
