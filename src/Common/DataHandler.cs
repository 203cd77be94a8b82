/*
 * Runs four parameterized SQL Server queries over indicator values and location geometries, and
 * returns the results as DataTables or single doubles. The constructor builds the connection
 * string from appSettings and prebuilds each query's text once. Callers then set the filter
 * properties and call a Select method. Each Select method opens its own connection, binds the
 * stored filter fields as int parameters and executes the batch. It then reads @iErrorCode, an
 * output parameter that the batch fills from @@ERROR. A nonzero code or any exception is rethrown
 * as a plain Exception naming the method, with the cause kept as InnerException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Configuration;

namespace SampleWebApp.Common
{
    /// <summary>
    /// Summary description for DataHandler
    /// </summary>
    public class DataHandler
    {
        private SqlInt32 _errorCode;

        /// <summary>
        /// Filter values bound to the query parameters of matching names. Until a property sets
        /// them they hold default(SqlInt32), which is SqlInt32.Null, so they are sent as NULL and
        /// an equality filter on them matches no row.
        /// </summary>
        private SqlInt32 _iMainFactor;
        private SqlInt32 _iSubFactor;
        /// <summary>
        /// Used only by SelectGeomsFactors and SelectLocationsFactors; the max and min queries span
        /// every main location.
        /// </summary>
        private SqlInt32 _iMainLocation;
        private SqlInt32 _iReportYear;
        private SqlInt32 _iDataLevelId;
        /// <summary>
        /// Compared with g.GeomRange, so it matters only to SelectGeomsFactors.
        /// </summary>
        private SqlInt32 _iMapSize;

        /// <summary>
        /// Built once in the constructor and reused by every Select call, each of which opens its
        /// own connection from it.
        /// </summary>
        private string _sConnection;

        private string _sSelectGeomsFactorsCmdText;
        private string _sSelectLocationsFactorsCmdText;
        private string _sMaxCmdText;
        private string _sMinCmdText;
        /** start of properties **/
        public SqlInt32 MainFactor
        {
            get
            {
                return _iMainFactor;
            }
            set
            {
                // SqlInt32 comparison yields a SqlBoolean; a SqlInt32.Null value gives
                // SqlBoolean.Null, which is not true, so Null passes this check and is stored. The
                // other five setters follow the same rule.
                if (value <= 0)
                {
                    // Not caught here, so the caller sees it directly; for example, a zero that
                    // came from an absent query-string value fails at this point.
                    throw new System.ArgumentOutOfRangeException("MainFactor", "can't be <= 0");
                }
                _iMainFactor = value;
            }
        }

        public SqlInt32 SubFactor
        {
            get
            {
                return _iSubFactor;
            }
            set
            {
                if (value <= 0)
                {
                    throw new System.ArgumentOutOfRangeException("SubFactor", "can't be <= 0");
                }
                _iSubFactor = value;
            }
        }

        public SqlInt32 MainLocation
        {
            get
            {
                return _iMainLocation;
            }
            set
            {
                if (value <= 0)
                {
                    throw new System.ArgumentOutOfRangeException("MainLocation", "can't be <= 0");
                }
                _iMainLocation = value;
            }
        }

        public SqlInt32 ReportYear
        {
            get
            {
                return _iReportYear;
            }
            set
            {
                if (value <= 0)
                {
                    throw new System.ArgumentOutOfRangeException("ReportYear", "can't be <= 0");
                }
                _iReportYear = value;
            }
        }

        public SqlInt32 DataLevelId
        {
            get
            {
                return _iDataLevelId;
            }
            set
            {
                if (value <= 0)
                {
                    throw new System.ArgumentOutOfRangeException("DataLevelID", "can't be <= 0");
                }
                _iDataLevelId = value;
            }
        }

        public SqlInt32 MapSize
        {
            get
            {
                return _iMapSize;
            }
            set
            {
                if (value <= 0)
                {
                    throw new System.ArgumentOutOfRangeException("MapSize", "can't be <= 0");
                }
                _iMapSize = value;
            }
        }
        /** end of properties **/

        public DataHandler()
        {
            // Reading appSettings here means construction needs the web configuration to be
            // available, and any failure to read it throws from the constructor.
            InitDataHandlerClass();
        }

        private void InitDataHandlerClass()
        {
            // A missing key yields null, which the concatenation turns into an empty piece, so
            // absent settings show up only when Open fails later.
            _sConnection = "data source=" + GetSectionSettingsValueByKey("SampleWebApp.DataSrce")
                          + ";initial catalog=" + GetSectionSettingsValueByKey("SampleWebApp.DataBase")
                          + ";UID=" + GetSectionSettingsValueByKey("SampleWebApp.UserName")
                          + ";PWD=" + GetSectionSettingsValueByKey("SampleWebApp.Password");

            //This string instance creates the Geoms/Factors SQL Query                        
            StringBuilder cmdBuilder = new StringBuilder();

            // Returns one row per matching geometry, with columns GeomX, GeomY and FactorValue; a
            // sub-location with several geometries for the map size yields several rows.
            cmdBuilder.Append("SELECT g.GeomX AS GeomX, g.GeomY AS GeomY, iv.FactorValue AS FactorValue ");
            cmdBuilder.Append("FROM SubLocations as sl INNER JOIN Geometries as g ");
            cmdBuilder.Append("ON sl.SLocationID = g.SLocationID AND sl.MLocationID = g.MLocationID ");
            cmdBuilder.Append("INNER JOIN IndicatorsValues as iv ");
            cmdBuilder.Append("ON sl.SLocationID = iv.SLocationID AND sl.MLocationID = iv.MLocationID ");
            cmdBuilder.Append("WHERE ");
            cmdBuilder.Append("(iv.MFactorID = @iMainFactor) AND ");
            cmdBuilder.Append("(iv.SFactorID = @iSubFactor) AND ");
            cmdBuilder.Append("(iv.MLocationID = @iMainLocation) AND ");
            cmdBuilder.Append("(iv.RYear = @iReportYear) AND ");
            cmdBuilder.Append("(iv.DataLevelID = @iDataLevelID) AND ");
            cmdBuilder.Append("(g.GeomRange = @iMapSize) ");
            // Highest values come first, so callers that walk the rows see them in descending
            // order.
            cmdBuilder.Append("ORDER BY iv.FactorValue DESC; ");
            // Must follow the SELECT directly, because @@ERROR holds the status of the last
            // statement only.
            cmdBuilder.Append("SELECT @iErrorCode=@@ERROR; ");

            _sSelectGeomsFactorsCmdText = cmdBuilder.ToString();

            //This string instance creates the Locations lists SQL Query            
            cmdBuilder.Clear();
            // The bracketed aliases become the DataTable column names, spaces included.
            cmdBuilder.Append("SELECT sl.SLocationEngName As [Lower Governorates], iv.FactorValue As [FactorValue] ");
            cmdBuilder.Append("FROM IndicatorsValues as iv INNER JOIN SubLocations as sl ");
            cmdBuilder.Append("ON iv.MLocationID = sl.MLocationID AND iv.SLocationID = sl.SLocationID ");
            cmdBuilder.Append("WHERE ");
            cmdBuilder.Append("(iv.MFactorID = @iMainFactor) AND ");
            cmdBuilder.Append("(iv.SFactorID = @iSubFactor) AND ");
            cmdBuilder.Append("(iv.MLocationID = @iMainLocation) AND ");
            cmdBuilder.Append("(iv.RYear = @iReportYear) AND ");
            cmdBuilder.Append("(iv.DataLevelID = @iDataLevelID) ");
            cmdBuilder.Append("ORDER BY iv.FactorValue DESC; ");
            cmdBuilder.Append("SELECT @iErrorCode=@@ERROR; ");

            _sSelectLocationsFactorsCmdText = cmdBuilder.ToString();

            //This string instance creates the Max query string
            cmdBuilder.Clear();
            // No MLocationID filter, so the maximum is taken across all main locations. MAX over
            // no matching rows returns NULL.
            cmdBuilder.Append("SELECT MAX(FactorValue) ");
            cmdBuilder.Append("FROM IndicatorsValues ");
            cmdBuilder.Append("WHERE ");
            cmdBuilder.Append("(MFactorID = @iMainFactor) AND ");
            cmdBuilder.Append("(SFactorID = @iSubFactor) AND ");
            cmdBuilder.Append("(RYear = @iReportYear) AND ");
            cmdBuilder.Append("(DataLevelID = @iDataLevelID); ");
            cmdBuilder.Append("SELECT @iErrorCode=@@ERROR; ");

            _sMaxCmdText = cmdBuilder.ToString();

            //This string instance creates the Min query string
            cmdBuilder.Clear();
            // Smallest strictly positive value: for values 0, 0.4 and 2.5 this returns 0.4,
            // because zero and negatives are excluded. If no row qualifies, no row is returned at
            // all.
            cmdBuilder.Append("SELECT TOP 1 FactorValue ");
            cmdBuilder.Append("FROM IndicatorsValues ");
            cmdBuilder.Append("WHERE ");
            cmdBuilder.Append("(MFactorID = @iMainFactor) AND ");
            cmdBuilder.Append("(SFactorID = @iSubFactor) AND ");
            cmdBuilder.Append("(RYear = @iReportYear) AND ");
            cmdBuilder.Append("(DataLevelID = @iDataLevelID) AND ");
            cmdBuilder.Append("(FactorValue > 0) ORDER BY FactorValue ASC; ");
            cmdBuilder.Append("SELECT @iErrorCode=@@ERROR; ");

            _sMinCmdText = cmdBuilder.ToString();
        }

        /// <summary>
        /// Looks a key up in appSettings. A null or empty key throws, and so does anything else
        /// inside the try, but always wrapped in a generic Exception. A key that is not configured
        /// returns null rather than throwing.
        /// </summary>
        private string GetSectionSettingsValueByKey(string sKey)
        {
            try
            {
                if (String.IsNullOrEmpty(sKey))
                {
                    throw new System.ArgumentOutOfRangeException(sKey);
                }
                return WebConfigurationManager.AppSettings[sKey];
            }
            catch (Exception e)
            {
                throw new Exception("DataHandler::GetSectionSettingsValueByKey(string)::Error occured.", e);
            }
        }
            
        /// <summary>
        /// Needs all six filter properties set. It returns the geometry seed points with their
        /// factor values, ordered by value from highest to lowest.
        /// </summary>
        public DataTable SelectGeomsFactors()
        {
            DataTable retValue = new DataTable();
            
            try
            {
                using (SqlConnection cnn = new SqlConnection(_sConnection))
                {
                    cnn.Open();
                    
                    using (SqlCommand cmd = new SqlCommand(_sSelectGeomsFactorsCmdText, cnn))
                    {
                        // Arguments are size 4, direction, nullability, precision 10, scale 0, no
                        // source column, source version and the value; only the type, direction
                        // and value matter for a plain command.
                        cmd.Parameters.Add(new SqlParameter("@iMainFactor", SqlDbType.Int, 
                                                            4, 
                                                            ParameterDirection.Input, 
                                                            false, 
                                                            10, 0, 
                                                            "", 
                                                            DataRowVersion.Proposed, 
                                                            _iMainFactor ));
                        cmd.Parameters.Add(new SqlParameter("@iSubFactor", SqlDbType.Int, 
                                                            4, 
                                                            ParameterDirection.Input, 
                                                            false, 
                                                            10, 0, 
                                                            "", 
                                                            DataRowVersion.Proposed, 
                                                            _iSubFactor));
                        cmd.Parameters.Add(new SqlParameter("@iMainLocation", SqlDbType.Int, 
                                                            4, 
                                                            ParameterDirection.Input, 
                                                            false, 
                                                            10, 0, 
                                                            "", 
                                                            DataRowVersion.Proposed, 
                                                            _iMainLocation));
                        cmd.Parameters.Add(new SqlParameter("@iReportYear", SqlDbType.Int, 
                                                            4, 
                                                            ParameterDirection.Input, 
                                                            false, 
                                                            10, 0, 
                                                            "", 
                                                            DataRowVersion.Proposed, 
                                                            _iReportYear));
                        cmd.Parameters.Add(new SqlParameter("@iDataLevelID", SqlDbType.Int, 
                                                            4, 
                                                            ParameterDirection.Input, 
                                                            false, 
                                                            10, 0, 
                                                            "", 
                                                            DataRowVersion.Proposed, 
                                                            _iDataLevelId));
                        cmd.Parameters.Add(new SqlParameter("@iMapSize", SqlDbType.Int, 
                                                            4, 
                                                            ParameterDirection.Input, 
                                                            false, 
                                                            10, 0, 
                                                            "", 
                                                            DataRowVersion.Proposed, 
                                                            _iMapSize));
                        // The output parameter is created with the current _errorCode as its
                        // initial value; the batch overwrites it.
                        cmd.Parameters.Add(new SqlParameter("@iErrorCode", SqlDbType.Int, 
                                                            4, 
                                                            ParameterDirection.Output, 
                                                            true, 
                                                            10, 0, 
                                                            "", 
                                                            DataRowVersion.Proposed, 
                                                            _errorCode));
                        
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
                        {
                            // Fill reads every result set and closes the reader; output parameters
                            // are only populated after that, so the error code is read after Fill.
                            dataAdapter.Fill(retValue);
                            _errorCode = (SqlInt32)dataAdapter.SelectCommand.Parameters["@iErrorCode"].Value;
                        }
                        // The comparison yields a SqlBoolean, so a Null error code is not true and
                        // does not throw.
                        if (_errorCode != 0)
                        {
                            // Raised inside the try, so the catch below wraps it once more;
                            // callers find this message as the InnerException.
                            throw new Exception("DataHandler::SelectGeomsFactors:"
                                              + "The Select query from Database returned the following error: "
                                              + _errorCode);
                        }
                    }
                    if (cnn.State != ConnectionState.Closed)
                    {
                        cnn.Close();
                    }
                }
                return retValue;
            }
            catch (Exception e)
            {
                // Every failure, including connection, SQL and error-code failures, reaches the
                // caller as this one wrapper type, with the cause in InnerException.
                throw new Exception("DataHandler::SelectGeomsFactors::Error occured.", e);
            }
        }

        /// <summary>
        /// Follows the same steps as SelectGeomsFactors but uses no MapSize. It returns
        /// sub-location names and values for one main location, highest value first.
        /// </summary>
        public DataTable SelectLocationsFactors()
        {
            DataTable retValue = new DataTable();

            try
            {
                using (SqlConnection cnn = new SqlConnection(_sConnection))
                {
                    cnn.Open();
                    
                    using (SqlCommand cmd = new SqlCommand(_sSelectLocationsFactorsCmdText, cnn))
                    {
                        cmd.Parameters.Add(new SqlParameter("@iMainFactor", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Input,
                                                            false,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _iMainFactor));
                        cmd.Parameters.Add(new SqlParameter("@iSubFactor", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Input,
                                                            false,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _iSubFactor));
                        cmd.Parameters.Add(new SqlParameter("@iMainLocation", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Input,
                                                            false,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _iMainLocation));
                        cmd.Parameters.Add(new SqlParameter("@iReportYear", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Input,
                                                            false,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _iReportYear));
                        cmd.Parameters.Add(new SqlParameter("@iDataLevelID", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Input,
                                                            false,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _iDataLevelId));
                        cmd.Parameters.Add(new SqlParameter("@iErrorCode", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Output,
                                                            true,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _errorCode));

                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd))
                        {
                            dataAdapter.Fill(retValue);
                            _errorCode = (SqlInt32)dataAdapter.SelectCommand.Parameters["@iErrorCode"].Value;
                        }
                        if (_errorCode != 0)
                        {
                            throw new Exception("DataHandler::SelectSelectLocationsFactors:"
                                              + "The Select query from Database returned the following error: "
                                              + _errorCode);
                        }
                    }
                    if (cnn.State != ConnectionState.Closed)
                    {
                        cnn.Close();
                    }
                }
                return retValue;
            }
            catch (Exception e)
            {
                throw new Exception("DataHandler::SelectSelectLocationsFactors::Error occured.", e);
            }
        }

        public double SelectOverallMax()
        {
            double retValue;
            try
            {
                using (SqlConnection cnn = new SqlConnection(_sConnection))
                {
                    using (SqlCommand cmd = new SqlCommand(_sMaxCmdText, cnn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Add(new SqlParameter("@iMainFactor", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Input,
                                                            false,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _iMainFactor));
                        cmd.Parameters.Add(new SqlParameter("@iSubFactor", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Input,
                                                            false,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _iSubFactor));
                        cmd.Parameters.Add(new SqlParameter("@iReportYear", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Input,
                                                            false,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _iReportYear));
                        cmd.Parameters.Add(new SqlParameter("@iDataLevelID", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Input,
                                                            false,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _iDataLevelId));
                        cmd.Parameters.Add(new SqlParameter("@iErrorCode", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Output,
                                                            true,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _errorCode));
                        // The connection is opened only after all parameters are bound, just
                        // before execution.
                        cnn.Open();

                        // ExecuteScalar takes the first column of the first row and closes the
                        // reader, which lets the output parameter be read next.
                        retValue = Convert.ToDouble(cmd.ExecuteScalar());

                        _errorCode = (SqlInt32)cmd.Parameters["@iErrorCode"].Value;
                        if (_errorCode != 0)
                        {
                            throw new Exception("DataHandler::SelectOverallMax:"
                                              + "The Select query from Database returned the following error: "
                                              + _errorCode);
                        }
                    }
                }
                return retValue;
            }
            catch (Exception e)
            {
                throw new Exception("DataHandler::SelectOverallMax::Error occured.", e);
            }
        }

        public double SelectOverallMin()
        {
            double retValue;
            try
            {
                using (SqlConnection cnn = new SqlConnection(_sConnection))
                {
                    using (SqlCommand cmd = new SqlCommand(_sMinCmdText, cnn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Add(new SqlParameter("@iMainFactor", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Input,
                                                            false,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _iMainFactor));
                        cmd.Parameters.Add(new SqlParameter("@iSubFactor", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Input,
                                                            false,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _iSubFactor));
                        cmd.Parameters.Add(new SqlParameter("@iReportYear", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Input,
                                                            false,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _iReportYear));
                        cmd.Parameters.Add(new SqlParameter("@iDataLevelID", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Input,
                                                            false,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _iDataLevelId));
                        cmd.Parameters.Add(new SqlParameter("@iErrorCode", SqlDbType.Int,
                                                            4,
                                                            ParameterDirection.Output,
                                                            true,
                                                            10, 0,
                                                            "",
                                                            DataRowVersion.Proposed,
                                                            _errorCode));
                        cnn.Open();

                        // A null from an empty result converts to 0 here; unlike the max query,
                        // this does not throw.
                        retValue = Convert.ToDouble(cmd.ExecuteScalar());

                        _errorCode = (SqlInt32)cmd.Parameters["@iErrorCode"].Value;
                        if (_errorCode != 0)
                        {
                            throw new Exception("DataHandler::SelectOverallMin:"
                                              + "The Select query from Database returned the following error: "
                                              + _errorCode);
                        }
                    }
                }
                return retValue;
            }
            catch (Exception e)
            {
                throw new Exception("DataHandler::SelectOverallMin::Error occured.", e);
            }
        }
    }
}
