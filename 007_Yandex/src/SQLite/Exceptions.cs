using System;
using System.Collections.Generic;
using System.Linq;

namespace SQLite
{
	/// <summary>
	/// Carries the native result code along with the message.
	/// </summary>
	public class SQLiteException : Exception
	{
		public SQLite3.Result Result { get; private set; }
		
		protected SQLiteException (SQLite3.Result r,string message) : base(message)
		{
			Result = r;
		}

		public static SQLiteException New (SQLite3.Result r, string message)
		{
			return new SQLiteException (r, message);
		}
	}

	public class NotNullConstraintViolationException : SQLiteException
	{
		public IEnumerable<TableMapping.Column> Columns { get; protected set; }
		
		protected NotNullConstraintViolationException (SQLite3.Result r, string message)
			: this (r, message, null, null)
		{
			
		}
		
		/// <summary>
		/// Columns stays null unless both mapping and obj are given.
		/// </summary>
		protected NotNullConstraintViolationException (SQLite3.Result r, string message, TableMapping mapping, object obj)
			: base (r, message)
		{
			if (mapping != null && obj != null) {
				// Lazy query: the columns are read when Columns is enumerated, not at
				// construction, so later changes to obj affect the result.
				this.Columns = from c in mapping.Columns
					where !c.IsNullable && c.GetValue (obj) == null
					select c;
			}
		}

        public static NotNullConstraintViolationException New(SQLite3.Result r, string message)
		{
			return new NotNullConstraintViolationException (r, message);
		}

        public static NotNullConstraintViolationException New(SQLite3.Result r, string message, TableMapping mapping, object obj)
        {
            return new NotNullConstraintViolationException(r, message, mapping, obj);
        }

        /// <summary>
        /// Rewraps an existing exception, keeping its code and message, to add the columns that
        /// broke the not-null rule.
        /// </summary>
        public static NotNullConstraintViolationException New(SQLiteException exception, TableMapping mapping, object obj)
        {
            return new NotNullConstraintViolationException(exception.Result, exception.Message,
                mapping, obj);
        }
    
	}
}
