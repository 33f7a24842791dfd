// Stand-in for the management server's bulk insert of rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmBulkInsert
    {
        // Values written for a bulk operation go to a file whose path the operation is given.
        private System.IO.StreamWriter writer;

        private readonly string owner;

        public string FileNameWithPath { get; private set; }

        public dmBulkInsert()
        {
        }

        /// <summary>A bulk insert whose file bears the name of the user it is written for.</summary>
        public dmBulkInsert(string userGuid)
        {
            owner = userGuid;
        }

        public void initialize()
        {
            FileNameWithPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dmBulkInsert_" + (string.IsNullOrEmpty(owner) ? string.Empty : owner + "_") + Guid.NewGuid().ToString("N") + ".txt");
            writer = new System.IO.StreamWriter(FileNameWithPath);
        }

        public void setValuesOnFile(params object[] values)
        {
            writer.WriteLine(string.Join(dmSetting.instance().GetSetting("DMBulkInsert_Delim") as string ?? "CV0X12", values));
        }

        public void close()
        {
            writer?.Dispose();
            writer = null;
        }

        public void dispose()
        {
            close();
            if (FileNameWithPath != null && System.IO.File.Exists(FileNameWithPath))
                System.IO.File.Delete(FileNameWithPath);
        }
    }
}
