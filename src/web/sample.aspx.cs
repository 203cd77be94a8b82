/*
 * Renders a Web Forms page that shows a map image, a three-band legend and a grid of per-location
 * values for the selected main factor, sub factor and year. Page_Load reads the selections into
 * fields and calls GetMinMaxVals, which fetches the overall maximum and minimum through
 * DataHandler and splits that range into thirds. Page_Load then writes the band bounds to the
 * legend labels and passes the limits to the map image page in its query string. BindDataGrid then
 * colours each grid row by band. The limits must be computed before the labels, the URL or the
 * grid read them.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SampleWebApp.Common;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Drawing.Imaging;

namespace SampleWebApp.web
{
	public class sample : System.Web.UI.Page
	{
		/// <summary>
		/// Band limits and the range, all rounded to three places by GetMinMaxVals and then read by
		/// the legend, the image URL and the grid styling.
		/// </summary>
		double _dLowLimit;
		double _dMedLimit;
		double _dHighLimit;
		double _dRange;
		double _dOverallMax;
		double _dOverallMin;

		/// <summary>
		/// Query inputs set in Page_Load and copied onto each DataHandler before it is queried.
		/// </summary>
		int _iMainFactor;
		int _iSubFactor;
		int _iReportYear;
		int _iDataLevelId;
		int _iMainLocationId;

		protected System.Web.UI.WebControls.Image ImgFile;

		protected System.Web.UI.WebControls.Label lblLegend;
		protected System.Web.UI.WebControls.Label lblHighPV;
		protected System.Web.UI.WebControls.Label lblRg11;
		protected System.Web.UI.WebControls.Label lblRg1To;
		protected System.Web.UI.WebControls.Label lblRg12;
		protected System.Web.UI.WebControls.Label lblMediumPV;
		protected System.Web.UI.WebControls.Label lblRg21;
		protected System.Web.UI.WebControls.Label lblRg2To;
		protected System.Web.UI.WebControls.Label lblRg22;
		protected System.Web.UI.WebControls.Label lblLowPV;
		protected System.Web.UI.WebControls.Label lblRg31;
		protected System.Web.UI.WebControls.Label lblRg3To;
		protected System.Web.UI.WebControls.Label lblRg32;
		protected System.Web.UI.WebControls.Label lblUnPopulatedAreas;
		protected System.Web.UI.WebControls.Label lblUnAvailableData;

		protected System.Web.UI.WebControls.Label lblSelectedYear;
		protected System.Web.UI.WebControls.DropDownList IndicatorYearDDL;
		protected System.Web.UI.WebControls.Label lblMainIndic;
		protected System.Web.UI.WebControls.DropDownList MainIndicDDL;
		protected System.Web.UI.WebControls.Label lblSubIndic;
		protected System.Web.UI.WebControls.ListBox SubIndicLbx;
		protected System.Web.UI.WebControls.Label lblMandC;
		protected System.Web.UI.WebControls.DataGrid MapDataDG;


		/// <summary>
		/// This runs before the change handlers and loads all the data, so the sub factor comes from
		/// the selection here; the one set in SubIndicLbx_SelectedIndexChanged is not used.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// int.Parse runs outside the try block, so text that is not a number throws here
			// instead of leading to the error page.
			_iMainFactor = int.Parse(MainIndicDDL.Text);

			// With nothing selected, the first entry is selected so the list and the factor stay
			// in step. Index 0 maps to sub factor 3 and index 1 to 4. Any other index takes the
			// selected value.
			if(SubIndicLbx.SelectedIndex == -1)
			{
				SubIndicLbx.SelectedIndex = 0;
				_iSubFactor = 3;
			}
			else if(SubIndicLbx.SelectedIndex == 0)
			{
				_iSubFactor = 3;
			}
			else if(SubIndicLbx.SelectedIndex == 1)
			{
				_iSubFactor = 4;
			}
			else
			{
				_iSubFactor = int.Parse(SubIndicLbx.SelectedValue);
			}

			_iReportYear 		= int.Parse(IndicatorYearDDL.Text);
			// These two are fixed on every request rather than read from a control.
			_iDataLevelId 		= 2;
			_iMainLocationId 	= 32;

			// The one-argument Redirect ends the response, so when the limits fail the legend,
			// image and grid are not built.
			try
			{
				GetMinMaxVals();
			}
			catch(System.Exception ex)
			{
				Response.Redirect("../errorpg.aspx?ErrorText=" + HttpUtility.UrlEncode(ex.Message));
			}

			// Limits above 1 show two decimals and smaller ones three, and each band's upper bound
			// is one unit of that precision below the next band's lower limit. For a minimum of 10
			// and a maximum of 40 the labels read 30 to 40, 20 to 29.99 and 10 to 19.99.
			if(_dHighLimit > 1)
			{
				lblRg11.Text = System.Convert.ToString(System.Math.Round(_dHighLimit, 2));
				lblRg12.Text = System.Convert.ToString(System.Math.Round(_dOverallMax, 2));
				lblRg21.Text = System.Convert.ToString(System.Math.Round(_dMedLimit, 2));
				lblRg22.Text = System.Convert.ToString(System.Math.Round(_dHighLimit - 0.01, 2));
				lblRg31.Text = System.Convert.ToString(System.Math.Round(_dLowLimit, 2));
				lblRg32.Text = System.Convert.ToString(System.Math.Round(_dMedLimit - 0.01, 2));
			}
			else
			{
				lblRg11.Text = System.Convert.ToString(System.Math.Round(_dHighLimit, 3));
				lblRg12.Text = System.Convert.ToString(System.Math.Round(_dOverallMax, 3));
				lblRg21.Text = System.Convert.ToString(System.Math.Round(_dMedLimit, 3));
				lblRg22.Text = System.Convert.ToString(System.Math.Round(_dHighLimit - 0.001, 3));
				lblRg31.Text = System.Convert.ToString(System.Math.Round(_dLowLimit, 3));
				lblRg32.Text = System.Convert.ToString(System.Math.Round(_dMedLimit - 0.001, 3));
			}

			// When the maximum rounds to zero, the limits are zero too, and subtracting 0.001
			// would show -0.001 as an upper bound, so both upper bounds are set to 0.
			if(lblRg12.Text == "0")
			{
				lblRg22.Text = "0";
				lblRg32.Text = "0";
			}

			// The limits go into the query string at three places whatever precision the legend
			// uses, and the size parameter is fixed at 400.
			string sImageUrl = "../CurrMapImg.aspx?";
			sImageUrl += "MFID=" + _iMainFactor;
			sImageUrl += "&SFID=" + _iSubFactor;
			sImageUrl += "&MLID=" + _iMainLocationId;
			sImageUrl += "&REPY=" + _iReportYear;
			sImageUrl += "&MPSZ=" + 400;
			sImageUrl += "&MXVL=" + System.Math.Round(_dHighLimit, 3);
			sImageUrl += "&MDVL=" + System.Math.Round(_dMedLimit, 3);
			sImageUrl += "&MNVL=" + System.Math.Round(_dLowLimit, 3);
			ImgFile.ImageUrl = sImageUrl;

			BindDataGrid();
		}

		protected void SubIndicLbx_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			_iSubFactor = int.Parse(SubIndicLbx.SelectedValue);
		}

		private void BindDataGrid()
		{
			// Unlike the limits query, this one also gets MainLocation, and its result supplies
			// column 0 and the value in column 1 for each grid row.
			DataHandler myDataHandler= new DataHandler();
			myDataHandler.MainFactor 	= _iMainFactor;
			myDataHandler.SubFactor 	= _iSubFactor;
			myDataHandler.MainLocation 	= _iMainLocationId;
			myDataHandler.ReportYear 	= _iReportYear;
			myDataHandler.DataLevelId 	= _iDataLevelId;
			
			DataTable myDataTable = myDataHandler.SelectLocationsFactors();

			Style tmpStyle11 	= new Style();
			Style tmpStyle12 	= new Style();
			Style tmpStyle21 	= new Style();
			Style tmpStyle22 	= new Style();
			Style tmpStyle31 	= new Style();
			Style tmpStyle32 	= new Style();

			tmpStyle11.ForeColor  = System.Drawing.Color.White;
			tmpStyle11.BackColor  = System.Drawing.Color.FromArgb(130, 140, 140);

			tmpStyle12.ForeColor  = System.Drawing.Color.FromArgb(255, 255, 0);
			tmpStyle12.BackColor  = System.Drawing.Color.FromArgb(130, 140, 140);

			tmpStyle21.ForeColor  = System.Drawing.Color.Black;
			tmpStyle21.BackColor  = System.Drawing.Color.FromArgb(165, 189, 165);
      
			tmpStyle22.ForeColor  = System.Drawing.Color.Black;
			tmpStyle22.BackColor  = System.Drawing.Color.FromArgb(189, 247, 165);

			tmpStyle31.ForeColor  = System.Drawing.Color.Red;
			tmpStyle31.BackColor  = System.Drawing.Color.FromArgb(189, 247, 165);

			tmpStyle32.ForeColor  = System.Drawing.Color.Blue;
			tmpStyle32.BackColor  = System.Drawing.Color.FromArgb(235, 235, 235);
      
			MapDataDG.DataSource = myDataTable;
			MapDataDG.DataBind();

			// Styling indexes MapDataDG.Items by table row, so it relies on the grid having one
			// item per table row in the same order.
			int iRows = myDataTable.Rows.Count;
			for(int iii=0; iii<iRows; iii++)
			{
				double dValue = System.Math.Round(System.Convert.ToDouble( myDataTable.Rows[iii][1]), 3);
				// Values are rounded to three places, as the overall maximum is, so the row that
				// holds the maximum matches it even where the legend shows two decimals.
				if(_dOverallMax == dValue)
				{
					MapDataDG.Items[iii].Cells[0].ApplyStyle(tmpStyle12);
					MapDataDG.Items[iii].Cells[1].ApplyStyle(tmpStyle12);
					MapDataDG.Items[iii].Cells[1].Width = 70;
				}
				else if(_dHighLimit <= dValue)
				{
					MapDataDG.Items[iii].Cells[0].ApplyStyle(tmpStyle11);
					MapDataDG.Items[iii].Cells[1].ApplyStyle(tmpStyle11);
					MapDataDG.Items[iii].Cells[1].Width = 70;
				}
				else if(_dHighLimit > dValue  &&  _dMedLimit <= dValue)
				{
					MapDataDG.Items[iii].Cells[0].ApplyStyle(tmpStyle21);
					MapDataDG.Items[iii].Cells[1].ApplyStyle(tmpStyle21);
					MapDataDG.Items[iii].Cells[1].Width = 70;
				}
				else if(_dMedLimit > dValue  &&  _dLowLimit < dValue)
				{
					MapDataDG.Items[iii].Cells[0].ApplyStyle(tmpStyle22);
					MapDataDG.Items[iii].Cells[1].ApplyStyle(tmpStyle22);
					MapDataDG.Items[iii].Cells[1].Width = 70;
				}
				else if(_dLowLimit == dValue)
				{
					MapDataDG.Items[iii].Cells[0].ApplyStyle(tmpStyle31);
					MapDataDG.Items[iii].Cells[1].ApplyStyle(tmpStyle31);
					MapDataDG.Items[iii].Cells[1].Width = 70;
				}
				else if(_dLowLimit > dValue)
				{
					MapDataDG.Items[iii].Cells[0].ApplyStyle(tmpStyle32);
					MapDataDG.Items[iii].Cells[1].ApplyStyle(tmpStyle32);
					MapDataDG.Items[iii].Cells[1].Width = 70;
				}
			}
		}

		/// <summary>
		/// Any exception from DataHandler passes up to the catch in Page_Load. The range is split
		/// into three equal parts: the low limit is the minimum, the medium limit is a third of the
		/// range above it, and the high limit is a third of the range below the maximum.
		/// </summary>
		private void GetMinMaxVals()
		{
			DataHandler myDataHandler= new DataHandler();
			myDataHandler.MainFactor 	= _iMainFactor;
			myDataHandler.SubFactor 	= _iSubFactor;
			myDataHandler.ReportYear 	= _iReportYear;
			myDataHandler.DataLevelId	= _iDataLevelId;

			_dOverallMax = System.Math.Round(myDataHandler.SelectOverallMax(),3);
			_dOverallMin = System.Math.Round(myDataHandler.SelectOverallMin(),3);
			_dRange 	 = System.Math.Round((_dOverallMax - _dOverallMin),3);

			_dLowLimit   = System.Math.Round(_dOverallMin,3);
			// The range is already rounded, so for a minimum of 10 and a maximum of 40 this gives
			// a medium limit of 20 and a high limit of 30.
			_dMedLimit   = System.Math.Round(((_dRange/3)+ _dOverallMin),3);
			_dHighLimit  = System.Math.Round((_dOverallMax - (_dRange/3)),3);
		}
	}
}
