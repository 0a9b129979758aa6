/*
 * Keeps one lazily opened, shared SQLite connection for the app's data tables. The table query
 * properties build queries on that connection. The Execute helpers run a query or delete and then
 * close the connection, so the next access opens a fresh one. HandleXml applies a successful
 * server response: settings, trip reports and coordinates go into local storage, then the app
 * badge count is refreshed. CreateDatabase uses its own short-lived connection to make sure every
 * entity table exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileageBookApprovalApp;
using SQLite;
using MileageBook.Approval.Forms.Utilities;

namespace MileageBook.Approval.Forms.Data
{
	public class ApprovalDataContext
	{
		public static int DatabaseSchemaVersion = 1;

		public static string DatabaseFilename
		{
			get { return "MileagebookApprovalDB.sqlite";  }
		}

		public static string DBConnectionString
		{
			get { 
				return DatabasePath.GetDatabasePath(); }
		}

		private static SQLiteConnection connection;
		/// <summary>
		/// Opens the connection on first use and after every CloseConnection, because that method
		/// sets the field back to null.
		/// </summary>
		public static SQLiteConnection Connection
		{
			get {
				if (connection == null)
				{
					connection = new SQLiteConnection(DBConnectionString);
				}
				return connection; 
			}
		}

		public static void CloseConnection()
		{
			try
			{
				if (connection != null)
				{
					connection.Dispose();
					connection.Close();
				}
				// Clearing the field makes the next Connection access open a new connection
				// instead of reusing a disposed one.
				connection = null;
			}
			catch (Exception e)
			{
			}
		}

		/// <summary>
		/// Create a new database or if needed, update an existing database.
		/// </summary>
		public static void CreateDatabase()
		{
			// sqlite-net's CreateTable creates each table if it is missing and adds any mapped
			// columns an existing table lacks, so running this again on an existing database keeps
			// its rows.
			using (SQLiteConnection db = new SQLiteConnection(DBConnectionString))
			{
				db.CreateTable<AppStorage>();
				db.CreateTable<User>();
				db.CreateTable<Settings>();
				db.CreateTable<TripReport>();
				db.CreateTable<Trip>();
				db.CreateTable<TripCoordinate>();
				db.CreateTable<SixtyDaysRuleSheetTotalItem>();
				db.CreateTable<TripRejectHistory>();
			}
		}

		public static bool DatabaseCreateOrUpdateNeeded()
		{
			try
			{
                // Any exception while reading either version counts as "needed" (true), so a
                // missing or unreadable storage record leads to creation or update.
                return Data.AppStorage.CurrentVersion != App.AppStorage.Version;
			}
			catch
			{
				return true;
			}
		}	

		/// <summary>
		/// The connection string argument is ignored; every instance works through the static
		/// shared Connection.
		/// </summary>
		public ApprovalDataContext(string connectionString)
        {
        }

        public bool HandleXml(TalteLor.Approval.Xml.ApprovalResultXml xml, string APIName)
        {
            // Returns false, without touching local data, when there is no response or the server
            // reported failure.
            if (xml == null)
                return false;
			if (!xml.Result.Success)
				return false;

            if (xml.Settings != null)
            {
                // Settings...
                App.Settings.FromXml(xml.Settings);
                App.Settings.Update();
            }

            // A login response replaces the whole report set: stored reports are deleted first, so
            // reports no longer sent by the server disappear.
            if (xml.Reports != null && APIName == "ApprovalLogin")
            {
                // Trip Reports..
                TripReport.DeleteAllReports();
                foreach (TalteLor.Approval.Xml.TripReport xmlTripReport in xml.Reports)
                {
                    TripReport.CreateOrUpdateFromXml(xmlTripReport);
                }
            }

            // A reject-trip response only merges the reports it carries into existing data, with
            // no delete beforehand.
            if (APIName == "ApprovalRejectTrip" && xml.Reports != null)
            {
                foreach (TalteLor.Approval.Xml.TripReport xmlTripReport in xml.Reports)
                {
                    TripReport.CreateOrUpdateFromXml(xmlTripReport);
                }
            }

            if (xml.CoordinateSet != null)
            {
                TripCoordinate.CreateOrUpdateFromXml(xml.CoordinateSet.TripID, xml.CoordinateSet.Coordinates);
            }

            // The badge update is queued on the UI thread, so the report count is read when that
            // callback runs, after this method has returned true.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                BadgeManager.UpdateBadge(TripReport.NumberOfTripReports());
            });
			
            return true;
        }

		/// <summary>
		/// Each of these properties builds a deferred query on the shared connection and opens it
		/// if it is closed; rows are read only when the query is enumerated.
		/// </summary>
		public TableQuery<AppStorage> AppStorage
		{
			get { return Connection.Table<AppStorage>(); }
		}

		public TableQuery<User> Users
		{
			get { return Connection.Table<User>(); }
		}

		public TableQuery<Settings> Settings
		{
			get { return Connection.Table<Settings>(); }
		}

		public TableQuery<TripReport> TripReports
		{
			get { return Connection.Table<TripReport>(); }
		}

        public TableQuery<SixtyDaysRuleSheetTotalItem> SixtyDaysRuleSheetTotalItems
		{
			get { return Connection.Table<SixtyDaysRuleSheetTotalItem>(); }
		}

		public TableQuery<TripRejectHistory> TripRejectHistory
		{
			get { return Connection.Table<TripRejectHistory>(); }
		}

		public TableQuery<Trip> Trips
		{
			get { return Connection.Table<Trip>(); }
		}

        public TableQuery<TripCoordinate> TripCoordinates
		{
			get { return Connection.Table<TripCoordinate>(); }
		}

		public static void ExecuteDeleteFromStatement(string statement)
		{
			object[] args = new object[1];
			// The command gets an argument array holding one null element.
			SQLiteCommand command = Connection.CreateCommand(statement, args);
			command.ExecuteNonQuery();
			ApprovalDataContext.CloseConnection();
		}

		public static List<AppStorage> ExecuteAppStorageSelectStatement(TableQuery<AppStorage> statement)
		{
			// ToList runs the query fully before the connection is closed; returning the lazy
			// query would run it later on a closed connection.
			List<AppStorage> list = statement.ToList();

			ApprovalDataContext.CloseConnection();

			return list;
		}

		public static List<TripReport> ExecuteTripReportSelectStatement(TableQuery<TripReport> statement)
		{
			List<TripReport> list = statement.ToList();

			ApprovalDataContext.CloseConnection();

			return list;
		}

		public static List<SixtyDaysRuleSheetTotalItem> ExecuteSixtyDaysRuleSheetTotalItemSelectStatement(TableQuery<SixtyDaysRuleSheetTotalItem> statement)
		{
            List<SixtyDaysRuleSheetTotalItem> list = statement.ToList();

			ApprovalDataContext.CloseConnection();

			return list;
		}

		public static List<TripRejectHistory> ExecuteTripRejectHistorySelectStatement(TableQuery<TripRejectHistory> statement)
		{
			List<TripRejectHistory> list = statement.ToList();

			ApprovalDataContext.CloseConnection();

			return list;
		}

		public static List<Trip> ExecuteTripSelectStatement(TableQuery<Trip> statement)
		{
            List<Trip> list = statement.ToList();

			ApprovalDataContext.CloseConnection();

			return list;
		}

		public static List<TripCoordinate> ExecuteTripCoordinateSelectStatement(TableQuery<TripCoordinate> statement)
		{
            List<TripCoordinate> list = statement.ToList();

			ApprovalDataContext.CloseConnection();

			return list;
		}

		public static List<User> ExecuteUserSelectStatement(TableQuery<User> statement)
		{
			List<User> list = statement.ToList();

			ApprovalDataContext.CloseConnection();

			return list;
		}

		public static List<Settings> ExecuteSettingsSelectStatement(TableQuery<Settings> statement)
		{
			List<Settings> list = statement.ToList();

			ApprovalDataContext.CloseConnection();

			return list;
		}
    }
}
