namespace SampleWebApp
{
    public partial class WebForm1
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.UpdatePanel upMap1;

        protected global::ThinkGeo.MapSuite.WebEdition.Map Map1;
    }
}
