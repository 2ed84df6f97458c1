/*
 * Persists one employment retention record per applicant in a SQL Server table and reads such
 * records back. Save picks between Update and Insert by checking the record's id, or by looking
 * the applicant up through GetIdByApplicantId when the id is still 0. After an insert, the new id
 * is read back the same way. The read methods share BuildCollection, which maps the 14 selected
 * columns by position. Failures are mostly logged or swallowed rather than thrown, so callers
 * learn about them from a -1 id or a null list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Configuration;
using System.Reflection;

using log4net;

namespace dravavio.Entity
{
	/// <summary>
	/// In-memory form of one EmploymentRetention row, with mutable properties and its own data
	/// access; an id of 0 marks an instance not yet written.
	/// </summary>
	public class EmploymentRetention
	{
		/// <summary>
		/// The logger is named after the declaring type, so entries carry this class's name.
		/// </summary>
		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Read once when the type is initialised; if the named connection string is absent from
		/// configuration, ToString on null throws and the type cannot be used at all.
		/// </summary>
		private static string connectionString =
			System.Configuration.ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

		private int	_EmploymentRetentionId;
        private string	_ApplicantId;
        private bool	_FirstQuarter;
        private bool	_SecondQuarter;
        private bool	_ThirdQuarter;
        private string	_Employer;
        private string	_OccupationalCode;
        private bool	_RelatedEmployment;
        private bool	_CurrentPosition;
        /// <summary>
        /// Held as a date; a default value (0 ticks) counts as unset and is written as NULL by
        /// Update and Insert.
        /// </summary>
        private System.DateTime	_AdvancedPosition;
        private double	_HourlySalary;
        private bool	_EmploymentVerified;
        private System.DateTime	_EmploymentStartDate;
        /// <summary>
        /// Only filled when read from the database; Update and Insert set the column with GETDATE()
        /// and never send this value.
        /// </summary>
        private System.DateTime	_DateModified;
			
		/// <summary>
		/// Leaves EmploymentRetentionId at 0, which Save treats as a new record.
		/// </summary>
		public EmploymentRetention()
		{}

		/// <summary>
		/// Saves the current instance of this class. If the corresponding instance exists in the database,
		/// this instance will be updated. Otherwise, a new instance will be inserted into the database.
		/// </summary>
		/// <returns>Returns the local EmploymentRetentionId</returns>
		public int Save()
		{
			// The result is whatever the static overload returns, including -1 on failure.
			return Save(this);
		}

		/// <summary>
		/// Saves the given EmploymentRetention instance. A record read from the database is updated
		/// under its own id; a new one is updated if an instance with the same ApplicantId exists in
		/// the database. Otherwise the given instance will be inserted into the database.
		/// </summary>
		/// <returns>Returns the local EmploymentRetentionId</returns>
		public static int Save( EmploymentRetention er )
		{
			// A new record (id 0) is looked up by applicant first; two concurrent saves for a new
			// applicant can both see -1 and both insert.
			int employmentretentionid = ( er.EmploymentRetentionId > 0 ) ?
				er.EmploymentRetentionId : GetIdByApplicantId( er.ApplicantId );

			// Any id above zero means the row exists; -1 from a failed or empty lookup falls
			// through to an insert.
			if ( employmentretentionid > 0 )
			{
				//update it
				er.EmploymentRetentionId = employmentretentionid;
				// Update hands back the id it wrote to, or -1 if the statement threw.
				employmentretentionid = er.Update();
			}
			else
			{
				//insert it
				employmentretentionid = er.Insert();
			}

			// A positive value is the row's id; -1 (or 0 from an unparsable lookup) means the save
			// did not produce a usable id.
			return employmentretentionid;
		}

		/// <summary>
		/// Updates this EmploymentRetention record into the database.
		/// </summary>
		int Update()
		{
			// A default DateTime has 0 ticks, so an unset start date becomes SQL NULL; otherwise
			// the time of day is dropped and only the date is stored.
			object employmentstartdate = ( EmploymentStartDate.Ticks > 0 ) ?
				(object)EmploymentStartDate.Date : DBNull.Value;
			object advancedposition = ( AdvancedPosition.Ticks > 0 ) ?
				(object)AdvancedPosition.Date : DBNull.Value;
			string sql =
				"UPDATE EmploymentRetention SET " +
				"ApplicantId = @ApplicantId, " +
				"FirstQuarter = @FirstQuarter, " +
				"SecondQuarter = @SecondQuarter, " +
				"ThirdQuarter = @ThirdQuarter, " +
				"Employer = @Employer, " +
				"OccupationalCode = @OccupationalCode, " +
				"RelatedEmployment = @RelatedEmployment, " +
				"CurrentPosition = @CurrentPosition, " +
                "AdvancedPosition = @AdvancedPosition, " +
                "HourlySalary = @HourlySalary, " +
				"EmploymentVerified = @EmploymentVerified, " +
				"EmploymentStartDate = @EmploymentStartDate, " +
				"DateModified = GETDATE() " +
				"WHERE EmploymentRetentionId = @EmploymentRetentionId;";

			// Null strings are sent as empty strings, which keeps them consistent with
			// GetIdByApplicantId, which also looks up null as "".
			SqlCommand cmd = Utility.GetSqlCommand( sql );
			cmd.Parameters.AddWithValue( "@ApplicantId", ApplicantId ?? "" );
			cmd.Parameters.AddWithValue( "@FirstQuarter", FirstQuarter );
			cmd.Parameters.AddWithValue( "@SecondQuarter", SecondQuarter );
			cmd.Parameters.AddWithValue( "@ThirdQuarter", ThirdQuarter );
			cmd.Parameters.AddWithValue( "@Employer", Employer ?? "" );
			cmd.Parameters.AddWithValue( "@OccupationalCode", OccupationalCode ?? "" );
			cmd.Parameters.AddWithValue( "@RelatedEmployment", RelatedEmployment );
			cmd.Parameters.AddWithValue( "@CurrentPosition", CurrentPosition );
			cmd.Parameters.AddWithValue( "@AdvancedPosition", advancedposition );
			cmd.Parameters.AddWithValue( "@HourlySalary", HourlySalary );
			cmd.Parameters.AddWithValue( "@EmploymentVerified", EmploymentVerified );
			cmd.Parameters.AddWithValue( "@EmploymentStartDate", employmentstartdate );
			cmd.Parameters.AddWithValue( "@EmploymentRetentionId", EmploymentRetentionId );

			try
			{
				cmd.Connection.Open();
				cmd.ExecuteNonQuery();
			}
			catch ( Exception exc )
			{
				// Overwriting the id on failure makes Save's caller see -1 and also leaves this
				// instance marked as unsaved.
				EmploymentRetentionId = -1;
				log.Error( "SQL error", exc );
			}
			Utility.CloseSqlCommand( cmd );

			return EmploymentRetentionId;
		}

		/// <summary>
		/// Inserts this EmploymentRetention record into the database.
		/// </summary>
		int Insert()
		{
			// Stays -1 if the insert or the follow-up lookup throws.
			int eid = -1;
			object employmentstartdate = ( EmploymentStartDate.Ticks > 0 ) ?
				(object)EmploymentStartDate.Date : DBNull.Value;
			object advancedposition = ( AdvancedPosition.Ticks > 0 ) ?
				(object)AdvancedPosition.Date : DBNull.Value;
			string sql =
				"INSERT INTO EmploymentRetention (" +
				"ApplicantId, " +
				"FirstQuarter, " +
				"SecondQuarter, " +
				"ThirdQuarter, " +
				"Employer, " +
				"OccupationalCode, " +
				"RelatedEmployment, " +
				"CurrentPosition, " +
                "AdvancedPosition, " +
                "HourlySalary, " +
				"EmploymentVerified, " +
				"EmploymentStartDate, " +
				"DateModified" +
				") VALUES (@ApplicantId, " +
				"@FirstQuarter, " +
				"@SecondQuarter, " +
				"@ThirdQuarter, " +
				"@Employer, " +
				"@OccupationalCode, " +
				"@RelatedEmployment, " +
				"@CurrentPosition, " +
                "@AdvancedPosition, " +
                "@HourlySalary, " +
				"@EmploymentVerified, " +
				"@EmploymentStartDate, " +
				"GETDATE())";

			SqlCommand cmd = Utility.GetSqlCommand( sql );
			cmd.Parameters.AddWithValue( "@ApplicantId", ApplicantId ?? "" );
			cmd.Parameters.AddWithValue( "@FirstQuarter", FirstQuarter );
			cmd.Parameters.AddWithValue( "@SecondQuarter", SecondQuarter );
			cmd.Parameters.AddWithValue( "@ThirdQuarter", ThirdQuarter );
			cmd.Parameters.AddWithValue( "@Employer", Employer ?? "" );
			cmd.Parameters.AddWithValue( "@OccupationalCode", OccupationalCode ?? "" );
			cmd.Parameters.AddWithValue( "@RelatedEmployment", RelatedEmployment );
			cmd.Parameters.AddWithValue( "@CurrentPosition", CurrentPosition );
			cmd.Parameters.AddWithValue( "@AdvancedPosition", advancedposition );
			cmd.Parameters.AddWithValue( "@HourlySalary", HourlySalary );
			cmd.Parameters.AddWithValue( "@EmploymentVerified", EmploymentVerified );
			cmd.Parameters.AddWithValue( "@EmploymentStartDate", employmentstartdate );

			try
			{
				cmd.Connection.Open();
				cmd.ExecuteNonQuery();
				Utility.CloseSqlCommand( cmd );
				// The INSERT does not return the generated key, so the id is found again by
				// applicant; this assumes the applicant now has exactly this one row.
				eid = GetIdByApplicantId( ApplicantId );
				this.EmploymentRetentionId = eid;
			}
			catch ( Exception exc )
			{
				log.Error( "SQL error", exc );
			}
			Utility.CloseSqlCommand( cmd );

			return eid;
		}

		/// <summary>
		/// Returns the id of the row for appId, or -1 when there is none.
		/// </summary>
		public static int GetIdByApplicantId( string appId )
		{
			int eid = -1;
			string sql =
				"SELECT EmploymentRetentionId " +
				"FROM EmploymentRetention " +
				"WHERE ApplicantId = @ApplicantId;";
			// Declared outside try so the command can still be closed after a failure part way
			// through.
			SqlCommand cmd = null;
			try
			{
				cmd = Utility.GetSqlCommand( sql );
				cmd.Parameters.AddWithValue( "@ApplicantId", appId ?? "" );
				cmd.Connection.Open();
				// ExecuteScalar returns the first column of the first row, or null when no row
				// matches.
				object o = cmd.ExecuteScalar();
				// With no row, o is null and ToString throws, which the empty catch turns into -1;
				// a value that does not parse makes TryParse set eid to 0, which Save also treats
				// as a new record.
				Int32.TryParse(o.ToString(), out eid);

			}
			catch (Exception){}
			if ( cmd != null )
				Utility.CloseSqlCommand( cmd );

			return eid;
		}

		/// <summary>
		/// Despite being an instance method, it fills a separate object and leaves this instance
		/// unchanged; only the id of the first matching row comes back.
		/// </summary>
		internal int GetByApplicantId( string ApplicantId )
		{
			int eid = -1;
			string sql = "SELECT EmploymentRetentionId, ApplicantId, FirstQuarter, SecondQuarter, ThirdQuarter, Employer,";
			sql += " OccupationalCode, RelatedEmployment, CurrentPosition, AdvancedPosition ,HourlySalary, EmploymentVerified, ";
			sql += " EmploymentStartDate, DateModified FROM EmploymentRetention WHERE ApplicantId = @ApplicantId;";
			// Uses its own connection built from connectionString instead of
			// Utility.GetSqlCommand, so it closes the connection itself below.
			SqlConnection cnn = new SqlConnection(connectionString);
			SqlCommand cmd = new SqlCommand(sql, cnn);
			cmd.Parameters.AddWithValue( "@ApplicantId", ApplicantId ?? "" );
			SqlDataReader reader = null;
			// The fallback object keeps id 0, so no matching row or a failed query yields 0 here,
			// not -1.
			EmploymentRetention employmentretention = new EmploymentRetention();

			try
			{
				cnn.Open();
				reader = cmd.ExecuteReader();
				if (reader.HasRows)
				{
					List<EmploymentRetention> erCollection = BuildCollection(reader);
					if ( erCollection != null && erCollection.Count > 0 )
					{
						employmentretention = erCollection[0];
					}
				}
			}
			catch (Exception exc) 
			{
				log.Error( "SQL error ", exc );
			}

			// Closes only when Open succeeded; a failed Open leaves nothing to close.
			if ( cnn.State.ToString() == "Open" )
				cnn.Close();

			eid = employmentretention.EmploymentRetentionId;

			return eid;
		}

		/// <summary>
		/// Returns every row for the applicant whose start date falls before endDate, or null (not
		/// an empty list) when there are none or the query fails.
		/// </summary>
		internal static List<EmploymentRetention> GetEmploymentRetentionByApplicantId( string appId, DateTime endDate )
		{
			List<EmploymentRetention> er = null;
			string sql = "SELECT EmploymentRetentionId, ApplicantId, FirstQuarter, SecondQuarter, ThirdQuarter, Employer, ";
			sql += "OccupationalCode, RelatedEmployment, CurrentPosition, AdvancedPosition, HourlySalary, EmploymentVerified, ";
			sql += "EmploymentStartDate, DateModified FROM EmploymentRetention ";
			sql += " WHERE ApplicantId = @ApplicantId AND EmploymentStartDate < @EndDate;";
			
			SqlCommand cmd = Utility.GetSqlCommand(sql);
			// appId must not be null, since ToString is called on it before any error handling.
			cmd.Parameters.AddWithValue( "@ApplicantId", appId.ToString() );
			// Truncating to midnight with a strict less-than means records starting on endDate's
			// own day are excluded; rows with a NULL start date never match the comparison.
			cmd.Parameters.AddWithValue( "@EndDate", endDate.Date );
			// Opened outside try, so a connection failure reaches the caller as an exception
			// instead of a null result.
			cmd.Connection.Open();

			try
			{
				SqlDataReader reader = cmd.ExecuteReader();
				if ( reader.HasRows )
					er = BuildCollection(reader);
			}
			catch (Exception exc) {	log.Error("EmploymentRetention SQL error " + exc);}
			Utility.CloseSqlCommand(cmd);

			return er;
		}

		/// <summary>
		/// Builds a collection of EmploymentRetention.
		/// </summary>
		/// <param name="reader">SqlDataReader that contains EmploymentRetention records</param>
		/// <returns>Collection of EmploymentRetention objects</returns>
		static List<EmploymentRetention> BuildCollection(SqlDataReader reader)
		{
			// Reads the reader to its end; the ordinals below must match the SELECT column order
			// used by both callers.
			List<EmploymentRetention> erCollection = new List<EmploymentRetention>();
			while (reader.Read())
			{
				EmploymentRetention er = new EmploymentRetention();
				// Columns 0 to 13 follow the order EmploymentRetentionId through DateModified in
				// the two SELECT statements.
				er.EmploymentRetentionId = reader.SafeGetInt32(0);
				er.ApplicantId = reader.SafeGetString(1);
				er.FirstQuarter = reader.SafeGetBool(2);
				er.SecondQuarter = reader.SafeGetBool(3);
				er.ThirdQuarter = reader.SafeGetBool(4);
				er.Employer = reader.SafeGetString(5);
				er.OccupationalCode = reader.SafeGetString(6);
				er.RelatedEmployment = reader.SafeGetBool(7);
				er.CurrentPosition = reader.SafeGetBool(8);
                er.AdvancedPosition = reader.SafeGetDateTime(9);
                er.HourlySalary = reader.SafeGetDouble(10);
				er.EmploymentVerified = reader.SafeGetBool(11);
				er.EmploymentStartDate = reader.SafeGetDateTime(12);
				er.DateModified = reader.SafeGetDateTime(13);
				erCollection.Add(er);
			}
			return erCollection;
		}

		/// <summary>
		/// Save, Update and Insert also set this property, so its value changes as records are
		/// written.
		/// </summary>
		public int EmploymentRetentionId { set { _EmploymentRetentionId = value; } get { return _EmploymentRetentionId; } }
		public String ApplicantId { set { _ApplicantId = value; } get { return _ApplicantId; } }
		public bool FirstQuarter { set { _FirstQuarter = value; } get { return _FirstQuarter; } }
		public bool SecondQuarter { set { _SecondQuarter = value; } get { return _SecondQuarter; } }
		public bool ThirdQuarter { set { _ThirdQuarter = value; } get { return _ThirdQuarter; } }
		public String Employer { set { _Employer = value; } get { return _Employer; } }
		public String OccupationalCode { set { _OccupationalCode = value; } get { return _OccupationalCode; } }
		public bool RelatedEmployment { set { _RelatedEmployment = value; } get { return _RelatedEmployment; } }
		public bool CurrentPosition { set { _CurrentPosition = value; } get { return _CurrentPosition; } }
        public System.DateTime AdvancedPosition { set { _AdvancedPosition = value; } get { return _AdvancedPosition; } }
        public System.Double HourlySalary { set { _HourlySalary = value; } get { return _HourlySalary; } }
        public bool EmploymentVerified { set { _EmploymentVerified = value; } get { return _EmploymentVerified; } }
		public System.DateTime EmploymentStartDate { set { _EmploymentStartDate = value; } get { return _EmploymentStartDate; } }
		public System.DateTime DateModified { set { _DateModified = value; } get { return _DateModified; } }
	}
}
