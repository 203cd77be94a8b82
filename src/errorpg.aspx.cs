using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SampleWebApp
{
    public partial class errorpg : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
          // get the last error with specific text added in front
          string str = Convert.ToString(Request["ErrorText"]);
            // The text is HTML-encoded because it comes from the request and is shown in a label.
            lblError.Text = HttpUtility.HtmlEncode(str) + "\nRequested data are either N/A or Connection not available.";
        }
    }
}
