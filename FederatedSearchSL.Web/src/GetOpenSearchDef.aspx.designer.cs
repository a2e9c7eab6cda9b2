namespace FederatedSearchSL.Web
{
    public partial class GetOpenSearchDef
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
