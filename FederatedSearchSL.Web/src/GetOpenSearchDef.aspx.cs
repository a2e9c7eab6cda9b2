/*
 * Builds an OpenSearch description from query-string values and returns it as a downloadable .osdx
 * file. Page_Load reads "action": "bing" wraps a site URL through the OpenSearch library, and
 * "osdx" assembles one from a short name, a description and optional template URLs. Any other
 * non-empty action throws.
 */
using System;
using System.Web;
using OpenSearch;

namespace FederatedSearchSL.Web
{
    public partial class GetOpenSearchDef : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string action = Request["action"];
            // With no action the page renders normally and nothing is sent.
            if (!string.IsNullOrEmpty(action))
            {
                OpenSearchDescription osdx = null;
                if (action == "bing")
                    osdx = CreateBingOSDX(Decode(Request["sn"]), UrlDecode(Request["url"]));
                else if (action == "osdx")
                    osdx = CreateOSDX();
                if (osdx != null)
                    SendOSDX(osdx);
                else
                    throw new ArgumentException("Invalid action specified");
            }
        }
        private string Decode(string src)
        {
            return HttpUtility.HtmlDecode(src);
        }
        private string UrlDecode(string src)
        {
            string tmp = HttpUtility.HtmlDecode(src);
            if (!tmp.StartsWith("http"))
                tmp = "http://" + tmp;
            return tmp;
        }
        public void SendOSDX(OpenSearchDescription osdx)
        {
            // Without a short name nothing is written, so the page falls through to its normal
            // output.
            if (string.IsNullOrEmpty(osdx.ShortName))
                return;
            string osdxFile = osdx.SerializeToXml();
            Response.Clear();
            Response.ContentType = "application/opensearchdescription+xml";
            // The name is URL-encoded for the header, so "My Search" becomes "My+Search.osdx".
            Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(osdx.ShortName) + ".osdx");
            Response.Write(osdxFile);
            Response.Flush();
            // Ending the response stops page markup from being appended after the XML.
            Response.End();
        }
        private OpenSearchDescription CreateBingOSDX(string shortName, string url)
        {
            OpenSearchDescription osdx = OpenSearchDescription.FromGenericSiteUrl(UrlDecode(url));
            osdx.ShortName = shortName;
            return osdx;
        }
        private OpenSearchDescription CreateOSDX()
        {
            OpenSearchDescription osdx = new OpenSearchDescription();
            osdx.ShortName = Decode(Request["sn"]);
            osdx.Description = Decode(Request["d"]);
            // Each template is added only when its parameter is present, in ATOM, HTML, RSS order.
            if (!string.IsNullOrEmpty(Request["atom"]))
                osdx.Templates.Add(new OsdxTemplate {Format=OsdxFormat.ATOM, TemplateUrl=UrlDecode(Request["atom"])});
            if (!string.IsNullOrEmpty(Request["html"]))
                osdx.Templates.Add(new OsdxTemplate {Format=OsdxFormat.HTML, TemplateUrl=UrlDecode(Request["html"])});
            if (!string.IsNullOrEmpty(Request["rss"]))
                osdx.Templates.Add(new OsdxTemplate { Format = OsdxFormat.RSS, TemplateUrl = UrlDecode(Request["rss"]) });
            return osdx;
        }
    }
}
