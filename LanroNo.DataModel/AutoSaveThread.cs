/*
 * Mirrors an in-memory DataSet into a SQLite file next to the executable, one file per instance
 * number. CreateTables must run first. It archives any existing file, creates a fresh one, opens a
 * connection and issues one CREATE TABLE per DataTable, then closes the connection. Save then
 * queues a background task that reopens that same connection if needed and inserts the newest rows
 * of every table. The connection field is therefore shared between the caller's thread and the
 * task. Both steps log errors instead of throwing them.
 */
namespace LanroNo.DataModel
{
    using System;
    using System.Data;
    using System.Data.SQLite;
    using System.IO;
    using System.Threading.Tasks;
    using LanroNo.Logger;

    public class AutoSaveThread
    {
        private SQLiteConnection connection = null;

        private int instanceNumber;

        private string dbfilename;

        public DataSet datasetToSave;

        /// <summary>
        /// Only the reference is stored, so rows the caller adds to the DataSet later are the rows
        /// that Save reads.
        /// </summary>
        public AutoSaveThread(ref DataSet ds, int instanceNumber)
        {
            this.datasetToSave = ds;
            this.instanceNumber = instanceNumber;

            this.connection = null;
            // Each instance number gets its own file name, for example instance 2 gives
            // BaseDirectory followed by \autosave-Instance2.db.
            this.dbfilename = AppDomain.CurrentDomain.BaseDirectory + string.Format("\\autosave-Instance{0}.db",this.instanceNumber);
        }

        public void CreateTables()
        {
            try
            {
                // Runs before the connection opens, so the CREATE TABLE statements go into an
                // empty file and not into one that already holds tables of the same names.
                RenameOldAutoSaveFileAndCreateNewOne(this.dbfilename);

                SQLiteConnectionStringBuilder cnnstr = new SQLiteConnectionStringBuilder();
                cnnstr.DataSource = this.dbfilename;
                cnnstr.Password = string.Empty;
                this.connection = new SQLiteConnection(cnnstr.ToString());
                this.connection.Open();

                using (SQLiteCommand command = new SQLiteCommand(this.connection))
                {
                    foreach (DataTable table in this.datasetToSave.Tables)
                    {
                        string sn = table.TableName;
                        command.CommandText = string.Format(" CREATE TABLE '{0}' (", sn);

                        foreach (DataColumn col in table.Columns)
                        {
                            // Cuts the leading "System." from the .NET type name, so System.Int32
                            // becomes Int32. System.String becomes String, which the next line
                            // maps to varchar(50).
                            string type = col.DataType.ToString().Substring(7);
                            // Columns are named by Caption, which defaults to the column name when
                            // no caption was set.
                            command.CommandText += string.Format(" '{0}' '{1}',", col.Caption, type.Equals("String") ? "varchar(50)" : type);
                        }
                        command.CommandText = command.CommandText.TrimEnd(',') + ")" + System.Environment.NewLine;
                        LogHelper.WriteLog(this.GetType(), command.CommandText);
                        command.ExecuteNonQuery();
                    }
                }

                // The connection object is kept after closing so that SaveAsync can reopen it.
                this.connection.Close();
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(this.GetType(), e);
            }
        }

        /// <summary>
        /// Returns once the insert task is queued. Failures inside the task are logged by the task.
        /// </summary>
        public void Save(int rowsToSave)
        {
            try
            {
                LogHelper.WriteLog(this.GetType(), string.Format("{0} rows to write.", rowsToSave));
                this.SaveAsync(rowsToSave);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(this.GetType(), e);
            }
        }

        private void RenameOldAutoSaveFileAndCreateNewOne(string dbfilename)
        {
            if (File.Exists(dbfilename))
            {
                FileInfo finfo = new FileInfo(dbfilename);
                // The archive name is built from the last access time and the instance number; the
                // old file is copied to it and then deleted.
                string arcDbFilename = finfo.FullName.Substring(0, finfo.FullName.Length-3) + 
                    string.Format("-{0}-{1}-{2}--{3}-{4}-{5}-Instance{6}-Backup.db", finfo.LastAccessTime.Year, finfo.LastAccessTime.Month, finfo.LastAccessTime.Day,
                                                                                                    finfo.LastAccessTime.Hour, finfo.LastAccessTime.Minute, finfo.LastAccessTime.Second, this.instanceNumber);                
                // Overwrite is true, so an archive with the same name is replaced rather than
                // raising an error.
                File.Copy(dbfilename, arcDbFilename, true);
                if (File.Exists(dbfilename))
                {
                    File.Delete(dbfilename);
                }
            }
            // A fresh empty database file is created whether or not an old file existed.
            SQLiteConnection.CreateFile(dbfilename);
        }

        /// <summary>
        /// Asynchronous save.
        /// </summary>
        /// <param name="rowsToSave">Save the last "rowsToSave" rows in each table.</param>
        private void SaveAsync(int rowsToSave)
        {
            Task.Factory.StartNew(() =>
            {
                // The offset comes from the first table only and is applied to every table. For
                // example, 60 rows and rowsToSave 10 give offset 50, so rows 50 to 59 are written.
                // Each table must therefore hold at least as many rows as table 0. If rowsToSave
                // exceeds the row count, the offset is negative, the indexing throws, and the task
                // faults.
                int offset = this.datasetToSave.Tables[0].Rows.Count - rowsToSave;
                if (this.connection.State != ConnectionState.Open)
                {
                    this.connection.Open();
                }
                using (SQLiteCommand command = new SQLiteCommand(this.connection))
                {
                    foreach (DataTable table in this.datasetToSave.Tables)
                    {
                        for (int i = 0; i < rowsToSave; ++i)
                        {
                            DataRow row = table.Rows[i + offset];
                            // VALUES has no column list, so the values bind in table column order,
                            // which is the same order CREATE TABLE used.
                            command.CommandText = string.Format(" INSERT INTO '{0}' VALUES (", table.TableName);
                            // The command is reused for every row, so the parameters from the
                            // previous row must be removed first.
                            command.Parameters.Clear();
                            for (int col = 0; col < table.Columns.Count; ++col)
                            {
                                command.CommandText += string.Format("@p{0},", col);
                                command.Parameters.AddWithValue(string.Format("@p{0}", col), row[col]);
                            }
                            command.CommandText = command.CommandText.TrimEnd(',') + ")" + System.Environment.NewLine;
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }).ContinueWith(task => LogHelper.WriteLog(this.GetType(), task.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }        
    }
}
