/*
 * Represents one ad-display record and moves it to and from the AdsDisplay table of the local
 * SQLite database. insert writes one record, GetAllReports reads every row back through the
 * constructor that takes an id, and removeCurrentAndBefore deletes rows whose id is at most a
 * given value. Each method opens its own connection to the file at NorvaLixConfig.LOCAL_DIRECTORY
 * plus LOCAL_DB. The two are joined by plain string concatenation, so the directory value has to
 * end with a path separator.
 */
using System;
using System.Collections;
using System.Data.SQLite;

namespace NorvaLix.Models
{
    class AdsDisplayReport
    {
        /// <summary>
        /// Row id from the table. It stays 0 for records built with the constructor that takes no
        /// id.
        /// </summary>
        public int id
        {
            get;
            set;
        }
        public string ad_uuid
        {
            get;
            set;
        }
        public string ad_name
        {
            get;
            set;
        }
        public Int64 display_start
        {
            get;
            set;
        }
        public Int64 display_end
        {
            get;
            set;
        }
        public int duration
        {
            get;
            set;
        }

        /// <summary>
        /// Used for records that are about to be inserted. insert does not write id, so it may stay
        /// 0 here.
        /// </summary>
        public AdsDisplayReport(string ad_uuid, string ad_name, Int64 display_start, Int64 display_end, int duration)
        {
            this.ad_uuid = ad_uuid;
            this.ad_name = ad_name;
            this.display_start = display_start;
            this.display_end = display_end;
            this.duration = duration;
        }

        public AdsDisplayReport(int id, string ad_uuid, string ad_name, Int64 display_start, Int64 display_end, int duration)
        {
            this.id = id;
            this.ad_uuid = ad_uuid;
            this.ad_name = ad_name;
            this.display_start = display_start;
            this.display_end = display_end;
            this.duration = duration;
        }

        /// <summary>
        /// Binds the five values as named parameters after Prepare and then runs the insert. A
        /// SQLiteException is printed to the console and swallowed, so the caller gets no sign that
        /// the row was not stored.
        /// </summary>
        public static void insert(AdsDisplayReport report)
        {
            string fileName = NorvaLixConfig.LOCAL_DIRECTORY  + NorvaLixConfig.LOCAL_DB;
            var db = new SQLiteConnection("Data Source=" + fileName);
            db.Open();

            using (var cmd = new SQLiteCommand(db))
            {
                cmd.CommandText = "INSERT INTO AdsDisplay (ad_uuid, ad_name, display_start, display_end, duration) VALUES(@AdUUID, @AdName, @DisplayStart, @DisplayEnd, @Duration)";
                cmd.Prepare();
                cmd.Parameters.AddWithValue("@AdUUID", report.ad_uuid);
                cmd.Parameters.AddWithValue("@AdName", report.ad_name);
                cmd.Parameters.AddWithValue("@DisplayStart", report.display_start);
                cmd.Parameters.AddWithValue("@DisplayEnd", report.display_end);
                cmd.Parameters.AddWithValue("@Duration", report.duration);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SQLiteException e)
                {
                    Console.WriteLine("SQLiteException on insert method: " + e.ToString());
                }
            }

            if (db != null)
            {
                db.Close();
            }

        }

        /// <summary>
        /// Deletes every row whose id is less than or equal to lastID. Example: with rows 1 to 8
        /// and lastID 5, rows 1 to 5 are removed and rows 6 to 8 remain. Errors are printed and
        /// swallowed, as in insert.
        /// </summary>
        public static void removeCurrentAndBefore(int lastID)
        {
            string fileName = NorvaLixConfig.LOCAL_DIRECTORY + NorvaLixConfig.LOCAL_DB;
            var db = new SQLiteConnection("Data Source=" + fileName);
            db.Open();
            using (var cmd = new SQLiteCommand(db))
            {
                cmd.CommandText = "DELETE FROM AdsDisplay WHERE id <= @ID";
                cmd.Prepare();
                cmd.Parameters.AddWithValue("@ID", lastID.ToString());
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SQLiteException e)
                {
                    Console.WriteLine("SQLiteException on removeCurrentAndBefore method: " + e.ToString());
                }
            }
            db.Close();
        }

        /// <summary>
        /// Reads every AdsDisplay row into an ArrayList of AdsDisplayReport, and an empty table
        /// gives an empty list. The query has no ORDER BY, so row order is whatever SQLite returns.
        /// Unlike insert and removeCurrentAndBefore, this method catches no SQLiteException, so a
        /// read failure reaches the caller.
        /// </summary>
        public static ArrayList GetAllReports()
        {
            ArrayList ret_list = new ArrayList();
            string fileName = NorvaLixConfig.LOCAL_DIRECTORY + NorvaLixConfig.LOCAL_DB;
            var db = new SQLiteConnection("Data Source=" + fileName);
            db.Open();
            using (var cmd = new SQLiteCommand(db))
            {
                cmd.CommandText = "SELECT * FROM AdsDisplay";
                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // id and duration go through ToString before Convert.ToInt32, so a NULL in
                        // either column becomes an empty string and throws a FormatException.
                        AdsDisplayReport tmp = new AdsDisplayReport(
                            Convert.ToInt32(rdr["id"].ToString()),
                            rdr["ad_uuid"].ToString(),
                            rdr["ad_name"].ToString(),
                            Convert.ToInt64(rdr["display_start"]),
                            Convert.ToInt64(rdr["display_end"]),
                            Convert.ToInt32(rdr["duration"].ToString())
                        );
                        ret_list.Add(tmp);
                    }
                }
            }

            if (db != null)
            {
                db.Close();
            }

            return ret_list;
        }
    }
}
