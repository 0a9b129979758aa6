/*
 * Gives the database file's full path: the shared database filename placed in the app's personal
 * folder.
 */
using System;
using System.IO;
using MileageBook.Approval.Forms.Data;
using MileageBook.Approval.Forms.Utilities;


namespace MileageBook.Approval.Android.Utilities
{
    public class DatabasePath_Android : IDatabasePath
    {
		public string GetPath()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ApprovalDataContext.DatabaseFilename);
		}

	}
}
