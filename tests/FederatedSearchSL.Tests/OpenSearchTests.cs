/*
 * Checks the OpenSearch description model three ways: the description built for a generic site
 * URL, the scheme rule of that builder, and a round trip of SerializeToXml output through
 * XmlSerializer. The first and last tests read the XML back rather than trusting the object, so
 * they also pin the element names in the OpenSearch 1.1 namespace held in Os and the type and
 * template attributes written for each template.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using OpenSearch;
using Xunit;

namespace FederatedSearchSL.Tests
{
    public class OpenSearchTests
    {
        static readonly XNamespace Os = "http://a9.com/-/spec/opensearch/1.1/";

        [Fact]
        public void FromGenericSiteUrlSearchesTheSiteThroughBing()
        {
            OpenSearchDescription osdx = OpenSearchDescription.FromGenericSiteUrl("http://www.example.com/blog");

            Assert.Equal("www.example.com", osdx.ShortName);
            Assert.Contains("www.example.com", osdx.Description);
            OsdxTemplate template = Assert.Single(osdx.Templates);
            Assert.Equal(OsdxFormat.RSS, template.Format);
            // The site URL, scheme and path included, is percent-escaped into the query ahead of
            // the searchTerms placeholder, which stays unescaped.
            Assert.Equal("http://www.bing.com/search?q=site%3Ahttp%3A%2F%2Fwww.example.com%2Fblog+{searchTerms}&format=rss", template.TemplateUrl);

            // TrimStart drops a leading byte order mark, if the serializer output has one, so the
            // parser starts at the XML itself.
            XElement root = XDocument.Parse(osdx.SerializeToXml().TrimStart('\uFEFF')).Root;
            Assert.Equal(Os + "OpenSearchDescription", root.Name);
            XElement url = Assert.Single(root.Elements(Os + "Url"));
            Assert.Equal("application/rss+xml", (string)url.Attribute("type"));
            Assert.Equal(template.TemplateUrl, (string)url.Attribute("template"));
        }

        [Fact]
        public void FromGenericSiteUrlTakesHttpsInAnyCaseAndRefusesOtherSchemes()
        {
            // An upper-case scheme and host still give a lower-case ShortName.
            Assert.Equal("www.example.com", OpenSearchDescription.FromGenericSiteUrl("HTTPS://WWW.EXAMPLE.COM/").ShortName);
            Assert.Throws<ArgumentException>(() => OpenSearchDescription.FromGenericSiteUrl("ftp://www.example.com/"));
        }

        [Fact]
        public void SerializedDocumentReadsBack()
        {
            var osdx = new OpenSearchDescription { ShortName = "Example", Description = "Example search" };
            osdx.Templates.Add(new OsdxTemplate { Format = OsdxFormat.ATOM, TemplateUrl = "http://example.com/atom?q={searchTerms}" });
            osdx.Templates.Add(new OsdxTemplate { Format = OsdxFormat.HTML, TemplateUrl = "http://example.com/?q={searchTerms}" });

            var copy = (OpenSearchDescription)new XmlSerializer(typeof(OpenSearchDescription))
                .Deserialize(new StringReader(osdx.SerializeToXml().TrimStart('\uFEFF')));

            Assert.Equal(osdx.ShortName, copy.ShortName);
            Assert.Equal(osdx.Description, copy.Description);
            // Joining format and URL per template checks both fields and their order in a single
            // comparison.
            Assert.Equal(osdx.Templates.Select(t => t.Format + " " + t.TemplateUrl),
                         copy.Templates.Select(t => t.Format + " " + t.TemplateUrl));
        }
    }
}
