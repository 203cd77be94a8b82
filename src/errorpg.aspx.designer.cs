namespace SampleWebApp
{
    public partial class errorpg
    {
        protected global::System.Web.UI.WebControls.Label lblError;
    }
}
